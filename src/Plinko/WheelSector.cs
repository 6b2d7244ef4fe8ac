/*
 * Holds one wheel sector's angle in degrees.
 */
using UnityEngine;

namespace SolreTec.Plinko {
    public class WheelSector : MonoBehaviour {
        public float Angle;
    }
}
