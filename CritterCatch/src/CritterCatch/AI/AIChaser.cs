/*
 * Chaser enemy: Awake takes its own agent and the Player-tagged target, then copies the shared
 * static turning, acceleration and stopping values onto the agent. Each frame it runs the base
 * movement and then clears the particle flag set when the player is hit.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using JetBrains.Annotations;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace CritterCatch.AI
{
    [RequireComponent(typeof (NavMeshAgent))]
    [RequireComponent(typeof (Rigidbody))]
    [RequireComponent(typeof (CapsuleCollider))]
    public class AIChaser : AIBase
    {
        public List<ParticleSystem> ParticleEffects;
        public ObscuredFloat ChaserSpeed;

        [UsedImplicitly]
        private void Awake()
        {
            // Set in Awake so the base OnEnable, which runs afterwards, already has the agent.
            AI = GetComponent<NavMeshAgent>();
            Target = GameObject.FindGameObjectWithTag("Player").transform;
            SetAIAttributes();
        }

        [UsedImplicitly]
        private void Update()
        {
            base.Update();

            if (PlayParticleEffect)
            {
                PlayParticleEffect = false;
            }
        }
       
        private void SetAIAttributes()
        {
            AI.angularSpeed = AngularSpeed;
            AI.acceleration = Acceleration;
            AI.stoppingDistance = StoppingDistance;
        }
    }
}
