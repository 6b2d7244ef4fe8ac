/*
 * Runs the bonus wheel. On "ShowPlinkoWheel" it pauses the game, shows the wheel and spins it so
 * the sector mapped from the event name ends under the arrow. It then plays the reward effects,
 * raises the state machine's reward event and hides the wheel 1.6 s later. While the wheel spins,
 * a per-frame check flicks the arrow each time the angle crosses into the next sector-sized
 * window.
 */
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SolreTec.Plinko
{
    public class PlinkoWheel : Binder
    {
        public GameObject Wheel;
        public Animator Anima;

        [Header("Particles")]
        public ParticleSystem SpinPS;
        public ParticleSystem PS_BGGlow;
        public ParticleSystem PS_WinCoins;
        public ParticleSystem PS_WinBalls;
        public ParticleSystem PS_WinSector;

        [Header("Sections")]
        public WheelSector[] WheelSectors;
        /// <summary>
        /// An event name not listed here makes the indexer in ShowWheel throw KeyNotFoundException.
        /// </summary>
        public Dictionary<string, int> EventToSector = new Dictionary<string, int>()
        {
            {"b500", 0},
            {"b15", 1},
            {"f5", 2},
            {"b20", 3},
            {"f15", 4},
            {"b10", 5},
            {"f10", 6},
            {"b25", 7},
        };

        [Header("Rotation")]
        public RectTransform RotateTransform;

        [Header("Arrow")]
        public RectTransform Arrow;
        public float ArrowBounceAngle = 15;

        private CPath ArrowPath;

        /// <summary>
        /// Sector-wide window around the current angle; leaving it in either direction shifts it
        /// one sector and bounces the arrow.
        /// </summary>
        private float nextAngleMax;
        private float nextAngleMin;

        private float angle;

        public float sectorAngle => 360f / WheelSectors.Length;

        protected override void BindOnStart()
        {
            AutoBind<BonusData>("ShowPlinkoWheel", ShowWheel);

            AddUpdate(CheckForArrowBounce);
        }

        private BonusData receivedData;

        /// <summary>
        /// This method shows the wheel and spins it to the sector of the won event.
        /// </summary>
        /// <param name="data">Bonus data which contains information about won event</param>
        private void ShowWheel(BonusData data)
        {
            receivedData = data;

            // Stops PlinkoBall.Update from moving balls during the spin.
            Model.Set("IsGamePaused", true);

            Wheel.SetActive(true);
            Anima.SetTrigger("In");
            StartRotate(EventToSector[data.EventName]);

            PS_BGGlow.Play();
        }

        private void HideWheel()
        {
            Anima.SetTrigger("Out");

            SpinPS.Stop();
            PS_BGGlow.Stop();
            PS_WinCoins.Stop();
            PS_WinBalls.Stop();
            PS_WinSector.Stop(true);
        }

        #region Animation
        public void A_AfterHide()
        {
            Fsm.Invoke("FSMHideWheel");

            Wheel.SetActive(false);
        }

        /// <summary>
        /// Spins from 0 to 1620 minus the sector's Angle degrees, which is 4.5 turns minus the
        /// target, with circular ease-out over 3 seconds. A sector Angle of 45 ends at 1575°. The
        /// arrow window starts centred on 0, half a sector each way.
        /// </summary>
        public void StartRotate(int targetSector)
        {
            SpinPS.Play();
            RotateTransform.localRotation = Quaternion.identity;

            angle = 0;
            nextAngleMax = sectorAngle * 0.5f;
            nextAngleMin = nextAngleMax - sectorAngle;

            float targetAngle = WheelSectors[targetSector].Angle;
            int extraRotations = 3;
            float oneRound = 360f * 1.5f;

            float resultAngle = (extraRotations * oneRound) - targetAngle;

            Path?.StopPath();

            Path = EasingPath.EasingCircEaseOut(CPath.Create(), extraRotations, 0, resultAngle, delegate (float f)
            {
                angle = f;
                RotateTransform.localRotation = Quaternion.Euler(new Vector3(0, 0, f));
            }).Action(delegate
            {
                // Event names starting with 'f' play the ball effect; all others play the coin
                // effect.
                if (receivedData.EventName.StartsWith('f'))
                {
                    PS_WinBalls.Play();
                }
                else
                {
                    PS_WinCoins.Play();
                }

                SpinPS.Stop();
                PS_BGGlow.Stop();

                PS_WinSector.Play(true);

                Fsm.Invoke("FSMShowWheelReward");
            }).Wait(1.6f).Action(delegate
            {
                HideWheel();
            });
        }

        /// <summary>
        /// Shifts the window at most one sector per frame, so a frame that crosses several
        /// boundaries catches up over the following frames. With eight 45° sectors the window
        /// starts at −22.5 to 22.5. An angle of 23 moves it to 22.5–67.5 and bounces the arrow with
        /// sign 1.
        /// </summary>
        private void CheckForArrowBounce()
        {
            if (angle < nextAngleMin)
            {
                nextAngleMin -= sectorAngle;
                nextAngleMax = nextAngleMin + sectorAngle;

                Bounce(-1);
            }
            else if (angle > nextAngleMax)
            {
                nextAngleMax += sectorAngle;
                nextAngleMin = nextAngleMax - sectorAngle;

                Bounce(1);
            }
        }

        public void Bounce(float sign = 1)
        {
            Quaternion arrowStartRot = default, arrowTargetRot = default;

            ArrowPath?.StopPath();

            // Tilts the arrow to ArrowBounceAngle × sign in 0.08 s, then back to rest in 0.16 s.
            // Start rotations are read when each stage begins, so a bounce that cuts off the
            // previous one continues from the current tilt.
            ArrowPath = EasingPath.EasingCircEaseIn(EasingPath.EasingCircEaseOut(CreateNewPath().Action(delegate
            {
                arrowStartRot = Arrow.localRotation;
                arrowTargetRot = Quaternion.Euler(0, 0, ArrowBounceAngle * sign);
            }), 0.08f, 0, 1, delegate (float t)
            {
                Arrow.localRotation = Quaternion.Lerp(arrowStartRot, arrowTargetRot, t);
            }).Action(delegate
            {
                arrowStartRot = Arrow.localRotation;
                arrowTargetRot = Quaternion.identity;
            }), 0.16f, 0, 1, delegate (float t)
            {
                Arrow.localRotation = Quaternion.Lerp(arrowStartRot, arrowTargetRot, t);
            });
        }
        #endregion Animation
    }
}
