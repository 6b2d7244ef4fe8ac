/*
 * Turns win and lose results into dropped balls. It registers itself under "GameLogicInstance" so
 * FreegameController can call NewFromData. For a win it chooses a target gate, and for a loss a
 * bottom edge nail. It then asks AimBall for the start nail and has a pooled PlinkoBall follow the
 * NailPathfinder route between the two. Gate KF values come from ReceiveNewKFs, and in free-game
 * mode gates show the KFs of queued free drops instead. Wins are summed for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using UnityEngine;

namespace SolreTec.Plinko {
    public class GameLogic : Binder {
        public Transform BallsParent;

        public NailPathfinder Pathfinder;
        public BallsPool BallPool;
        public AimBallController AimBall;
        public PlinkoGate[] Gates;
        public PlinkoGate[] BonusGates;

        public List<PlinkoBall> DroppedBalls => Model.Get("DroppedBallsList", new List<PlinkoBall>());

        /// <summary>
        /// Maps a KF value to the gate showing it; SetLastKFsToGates rebuilds it, and when two
        /// gates share a value the later gate is kept.
        /// </summary>
        public Dictionary<ulong, PlinkoGate> KfToGate = new Dictionary<ulong, PlinkoGate>();

        /// <summary>
        /// Unset until ReceiveNewKFs runs, so SetLastKFsToGates needs that call first.
        /// </summary>
        private List<int> lastKfs;

        protected override void BindOnStart() {
            Model.Set("GameLogicInstance", this);
            AutoBind("BetWin", NewWin);
            AutoBind("BetLose", NewLose);
            AutoBind<List<PlinkoBall>>("OnDroppedBallsListChanged", BallListChanged);
            AutoBind<bool>("OnIsFreeGameModeChanged", OnFreeGameSwitch);

            foreach (var gate in BonusGates) {
                gate.BonusGate = true;
            }
        }

        private void BallListChanged(List<PlinkoBall> list) {
            // Leaving to the lobby is allowed only with no balls in flight and outside free-game
            // mode.
            Model.Set("CanLeaveToLobby", list.Count <= 0 && !Model.GetBool("IsFreeGameMode"));
        }

        private void OnFreeGameSwitch(bool freeGame) {
            Debug.Log("GameSwitch!");
            if (freeGame) {
                var data = Model.Get<Queue<DropData>>("FreeGamesQueue", new Queue<DropData>());
                // Each gate takes the KF of the first queued drop aimed at its index. Gates with
                // no queued drop keep their value, and KfToGate is left unchanged.
                for (int i = 0; i < Gates.Length; i++) {
                    foreach (var dd in data) {
                        if (dd.TargetGateID == i) {
                            Gates[i].TrueKF = dd.TargetKF;
                            break;
                        }
                    }
                }
            }
            else {
                SetLastKFsToGates();
            }

            Model.EventManager.Invoke("RedrawGates");
        }

        public void ReceiveNewKFs(IList<int> input) {
            lastKfs = new List<int>(input);
            // The first input value is discarded and the rest are per-gate values, so [x, 20, 50,
            // 100] with three gates gives 20, 50, 100.
            lastKfs.RemoveAt(0);
            // A mismatch is only logged; the first Gates.Length values are still assigned, and
            // trailing gates stay untouched when fewer arrive.
            if (lastKfs.Count != Gates.Length) {
                Log.Error($"Amount of input KFs ({lastKfs.Count}) not equal to amount of gates ({Gates.Length}). This should not happen.");
            }

            SetLastKFsToGates();
        }

        public void SetLastKFsToGates() {
            var kfs = lastKfs.Take(Gates.Length).ToArray();
            KfToGate.Clear();
            for (int i = 0; i < kfs.Length; i++) {
                Gates[i].TrueKF = (ulong)kfs[i];
                KfToGate[(ulong)kfs[i]] = Gates[i];
            }
        }

        public void NewFromData(DropData data) {
            if (data.State == DropData.BallTypes.Lose) {
                NewLose(data);
            }
            else {
                NewWin(data);
            }
        }

        /// <summary>
        /// The parameterless overloads read drop data stored under "PlinkoBallDropData".
        /// </summary>
        public void NewWin() {
            NewWin(Model.Get("PlinkoBallDropData", (DropData)null));
        }

        public void NewWin(DropData data) {
            PlinkoGate targetGate;

            // A bonus drop goes to a random bonus gate, an explicit gate index wins over the KF,
            // and a KF with no matching gate forces a random gate to display it.
            if (data.State == DropData.BallTypes.Bonus) {
                targetGate = BonusGates[UnityEngine.Random.Range(0, BonusGates.Length)];
            }
            else {
                if (data.TargetGateID > -1) {
                    targetGate = Gates[data.TargetGateID];
                    targetGate.RedrawNextKF();
                }
                else {
                    if (KfToGate.TryGetValue(data.TargetKF, out targetGate)) { }
                    else {
                        // The KF is logged in hundredths, so 150 shows as 1.50.
                        Log.Error($"NO GATE with target kf ({data.TargetKF * 0.01:F2}) FOUND! Forced to change one of the gate's values.");
                        targetGate = Gates[UnityEngine.Random.Range(0, Gates.Length)];
                        targetGate.DisplayKF = data.TargetKF;
                        targetGate.Redraw();
                    }
                }
            }

            // The start nail is picked after the target, so both path ends are known for
            // SendNewBall.
            Nail nearStartNail = AimBall.DropBall();
            
            SendNewBall(nearStartNail, targetGate.RelatedNail, data);
        }

        public void NewLose() {
            NewLose(Model.Get("PlinkoBallDropData", (DropData)null));
        }

        public void NewLose(DropData data) {
            // Relies on NailPathfinder.Awake having stored this dictionary.
            Dictionary<Vector2Int, Nail> nailDict = Model.Get("NailDictionary", (Dictionary<Vector2Int, Nail>)null);
            List<Nail> bottomNails = new List<Nail>();
            foreach (var item in nailDict.Values) {
                // Candidates are nails from row 2 onward that have an Out neighbour below-left or
                // below-right. If none qualify, indexing the empty list throws.
                if (item.Position.y >= 2) {
                    bool hasOut = Array.Exists(item.Near, x => x.Type == PathItem.Types.Out && (x.Dir == PathItem.Dirs.BottomRight || x.Dir == PathItem.Dirs.BottomLeft));
                    if (hasOut) {
                        bottomNails.Add(item);
                    }
                }
            }

            var targetNail = bottomNails[UnityEngine.Random.Range(0, bottomNails.Count)];

            Nail nearStartNail = AimBall.DropBall();

            SendNewBall(nearStartNail, targetNail, data);
        }

        void SendNewBall(Nail start, Nail end, DropData data) {
            var ball = BallPool.GetItem();
            ball.DropData = data;
            ball.path = Pathfinder.FindPath(start, end);
            // The ball starts with the aiming ball's current position, rotation and spin, so the
            // drop continues the aim motion.
            ball.BeginDrop(AimBall.BallObj.transform.position, AimBall.BallObj.transform.rotation, AimBall.RotationSpeed);
        }

        public void AddWinAmount(ulong win) {
            // win is unsigned, so this only skips zero.
            if (win <= 0) return;
            // Each win restarts the two-second timer. Wins of 100 and then 50 within two seconds
            // show 150, and the sum clears two seconds after the last win.
            CancelInvoke("ClearWin");
            Invoke("ClearWin", 2f);
            Model.Set("WinAmount", Model.Get("WinAmount", 0ul) + win);
            Model.EventManager.Invoke("UI_ShowWinSum", Model.Get("WinAmount", 0ul), 2f, 0.25f);
        }

        void ClearWin() {
            Model.Set("WinAmount", 0ul);
        }

        void StopResume() {
            // Flips the flag that AimBallController and FreegameController check before updating.
            bool gameStopped = Model.GetBool("IsGamePaused");
            Model.Set("IsGamePaused", !gameStopped);
        }
    }
}
