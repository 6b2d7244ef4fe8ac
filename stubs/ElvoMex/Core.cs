// Stand-in for the org.ElvoMex.Core framework, written from its callers: the model, binders, scopes and the log.
using System;
using System.Collections.Generic;
using org.ElvoMex.Core.Fsm.Event_Manager;
using org.ElvoMex.Core.Path;
using UnityEngine;

namespace org.ElvoMex.Core {
    public static class Settings {
        public static DynamicModel Model = new DynamicModel();
        public static FSM.Fsm.FSM Fsm = new FSM.Fsm.FSM();
    }

    public class DynamicModel {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public EventManager EventManager { get; } = new EventManager();

        // The stored value; where the key is absent, stores the default and returns it.
        public T Get<T>(string key, T defaultValue) {
            if (values.TryGetValue(key, out var value)) {
                return (T)value;
            }
            values[key] = defaultValue;
            return defaultValue;
        }

        public T Get<T>(string key) {
            return values.TryGetValue(key, out var value) ? (T)value : default;
        }

        public bool GetBool(string key) => Get<bool>(key);

        public int GetInt(string key) => Get<int>(key);

        // Stores the value and, when it differs, invokes On{key}Changed with it.
        public void Set(string key, object value) {
            if (values.TryGetValue(key, out var old) && Equals(old, value)) {
                return;
            }
            values[key] = value;
            Refresh(key);
        }

        public void Refresh(string key) {
            EventManager.Invoke($"On{key}Changed", Get<object>(key));
        }

        public void Dec(string key, int amount) {
            Set(key, GetInt(key) - amount);
        }
    }

    public interface IBinderScope {
        DynamicModel Model { get; }
    }

    // A scope with its own model: the per-player model that the Tower states call Model.
    public class BinderScope : IBinderScope {
        public DynamicModel Model { get; } = new DynamicModel();
    }

    public class Binder : MonoBehaviour {
        readonly List<CPath> paths = new List<CPath>();
        readonly List<Action> updates = new List<Action>();

        public DynamicModel Model => Settings.Model;
        public FSM.Fsm.FSM Fsm => Settings.Fsm;
        public CPath Path { get; set; }

        // Another path that UpdatePaths updates.
        public CPath CreateNewPath() {
            var path = CPath.Create();
            paths.Add(path);
            return path;
        }

        public void UpdatePaths(float deltaTime) {
            Path?.Update(deltaTime);
            paths.RemoveAll(p => p.Finished);
            foreach (var path in paths.ToArray()) {
                path.Update(deltaTime);
            }
        }

        public void AddUpdate(Action update) {
            updates.Add(update);
        }

        // Handlers stay bound while the object is inactive.
        public void AutoBind(string name, Action handler) {
            Model.EventManager.Bind(name, handler);
        }

        public void AutoBind<T>(string name, Action<T> handler) {
            Model.EventManager.Bind(name, handler);
        }

        protected virtual void Awake() { }

        protected virtual void Start() {
            BindOnStart();
        }

        protected virtual void Update() {
            UpdatePaths(Time.deltaTime);
            foreach (var update in updates.ToArray()) {
                update();
            }
        }

        protected virtual void BindOnStart() { }
    }

    public static class Log {
        public static void Info(string message) => Console.WriteLine(message);

        public static void Error(string message) => Console.WriteLine("ERROR: " + message);
    }
}

namespace org.ElvoMex.Core.Fsm.Event_Manager {
    public class EventManager {
        readonly Dictionary<string, List<Action<object[]>>> handlers = new Dictionary<string, List<Action<object[]>>>();

        public void Bind(string name, Action handler) => Add(name, args => handler());

        // A handler with a parameter gets the first argument.
        public void Bind<T>(string name, Action<T> handler) => Add(name, args => handler(args.Length > 0 ? (T)args[0] : default));

        public void Invoke(string name, params object[] args) {
            if (handlers.TryGetValue(name, out var list)) {
                foreach (var handler in list.ToArray()) {
                    handler(args);
                }
            }
        }

        void Add(string name, Action<object[]> handler) {
            if (!handlers.TryGetValue(name, out var list)) {
                handlers[name] = list = new List<Action<object[]>>();
            }
            list.Add(handler);
        }
    }
}
