using System.Collections.Generic;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FSM.Fsm;
using org.ElvoMex.Core.FSM.State;
using SolreTec.MiniAppsCommon.Client;
using SolreTec.Tower.States;
using ZalmeNo.Internal.Proto.CubeGames;

namespace Example {
    // The Tower states as the Tower game holds them: player 1's scope, an FSM with TakeAwait, Take and a bare "Ready"
    // state for the rest of the game, and the server stand-in seeded as the game's earlier bet requests would leave it.
    public class TowerScene {
        public const float FrameTime = 1f / 60;

        public readonly BinderScope Scope = new BinderScope();
        public readonly FSM Fsm = new FSM();
        public readonly GameServer Server = new GameServer();
        public readonly List<string> Events = new List<string>();

        public TowerScene(ulong balance, ulong stateId, ulong betId, ulong win) {
            Settings.Model = new DynamicModel();
            MiniAppsGameClient.Instance.Server = Server;
            Server.Balances[1] = balance;
            Server.OpenBets.Add(new PTowerBet { Id = betId, StateId = stateId, PlaceId = 1, Win = win });
            Settings.Model.Set("P1Balance", balance);
            Settings.Model.Set("P1State", new PTowerState { Id = stateId, Bet = new PTowerBet { Id = betId } });
            Fsm.Add(new TakeAwaitState(1, Scope));
            Fsm.Add(new TakeState(1, Scope));
            Fsm.Add(new FSMState("Ready"));
            foreach (var name in new[] { "TakeMoney", "UI_HideAllTooltips" }) {
                Scope.Model.EventManager.Bind(name, () => Events.Add(name));
            }
        }

        // Runs the FSM's frames, noting each state it changes to.
        public void Run(float seconds) {
            for (float t = 0; t < seconds; t += FrameTime) {
                var state = Fsm.Current;
                int count = Events.Count;
                Fsm.Update(FrameTime);
                if (Fsm.Current != state) {
                    Events.Insert(count, $"state {Fsm.Current.StateName} at {t:F2} s");
                }
            }
        }
    }
}
