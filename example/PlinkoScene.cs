/*
 * Builds a complete Plinko board out of engine objects. It makes a triangular grid of nails, one
 * gate per gap under the last row, an aim ball, pools for balls and hints, the game logic and a
 * prize wheel. The nails are then linked to their six neighbours so the game's pathfinding can
 * walk them. It first empties the shared engine host and installs a fresh model and FSM, so
 * nothing carries over from an earlier scene. The constructor ends with one frame so behaviours
 * get their Awake and Start. Drop then feeds a bet in, Run or RunUntil steps frames, and the
 * events the game raises pile up in Events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using org.ElvoMex.Core;
using org.ElvoMex.Core.FSM.Fsm;
using SolreTec.Plinko;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example {
    // The engine's part for the Plinko board: builds the scene the way Unity's scene would hold it, runs the frame
    // loop, and answers the FSM events the way the rest of the game would.
    public class PlinkoScene {
        /// <summary>
        /// Nail rows: row r holds r + 3 nails, so 3 in row 0 up to 10 in row 7, and the Rows + 1 =
        /// 9 gates sit in the 9 gaps under the last row.
        /// </summary>
        public const int Rows = 8;
        public const float FrameTime = 1f / 60;
        /// <summary>
        /// Spacing is the horizontal step between nails and between gates, RowHeight the vertical
        /// step, Top the y of row 0; the last row lands at 240 - 7 * 52 = -124 and the gates at 240
        /// - 8 * 52 = -176.
        /// </summary>
        const float Spacing = 60, RowHeight = 52, Top = 240;

        public readonly NailPathfinder Pathfinder;
        public readonly AimBallController Aim;
        public readonly BallsPool Balls;
        public readonly OutUIPool LeftHints, RightHints;
        public readonly GameLogic Logic;
        public readonly PlinkoWheel Wheel;
        /// <summary>
        /// FSM events are logged by bare name, model events as the name, a space and the argument,
        /// in the order the recording handlers run.
        /// </summary>
        public readonly List<string> Events = new List<string>();

        /// <summary>
        /// Reads Settings.Model each time, so it follows the model the constructor installed.
        /// </summary>
        public DynamicModel Model => Settings.Model;
        /// <summary>
        /// Drop takes the last element of this list, so the bet handler must have appended the new
        /// ball; if the list is empty, Dropped[^1] throws.
        /// </summary>
        public List<PlinkoBall> Dropped => Model.Get("DroppedBallsList", new List<PlinkoBall>());

        public PlinkoScene() {
            // Clearing first keeps objects, coroutines and timers of an earlier scene out of this
            // scene's frames.
            EngineHost.Clear();
            Settings.Model = new DynamicModel();
            Settings.Fsm = new FSM();
            var root = new GameObject("Plinko").transform;

            Pathfinder = Node("NailPathfinder", root).AddComponent<NailPathfinder>();
            var nails = new Dictionary<Vector2Int, Nail>();
            for (int row = 0; row < Rows; row++) {
                for (int x = 0; x < row + 3; x++) {
                    // Centres each row on x = 0: row 0 gives (0 - 1) * 60 = -60, 0 and 60; row 7
                    // gives (x - 4.5) * 60, from -270 to 270.
                    nails[new Vector2Int(x, row)] = NewNail($"Nail {x},{row}", Pathfinder.transform, (x - (row + 2) / 2f) * Spacing, Top - row * RowHeight, new Vector2Int(x, row));
                }
            }

            var coins = Node("Coins", root).AddComponent<ParticleSystem>();
            var slots = new Dictionary<Vector2Int, PlinkoGate>();
            var gates = new List<PlinkoGate>();
            for (int slot = 0; slot <= Rows; slot++) {
                // Gates run from (0 - 4) * 60 = -240 to 240, each at the midpoint of two
                // neighbouring last-row nails, e.g. gate 0 between -270 and -210.
                var gate = Node($"Gate {slot}", root, (slot - Rows / 2f) * Spacing, Top - Rows * RowHeight).AddComponent<PlinkoGate>();
                gate.Anima = gate.gameObject.AddComponent<Animator>();
                // Setting Win on the gate's animator, to any value, sends PlayPS to the gate's
                // behaviours at once.
                gate.Anima.ClipEvents.Add(("Win", null, "PlayPS"));
                gate.GateImage = Child<Image>(gate, "Gate");
                gate.WinLabel = Child<Image>(gate, "Label");
                gate.WinText = Child<TextMeshProUGUI>(gate, "WinText");
                gate.WinEffect1 = Child<Image>(gate, "Effect1");
                gate.WinEffect2 = Child<Image>(gate, "Effect2");
                gate.WinParticles = Child<ParticleSystem>(gate, "WinParticles");
                gate.CoinsPS = coins;
                // Counts distance from the middle gate: 0 for slot 4 and 4 for slots 0 and 8. It
                // indexes the 5 entries of GatesData.StartData.
                gate.GateType = Math.Abs(slot - Rows / 2);
                // Grid x is slot + 1 because last-row nail x reaches (x, 8) bottom-left and (x +
                // 1, 8) bottom-right. Gate 0 thus sits under nails 0 and 1, and (0, 8) and (10, 8)
                // match no gate.
                gate.RelatedNail = NewNail("RelatedNail", gate.transform, gate.transform.position.x, gate.transform.position.y, new Vector2Int(slot + 1, Rows));
                // Without neighbours, a path that reaches a gate's nail ends there.
                gate.RelatedNail.Near = new PathItem[0];
                slots[gate.RelatedNail.Position] = gate;
                gates.Add(gate);
            }

            foreach (var nail in nails.Values) {
                int x = nail.Position.x, y = nail.Position.y;
                // A row is shifted half a step left of the row above. Nail (x, y) therefore
                // touches (x - 1, y - 1) and (x, y - 1) above, and (x, y + 1) and (x + 1, y + 1)
                // below; e.g. (1, 1) at -30 touches (0, 0) at -60 and (1, 0) at 0.
                nail.Near = new[] {
                    Near(PathItem.Dirs.Left, x - 1, y), Near(PathItem.Dirs.Right, x + 1, y),
                    Near(PathItem.Dirs.TopLeft, x - 1, y - 1), Near(PathItem.Dirs.TopRight, x, y - 1),
                    Near(PathItem.Dirs.BottomLeft, x, y + 1), Near(PathItem.Dirs.BottomRight, x + 1, y + 1),
                };
            }

            // Resolves a grid cell to a nail (Type left at CanMove, the enum's first value), a
            // gate (Win), or an empty cell. An empty cell is Out when it lies in the gate row and
            // CantMove elsewhere. Example: (0, 3) Left gives (-1, 3), CantMove; (0, 7) BottomLeft
            // gives (0, 8), Out.
            PathItem Near(PathItem.Dirs dir, int x, int y) {
                var pos = new Vector2Int(x, y);
                if (nails.TryGetValue(pos, out var nail)) {
                    return new PathItem { Dir = dir, Nail = nail, GridPos = pos };
                }
                if (slots.TryGetValue(pos, out var gate)) {
                    return new PathItem { Dir = dir, Type = PathItem.Types.Win, Nail = gate.RelatedNail, GridPos = pos, Gate = gate };
                }
                return new PathItem { Dir = dir, Type = y == Rows ? PathItem.Types.Out : PathItem.Types.CantMove, GridPos = pos };
            }

            // One blank entry per GateType value 0 to 4.
            Node("GatesData", root).AddComponent<GatesData>().StartData = Enumerable.Range(0, Rows / 2 + 1).Select(i => new GatesData.Data {
                GateSprite = new Sprite(), LabelSprite = new Sprite(), LabelMaterial = new Material(), WinEffect1 = new Sprite(), WinEffect2 = new Sprite()
            }).ToArray();

            // Sits one step above row 0 at y = 300 and is made a RectTransform for sizeDelta. The
            // width of 3 * 60 = 180 spans x from -90 to 90, over the three row-0 nails at -60, 0
            // and 60.
            var aim = Node("AimBall", root, 0, Top + Spacing, true);
            ((RectTransform)aim.transform).sizeDelta = new Vector2(3 * Spacing, 0);
            Aim = aim.AddComponent<AimBallController>();
            Aim.BallObj = Node("Ball", aim.transform, 0, Top + Spacing).transform;
            Aim.Alpha = Aim.BallObj.gameObject.AddComponent<CanvasGroup>();
            // The balls start from the three row-0 nails.
            Aim.StartNails = Enumerable.Range(0, 3).Select(x => nails[new Vector2Int(x, 0)]).ToArray();

            Balls = Node("BallsPool", root).AddComponent<BallsPool>();
            // The ball prefab stays inactive and parentless, so frames skip it; the pool's copies
            // are what get activated.
            Balls.Prefab = NewBall();
            var outUI = Node("OutUI", root).AddComponent<OutUIHandler>();
            // Hint pools sit at x = -480 and 480, outside the board's widest row at ±270.
            outUI.LeftPool = LeftHints = NewHintPool("LeftHints", root, -Rows * Spacing);
            outUI.RightPool = RightHints = NewHintPool("RightHints", root, Rows * Spacing);

            Logic = Node("GameLogic", root).AddComponent<GameLogic>();
            Logic.BallsParent = Balls.transform;
            Logic.Pathfinder = Pathfinder;
            Logic.BallPool = Balls;
            Logic.AimBall = Aim;
            // The two outer gates (slots 0 and 8) are the bonus gates; GetRange(1, 7) gives the
            // seven between them as ordinary gates.
            Logic.BonusGates = new[] { gates[0], gates[^1] };
            Logic.Gates = gates.GetRange(1, Rows - 1).ToArray();

            Node("FreeGames", root).AddComponent<FreegameController>();
            var freeGameAnima = Node("FreeGameAnima", root);
            freeGameAnima.AddComponent<FreeGameAnimaBinder>().Anima = freeGameAnima.AddComponent<Animator>();
            Wheel = NewWheel(root);

            // Each listed FSM event is recorded in Events by name.
            foreach (var name in new[] { "FSMHitBonus", "FSMShowWheelReward", "FSMHideWheel", "FSMStopFreeGames" }) {
                Settings.Fsm.EventManager.Bind(name, () => Events.Add(name));
            }
            foreach (var name in new[] { "UI_ShowWinSum", "OutL_UI", "OutR_UI" }) {
                Model.EventManager.Bind<object>(name, arg => Events.Add($"{name} {arg}"));
            }
            // These handlers take the place of the game's other reactions: a bonus hit shows the
            // wheel with the model's bonus data, hiding the wheel unpauses the game, and stopping
            // free games clears the free-game flag.
            Settings.Fsm.EventManager.Bind("FSMHitBonus", () => Model.EventManager.Invoke("ShowPlinkoWheel", Model.Get<BonusData>("PlinkoWheelBonusData")));
            Settings.Fsm.EventManager.Bind("FSMHideWheel", () => Model.Set("IsGamePaused", false));
            Settings.Fsm.EventManager.Bind("FSMStopFreeGames", () => Model.Set("IsFreeGameMode", false));
            // One frame runs Awake and Start on every active behaviour before the first drop.
            EngineHost.RunFrame(FrameTime);
        }

        // Hands the drop data in and invokes the bet's event, as the rest of the game does; gives the ball it dropped.
        public PlinkoBall Drop(DropData data, string betEvent) {
            // The data is set before the event so it is already in the model when the bet event's
            // handlers run.
            Model.Set("PlinkoBallDropData", data);
            Model.EventManager.Invoke(betEvent);
            return Dropped[^1];
        }

        public void Run(float seconds) {
            // Steps whole frames until the elapsed time reaches seconds, about 60 per second
            // (float sums can add one); Run(0) runs none.
            for (float t = 0; t < seconds; t += FrameTime) {
                EngineHost.RunFrame(FrameTime);
            }
        }

        public bool RunUntil(Func<bool> done, float maxSeconds = 30) {
            // done is checked before each frame, so a condition already true runs no frame. The
            // default 30 s is about 1800 frames.
            for (float t = 0; t < maxSeconds && !done(); t += FrameTime) {
                EngineHost.RunFrame(FrameTime);
            }
            // Checked once more, so false means the time ran out before done held.
            return done();
        }

        public string GateTexts(IEnumerable<PlinkoGate> gates) => string.Join(" ", gates.Select(g => g.WinText.text));

        // The sector that faces the arrow, from the wheel's rotation.
        public int SectorAtArrow() {
            // With the wheel centred at (0, 0) and the arrow at (0, -100), this vector is (0,
            // -100).
            var arrow = Wheel.Arrow.position - Wheel.RotateTransform.position;
            // Picks the sector whose tip lies nearest the arrow, the first one on a tie. With no
            // rotation, sector 4 at 180° points to (0, -100) and is chosen.
            return Array.FindIndex(Wheel.WheelSectors, s => Distance(s) == Wheel.WheelSectors.Min(Distance));

            float Distance(WheelSector sector) {
                // Turns a 100-long upward vector by the sector's angle about z, then by the
                // wheel's rotation, giving that sector's tip relative to the centre.
                var p = Wheel.RotateTransform.rotation * (Quaternion.Euler(0, 0, sector.Angle) * new Vector3(0, 100, 0)) - arrow;
                return p.x * p.x + p.y * p.y;
            }
        }

        PlinkoBall NewBall() {
            // Inactive and without a parent, so the frame loop never runs the prefab itself.
            var prefab = Node("Ball", null, 0, 0, true);
            prefab.SetActive(false);
            var ball = prefab.AddComponent<PlinkoBall>();
            ball.Anima = prefab.AddComponent<Animator>();
            // Setting Frozen to false on a ball's animator sends A_SetUnfrozen to the ball at
            // once.
            ball.Anima.ClipEvents.Add(("Frozen", false, "A_SetUnfrozen"));
            ball.BallImage = prefab.AddComponent<Image>();
            ball.BallRotation = Node("Rotation", prefab.transform).transform;
            ball.GoldPS = Child<ParticleSystem>(ball, "GoldPS");
            ball.BallNormal = new Sprite();
            ball.BallGold = new Sprite();
            // All parts share the midpoint ranges; only durations differ: 0.3 s for start and down
            // moves, 0.25 s sideways, 0.45 s for a bounce.
            var part = new PlinkoBall.AnimationPart { Duration = 0.3f, MidpointYMin = 10, MidpointYMax = 25, MidpointX_NormalizedMin = 0.3f, MidpointX_NormalizedMax = 0.6f };
            ball.DownParts = new[] { part };
            ball.SideParts = new[] { part with { Duration = 0.25f } };
            ball.BouncePart = part with { Duration = 0.45f };
            ball.StartPart = part;
            return ball;
        }

        static OutUIPool NewHintPool(string name, Transform root, float x) {
            var pool = Node(name, root, x, 0).AddComponent<OutUIPool>();
            var prefab = Node("OutHint", null);
            prefab.SetActive(false);
            // Setting Play on a hint's animator sends Hide at once, so a shown hint hides again
            // right away.
            prefab.AddComponent<Animator>().ClipEvents.Add(("Play", null, "Hide"));
            pool.Prefab = prefab.AddComponent<OutUIHint>();
            return pool;
        }

        static PlinkoWheel NewWheel(Transform root) {
            var node = Node("PlinkoWheel", root);
            var wheel = node.AddComponent<PlinkoWheel>();
            wheel.Anima = node.AddComponent<Animator>();
            // Setting Out on the wheel's animator sends A_AfterHide to the wheel.
            wheel.Anima.ClipEvents.Add(("Out", null, "A_AfterHide"));
            wheel.Wheel = Node("Wheel", node.transform);
            // The wheel's face starts hidden.
            wheel.Wheel.SetActive(false);
            wheel.RotateTransform = (RectTransform)Node("Rotate", wheel.Wheel.transform, 0, 0, true).transform;
            wheel.WheelSectors = Enumerable.Range(0, 8).Select(i => Child<WheelSector>(wheel.RotateTransform, $"Sector {i}")).ToArray();
            for (int i = 0; i < 8; i++) {
                // Eight sectors 45° apart cover the full turn, sector 0 pointing up.
                wheel.WheelSectors[i].Angle = i * 45;
            }
            // The arrow sits 100 below the centre, matching the 100-long tip vector that
            // SectorAtArrow measures.
            wheel.Arrow = (RectTransform)Node("Arrow", wheel.Wheel.transform, 0, -100, true).transform;
            wheel.SpinPS = Child<ParticleSystem>(wheel, "SpinPS");
            wheel.PS_BGGlow = Child<ParticleSystem>(wheel, "BGGlow");
            wheel.PS_WinCoins = Child<ParticleSystem>(wheel, "WinCoins");
            wheel.PS_WinBalls = Child<ParticleSystem>(wheel, "WinBalls");
            wheel.PS_WinSector = Child<ParticleSystem>(wheel, "WinSector");
            return wheel;
        }

        static Nail NewNail(string name, Transform parent, float x, float y, Vector2Int position) {
            var nail = Node(name, parent, x, y).AddComponent<Nail>();
            // Init gets the grid position before anything else is set on the nail.
            nail.Init(position);
            nail.HitImage = Child<Image>(nail, "Hit");
            return nail;
        }

        static T Child<T>(Component parent, string name) where T : Component, new() {
            // The child starts at its parent's position.
            return Node(name, parent.transform, parent.transform.position.x, parent.transform.position.y).AddComponent<T>();
        }

        /// <summary>
        /// With rect set, the added RectTransform replaces the default Transform. The position is
        /// set after SetParent, so x and y are world coordinates.
        /// </summary>
        static GameObject Node(string name, Transform parent, float x = 0, float y = 0, bool rect = false) {
            var node = new GameObject(name);
            if (rect) {
                node.AddComponent<RectTransform>();
            }
            node.transform.SetParent(parent);
            node.transform.position = new Vector3(x, y, 0);
            return node;
        }
    }
}
