/*
 * One step a ball may take from a nail: direction, outcome, and the nail, cell and gate it
 * reaches.
 */
using System;
using UnityEngine;

namespace SolreTec.Plinko {
    [Serializable]
    public class PathItem {
        public enum Dirs { Left, Right, TopLeft, TopRight, BottomLeft, BottomRight }
        public enum Types { CanMove, CantMove, Out, Win }

        public Dirs Dir;
        public Types Type;
        public Nail Nail;
        public Vector2Int GridPos;
        public PlinkoGate Gate;
    }
}
