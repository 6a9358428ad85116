// Stand-in for Unity's Transform and RectTransform that only holds what the game's scripts call.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Local position, rotation and scale under a parent; world values are the parents' TRS applied.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Vector3 _lp;
        internal Quaternion _lr = Quaternion.identity;
        internal Vector3 _ls = Vector3.one;
        internal Transform _parent;
        internal List<Transform> _children = new List<Transform>();

        internal Transform() { }

        // RectTransform derives its local position from its anchors.
        internal virtual Vector3 LocalPos { get => _lp; set => _lp = value; }

        public Vector3 localPosition { get => LocalPos; set => LocalPos = value; }
        public Quaternion localRotation { get => _lr; set => _lr = value; }
        public Vector3 localScale { get => _ls; set => _ls = value; }
        public Vector3 localEulerAngles { get => _lr.eulerAngles; set => _lr = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => _parent is null ? LocalPos : _parent.TransformPoint(LocalPos);
            set => LocalPos = _parent is null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent is null ? _lr : _parent.rotation * _lr;
            set => _lr = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>The scales multiplied down the hierarchy (exact while no rotated parent scales unevenly).</summary>
        public Vector3 lossyScale => _parent is null ? _ls : Vector3.Scale(_parent.lossyScale, _ls);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.rotation = rotation;
            this.position = position;
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = LocalPos + _lr * Vector3.Scale(_ls, position);
            return _parent is null ? p : _parent.TransformPoint(p);
        }
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = _parent is null ? position : _parent.InverseTransformPoint(position);
            return Unscale(Quaternion.Inverse(_lr) * (p - LocalPos), _ls);
        }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        /// <summary>Turns the forward axis to the point, keeping up towards world up.</summary>
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        // Divides by a scale; a zero scale gives zero rather than infinity.
        static Vector3 Unscale(Vector3 v, Vector3 s)
            => new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root
        {
            get
            {
                var t = this;
                while (t._parent is not null) t = t._parent;
                return t;
            }
        }

        /// <summary>With worldPositionStays the world pose is kept, else the local values are.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, _parent) || (parent is not null && parent.IsChildOf(this))) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = _go.activeInHierarchy;
            Attach(parent);
            if (worldPositionStays)
            {
                rotation = rot;
                position = pos;
                _ls = parent is null ? scale : Unscale(scale, parent.lossyScale);
            }
            if (was != _go.activeInHierarchy) StandIn.Activation(_go, !was);
        }

        // Moves this under the parent without touching local values or sending messages.
        internal void Attach(Transform parent)
        {
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
        }

        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public int GetSiblingIndex() => _parent is null ? StandIn.RootIndex(_go) : _parent._children.IndexOf(this);

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t is not null; t = t._parent)
                if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        /// <summary>A child by name, or by a path of names split by '/'.</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t._children.Find(c => c.name == part);
                if (t is null) return null;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();
    }

    /// <summary>A transform laid out in its parent's rect: anchors, pivot, size and anchored position give
    /// the rect and the local position (x, y; z is free).</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get; set; }

        // The parent's rect, when the parent is a RectTransform.
        bool ParentRect(out Rect r)
        {
            var p = _parent as RectTransform;
            r = p is null ? default : p.rect;
            return p is not null;
        }

        // Where anchoredPosition is measured from, in the parent's space: the pivot's share between the anchors.
        Vector2 Reference()
        {
            if (!ParentRect(out var r)) return Vector2.zero;
            return new Vector2(r.x + r.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                r.y + r.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
        }

        internal override Vector3 LocalPos
        {
            get
            {
                Vector2 r = Reference();
                return new Vector3(r.x + anchoredPosition.x, r.y + anchoredPosition.y, _lp.z);
            }
            set
            {
                Vector2 r = Reference();
                anchoredPosition = new Vector2(value.x - r.x, value.y - r.y);
                _lp.z = value.z;
            }
        }

        /// <summary>The rect in local space (the pivot at the origin).</summary>
        public Rect rect
        {
            get
            {
                ParentRect(out var p);
                float w = p.width * (anchorMax.x - anchorMin.x) + sizeDelta.x, h = p.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        /// <summary>Bottom left, top left, top right, bottom right, in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        // Puts a RectTransform in place of the object's plain Transform (AddComponent<RectTransform>).
        internal static RectTransform Replace(GameObject go)
        {
            var old = go._transform;
            var rt = new RectTransform { _go = go, _lr = old._lr, _ls = old._ls, _children = old._children, _parent = old._parent };
            if (old._parent is not null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            foreach (var c in rt._children) c._parent = rt;
            rt.LocalPos = old._lp;
            go._components[go._components.IndexOf(old)] = rt;
            go._transform = rt;
            old._dead = true;
            StandIn.Register(rt);
            return rt;
        }
    }
}
