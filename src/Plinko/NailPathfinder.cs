/*
 * Indexes the nail grid and finds ball routes across it with a randomised A*-style search. Awake
 * stores every child Nail in a dictionary keyed by grid position, which GameLogic reads to pick
 * lose targets. FindPath expands the open node with the lowest F and gets its moves from
 * GetLegalNearPoints. New nodes are scored by a direction cost, Manhattan distance and a random
 * term, so repeated calls between the same nails can give different routes. OrderPathFromLastNode
 * turns the parent chain into the moves a ball follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using UnityEngine;

namespace SolreTec.Plinko {
    public class NailPathfinder : Binder {

        /// <summary>
        /// Reused across calls and cleared at the start of each FindPath.
        /// </summary>
        private List<PathFinderNode> openList = new List<PathFinderNode>();
        private List<PathFinderNode> closedList = new List<PathFinderNode>();

        public int RandomHMax = 3;
        public int RandomHMin;

        protected override void Awake() {
            base.Awake();
            // Every child must carry a Nail with a distinct Position, since Add throws on a
            // duplicate key.
            Nail[] nails = new Nail[transform.childCount];
            for (int i = 0; i < nails.Length; i++) {
                nails[i] = transform.GetChild(i).GetComponent<Nail>();
            }

            Dictionary<Vector2Int, Nail> nailDict = new Dictionary<Vector2Int, Nail>(nails.Length);
            foreach (var item in nails) {
                nailDict.Add(item.Position, item);
            }
            Model.Set("NailDictionary", nailDict);
        }
        
        public PathItem[] FindPath(Nail start, Nail end) {
            PathFinderNode current = null;

            int itsCounter = 0;

            openList.Clear();
            closedList.Clear();

            openList.Add(new PathFinderNode() { Nail = start, Pos = start.Position, Parent = null });
            
            int nodesVisited = 0;
            while (openList.Count > 0)
            {
                var lowest = openList.Min(l => l.F);
                // Ties on F go to the earliest added node.
                current = openList.First(l => l.F == lowest);
                
                closedList.Add(current);
                nodesVisited++;

                // The goal test compares grid positions, so reaching the end by any move ends the
                // search.
                if ((current.Pos == end.Position)) {
                    print("Path Found! nodesVisited: " + nodesVisited);
                    return OrderPathFromLastNode(current);
                }

                openList.Remove(current);

                var walkable = GetLegalNearPoints(current.Nail, end);
                itsCounter++;

                foreach (PathFinderNode neighbour in walkable) {

                    if (closedList.Exists(l => l.Pos == neighbour.Pos)) continue;
                    
                    if ( !openList.Exists(l => l.Pos == neighbour.Pos) ) {
                        // G is the expansion count at discovery rather than an accumulated step
                        // cost, so nodes found later rank slightly lower.
                        neighbour.G = itsCounter;
                        // H adds to the direction cost set in GetLegalNearPoints. Random.Range's
                        // integer max is exclusive, hence the +1. A Right move to (3,4) toward
                        // (5,6) scores 4 + 4 + r, with r from 0 to 3 by default.
                        neighbour.H += ComputeHScore(neighbour.Pos.x, neighbour.Pos.y, end.Position.x, end.Position.y) + UnityEngine.Random.Range(RandomHMin, RandomHMax + 1);
                        neighbour.F = neighbour.G + neighbour.H;
                        neighbour.Parent = current;
                        openList.Add(neighbour);
                    }
                    else if ((itsCounter + neighbour.H < neighbour.F))
                    {
                        neighbour.G = itsCounter;
                        neighbour.F = neighbour.G + neighbour.H;
                        neighbour.Parent = current;
                    }
                }
            }

            Log.Info("Path from " + start.name + " -> " + end.name + " is NOT Found! nodesVisited: " + nodesVisited);
            // An empty array means the end cannot be reached from start.
            return new PathItem[0];
        }

        static int ComputeHScore(int x, int y, int targetX, int targetY) {
            return Mathf.Abs(targetX - x) + Mathf.Abs(targetY - y);
        }
      
        static PathItem[] OrderPathFromLastNode(PathFinderNode endNode) {
            Stack<PathItem> path = new Stack<PathItem>();
            PathFinderNode currentNode = endNode;
            while (currentNode.Parent != null) {
                // Each step is the parent's Near entry in the direction taken, so the ball gets
                // the move's neighbour data.
                path.Push(currentNode.Parent.Nail.Near.First(x => x.Dir == currentNode.NextDir));
                currentNode = currentNode.Parent;
            }

            // The start nail goes on top, so ToArray in pop order lists it first, for example
            // [start, start→A, A→end].
            path.Push(new PathItem() { Nail = currentNode.Nail, GridPos = currentNode.Nail.Position });
            return path.ToArray();
        }

        static PathFinderNode[] GetLegalNearPoints(Nail source, Nail end) {
            // Removes blocked moves, moves off the board, upward moves, and Win entries that lead
            // anywhere but the end.
            var valuableNail = source.Near.Where(x => ( x.Type != PathItem.Types.CantMove && x.Type != PathItem.Types.Out && x.Dir != PathItem.Dirs.TopLeft && x.Dir != PathItem.Dirs.TopRight && !(x.Type == PathItem.Types.Win && x.Nail != end)));

            // On the end's row, downward moves are removed so the search can only step sideways
            // toward it.
            if (source.Position.y == end.Position.y) {
                valuableNail = valuableNail.Where(x => !(x.Dir == PathItem.Dirs.BottomLeft || x.Dir == PathItem.Dirs.BottomRight));
            }

            var filter = valuableNail.ToArray();

            PathFinderNode[] result = new PathFinderNode[filter.Length];
            
            for (int i = 0; i < result.Length; i++) {
                result[i] = new PathFinderNode();
                result[i].NextDir = filter[i].Dir;
                result[i].Pos = filter[i].GridPos;
                if (filter[i].Nail != null) {
                    result[i].Nail = filter[i].Nail;
                }

                // Sideways moves cost 4 extra, which favours falling; downward moves add nothing.
                result[i].H = result[i].NextDir == PathItem.Dirs.Right ? 4 :
                              result[i].NextDir == PathItem.Dirs.Left ? 4 :
                              result[i].NextDir == PathItem.Dirs.TopLeft ? 8 :
                              result[i].NextDir == PathItem.Dirs.TopRight ? 8 :
                              0;
            }

            return result;
        }

        /// <summary>
        /// A search node: Pos is where the move lands, NextDir is the direction taken from Parent,
        /// and F = G + H.
        /// </summary>
        class PathFinderNode {
            public Nail Nail;
            public Vector2Int Pos;
            public PathFinderNode Parent;
            public PathItem.Dirs NextDir;

            public int F;
            public int G;
            public int H;
        }
    }
}
