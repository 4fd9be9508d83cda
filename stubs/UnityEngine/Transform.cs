// Stand-in for UnityEngine.Transform and RectTransform (the engine stand-in, not Unity): a plain
// parent/child hierarchy with local position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform m_parent;
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root => m_parent == null ? this : m_parent.root;
        public int childCount => Children.Count;

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x != 0 ? local.x / s.x : 0, s.y != 0 ? local.y / s.y : 0, s.z != 0 ? local.z / s.z : 0);
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            GameObject go = gameObject;
            bool wasActive = go.activeInHierarchy && go.InScene;
            bool wasRoot = m_parent == null;
            SceneManagement.Scene oldScene = go.scene;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x != 0 ? scale.x / ps.x : 0, ps.y != 0 ? scale.y / ps.y : 0, ps.z != 0 ? scale.z / ps.z : 0);
            }
            if (wasRoot && p != null && go.m_scene.IsValid()) { go.m_scene.Data.Roots.Remove(go); go.m_scene = default; }
            if (p == null && !wasRoot) go.MoveToScene(oldScene);
            EngineHost.HierarchyChanged(go, wasActive);
        }

        internal void SetParentRaw(Transform p)
        {
            m_parent?.Children.Remove(this);
            m_parent = p;
            p?.Children.Add(this);
        }

        internal void CopyLocal(Transform src)
        {
            localPosition = src.localPosition;
            localRotation = src.localRotation;
            localScale = src.localScale;
            if (src is RectTransform sr && this is RectTransform dr) dr.CopyRect(sr);
        }

        internal void ReplaceWithRect()
        {
            var rect = new RectTransform { m_gameObject = gameObject };
            rect.CopyLocal(this);
            rect.SetParentRaw(m_parent);
            foreach (Transform c in Children.ToArray()) c.SetParentRaw(rect);
            int index = m_parent?.Children.IndexOf(rect) ?? -1;
            SetParentRaw(null);
            if (index >= 0) { rect.m_parent.Children.Remove(rect); rect.m_parent.Children.Insert(Math.Min(index, rect.m_parent.Children.Count), rect); }
            gameObject.Components[0] = rect;
        }

        public Transform GetChild(int index) => Children[index];
        /// <summary>
        /// On a root this does nothing, whereas Unity reorders the root among the scene's root
        /// objects.
        /// </summary>
        public void SetSiblingIndex(int index) { if (m_parent == null) return; m_parent.Children.Remove(this); m_parent.Children.Insert(Mathf.Clamp(index, 0, m_parent.Children.Count), this); }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.m_parent) if (t == p) return true; return false; }
        public void DetachChildren() { foreach (Transform c in Children.ToArray()) c.SetParent(null, true); }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in current.Children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public void Rotate(Vector3 euler) => Rotate(euler, Space.Self);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);

        public void Rotate(Vector3 euler, Space space)
        {
            Quaternion q = Quaternion.Euler(euler);
            if (space == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);

        public IEnumerator GetEnumerator() => Children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// This is just the local x and y, whatever the anchors and pivot. In Unity it is measured
        /// from the anchor reference point, so the two agree only in some layouts.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>
        /// Only sizeDelta sets the size here. In Unity, stretched anchors add the parent's size
        /// times anchorMax minus anchorMin.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);

        /// <summary>
        /// The size goes straight into sizeDelta. Unity subtracts the anchor spread, so both agree
        /// only when the anchors on that axis coincide.
        /// </summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta = new Vector2(size, sizeDelta.y);
            else sizeDelta = new Vector2(sizeDelta.x, size);
        }

        internal void CopyRect(RectTransform src)
        {
            anchorMin = src.anchorMin;
            anchorMax = src.anchorMax;
            sizeDelta = src.sizeDelta;
            pivot = src.pivot;
        }
    }
}
