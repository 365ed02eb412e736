/*
 * Guard enemy: Awake marks it as a guard so the base Update uses post-bound movement, takes its
 * own agent and the Player target, and writes fixed agent values matching the base class's static
 * defaults rather than reading them. Each frame it clears the hit particle flag after the base
 * logic.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using JetBrains.Annotations;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace CritterCatch.AI
{
    public class AIGuard : AIBase
    {
        public List<ParticleSystem> ParticleEffects;
        public ObscuredFloat GuardSpeed;

        [UsedImplicitly]
        private void Awake()
        {
            IsAIGuard = true;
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
            AI.speed = 3.5f;
            AI.angularSpeed = 120f;
            AI.acceleration = 8f;
            AI.stoppingDistance = 0f;
        }
    }
}
