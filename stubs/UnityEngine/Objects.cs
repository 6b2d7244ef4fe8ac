// Stand-in for the Unity engine (UnityEngine): objects, components, behaviours and the host's frame loop.
// Only what the game's scripts and the example's host part call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public virtual string name { get; set; }

        // A copy of the original's GameObject and its children; public fields are copied, references into the
        // original's hierarchy point at the copy's; non-public fields keep their initial values.
        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            var map = new Dictionary<Object, Object>();
            var copy = Copy(original as GameObject ?? ((Component)(Object)original).gameObject, parent, map);
            copy.name += "(Clone)";
            foreach (var (from, to) in map) {
                if (from is Component) {
                    foreach (var field in from.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
                        var value = field.GetValue(from);
                        field.SetValue(to, value is Object o && map.TryGetValue(o, out var mapped) ? mapped : value);
                    }
                }
            }
            return (T)map[original];
        }

        static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map) {
            var copy = new GameObject(source.name);
            map[source] = copy;
            copy.SetActive(source.activeSelf);
            foreach (var component in source.components) {
                map[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType()));
            }
            copy.transform.local = source.transform.local;
            copy.transform.rotation = source.transform.rotation;
            copy.transform.SetParent(parent, false);
            foreach (var child in source.transform.children) {
                Copy(child.gameObject, copy.transform, map);
            }
            return copy;
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name) {
            this.name = name;
            Attach(new Transform());
            EngineHost.objects.Add(this);
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag, unlike Unity, which also calls OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) {
            activeSelf = value;
        }

        /// <summary>
        /// Awake waits for the next RunFrame here, unlike Unity, which calls Awake inside
        /// AddComponent on an active object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new() {
            return (T)Attach(new T());
        }

        public T GetComponent<T>() {
            return components.OfType<T>().FirstOrDefault();
        }

        // Calls the method on every behaviour of this object, as Unity's SendMessage does.
        internal void SendMessage(string methodName) {
            // A behaviour without the method is skipped silently, unlike Unity, whose default
            // SendMessage logs an error when no component has the method.
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray()) {
                EngineHost.Call(behaviour, methodName);
            }
        }

        internal Component Attach(Component component) {
            component.gameObject = this;
            if (component is Transform replacement) {
                if (transform != null) {
                    components.Remove(transform);
                    replacement.SetParent(transform.parent, false);
                    foreach (var child in transform.children.ToArray()) {
                        child.SetParent(replacement, false);
                    }
                    transform.SetParent(null, false);
                }
                transform = replacement;
            }
            components.Add(component);
            return component;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour {
        internal bool awoken, started;

        /// <summary>
        /// The yielded value is ignored, so every yield waits exactly one frame, and the routine
        /// keeps running when its object is deactivated. In Unity a WaitForSeconds waits that long
        /// and deactivation stops the coroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) {
            if (routine.MoveNext()) {
                EngineHost.coroutines.Add(routine);
            }
        }

        public void StopCoroutine(IEnumerator routine) {
            EngineHost.coroutines.Remove(routine);
        }

        public void Invoke(string methodName, float time) {
            EngineHost.timers.Add((this, methodName, EngineHost.now + time));
        }

        public void CancelInvoke(string methodName) {
            EngineHost.timers.RemoveAll(t => t.owner == this && t.method == methodName);
        }

        public static void print(object message) {
            Debug.Log(message);
        }
    }

    // The host's part of the engine: the world of objects and the frame loop that drives their behaviours.
    public static class EngineHost {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<IEnumerator> coroutines = new List<IEnumerator>();
        internal static readonly List<(MonoBehaviour owner, string method, float due)> timers = new List<(MonoBehaviour, string, float)>();
        internal static float now;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // Starts from an empty world: no objects, coroutines or timers left from an earlier scene.
        public static void Clear() {
            objects.Clear();
            coroutines.Clear();
            timers.Clear();
            now = 0;
        }

        // One frame: Awake, then Start, once each, then Update, on behaviours active in hierarchy; then coroutines and Invoke timers.
        public static void RunFrame(float deltaTime) {
            Time.deltaTime = deltaTime;
            now += deltaTime;
            var live = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (var behaviour in live.Where(b => !b.awoken)) {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
            foreach (var behaviour in live.Where(b => !b.started)) {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in live.Where(b => b.gameObject.activeInHierarchy)) {
                Call(behaviour, "Update");
            }
            foreach (var routine in coroutines.ToArray()) {
                if (!routine.MoveNext()) {
                    coroutines.Remove(routine);
                }
            }
            foreach (var timer in timers.Where(t => t.due <= now).ToArray()) {
                timers.Remove(timer);
                Call(timer.owner, timer.method);
            }
        }

        // Calls the method that the behaviour's class declares under that name, private and protected too.
        internal static void Call(MonoBehaviour behaviour, string name) {
            var type = behaviour.GetType();
            if (!methods.TryGetValue((type, name), out var method)) {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType) {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, name)] = method;
            }
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}
