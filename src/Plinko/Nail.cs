/*
 * A peg on the board grid. Its Position and Near move entries feed the pathfinder, and Hit plays a
 * fading flash on HitImage. The Get…Pos methods return world points on a circle of radius
 * BallHitDistance around it for the ball to touch.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SolreTec.Plinko {
    public class Nail : MonoBehaviour {
        public const float BallHitDistance = 20.6f;
        public Vector2Int Position;
        public PathItem[] Near;

        public Image HitImage;

        System.Collections.IEnumerator HitCoroutine;

        public void Init(Vector2Int pos) {
            Position = pos;
        }

        public void Hit() {
            // Restarting means a second hit during the fade starts again at full alpha.
            if (HitCoroutine != null) StopCoroutine(HitCoroutine);
            HitCoroutine = HitAnima();
            StartCoroutine(HitCoroutine);
        }

        private System.Collections.IEnumerator HitAnima(float duration = 0.8f) {
            float t = 0f;
            while (t <= 1f) {
                t += UnityEngine.Time.deltaTime / duration;
                // Cubic ease-out: at t = 0.5, u is 0.875 and alpha is 0.125.
                float u = 1f - Mathf.Pow(1f - t, 3f);
                HitImage.color = new Color(1, 1, 1, 1f - u);
                yield return null;
            }


            // The last step can push t past 1 and alpha below 0, so alpha is set to exactly 0.
            HitImage.color = new Color(1,1,1,0);
        }

        public Vector3 GetHitPos(float angle) {
            var pos = new Vector3(0, BallHitDistance, 0);
            // The offset is in HitImage's local space, so its scale applies. Angle 0 is straight
            // up, and negative angles turn clockwise, to the right.
            return HitImage.transform.TransformPoint(Quaternion.AngleAxis(angle, Vector3.forward) * pos);
        }

        public Vector3 GetTopHitPos() {
            return GetHitPos(0);
        }

        public Vector3 GetRandomRightHitPos() {
            return GetHitPos(UnityEngine.Random.Range(-35f, 0f));
        }

        public Vector3 GetRandomLeftHitPos() {
            return GetHitPos(UnityEngine.Random.Range(0f, 35f));
        }

        public Vector3 GetRightSideBouncePos() {
            // Points on the right side, from level with the peg to nearly straight below it.
            return GetHitPos(UnityEngine.Random.Range(-165f, -80f));
        }

        public Vector3 GetLeftSideBouncePos() {
            return GetHitPos(UnityEngine.Random.Range(80f, 165f));
        }
    }
}
