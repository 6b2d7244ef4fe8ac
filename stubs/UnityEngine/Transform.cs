// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform.
// Positions nest under the parent; one rotation serves as rotation and localRotation, as nothing here nests rotations.
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component {
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 local;

        public Transform parent { get; private set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Quaternion localRotation { get => rotation; set => rotation = value; }
        public Vector3 eulerAngles => rotation.eulerAngles;
        public int childCount => children.Count;

        public Vector3 position {
            get => parent == null ? local : parent.position + local;
            set => local = parent == null ? value : value - parent.position;
        }

        public Transform GetChild(int index) {
            return children[index];
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 point) {
            return position + rotation * point;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true) {
            var world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) {
                position = world;
            }
        }
    }

    public class RectTransform : Transform {
        public Vector2 sizeDelta;

        /// <summary>
        /// Read-only and measured from the parent's position, unlike Unity, where anchoredPosition
        /// is settable and measured from the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition => new Vector2(local.x, local.y);

        // 0 bottom-left, 1 top-left, 2 top-right, 3 bottom-right, around the position as the centre.
        public void GetWorldCorners(Vector3[] corners) {
            var p = position;
            float w = sizeDelta.x / 2, h = sizeDelta.y / 2;
            corners[0] = new Vector3(p.x - w, p.y - h, p.z);
            corners[1] = new Vector3(p.x - w, p.y + h, p.z);
            corners[2] = new Vector3(p.x + w, p.y + h, p.z);
            corners[3] = new Vector3(p.x + w, p.y - h, p.z);
        }
    }
}
