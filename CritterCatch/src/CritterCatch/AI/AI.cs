/*
 * Plain enemy variant that, on Start, takes the Player-tagged object as its target and stores a
 * child NavMeshAgent in Agent with position and rotation updates switched on.
 */
using CritterCatch.Managers;
using CritterCatch.Player;
using JetBrains.Annotations;
using UnityEngine;

// ReSharper disable once CheckNamespace

namespace CritterCatch.AI
{
    [RequireComponent(typeof (NavMeshAgent))]
    [RequireComponent(typeof (AIBase))]
    public class AI : AIBase
    {
        public NavMeshAgent Agent { get; private set; }

        [UsedImplicitly]
        private void Start()
        {
            Target = GameObject.FindGameObjectWithTag("Player").transform;
            Agent = GetComponentInChildren<NavMeshAgent>();
            Agent.updateRotation = true;
            Agent.updatePosition = true;
        }
    }
}
