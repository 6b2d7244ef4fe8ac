/*
 * Asks the server to take the player's current bet and applies the result. The request uses the
 * bet and state ids from the "P{PlayerIndex}State" entry, such as "P1State", and the player index
 * as place id. The response is handled on the main thread: it updates the balance and "WinAmount",
 * then changes to "Take". Request errors go to OnServerRequestError.
 */
using System;
using log4net.Core;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FSM.Fsm;
using SmartFormat;
using SolreTec.MiniAppsCommon.Client;
using ZalmeNo.Internal.Proto.CubeGames;
using UniRx;

namespace SolreTec.Tower.States {
    public class TakeAwaitState : FSMScopeState {
        public override string StateName => "TakeAwait";

        public TakeAwaitState(int playerIndex, IBinderScope scope) : base(playerIndex, scope) {
            AddEnter(Enter);
        }

        PTowerState State => Settings.Model.Get($"P{PlayerIndex}State", (PTowerState)null);

        public void Enter() {
            MiniAppsGameClient.Instance.Request(new PTowerGameRequest()
            {
                Take = new PTowerTake()
                {
                    Bet = new PTowerBet()
                    {
                        Id = State.Bet.Id,
                        StateId = State.Id,
                        PlaceId = (uint) PlayerIndex
                    }
                }
            }, null, (uint) PlayerIndex).ObserveOnMainThread().Subscribe(response => {
                PTowerGameResponse towerResponse = response.Tower;
                // Balances is indexed from zero while player indices start at 1.
                ServerToClient.Upd_Balance(response.Balances[PlayerIndex - 1]);
                Model.Set("WinAmount", towerResponse.Take.Bet.Win);
                Parent.Change("Take", false);
            }, OnServerRequestError);
        }

    }
}
