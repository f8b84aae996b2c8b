// Stand-in for UnityEngine.Object, Component, Behaviour and MonoBehaviour: enabled,
// Invoke (run by the frame call) and coroutines (run through at once).
using System.Collections;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Destruction happens at once, while Unity defers it to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Component c in go.Components.ToArray()) Destroy(c);
                GameObject.Live.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.enabled && c.gameObject.activeSelf) Engine.Call(b, "OnDisable");
                Engine.Call(c, "OnDestroy");
                c.gameObject.Components.Remove(c);
            }
        }
    }

    public class Component : Object
    {
        internal bool Awoken;
        internal bool Started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool isActiveAndEnabled => _enabled && gameObject.activeSelf;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (Awoken && gameObject.activeSelf) Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class Coroutine { }

    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time) => Engine.Schedule(this, methodName, Time.unscaledTime + time);

        /// <summary>
        /// The routine is run to its end inside this call, skipping every yield's wait, whereas
        /// Unity resumes it over later frames.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext()) { }
            return new Coroutine();
        }
    }
}
