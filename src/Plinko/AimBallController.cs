/*
 * Sweeps the aiming ball back and forth across this object's rect in an endless two-leg path. On
 * each leg it eases the ball's spin toward a new random speed and records which way the ball is
 * moving. DropBall fades the ball back in and uses that direction and the ball's x to pick the
 * start nail a drop begins from. Update advances the paths and spins the ball, and does neither
 * while "IsGamePaused" is set.
 */
using System;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using UnityEngine;

namespace SolreTec.Plinko {
    public class AimBallController : Binder {
        public Nail[] StartNails;
        public Transform BallObj;
        public CanvasGroup Alpha;

        /// <summary>
        /// Fade-in path from the latest DropBall; it is stopped before a new one replaces it.
        /// </summary>
        CPath BallAnima;

        /// <summary>
        /// True during the left-to-right leg; DropBall searches for a nail ahead in this direction.
        /// </summary>
        bool toRight;

        public float SideSpeed = 1.3f;
        [Space(5)]
        public float RotationSpeed;
        public float rotationSpeedMax = 5f;
        float targetRotationSpeed;
        float startRotationSpeed;

        RectTransform rect;

        protected override void BindOnStart() {
            Vector3[] worldCorners = new Vector3[4];
            rect = GetComponent<RectTransform>();
            // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that
            // order, so the sweep runs between index 0 and index 2.
            rect.GetWorldCorners(worldCorners);
            Vector3 leftPos = worldCorners[0];
            Vector3 rightPos = worldCorners[2];
            Path = CPath.Create().Action(() => {
                toRight = false;
                startRotationSpeed = RotationSpeed;
                // Each leg eases spin from its current value to a fresh random one in
                // [-rotationSpeedMax, rotationSpeedMax], so spin changes smoothly where legs meet.
                targetRotationSpeed = UnityEngine.Random.Range(-rotationSpeedMax, rotationSpeedMax);
            }).EasingLinear(SideSpeed, 0, 1, t => {
                BallObj.transform.position = Vector3.Lerp(rightPos, leftPos, t);
                RotationSpeed = Mathf.Lerp(startRotationSpeed, targetRotationSpeed, t);
            }).Action(() => {
                toRight = true;
                startRotationSpeed = RotationSpeed;
                targetRotationSpeed = UnityEngine.Random.Range(-rotationSpeedMax, rotationSpeedMax);
            }).EasingLinear(SideSpeed, 0, 1, t => {
                BallObj.transform.position = Vector3.Lerp(leftPos, rightPos, t);
                RotationSpeed = Mathf.Lerp(startRotationSpeed, targetRotationSpeed, t);
            });

            Path.Loop = true;
        }

        public Nail DropBall() {
            BallAnima?.StopPath();
            BallAnima = CreateNewPath()
                .EasingCircEaseOut(0.8f, 0, 1, t => {
                    Alpha.alpha = t;
                });
            Nail nearStartNail = null;
            // Assumes StartNails is ordered by ascending x: moving right, the first nail to the
            // right of the ball is the next one it would reach, and moving left the scan runs
            // backwards.
            if (toRight) {
                for (int i = 0; i < StartNails.Length; i++) {
                    if (StartNails[i].transform.position.x > BallObj.transform.position.x) {
                        nearStartNail = StartNails[i];
                        break;
                    }
                }
            }
            else {
                for (int i = StartNails.Length - 1; i >= 0; i--) {
                    if (StartNails[i].transform.position.x < BallObj.transform.position.x) {
                        nearStartNail = StartNails[i];
                        break;
                    }
                }
            }

            // No nail lies ahead, for example when the ball has passed the outermost nail, so a
            // random start nail is taken; StartNails must not be empty.
            if (nearStartNail == null) {
                nearStartNail = StartNails[UnityEngine.Random.Range(0, StartNails.Length)];
            }

            return nearStartNail;
        }

        protected override void Update() {
            if (Model.GetBool("IsGamePaused")) return;
            UpdatePaths(Time.deltaTime);
            if (RotationSpeed != 0) {
                // Spin is RotationSpeed × 100 degrees per second, so 2.5 gives 250° per second.
                BallObj.rotation = Quaternion.Euler(0, 0, BallObj.eulerAngles.z + RotationSpeed * 100f * Time.deltaTime);
            }
        }
    }
}
