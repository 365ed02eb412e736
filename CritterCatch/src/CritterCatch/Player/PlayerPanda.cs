/*
 * Moves and turns the player from stored axis values each frame, reads keyboard shortcuts for
 * pickup and drop, and starts the caught sequence once per catch. Movement goes through the
 * NavMeshAgent and rotation through the Rigidbody. While PlayerPickup reports a pickup in
 * progress, movement is replaced by an idle stop. Animator bools switch between walking, running
 * after a catch, and idle.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace CritterCatch.Player
{
    [RequireComponent(typeof (CapsuleCollider))]
    [RequireComponent(typeof (NavMeshAgent))]
    [RequireComponent(typeof (Rigidbody))]
    public class PlayerPanda : PlayerBase, IWalkable<float>
    {
        private GameObject[] _blinkMeshes;
        private GameObject _playerMesh;
        private GameObject _hatMesh;

        public void Walk(float x, float z)
        {
            MovementLocal(x, z, Speed, TurnSmoothing, AnimationSpeed);
        }

        private void MovementLocal(float x, float z, float speed, float turnSmoothing, float animationSpeed = 1)
        {
            var destinationMotion = new Vector3(x, 0, z);
            if (Math.Abs(x) > 0 || Math.Abs(z) > 0)
            {
                PlayerAnimator.speed = animationSpeed;
                // Normalizing keeps diagonal input as fast as straight input. For example, input
                // (1, 1) at speed 6 over a 0.02 second frame moves 0.12 units.
                PlayerNavMesh.Move(destinationMotion.normalized*Time.deltaTime*speed);
                // Once the animator's Caught flag is set, the run animation replaces the walk
                // animation.
                if (PlayerAnimator.GetBool("Caught"))
                {
                    PlayerAnimator.SetBool("Walking", false);
                    PlayerAnimator.SetBool("Running", true);
                }
                else
                {
                    PlayerAnimator.SetBool("Walking", true);
                    PlayerAnimator.SetBool("Running", false);
                }
            }
            else
            {
                // With no input, both bools are cleared and animation speed returns to normal.
                PlayerAnimator.SetBool("Walking", false);
                PlayerAnimator.SetBool("Running", false);
                PlayerAnimator.speed = 1;
            }
        }

        private void RotatingLocal(float x, float y, float turnSmoothing)
        {
            var rotationMotion = new Vector3(x, 0f, y);
            // A zero vector has no facing, and LookRotation needs a non-zero direction.
            if (rotationMotion == Vector3.zero)
                return;

            var targetRotation = Quaternion.LookRotation(rotationMotion, Vector3.up);
            // With TurnSmoothing 150 at 60 frames per second, the Lerp factor is about 2.5.
            // Quaternion.Lerp clamps it to 1, so the turn completes in a single frame.
            var newRotation = Quaternion.Lerp(PlayerRigidbody.rotation, targetRotation, turnSmoothing*Time.deltaTime);
            PlayerRigidbody.MoveRotation(newRotation);
        }

        [UsedImplicitly]
        public override void Awake()
        {
            base.Awake();
            MovementAxisX = 0;
            MovementAxisZ = 0;
        }

        [UsedImplicitly]
        void Start()
        {
            TurnSmoothing = 150;
            AnimationSpeed = 1;
            _playerMesh = GameObject.FindGameObjectWithTag("PlayerMesh");
            _hatMesh = GameObject.FindGameObjectWithTag("Hat");
            _blinkMeshes = new[] {_playerMesh, _hatMesh};
        }

        [UsedImplicitly]
        void Update()
        {
            //Movement and rotation system
            if (PlayerPickup.Instance.IsPickingUp)
            {
                Walk(0, 0);
            }
            else
            {
                Walk(MovementAxisX, MovementAxisZ);
                // When either axis is zero, the facing comes from the last stored axis pair
                // instead of the current input.
                if (Math.Abs(MovementAxisX) <= 0 || Math.Abs(MovementAxisZ) <= 0)
                {
                    RotatingLocal(LastMovementAxisX, LastMovementAxisZ, TurnSmoothing);
                }
                else
                {
                    RotatingLocal(MovementAxisX, MovementAxisZ, TurnSmoothing);
                }
            }

            if (Input.GetKeyDown(KeyCode.Space))
            {
                PickupObject();
            }

            if (Input.GetKeyDown(KeyCode.LeftShift))
            {
                DropObject();
            }

            // CaughtSequence latches so this block runs once per catch, and Caught is cleared at
            // once so later frames skip it.
            if (Caught && !CaughtSequence)
            {
                CaughtSequence = true;
                Caught = false;
                var animator = GameObject.FindGameObjectWithTag("Character").GetComponent<Animator>();
                animator.SetBool("Caught", true);
                _playerMesh = GameObject.FindGameObjectWithTag("PlayerMesh");
                _hatMesh = GameObject.FindGameObjectWithTag("Hat");
                // The hat is left out of the blink list when a hit lets the hat drop or no hat is
                // present.
                if (PlayerHealth.Instance.playerHasBeenHit && HatTest.Instance.AllowDropHat ||
                    !HatTest.Instance.hat)
                {
                    _blinkMeshes = new[] {_playerMesh};
                }
                else
                {
                    _blinkMeshes = new[] {_playerMesh, _hatMesh};
                }

                StartCoroutine(PlayerBase.Instance.PlayerCaught(_blinkMeshes));
            }
        }
    }
}
