/*
 * Enemy behaviour shared by the chaser and guard types: each frame Update either chases the Player
 * target or, for guards, chases only while both guard and player stay within RoamRadius of the
 * post. OnEnable resets body, collider and agent sizes and records the post each time a pooled
 * enemy is activated. Trigger contacts go through AITriggers, which starts short coroutines that
 * raise speed and then restore it to the shared static Speed. A hit on the player sets
 * PlayerBase.Caught, costs health and pauses this agent. Static fields are shared by every enemy
 * at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using CritterCatch.Managers;
using CritterCatch.Player;
using CritterCatch.Utilties;
using JetBrains.Annotations;
using UnityEngine;


namespace CritterCatch.AI
{
    [RequireComponent(typeof (NavMeshAgent))]
    [RequireComponent(typeof (Rigidbody))]
    [RequireComponent(typeof (CapsuleCollider))]
    public class AIBase : MonoBehaviour
    {
        // Private Variables
        #region private Variables

        private Vector3 _startPosition;
        private Vector3 _distanceFromCenter;
        private Vector3 _distanceFromPlayer;

        #endregion

        // Public Variables
        #region public Variables

        public NavMeshAgent AI;
        /// <summary>
        /// Copied into the agent's updatePosition and updateRotation in OnEnable, so changes only
        /// take effect the next time the object is enabled.
        /// </summary>
        public ObscuredBool EnableMovement = true;
        public ObscuredBool EnableRotation = true;
        public ObscuredBool PlayParticleEffect;
        /// <summary>
        /// Static tuning values are shared by every enemy; RoamRadius is also clamped to 50 in
        /// place by any guard's GuardMovement.
        /// </summary>
        public static ObscuredBool RunAbility;
        public static ObscuredFloat RoamRadius;
        public static ObscuredFloat Speed = 3.5f;
        public static ObscuredFloat AngularSpeed = 120f;
        public static ObscuredFloat Acceleration = 8f;
        public static ObscuredFloat StoppingDistance = 0f;
        public ObscuredBool IsAIGuard;
        public Transform Target;

        #endregion

        [UsedImplicitly]
        private void Start()
        {
            // The handler is static, so every enemy would add the same delegate; removing it
            // before adding keeps one subscription and each audio event plays once.
            SoundEvents.AiAudioEvent -= CCAudioListener;
            SoundEvents.AiAudioEvent += CCAudioListener;
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            // OnEnable runs on every activation from the pool, so scale, collider, agent sizes and
            // the post are reset for each reuse.
            transform.localScale = new Vector3(3,3,3);
            GetComponent<Rigidbody>().isKinematic = true;

            GetComponent<CapsuleCollider>().center = new Vector3(0, 0.25f, 0);
            GetComponent<CapsuleCollider>().radius = 0.18f;
            GetComponent<CapsuleCollider>().height = 0.58f;

            AI.radius = 0.1f;
            AI.height = 0.5f;

            AI.updatePosition = EnableMovement;
            AI.updateRotation = EnableRotation;
            // A pooled enemy put away during its pause after a hit walks again when reused.
            AI.enabled = true;

            // The position at activation becomes the guard's post for GuardMovement.
            _startPosition = transform.position;
        }

        /// <summary>
        /// AIChaser and AIGuard call this from their own Update and then handle the particle flag.
        /// </summary>
        public virtual void Update()
        {
            if (IsAIGuard)
            {
                GuardMovement();
            }
            else
            {
                Movement();
            }
        }

        private static void CCAudioListener(string msg)
        {
            UnitySingleton<AudioManager>.Instance.PlayAudio(msg);
        }

        public virtual void OnTriggerEnter(Component other)
        {
            AITriggers(other.tag, AI, Target);
        }

        public void GuardMovement()
        {
            // Both distances are measured from the post, not between guard and player.
            _distanceFromCenter = transform.position - _startPosition;
            _distanceFromPlayer = Target.position - _startPosition;

            if (RoamRadius > 50)
            {
                RoamRadius = 50;
            }

            // Example: with RoamRadius 20, a player 25 units from the post sends the guard home
            // even if the guard itself is only 5 units away.
            if (_distanceFromCenter.magnitude > RoamRadius || _distanceFromPlayer.magnitude > RoamRadius)
            {
                if (Target != null && AI.enabled)
                {
                    // Walks home until both x and z are the post's.
                    if (Math.Abs(transform.position.z - _startPosition.z) > 0 || Math.Abs(transform.position.x - _startPosition.x) > 0)
                    {
                        AI.SetDestination(_startPosition);
                    }
                    else
                    {
                        AI.GetComponent<Animator>().SetBool("Walking", false);
                    }
                }
            }
            else
            {
                Movement();
            }
        }

        public void Movement()
        {
            // When the player's first child animator reports Caught, every active enemy in the
            // scene is stopped by targeting its own position.
            if (Target.transform.GetChild(0).GetComponent<Animator>().GetBool("Caught") && Target.transform.GetChild(0) != null)
            {
                GameObject[] ais = GameObject.FindGameObjectsWithTag("AI");
                foreach (GameObject ai in ais.Where(ai => ai.GetComponent<NavMeshAgent>().isActiveAndEnabled))
                {
                    ai.GetComponent<NavMeshAgent>().SetDestination(ai.transform.position);
                }
                AI.GetComponent<Animator>().SetBool("Walking", false);
            }
            else if (Target != null && AI.enabled && !UnitySingleton<PlayerBase>.Instance.Caught)
            {
                AI.transform.LookAt(Target);
                AI.SetDestination(Target.position);
                AI.GetComponent<Animator>().SetBool("Walking", true);          
            }
            else
            {
                AI.GetComponent<Animator>().SetBool("Walking", false);
            }
        }

        public void AITriggers(string triggerTag, NavMeshAgent agent, Transform target)
        {
            // Skips agents that are switched off, so triggers do nothing during the pause after a
            // hit.
            if (!agent.isActiveAndEnabled)
            {
                return;
            }

            switch (triggerTag)
            {
                case "AIRunTrigger":
                    // Running happens only when the static RunAbility is on for all enemies.
                    if (RunAbility)
                    {
                        StartCoroutine(AIRun(agent));
                    }
                    break;
                case "AIAttackTrigger":
                    StartCoroutine(AttackOnce(agent));
                    UnitySingleton<AudioManager>.Instance.PlayAudio("AiSwing");
                    break;
                case "AIPlayerCaughtTrigger":
                    // Only the first contact scores a hit; while Caught or CaughtSequence is set,
                    // later contacts just stop the running animation.
                    if (!UnitySingleton<PlayerBase>.Instance.Caught && !UnitySingleton<PlayerBase>.Instance.CaughtSequence)
                    {
                        UnitySingleton<AudioManager>.Instance.PlayAudio("AiHitPlayer");
                        UnitySingleton<PlayerBase>.Instance.Caught = true;
                        GameObject.FindGameObjectWithTag("FX_PlayerSmoke").GetComponent<ParticleSystem>().Play();
                        agent.transform.FindChild("effect").transform.FindChild("FX_Pow").GetComponent<ParticleSystem>().Play();
                        UnitySingleton<PlayerHealth>.Instance.LoseHealth();
                        StartCoroutine(PlayerHit());

                    }
                    agent.GetComponent<Animator>().SetBool("Running", false);
                    break;
            }
        }
  
        //Setup the Effects
        public List<T> InitEffects<T>(IEnumerable<string> effects)
        {
            // Looks up each name as a direct child and returns its T component, keeping the order
            // of the names.
            return effects.Select(effect => transform.FindChild(effect).gameObject.GetComponent<T>()).ToList();
        }
        
        private static IEnumerator AIRun(NavMeshAgent agent)
        {
            // While a stun consumable is active the run boost is skipped entirely.
            if (ConsumableManager.Instance.consumableStunActive)
            {
                yield break;
            }

            agent.GetComponent<Animator>().SetBool("Running",true);
            // Boosted speed is Speed plus twice Speed, capped at 8: with Speed 3.5 that gives
            // 10.5, so the agent runs at 8 for two seconds.
            float percentIncrease = Speed * 2;
            if (Speed + percentIncrease > 8)
            {
                agent.speed = 8;
            }
            else
            {
                agent.speed = Speed + percentIncrease;
            }
           
            yield return new WaitForSeconds(2f);
            agent.GetComponent<Animator>().SetBool("Running", false);
            agent.speed = Speed;
        }

        private static IEnumerator AttackOnce(NavMeshAgent agent)
        {
            agent.GetComponent<Animator>().SetBool("Attacking", true);
            // Attack speed is four times Speed, capped at 14: Speed 3.5 gives exactly 14, Speed 3
            // gives 12, for half a second.
            float percentIncrease = Speed * 3;
            if (Speed + percentIncrease > 14)
            {
                agent.speed = 14;
            }
            else
            {
                agent.speed = Speed + percentIncrease;
            }
            
            yield return new WaitForSeconds(0.5f);
            agent.GetComponent<Animator>().SetBool("Attacking", false);
            agent.speed = Speed;
        }

        private IEnumerator PlayerHit()
        {
            // The flag is cleared by the subclass Update on the next frame.
            PlayParticleEffect = true;
            AI.enabled = false;
            // The two waits pause this agent for five seconds in all before the smoke stops and it
            // moves again.
            yield return new WaitForSeconds(3);
            
            yield return new WaitForSeconds(2f);
            GameObject.FindGameObjectWithTag("FX_PlayerSmoke").GetComponent<ParticleSystem>().Stop();
            AI.enabled = true;
        }
    }
}
