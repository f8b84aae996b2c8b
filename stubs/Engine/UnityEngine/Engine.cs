// Stand-in only, not a Unity type: the engine's part that a scene file and the player loop do.
// Frame() runs posted async continuations (as Unity's synchronization context does), due
// Invoke calls, then Start once and Update on every active, enabled behaviour.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly ConcurrentQueue<(SendOrPostCallback, object)> Posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
        private static readonly List<(MonoBehaviour target, string method, float time)> Invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly SynchronizationContext Context = new FrameContext();

        /// <summary>A component on a new object, its serialized fields set before it wakes, as a scene file holds it.</summary>
        public static T Place<T>(string name, bool active, params object[] fields) where T : Component, new()
        {
            var go = new GameObject(name, false);
            T component = go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2) Set(component, (string)fields[i], fields[i + 1]);
            go.SetActive(active, false);
            return component;
        }

        /// <summary>Sets a serialized field, as a scene file does before Awake.</summary>
        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo info = t.GetField(field, Members | BindingFlags.DeclaredOnly);
                if (info != null) { info.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            while (Posted.TryDequeue(out var work)) work.Item1(work.Item2);
            foreach (var due in Invokes.FindAll(i => i.time <= Time.unscaledTime))
            {
                Invokes.Remove(due);
                Call(due.target, due.method);
            }
            foreach (GameObject go in GameObject.Live.ToArray())
            {
                foreach (Component c in go.Components.ToArray())
                {
                    if (!(c is Behaviour b) || !b.Awoken || !b.isActiveAndEnabled) continue;
                    if (!b.Started) { b.Started = true; Call(b, "Start"); }
                    Call(b, "Update");
                }
            }
        }

        /// <summary>Unloads everything, as opening an empty scene does: networking stops, every object goes.</summary>
        public static void Reset()
        {
            if (Mirror.NetworkManager.singleton != null) Mirror.NetworkManager.singleton.StopHost();
            foreach (GameObject go in GameObject.Live.ToArray()) Object.Destroy(go);
            Invokes.Clear();
        }

        /// <summary>Runs frames until <paramref name="done"/> holds or the time is up.</summary>
        public static bool RunUntil(Func<bool> done, float seconds = 10f)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                Frame();
                if (done() || DateTime.UtcNow > end) return done();
                Thread.Sleep(5);
            }
        }

        internal static void Schedule(MonoBehaviour target, string method, float time) => Invokes.Add((target, method, time));

        internal static void Wake(Component c)
        {
            if (!c.Awoken)
            {
                c.Awoken = true;
                Call(c, "Awake");
            }
            if (c is Behaviour b && b.enabled) Call(b, "OnEnable");
        }

        internal static void Call(object target, string method)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo info = t.GetMethod(method, Members | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (info == null) continue;
                try { info.Invoke(target, null); }
                catch (TargetInvocationException e) { Debug.LogError($"{t.Name}.{method}: {e.InnerException}"); }
                return;
            }
        }

        private sealed class FrameContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Posted.Enqueue((d, state));
        }
    }
}
