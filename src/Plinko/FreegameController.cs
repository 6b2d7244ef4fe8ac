/*
 * Feeds queued free-game drops to GameLogic and ends free games. Every 0.6 seconds, while
 * "FreeGamesDisplay" is positive, it dequeues one drop, decrements the counter and passes the drop
 * to NewFromData. This loop does not advance while the game is paused. CheckList fires
 * "FSMStopFreeGames" when the number of free balls in flight falls to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Fsm.Event_Manager;
using org.ElvoMex.Core.Path;
using UniRx;
using UnityEngine;

namespace SolreTec.Plinko {
    public class FreegameController : Binder {
        public Queue<DropData> FreeDropQueue {
            set => Model.Set("FreeGamesQueue", value);
            // When nothing is stored, the getter returns an empty queue.
            get => Model.Get<Queue<DropData>>("FreeGamesQueue", new Queue<DropData>());
        }

        public GameLogic Logic => Model.Get<GameLogic>("GameLogicInstance", null);

        private int lastCount;

        protected override void BindOnStart() {
            AutoBind<List<PlinkoBall>>("OnDroppedBallsListChanged", CheckList);
            Path?.StopPath();
            Path = CPath.CreateLoop()
                .Wait(0.6f)
                .Action(DropCheck);
        }

        void CheckList(List<PlinkoBall> list) {
            int count = list.Where(x => x.DropData.FreeBall).Count();
            // The lastCount check makes this fire only when free balls were in flight before, not
            // on every list change without them.
            if (count <= 0 && lastCount > 0) {
                Fsm.Invoke("FSMStopFreeGames");
            }
            lastCount = count;
        }

        void DropCheck() {
            if (Model.GetInt("FreeGamesDisplay") > 0) {
                // Relies on the counter never exceeding the queue length, since Dequeue on an
                // empty queue throws.
                var nextData = FreeDropQueue.Dequeue();
                Model.Dec("FreeGamesDisplay", 1);
                Logic.NewFromData(nextData);
            }
        }

        protected override void Update() {
            if (Model.GetBool("IsGamePaused")) return;
            UpdatePaths(Time.deltaTime);
        }
    }
}
