// Stand-in for the org.ElvoMex.Core framework, written from its callers: the state machine and its states.
using System;
using System.Collections.Generic;
using org.ElvoMex.Core.Fsm.Event_Manager;
using org.ElvoMex.Core.FSM.State;

namespace org.ElvoMex.Core.FSM.Fsm {
    public class FSM {
        readonly Dictionary<string, FSMState> states = new Dictionary<string, FSMState>();
        string next;

        public EventManager EventManager { get; } = new EventManager();
        public FSMState Current { get; private set; }

        public void Add(FSMState state) {
            states[state.StateName] = state;
            state.Parent = this;
        }

        // Not immediately: the change happens at the next Update.
        public void Change(string name, bool immediately = true) {
            if (!immediately) {
                next = name;
                return;
            }
            Current = states[name];
            Current.Enter();
        }

        public void Update(float deltaTime) {
            if (next != null) {
                var name = next;
                next = null;
                Change(name);
            }
            Current?.Update(deltaTime);
        }

        public void Invoke(string name, params object[] args) {
            EventManager.Invoke(name, args);
        }
    }
}

namespace org.ElvoMex.Core.FSM.State {
    public class FSMState {
        readonly string name;
        readonly List<Action> enters = new List<Action>();
        readonly List<(Action action, float seconds)> ones = new List<(Action, float)>();
        List<(Action action, float seconds)> pending = new List<(Action, float)>();
        float time;

        public FSMState(string name = null) {
            this.name = name;
        }

        public virtual string StateName => name;
        public Fsm.FSM Parent { get; internal set; }

        public void AddEnter(Action action) {
            enters.Add(action);
        }

        // Once, that long after entering.
        public void AddOne(Action action, float seconds) {
            ones.Add((action, seconds));
        }

        internal void Enter() {
            time = 0;
            pending = new List<(Action, float)>(ones);
            enters.ForEach(enter => enter());
        }

        internal void Update(float deltaTime) {
            time += deltaTime;
            foreach (var one in pending.FindAll(o => o.seconds <= time)) {
                pending.Remove(one);
                one.action();
            }
        }
    }
}
