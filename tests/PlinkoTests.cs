/*
 * Runs xUnit tests against PlinkoScene through the same calls the example makes. Most tests start
 * from Board, which gives seven gates with received and drawn multipliers. Each drops balls or
 * raises model flags and events, steps frames, then asserts on landing gates, gate texts, recorded
 * events, the wheel, free games, the lobby flag, pausing and pathfinding. Log captures console
 * output so the text that ReceiveNewKFs and Drop write can be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using SolreTec.Plinko;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PlinkoTests {
    /// <summary>
    /// Kfs and Texts match by position in hundredths: 2000 reads 20.00x and 30 reads 0.30x.
    /// </summary>
    static readonly int[] Kfs = { 2000, 500, 150, 30, 120, 400, 1500 };
    static readonly string Texts = "20.00x 5.00x 1.50x 0.30x 1.20x 4.00x 15.00x";

    // The board with the gates' multipliers received and drawn; the engine's world is shared, so tests run one at a time.
    static PlinkoScene Board() {
        var scene = new PlinkoScene();
        // Prepend(0) adds the leading entry that ReceiveNewKFs does not count as a gate;
        // WrongMultiplierCountLogs shows three entries reported as two.
        scene.Logic.ReceiveNewKFs(Kfs.Prepend(0).ToList());
        scene.Model.EventManager.Invoke("RedrawGates");
        scene.Run(0.5f);
        return scene;
    }

    /// <summary>
    /// A gate of -1 leaves the choice to the multiplier; WinAmount always equals the multiplier
    /// here.
    /// </summary>
    static DropData Win(ulong kf, int gate = -1) => new DropData { State = DropData.BallTypes.Win, TargetKF = kf, TargetGateID = gate, WinAmount = kf };

    /// <summary>
    /// The StringWriter replaces Console.Out only while the action runs. The finally block restores
    /// the console even when the action throws, and the captured text is returned.
    /// </summary>
    internal static string Log(Action action) {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try {
            action();
        }
        finally {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    [Fact]
    public void GatesShowReceivedMultipliers() {
        var scene = Board();
        Assert.Equal(Texts, scene.GateTexts(scene.Logic.Gates));

        // A symmetric board holds a multiplier in two gates.
        scene.Logic.ReceiveNewKFs(new List<int> { 0, 2000, 500, 150, 30, 150, 500, 2000 });
        scene.Model.EventManager.Invoke("RedrawGates");
        scene.Run(0.5f);
        Assert.Equal("20.00x 5.00x 1.50x 0.30x 1.50x 5.00x 20.00x", scene.GateTexts(scene.Logic.Gates));
        // 500 sits in gates 1 and 5 of the symmetric board, so the assertion checks only the
        // landing gate's TrueKF; either gate passes.
        Assert.Equal(500ul, scene.Drop(Win(500), "BetWin").path[^1].Gate.TrueKF);
    }

    [Fact]
    public void WinBallLandsInTheGateOfItsMultiplierOrId() {
        var scene = Board();
        var ball = scene.Drop(Win(400), "BetWin");
        var gate = scene.Logic.Gates[5];
        Assert.Same(gate, ball.path[^1].Gate);
        Assert.Contains(ball.path[0].Nail, scene.Aim.StartNails);
        Assert.True(scene.RunUntil(() => !ball.gameObject.activeSelf));
        Assert.Equal("4.00x", gate.WinText.text);
        Assert.True(gate.WinParticles.isPlaying);
        Assert.Equal(400ul, scene.Model.Get<ulong>("WinAmount"));
        // After landing, exactly one event is expected, carrying the win sum.
        Assert.Equal(new[] { "UI_ShowWinSum 400" }, scene.Events);
        scene.Run(2.1f);
        // After 2.1 more seconds WinAmount is back to 0.
        Assert.Equal(0ul, scene.Model.Get<ulong>("WinAmount"));

        // Gate 2 received 150, yet a ball sent there with 2500 lands in it and the gate then shows
        // 25.00x: a named gate takes priority over the received multipliers.
        ball = scene.Drop(Win(2500, 2), "BetWin");
        Assert.Same(scene.Logic.Gates[2], ball.path[^1].Gate);
        Assert.True(scene.RunUntil(() => !ball.gameObject.activeSelf));
        Assert.Equal("25.00x", scene.Logic.Gates[2].WinText.text);
    }

    [Fact]
    public void UnknownMultiplierForcesAGateAndLogs() {
        var scene = Board();
        PlinkoBall ball = null;
        Assert.Contains("NO GATE with target kf (7.77)", Log(() => ball = scene.Drop(Win(777), "BetWin")));
        // 777 matches none of Kfs. The log shows it with two decimals as 7.77, and one of the
        // regular Gates is given DisplayKF 777.
        Assert.Equal(777ul, ball.path[^1].Gate.DisplayKF);
        Assert.Contains(ball.path[^1].Gate, scene.Logic.Gates);
    }

    [Fact]
    public void WrongMultiplierCountLogs() {
        var scene = new PlinkoScene();
        Assert.Contains("Amount of input KFs (2) not equal to amount of gates (7)", Log(() => scene.Logic.ReceiveNewKFs(new List<int> { 0, 300, 120 })));
        // The entries after the leading 0 are still written in order despite the log, so 120
        // reaches gate 1.
        Assert.Equal(120ul, scene.Logic.Gates[1].TrueKF);
    }

    [Fact]
    public void LoseBallLeavesAtAnEdgeWithItsHint() {
        var scene = Board();
        var ball = scene.Drop(new DropData { State = DropData.BallTypes.Lose }, "BetLose");
        var last = ball.path[^1].Nail;
        // Single requires the last nail to have exactly one Out neighbour; its direction tells
        // which side the ball left from.
        var outDir = last.Near.Single(n => n.Type == PathItem.Types.Out).Dir;
        Assert.Equal(PlinkoScene.Rows - 1, last.Position.y);
        Assert.True(scene.RunUntil(() => !ball.gameObject.activeSelf));
        var left = outDir == PathItem.Dirs.BottomLeft;
        Assert.StartsWith(left ? "OutL_UI" : "OutR_UI", Assert.Single(scene.Events));
        var hint = (left ? scene.LeftHints : scene.RightHints).transform.GetChild(0);
        // The hint's Animator got Play, while the hint object itself is inactive again by the time
        // the ball is gone.
        Assert.True(hint.GetComponent<UnityEngine.Animator>().GetBool("Play"));
        Assert.False(hint.gameObject.activeSelf);
        Assert.Equal(0, (left ? scene.RightHints : scene.LeftHints).transform.childCount);
    }

    [Fact]
    public void BonusBallHitsABonusGate() {
        var scene = Board();
        var bonus = new BonusData { EventName = "b20" };
        var ball = scene.Drop(new DropData { State = DropData.BallTypes.Bonus, BonusInfo = bonus }, "BetWin");
        Assert.Contains(ball.path[^1].Gate, scene.Logic.BonusGates);
        Assert.True(scene.RunUntil(() => scene.Events.Contains("FSMHitBonus")));
        // Same checks identity: the wheel keeps the very BonusData object the ball carried.
        Assert.Same(bonus, scene.Model.Get<BonusData>("PlinkoWheelBonusData"));
    }

    [Fact]
    public void WheelSpinsToTheEventsSectorThenHides() {
        var scene = Board();
        scene.Model.EventManager.Invoke("ShowPlinkoWheel", new BonusData { EventName = "f15" });
        Assert.True(scene.Model.GetBool("IsGamePaused"));
        Assert.True(scene.Wheel.Wheel.activeSelf);
        Assert.True(scene.RunUntil(() => scene.Events.Contains("FSMShowWheelReward")));
        // Event f15 is expected to stop the wheel at sector 4.
        Assert.Equal(4, scene.SectorAtArrow());
        Assert.True(scene.Wheel.PS_WinBalls.isPlaying);
        Assert.True(scene.RunUntil(() => scene.Events.Contains("FSMHideWheel")));
        // Exactly these two wheel events are expected, in this order, and nothing else.
        Assert.Equal(new[] { "FSMShowWheelReward", "FSMHideWheel" }, scene.Events);
        Assert.False(scene.Wheel.Wheel.activeSelf);
        Assert.False(scene.Model.GetBool("IsGamePaused"));
    }

    [Fact]
    public void FreeGamesDropFreeBallsWhileOthersWait() {
        var scene = Board();
        var waiting = scene.Drop(Win(30), "BetWin");
        scene.Run(0.3f);
        var free = new[] { (1, 2500ul), (3, 800ul), (5, 600ul) }.Select(g => new DropData { State = DropData.BallTypes.Win, FreeBall = true, TargetGateID = g.Item1, TargetKF = g.Item2, FreeBallNextKF = 100 });
        scene.Model.Set("FreeGamesQueue", new Queue<DropData>(free));
        scene.Model.Set("FreeGamesDisplay", 3);
        scene.Model.Set("IsFreeGameMode", true);
        var waitingAt = waiting.transform.position.ToString();
        var drops = new List<int>();
        int frame = 0;
        // Binding after FreeGamesDisplay is set to 3 keeps that set out of the count. Each later
        // change records the current frame, which RunUntil's predicate advances one check at a
        // time.
        scene.Model.EventManager.Bind<int>("OnFreeGamesDisplayChanged", n => drops.Add(frame));
        scene.Run(0.4f);
        // Gates 1, 3 and 5 show the free balls' 25.00x, 8.00x and 6.00x while the others keep
        // their received values.
        Assert.Equal("20.00x 25.00x 1.50x 8.00x 1.20x 6.00x 15.00x", scene.GateTexts(scene.Logic.Gates));
        Assert.True(scene.RunUntil(() => {
            frame++;
            return scene.Events.Contains("FSMStopFreeGames");
        }));
        Assert.Equal(waitingAt, waiting.transform.position.ToString());
        Assert.Equal(3, drops.Count);
        // Consecutive free drops must be 35 to 37 predicate checks apart.
        Assert.All(drops.Zip(drops.Skip(1), (a, b) => b - a), gap => Assert.InRange(gap, 35, 37));
        // By the stop event, only the waiting normal ball is still listed as dropped.
        Assert.Equal(new[] { waiting }, scene.Dropped);
        Assert.True(scene.RunUntil(() => scene.Dropped.Count == 0));
        // After the normal ball lands, every gate shows its received multiplier again.
        Assert.Equal(Texts, scene.GateTexts(scene.Logic.Gates));
    }

    [Fact]
    public void LobbyIsOpenOnlyWithNoBallFalling() {
        var scene = Board();
        var ball = scene.Drop(Win(150), "BetWin");
        // The flag is read immediately after Drop, before any frame runs.
        Assert.False(scene.Model.GetBool("CanLeaveToLobby"));
        Assert.True(scene.RunUntil(() => !ball.gameObject.activeSelf));
        Assert.True(scene.Model.GetBool("CanLeaveToLobby"));
    }

    [Fact]
    public void PausedBoardMovesNoBallAimOrFreeDrop() {
        var scene = Board();
        var ball = scene.Drop(Win(150), "BetWin");
        scene.Run(0.3f);
        scene.Model.Set("FreeGamesQueue", new Queue<DropData>(new[] { Win(500, 1) }));
        scene.Model.Set("FreeGamesDisplay", 1);
        scene.Model.Set("IsGamePaused", true);
        var at = (ball.transform.position.ToString(), scene.Aim.BallObj.position.ToString());
        scene.Run(1);
        // After a paused second, neither the falling ball nor the aim ball has moved, and the
        // queued free drop has not been taken, since the display still reads 1.
        Assert.Equal(at, (ball.transform.position.ToString(), scene.Aim.BallObj.position.ToString()));
        Assert.Equal(1, scene.Model.GetInt("FreeGamesDisplay"));
        scene.Model.Set("IsGamePaused", false);
        // Unpausing lets the ball and the free drop finish, after which Dropped is empty.
        Assert.True(scene.RunUntil(() => scene.Dropped.Count == 0));
    }

    [Fact]
    public void PathFinderTakesOnlyLegalMovesToTheTarget() {
        var scene = Board();
        var targets = scene.Logic.Gates.Concat(scene.Logic.BonusGates).Select(g => g.RelatedNail).ToList();
        var dictionary = scene.Model.Get<Dictionary<UnityEngine.Vector2Int, Nail>>("NailDictionary");
        // Targets are every gate's related nail plus the last-row nail at x 0.
        targets.Add(dictionary[new UnityEngine.Vector2Int(0, PlinkoScene.Rows - 1)]);
        foreach (var start in scene.Aim.StartNails) {
            foreach (var target in targets) {
                var path = scene.Pathfinder.FindPath(start, target);
                Assert.Same(start, path[0].Nail);
                Assert.Same(target, path[^1].Nail);
                for (int i = 1; i < path.Length; i++) {
                    Assert.Contains(path[i], path[i - 1].Nail.Near);
                    Assert.DoesNotContain(path[i].Dir, new[] { PathItem.Dirs.TopLeft, PathItem.Dirs.TopRight });
                    // Every step must be a neighbour of the previous nail and never go upward.
                    // Each step is CanMove, except that the final step may be Win.
                    Assert.True(path[i].Type == PathItem.Types.CanMove || (i == path.Length - 1 && path[i].Type == PathItem.Types.Win));
                }
            }
        }
    }
}
