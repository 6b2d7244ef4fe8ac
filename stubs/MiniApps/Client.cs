// Stand-in for the mini-apps client library (SolreTec.MiniAppsCommon.Client) and, behind it, the Tower game server:
// an in-process server that holds each place's balance and open bets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using org.ElvoMex.Core;
using ZalmeNo.Internal.Proto.CubeGames;

namespace SolreTec.MiniAppsCommon.Client {
    public class MiniAppsGameClient {
        public static MiniAppsGameClient Instance { get; } = new MiniAppsGameClient();

        public GameServer Server { get; set; } = new GameServer();

        public IObservable<PGameResponse> Request(PTowerGameRequest request, object context, uint placeId) {
            try {
                return Observable.Return(Server.Answer(request, placeId));
            }
            catch (Exception e) {
                return Observable.Throw<PGameResponse>(e);
            }
        }
    }

    // The game server stand-in; the scene seeds the balances and open bets that earlier requests would have made.
    public class GameServer {
        public Dictionary<uint, ulong> Balances { get; } = new Dictionary<uint, ulong>();
        public List<PTowerBet> OpenBets { get; } = new List<PTowerBet>();

        // A Take pays the bet's win into the place's balance and closes the bet.
        public PGameResponse Answer(PTowerGameRequest request, uint placeId) {
            var asked = request.Take.Bet;
            var bet = OpenBets.Find(b => b.Id == asked.Id && b.StateId == asked.StateId && b.PlaceId == placeId)
                ?? throw new InvalidOperationException($"Place {placeId} holds no open bet {asked.Id} in state {asked.StateId}.");
            OpenBets.Remove(bet);
            Balances[placeId] = Balances.GetValueOrDefault(placeId) + bet.Win;
            return new PGameResponse {
                Tower = new PTowerGameResponse { Take = new PTowerTake { Bet = new PTowerBet { Id = bet.Id, StateId = bet.StateId, PlaceId = placeId, Win = bet.Win } } },
                Balances = Enumerable.Range(1, (int)Balances.Keys.Max()).Select(p => new PBalance { PlaceId = (uint)p, Amount = Balances.GetValueOrDefault((uint)p) }).ToList()
            };
        }
    }

    public static class ServerToClient {
        public static void Upd_Balance(PBalance balance) {
            Settings.Model.Set($"P{balance.PlaceId}Balance", balance.Amount);
        }
    }
}
