// Stand-in for Unity's Object, GameObject, Component, Behaviour and MonoBehaviour that only holds what the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }

    /// <summary>Base of everything the engine owns. A destroyed object compares equal to null.</summary>
    public class Object
    {
        static int s_next;
        internal int _id = NextId();   // creation order
        internal bool _dead;
        string _name = "";

        internal static int NextId() => ++s_next;
        internal Object Copy() => (Object)MemberwiseClone();

        public virtual string name { get => _name; set => _name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a._dead, bn = b is null || b._dead;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o is not null && !o._dead;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && _dead;
        public override int GetHashCode() => _id;
        /// <summary>
        /// The type is written with its full namespace name, where Unity's ToString shows only the
        /// short class name in the parentheses.
        /// </summary>
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Destroys at the end of the current frame (at once when no frame runs).</summary>
        public static void Destroy(Object obj) { if (obj) StandIn.Destroy(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?._go;
            // The flag is set on the root of whatever object is passed, so this stub also keeps a
            // child's whole hierarchy, whereas Unity only honours root objects (or components on
            // them) and warns otherwise.
            if (go) go.transform.root._go._keep = true;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)StandIn.Clone(original, parent, false, default, default);

        public static T FindAnyObjectByType<T>() where T : Object => FindAnyObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            foreach (var o in StandIn.All<T>())
                if (findObjectsInactive == FindObjectsInactive.Include || StandIn.Active(o)) return o;
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal Transform _transform;
        internal List<Component> _components = new List<Component>();
        internal bool _active = true, _asset, _keep;   // _asset: prefab (StandIn.MakeAsset); _keep: DontDestroyOnLoad

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            StandIn.Register(this);
            _transform = new Transform { _go = this };
            _components.Add(_transform);
            StandIn.Register(_transform);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => _transform;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (_transform._parent is null || _transform._parent._go.activeInHierarchy);

        /// <summary>Activating calls Awake (once) and OnEnable below; deactivating calls OnDisable and stops coroutines.</summary>
        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool was = activeInHierarchy;
            _active = value;
            if (was != activeInHierarchy) StandIn.Activation(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)StandIn.Add(this, typeof(T));
        public Component AddComponent(Type componentType) => StandIn.Add(this, componentType);

        public T GetComponent<T>()
        {
            foreach (var c in _components) if (c is T t && !c._dead) return t;
            return default;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in _components) if (c is T t && !c._dead) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list, true);
            return list.Count > 0 ? list[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list, false);
            return list.ToArray();
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = _transform; t is not null; t = t._parent)
                if (includeInactive || t._go.activeInHierarchy)
                    foreach (var c in t._go._components) if (c is T found && !c._dead) return found;
            return default;
        }

        // Depth first over this object and its children; stops at the first find when one is set.
        static bool Collect<T>(GameObject go, bool inactive, List<T> into, bool one)
        {
            if (!inactive && !go.activeInHierarchy) return false;
            foreach (var c in go._components)
                if (c is T t && !c._dead)
                {
                    into.Add(t);
                    if (one) return true;
                }
            foreach (var child in go._transform._children)
                if (Collect(child._go, inactive, into, one)) return true;
            return false;
        }

        /// <summary>The first active object of the loaded scenes with that name.</summary>
        public static GameObject Find(string name)
        {
            // Only exact names match here, unlike Unity's GameObject.Find, which also accepts a
            // path separated by "/" and walks down the hierarchy to the named child.
            foreach (var g in StandIn.All<GameObject>()) if (g.name == name && g.activeInHierarchy) return g;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject _go;
        internal bool _awoken, _lit, _started;   // Awake called; OnEnable called (and no OnDisable since); Start called
        internal virtual bool Enabled => true;

        public GameObject gameObject => _go;
        public Transform transform => _go?._transform;
        public override string name
        {
            get => _go is null ? base.name : _go.name;
            set { if (_go is null) base.name = value; else _go.name = value; }
        }

        public T GetComponent<T>() => _go.GetComponent<T>();
        public T[] GetComponents<T>() => _go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => _go.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal override bool Enabled => _enabled;

        /// <summary>Switching calls OnEnable/OnDisable while the object is active.</summary>
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (value) StandIn.Wake(this);
                else StandIn.Sleep(this, false);
            }
        }
        public bool isActiveAndEnabled => _lit && !_dead;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield; the rest is resumed by StandIn.Frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => StandIn.StartRoutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine._done = true; }
    }
}
