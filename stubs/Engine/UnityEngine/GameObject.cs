// Stand-in for UnityEngine.GameObject: components, activation (Awake, OnEnable, OnDisable) and
// the list of live objects the frame call walks. No scene hierarchy: each object stands alone.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();

        public bool activeSelf { get; private set; }
        public Transform transform { get; }

        public GameObject(string name, bool active = true)
        {
            this.name = name;
            activeSelf = active;
            Live.Add(this);
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            if (activeSelf) Engine.Wake(component);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in Components) if (c is T t) return t;
            return null;
        }

        public void SetActive(bool value) => SetActive(value, true);

        /// <summary>Unprinted when the scene itself sets the object up.</summary>
        internal void SetActive(bool value, bool print)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            if (print) Console.WriteLine($"[{name}] {(value ? "shown" : "hidden")}");
            foreach (Component c in Components.ToArray())
            {
                if (value) Engine.Wake(c);
                else if (c is Behaviour b && b.enabled) Engine.Call(b, "OnDisable");
            }
        }
    }
}
