/*
 * Runs one of two console demos, chosen by the first argument. The Plinko demo builds a
 * PlinkoScene and feeds it gate multipliers, drop data and model flags. It steps frames with Run
 * and RunUntil, then prints what the gates, model keys and recorded events show. The Tower demo
 * drives a TowerScene's FSM into TakeAwait twice and prints balance and state. The sections share
 * one scene and run in order: the gates set at the start serve every later drop, and PrintEvents
 * clears the event list so each section prints only its own events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using SolreTec.Plinko;

namespace Example {
    // The start: `plinko` or `tower`. Hands data in as the rest of the game would and prints what comes back.
    public static class Program {
        public static int Main(string[] args) {
            // No argument gives null from FirstOrDefault, which falls to the usage line and exit
            // code 1; any arguments after the first are ignored.
            switch (args.FirstOrDefault()) {
                case "plinko":
                    Plinko();
                    return 0;
                case "tower":
                    Tower();
                    return 0;
                default:
                    Console.WriteLine("usage: dotnet run --project example -- plinko|tower");
                    return 1;
            }
        }

        static void Plinko() {
            var scene = new PlinkoScene();
            var model = scene.Model;

            Console.WriteLine("== Gates show received multipliers");
            // Multipliers are hundredths, so 500 is shown as 5.00x. The leading 0 is not counted
            // as a gate. The first list carries two values for seven gates, which gives the
            // mismatch log the tests check. The second list carries seven values, one per gate.
            scene.Logic.ReceiveNewKFs(new List<int> { 0, 300, 120 });
            scene.Logic.ReceiveNewKFs(new List<int> { 0, 2000, 500, 150, 30, 120, 400, 1500 });
            model.EventManager.Invoke("RedrawGates");
            // Gate texts are read only after the redraw event and half a second of frames, the
            // same sequence the tests' Board uses.
            scene.Run(0.5f);
            Console.WriteLine($"gates: {scene.GateTexts(scene.Logic.Gates)}; bonus gates: {scene.GateTexts(scene.Logic.BonusGates)}");

            Console.WriteLine("== Win balls");
            // The first ball is placed by multiplier alone, so 500 lands in the gate showing
            // 5.00x. The second names gate 6 directly. The third asks for 777, which no gate
            // holds; the tests show this logs "NO GATE" and still ends in a gate that then
            // displays 7.77x.
            Win(scene, "by KF 5.00x", new DropData { State = DropData.BallTypes.Win, TargetKF = 500, WinAmount = 500 });
            Win(scene, "by gate 6 (15.00x)", new DropData { State = DropData.BallTypes.Win, TargetGateID = 6, TargetKF = 1500, WinAmount = 1500 });
            Win(scene, "by KF 7.77x, which no gate holds", new DropData { State = DropData.BallTypes.Win, TargetKF = 777, WinAmount = 777 });

            Console.WriteLine("== Lose ball");
            var lost = scene.Drop(new DropData { State = DropData.BallTypes.Lose }, "BetLose");
            Console.WriteLine($"path: {PathText(lost)}");
            // Only the side the ball left from gets a hint, so each pool is checked for a child
            // before GetChild(0) is called.
            scene.RunUntil(() => !lost.gameObject.activeSelf);
            foreach (var (side, pool) in new[] { ("left", scene.LeftHints), ("right", scene.RightHints) }) {
                if (pool.transform.childCount > 0) {
                    var hint = pool.transform.GetChild(0);
                    Console.WriteLine($"out hint on the {side} played at y {hint.position.y:F0}; shown now: {hint.gameObject.activeSelf}");
                }
            }
            PrintEvents(scene);

            Console.WriteLine("== Bonus ball and the wheel");
            var bonus = scene.Drop(new DropData { State = DropData.BallTypes.Bonus, BonusInfo = new BonusData { EventName = "f10", FreeDrops = 10 } }, "BetWin");
            var bonusGate = bonus.path[^1].Gate;
            // The wheel pauses the game when it opens, so waiting for IsGamePaused waits for the
            // bonus landing to reach the wheel.
            scene.RunUntil(() => scene.Model.GetBool("IsGamePaused"));
            Console.WriteLine($"landed in bonus gate {Array.IndexOf(scene.Logic.BonusGates, bonusGate)}; PlinkoWheelBonusData: {model.Get<BonusData>("PlinkoWheelBonusData").EventName}; wheel shown: {scene.Wheel.Wheel.activeSelf}, game paused: {model.GetBool("IsGamePaused")}");
            scene.RunUntil(() => scene.Events.Contains("FSMShowWheelReward"));
            int sector = scene.SectorAtArrow();
            // EventToSector maps event names to sectors, so the name is found by matching the
            // value; First throws if no entry maps to the stopped sector.
            Console.WriteLine($"wheel stopped on sector {sector} ({scene.Wheel.EventToSector.First(e => e.Value == sector).Key})");
            scene.RunUntil(() => scene.Events.Contains("FSMHideWheel"));
            Console.WriteLine($"wheel shown: {scene.Wheel.Wheel.activeSelf}, game paused: {model.GetBool("IsGamePaused")}");
            PrintEvents(scene);

            Console.WriteLine("== Free games");
            // This normal ball gets half a second of fall before free games start, so the later
            // check can show that it stood still while free balls dropped.
            var frozen = scene.Drop(new DropData { State = DropData.BallTypes.Win, TargetKF = 30, WinAmount = 30 }, "BetWin");
            scene.Run(0.5f);
            // Each tuple is a gate id and a multiplier. FreeBallNextKF is half the win, so 2500
            // gives 1250.
            var queue = new Queue<DropData>(new[] { (1, 2500ul), (3, 800ul), (5, 600ul) }.Select(g => new DropData {
                State = DropData.BallTypes.Win, FreeBall = true, TargetGateID = g.Item1, TargetKF = g.Item2, WinAmount = g.Item2, FreeBallNextKF = g.Item2 / 2
            }));
            model.Set("FreeGamesQueue", queue);
            model.Set("FreeGamesDisplay", queue.Count);
            model.Set("IsFreeGameMode", true);
            var frozenAt = frozen.transform.position;
            scene.Run(0.5f);
            Console.WriteLine($"free games: {model.GetInt("FreeGamesDisplay")} to drop; gates: {scene.GateTexts(scene.Logic.Gates)}");
            scene.RunUntil(() => scene.Events.Contains("FSMStopFreeGames"));
            // Positions are compared as their ToString text, so only a change visible in that text
            // counts as movement.
            Console.WriteLine($"the normal ball stood still while free balls fell: {frozen.transform.position.ToString() == frozenAt.ToString()}; free games left: {model.GetInt("FreeGamesDisplay")}");
            // Free balls are found among the children of Balls by their DropData flag; each one's
            // landing gate is printed by index and shown text.
            var freeBalls = Enumerable.Range(0, scene.Balls.transform.childCount).Select(i => scene.Balls.transform.GetChild(i).GetComponent<PlinkoBall>()).Where(b => b.DropData.FreeBall);
            Console.WriteLine("free balls landed in gates " + string.Join(", ", freeBalls.Select(b => b.path[^1].Gate).Select(g => $"{Array.IndexOf(scene.Logic.Gates, g)} ({g.WinText.text})")));
            // Once the frozen normal ball also lands, Dropped is empty and the gates are expected
            // to show the received multipliers again.
            scene.RunUntil(() => scene.Dropped.Count == 0);
            Console.WriteLine($"IsFreeGameMode: {model.GetBool("IsFreeGameMode")}; gates restored: {scene.GateTexts(scene.Logic.Gates)}");
            PrintEvents(scene);

            Console.WriteLine("== Leaving to the lobby, pause");
            var ball = scene.Drop(new DropData { State = DropData.BallTypes.Win, TargetKF = 120, WinAmount = 120 }, "BetWin");
            scene.Run(0.5f);
            model.Set("IsGamePaused", true);
            var pausedAt = ball.transform.position;
            scene.Run(1);
            // CanLeaveToLobby is read while the ball is still falling, then compared with its
            // value after landing further down.
            Console.WriteLine($"while a ball falls CanLeaveToLobby: {model.GetBool("CanLeaveToLobby")}; paused a second, it moved: {ball.transform.position.ToString() != pausedAt.ToString()}");
            model.Set("IsGamePaused", false);
            scene.RunUntil(() => scene.Dropped.Count == 0);
            Console.WriteLine($"after it landed CanLeaveToLobby: {model.GetBool("CanLeaveToLobby")}");
        }

        /// <summary>
        /// Drops one winning ball and prints its start nail, gate and path. It waits until the ball
        /// deactivates on landing, then prints the gate text and WinAmount. The closing 2.1 seconds
        /// let WinAmount fall back to 0, as the tests show, before the next call.
        /// </summary>
        static void Win(PlinkoScene scene, string title, DropData data) {
            var ball = scene.Drop(data, "BetWin");
            var gate = ball.path[^1].Gate;
            Console.WriteLine($"-- {title}: start nail {ball.path[0].Nail.name}, gate {Array.IndexOf(scene.Logic.Gates, gate)}");
            Console.WriteLine($"path: {PathText(ball)}");
            Console.WriteLine($"CanLeaveToLobby while it falls: {scene.Model.GetBool("CanLeaveToLobby")}");
            scene.RunUntil(() => !ball.gameObject.activeSelf);
            Console.WriteLine($"landed: gate shows {gate.WinText.text}, WinAmount {scene.Model.Get<ulong>("WinAmount")}, CanLeaveToLobby {scene.Model.GetBool("CanLeaveToLobby")}");
            PrintEvents(scene);
            scene.Run(2.1f);
        }

        /// <summary>
        /// The first entry prints only its coordinates and later entries print direction then
        /// position, giving "(x0,y0) Dir1(x1,y1) Dir2(x2,y2)": Skip(1) drops the first formatted
        /// entry and Prepend puts the bare start back in front.
        /// </summary>
        static string PathText(PlinkoBall ball) => string.Join(" ", ball.path.Select(p => $"{p.Dir}({p.GridPos.x},{p.GridPos.y})").Skip(1).Prepend($"({ball.path[0].GridPos.x},{ball.path[0].GridPos.y})"));

        static void PrintEvents(PlinkoScene scene) {
            Console.WriteLine("events: " + string.Join(", ", scene.Events));
            scene.Events.Clear();
        }

        static void Tower() {
            // The GameServer gets balance 1000 for place 1 and one open bet 42 in state 3 worth
            // 250, so a Take it accepts brings place 1 to 1250.
            var scene = new TowerScene(balance: 1000, stateId: 3, betId: 42, win: 250);
            Console.WriteLine("== Take and the Take state");
            Console.WriteLine($"P1Balance before: {Settings.Model.Get<ulong>("P1Balance")}");
            scene.Fsm.Change("TakeAwait");
            // Four seconds at TowerScene's 1/60 s frame is about 240 FSM updates, with each state
            // change inserted into Events.
            scene.Run(4);
            Console.WriteLine($"P1Balance after: {Settings.Model.Get<ulong>("P1Balance")}; WinAmount: {scene.Scope.Model.Get<ulong>("WinAmount")}; CurrentFloor: {scene.Scope.Model.GetInt("CurrentFloor")}");
            Console.WriteLine("events: " + string.Join(", ", scene.Events));
            Console.WriteLine("== A Take of a bet that the server no longer holds");
            // The first Take removed bet 42 from OpenBets, so Answer throws and Request returns an
            // error observable; the printed state and balance show how the states respond to that
            // failure.
            scene.Fsm.Change("TakeAwait");
            scene.Run(1);
            Console.WriteLine($"state: {scene.Fsm.Current.StateName}; P1Balance: {Settings.Model.Get<ulong>("P1Balance")}");
        }
    }
}
