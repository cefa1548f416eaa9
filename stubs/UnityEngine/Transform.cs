// Stand-in for the Unity engine: Transform (the hierarchy, Find with paths and placeholders, plain position values: world = parent's world + local).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal List<Transform> children = new List<Transform>();
		internal Vector3 _localPosition;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Vector3 position
		{
			// World position adds only the parent's world position, ignoring the parent's rotation
			// and scale, which Unity applies to the local position.
			get { return _parent == null ? _localPosition : _parent.position + _localPosition; }
			set { _localPosition = _parent == null ? value : value - _parent.position; }
		}
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Quaternion rotation
		{
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 localEulerAngles { get { return _localRotation.eulerAngles; } set { _localRotation = Quaternion.Euler(value); } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

		public Transform parent { get { return _parent; } set { SetParent(value, true); } }
		void SetParent(Transform p, bool worldPositionStays)
		{
			if ((object)p == _parent) return;
			for (Transform t = p; t != null; t = t._parent) if (t == this) return;
			Vector3 wp = position;
			if (_parent != null) _parent.children.Remove(this); else Runtime.roots.Remove(go);
			_parent = p;
			if (p != null) p.children.Add(this); else if (!go.destroyed) Runtime.roots.Add(go);
			if (worldPositionStays) position = wp;
		}
		public Transform root { get { Transform t = this; while (t._parent != null) t = t._parent; return t; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		// Find a child by name or "a/b/c" path, inactive children too. Under scene content a missing level is made as a placeholder.
		public Transform Find(string name) { return Runtime.FindChild(this, name, go.sceneContent); }
		public Transform FindChild(string name) { return Find(name); }

		public void Translate(float x, float y, float z) { Translate(x, y, z, Space.Self); }
		public void Translate(float x, float y, float z, Space space) { Vector3 t = new Vector3(x, y, z); position += space == Space.World ? t : rotation * t; }
		public void Rotate(Vector3 euler) { _localRotation = _localRotation * Quaternion.Euler(euler); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
		public void Rotate(Vector3 axis, float angle) { _localRotation = _localRotation * Quaternion.AngleAxis(angle, axis); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) { rotation = Quaternion.LookRotation(worldPosition - position, worldUp); }
	}
}
