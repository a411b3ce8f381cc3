// Stand-in for UnityEngine.Transform and RectTransform: a hierarchy with local and world placement.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentField;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal void Attach(GameObject go)
        {
            gameObject = go;
        }

        /// <summary>Swaps this transform for another kind (a RectTransform) on the same object.</summary>
        internal void Replace(Transform other)
        {
            other.Attach(gameObject);
            other.localPosition = localPosition;
            other.localRotation = localRotation;
            other.localScale = localScale;
            other.parentField = parentField;
            parentField?.children.Insert(parentField.children.IndexOf(this), other);
            parentField?.children.Remove(this);
            foreach (var c in children)
            {
                other.children.Add(c);
                c.parentField = other;
            }
            children.Clear();
            gameObject.transform = other;
        }

        public Transform parent
        {
            get => parentField;
            set => SetParent(value);
        }

        public Transform root => parentField == null ? this : parentField.root;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            bool before = gameObject.activeInHierarchy;
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            Engine.ActiveChanged(gameObject, before);
        }

        public void SetAsLastSibling()
        {
            // A root object keeps its place here, unlike Unity, which moves it last among the
            // scene's roots.
            if (parentField == null) return;
            parentField.children.Remove(this);
            parentField.children.Add(this);
        }

        /// <summary>Finds a child by name, or by a path such as "a/b".</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return parentField == null ? local : parentField.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = parentField == null ? p : parentField.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRotation) * (local - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 position
        {
            get => parentField == null ? localPosition : parentField.TransformPoint(localPosition);
            set => localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentField == null ? localRotation : parentField.rotation * localRotation;
            set => localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        public Vector3 lossyScale => parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale);

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void LookAt(Transform target) => LookAt(target.position);

        public void LookAt(Vector3 worldPosition)
        {
            var dir = worldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, Vector3.up);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
    }
}
