// Stand-in for the Unity engine: GameObject (components, activation, Find, placeholders for the scene content that is not written).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal Transform _transform;
		internal bool _active = true;
		internal bool sceneContent, placeholder, assetRoot, keepOnLoad, wasActive;
		string _tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool register)
		{
			this.name = name;
			_transform = new Transform();
			_transform.go = this;
			components.Add(_transform);
			if (register) Runtime.roots.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return _transform; } }
		/// <summary>
		/// Any tag string is accepted here, while Unity throws when the tag set is not defined in
		/// the project.
		/// </summary>
		public string tag { get { return _tag; } set { _tag = value; } }
		public int layer { get; set; }

		internal bool IsAsset { get { return _transform.root.gameObject.assetRoot; } }
		public bool activeSelf { get { return _active; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = _transform; t != null; t = t._parent)
					if (!t.go._active) return false;
				return !IsAsset && !destroyed;
			}
		}
		public void SetActive(bool value)
		{
			if (_active == value) return;
			bool was = activeInHierarchy;
			_active = value;
			bool now = activeInHierarchy;
			if (was == now) return;
			if (now) Runtime.Activated(this); else Runtime.Deactivated(this);
		}

		// Components
		public Component AddComponent(Type type) { return Runtime.AddComponent(this, type, true); }
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className)
		{
			Type t = Runtime.ResolveType(className);
			return t == null ? null : AddComponent(t);
		}

		internal Component Lookup(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public Component GetComponent(Type type)
		{
			Component c = Lookup(type);
			// Unlike Unity, whose GetComponent only looks and gives null when nothing matches, a
			// placeholder object here gets a missing component added when it can take one, so a
			// script asking for one does not find null.
			if (c == null && placeholder && Runtime.CanAdd(type))
			{
				// The prefab's objects are not written: an object named after a game script that an ancestor holds stands for that one, not a second copy.
				if (typeof(MonoBehaviour).IsAssignableFrom(type) && type.Assembly != typeof(GameObject).Assembly && type.Name.Contains(name))
					for (Transform p = _transform._parent; p != null; p = p._parent)
						if ((c = p.go.Lookup(type)) != null) return c;
				// Nor does it hold a second kind of the script it has (a sibling class of the same game base): that one is absent.
				if (typeof(MonoBehaviour).IsAssignableFrom(type) && type.Assembly != typeof(GameObject).Assembly)
					foreach (Component had in components)
						for (Type b = had.GetType().BaseType; b != null && b.Assembly == type.Assembly && b != typeof(MonoBehaviour); b = b.BaseType)
							if (b.IsAssignableFrom(type)) return null;
				c = AddComponent(Runtime.Concrete(type));
				// It stands for a script that was on the object all along: awake already if the object has been active.
				if (wasActive && !activeInHierarchy && c is MonoBehaviour) Runtime.Awaken((MonoBehaviour)c);
			}
			return c;
		}
		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			if (placeholder)
			{
				Type t = Runtime.ResolveType(type);
				// By name too, a placeholder gets the missing component added, where Unity would
				// give null.
				if (t != null && Runtime.CanAdd(t)) return AddComponent(t);
			}
			return null;
		}
		public T[] GetComponents<T>() where T : Component
		{
			List<T> r = new List<T>();
			foreach (Component c in components) if (!c.destroyed && c is T) r.Add((T)c);
			return r.ToArray();
		}
		public Component GetComponentInChildren(Type type)
		{
			if (!activeInHierarchy && !IsAsset) return null;
			Component c = Lookup(type);
			if (c != null) return c;
			foreach (Transform ch in _transform.children)
			{
				if (!ch.go._active) continue;
				c = ch.go.GetComponentInChildren(type);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> r = new List<Component>();
			Collect(type, includeInactive, r);
			return r.ToArray();
		}
		void Collect(Type type, bool includeInactive, List<Component> r)
		{
			if (!includeInactive && !_active) return;
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) r.Add(c);
			foreach (Transform ch in _transform.children) ch.go.Collect(type, includeInactive, r);
		}
		public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			return Array.ConvertAll(GetComponentsInChildren(typeof(T), includeInactive), c => (T)c);
		}

		// Shortcut properties of Unity 4
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		// Messages
		public void SendMessage(string methodName) { Runtime.SendMessage(this, methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { Runtime.SendMessage(this, methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Runtime.SendMessage(this, methodName, value, options); }

		// Finding
		public static GameObject Find(string name) { return Runtime.Find(name, true); }
		// The scene content is not written: a tag no active object has gives a new placeholder root with that tag.
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject g in Runtime.ActiveObjects()) if (g._tag == tag) return g;
			GameObject p = Runtime.PlaceholderRoot(tag == "MainCamera" ? "Main Camera" : tag);
			p._tag = tag;
			return p;
		}
	}
}
