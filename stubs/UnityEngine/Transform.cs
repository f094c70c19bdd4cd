// Stand-in for the Unity engine (not the real engine): Transform (hierarchy, local/world placement) and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp, ls = Vector3.one;
        internal Quaternion lr = Quaternion.identity;

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() { for (int i = 0; i < children.Count; i++) yield return children[i]; }

        // Path of child names; finds inactive children too.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string path) => Find(path);

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            for (var t = p; t != null; t = t.parentT) if (t == this) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                ls = new Vector3(ps.x == 0 ? scale.x : scale.x / ps.x, ps.y == 0 ? scale.y : scale.y / ps.y, ps.z == 0 ? scale.z : scale.z / ps.z);
            }
            Changed();
            var g = gameObject;
            if (!g.isAsset && !g.destroyed && wasActive != g.activeInHierarchy)
            {
                if (wasActive) EngineHost.Deactivate(g); else EngineHost.Activate(g);
            }
        }

        /// <summary>
        /// With no parent this does nothing in this stub, whereas Unity reorders root objects
        /// within their scene.
        /// </summary>
        public void SetAsFirstSibling() { if (parentT != null) { parentT.children.Remove(this); parentT.children.Insert(0, this); } }
        public void SetAsLastSibling() { if (parentT != null) { parentT.children.Remove(this); parentT.children.Add(this); } }

        void Changed() => Physics.MarkMoved(this);

        public Vector3 localPosition { get => lp; set { lp = value; Changed(); } }
        public Quaternion localRotation { get => lr; set { lr = value; Changed(); } }
        public Vector3 localScale { get => ls; set { ls = value; Changed(); } }
        /// <summary>
        /// This is internal here but public in Unity, and TransformPoint and InverseTransformPoint
        /// below are as well.
        /// </summary>
        internal Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);

        public Vector3 position
        {
            get => parentT == null ? lp : parentT.TransformPoint(lp);
            set { lp = parentT == null ? value : parentT.InverseTransformPoint(value); Changed(); }
        }
        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set { lr = parentT == null ? value : parentT.rotation.inverse * value; Changed(); }
        }

        internal Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = rotation.inverse * (p - position), s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
    }

    /// <summary>
    /// Only sizeDelta is kept in this stub, while Unity's RectTransform also has anchors, pivot and
    /// rect.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }
}
