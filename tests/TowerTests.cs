/*
 * Runs a TowerScene's state machine from TakeAwait. One test expects a take to credit the win and
 * reach Ready; the other expects a mismatched bet id to log an error and change nothing.
 */
using Example;
using org.ElvoMex.Core;
using Xunit;

public class TowerTests {
    [Fact]
    public void TakePaysTheBetThenGoesToReady() {
        var scene = new TowerScene(balance: 1000, stateId: 3, betId: 42, win: 250);
        scene.Fsm.Change("TakeAwait");
        // After three time units the machine must already sit in Take; the extra half unit lets
        // the payout finish.
        scene.Run(3);
        Assert.Equal("Take", scene.Fsm.Current.StateName);
        scene.Run(0.5f);
        // 1000 starting balance plus the 250 win gives 1250.
        Assert.Equal(1250ul, Settings.Model.Get<ulong>("P1Balance"));
        Assert.Equal(250ul, scene.Scope.Model.Get<ulong>("WinAmount"));
        Assert.Equal(-1, scene.Scope.Model.GetInt("CurrentFloor"));
        Assert.Equal("Ready", scene.Fsm.Current.StateName);
        // Splitting at " at " drops each event's suffix so only names are compared.
        Assert.Equal(new[] { "state Take", "TakeMoney", "UI_HideAllTooltips", "state Ready" }, scene.Events.ConvertAll(e => e.Split(" at ")[0]));
        Assert.Empty(scene.Server.OpenBets);
    }

    [Fact]
    public void TakeOfABetTheServerDoesNotHoldReportsTheError() {
        var scene = new TowerScene(balance: 1000, stateId: 3, betId: 42, win: 250);
        // Stores bet id 7 while the server holds bet 42, so the take request fails.
        Settings.Model.Set("P1State", new ZalmeNo.Internal.Proto.CubeGames.PTowerState { Id = 3, Bet = new() { Id = 7 } });
        var log = PlinkoTests.Log(() => {
            scene.Fsm.Change("TakeAwait");
            scene.Run(1);
        });
        Assert.Contains("ERROR: TakeAwait (player 1): server request failed: Place 1 holds no open bet 7", log);
        Assert.Equal("TakeAwait", scene.Fsm.Current.StateName);
        Assert.Equal(1000ul, Settings.Model.Get<ulong>("P1Balance"));
    }
}
