// Stand-in for the Unity engine: the small runtime behind it (object lists, magic methods, coroutines, the frame, destruction, scenes, placeholders, Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Runtime
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly HashSet<Type> sceneControllers = new HashSet<Type>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static bool inFrame;
		internal static string pendingScene;
		internal static List<AsyncOperation> pendingOps = new List<AsyncOperation>();
		internal static int frameCount;
		internal static double time, realtime;
		internal static float timeScale = 1f;
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static void Reset()
		{
			foreach (GameObject g in roots.ToArray()) MarkDestroyed(g);
			roots.Clear(); behaviours.Clear(); coroutines.Clear(); destroyQueue.Clear(); pendingOps.Clear();
			pendingScene = null; inFrame = false; loading = false; frameCount = 0; time = realtime = 0; timeScale = 1f;
		}
		static void MarkDestroyed(GameObject g)
		{
			g.destroyed = true;
			foreach (Component c in g.components) c.destroyed = true;
			foreach (Transform t in g._transform.children) MarkDestroyed(t.go);
		}

		internal static void Verbose(string msg) { if (Host.Verbose) Host.Output.WriteLine(msg); }
		internal static void LogException(Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Host.errors.Add(e);
			Host.Output.WriteLine("exception: " + e.GetType().Name + ": " + e.Message);
			if (Host.Verbose) Host.Output.WriteLine(e.StackTrace);
		}

		// ---- types and methods found by reflection
		static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
		// A component type by name (full or short), the game's and the stand-ins' assemblies first.
		internal static Type ResolveType(string name)
		{
			Type t;
			if (typeCache.TryGetValue(name, out t)) return t;
			List<Assembly> asms = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
			asms.Sort((a, b) => IsFramework(a).CompareTo(IsFramework(b)));
			foreach (Assembly a in asms)
			{
				Type x = a.GetType(name, false);
				if (x != null && typeof(Component).IsAssignableFrom(x)) { t = x; break; }
				if (IsFramework(a)) continue;
				try { foreach (Type y in a.GetTypes()) if (y.Name == name && typeof(Component).IsAssignableFrom(y)) { t = y; break; } } catch (ReflectionTypeLoadException) { }
				if (t != null) break;
			}
			if (t != null) typeCache[name] = t;
			return t;
		}
		static bool IsFramework(Assembly a)
		{
			string n = a.GetName().Name;
			return n.StartsWith("System") || n.StartsWith("Microsoft") || n == "mscorlib" || n == "netstandard";
		}
		internal static bool CanAdd(Type t) { return typeof(Component).IsAssignableFrom(t) && t != typeof(Transform) && (!t.IsAbstract || Concrete(t) != t); }
		internal static Type Concrete(Type t)
		{
			// Unity refuses to add an abstract type such as Renderer, Collider or Component; here
			// they become a MeshRenderer or a BoxCollider.
			if (t == typeof(Renderer) || t == typeof(Component)) return typeof(MeshRenderer);
			if (t == typeof(Collider)) return typeof(BoxCollider);
			return t;
		}

		static readonly Dictionary<(Type, string, bool), MethodInfo> methodCache = new Dictionary<(Type, string, bool), MethodInfo>();
		// A method by name on the type or its bases, private too, with no parameter or (oneParam) one parameter.
		internal static MethodInfo FindMethod(Type type, string name, bool oneParam)
		{
			var key = (type, name, oneParam);
			MethodInfo m;
			if (methodCache.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo x in t.GetMethods(All))
					if (x.Name == name && x.GetParameters().Length == (oneParam ? 1 : 0) && !x.IsGenericMethodDefinition) { m = x; break; }
				if (m != null) break;
			}
			methodCache[key] = m;
			return m;
		}
		internal static void Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, false);
			if (m == null) return;
			try
			{
				IEnumerator e = m.Invoke(mb, null) as IEnumerator;
				if (e != null) StartCoroutine(mb, e, name);
			}
			catch (Exception e) { LogException(e); }
		}
		internal static bool SendMessage(GameObject g, string name, object value, SendMessageOptions options)
		{
			bool found = false;
			if (!g.activeInHierarchy) return false;
			foreach (Component c in g.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				MethodInfo m0 = FindMethod(mb.GetType(), name, false), m1 = FindMethod(mb.GetType(), name, true);
				object arg = value;
				MethodInfo m = value == null ? m0 ?? m1 : m1 != null && Fits(m1.GetParameters()[0].ParameterType, ref arg) ? m1 : m0 ?? m1;
				if (m == null) continue;
				if (m == m1 && value == null) Fits(m1.GetParameters()[0].ParameterType, ref arg);
				bool one = m == m1;
				found = true;
				try
				{
					IEnumerator e = m.Invoke(mb, one ? new object[] { arg } : null) as IEnumerator;
					if (e != null) StartCoroutine(mb, e, name);
				}
				catch (Exception e) { LogException(e); }
			}
			// Unity logs an error for a required message with no receiver; here it is only a
			// verbose note, so nothing fails.
			if (!found && options == SendMessageOptions.RequireReceiver) Verbose("SendMessage " + name + " has no receiver on " + g.name);
			return found;
		}

		// Whether a message's value can go to a parameter of type t (numbers and strings are converted).
		static bool Fits(Type t, ref object value)
		{
			if (value == null) { value = t.IsValueType ? Activator.CreateInstance(t) : null; return true; }
			if (t.IsInstanceOfType(value)) return true;
			try
			{
				if (value is IConvertible && (t.IsPrimitive || t == typeof(string))) { value = Convert.ChangeType(value, t, System.Globalization.CultureInfo.InvariantCulture); return true; }
				if (t.IsEnum && value is int) { value = Enum.ToObject(t, value); return true; }
			}
			catch (Exception) { }
			return false;
		}

		// ---- components and the life cycle
		internal static Component AddComponent(GameObject g, Type type, bool awake)
		{
			if (!CanAdd(type)) throw new ArgumentException("AddComponent: " + type + " is not a component that can be added");
			type = Concrete(type);
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.type != null && g.Lookup(rc.type) == null && CanAdd(rc.type)) AddComponent(g, rc.type, awake);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = g;
			g.components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				if (!g.IsAsset) behaviours.Add(mb);
				if (g.sceneContent) FillFields(mb);
				if (awake && g.activeInHierarchy) Awaken(mb);
			}
			return c;
		}
		internal static void Awaken(MonoBehaviour mb)
		{
			if (mb.destroyed) return;
			if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
			if (mb.enabled && !mb.destroyed && mb.go.activeInHierarchy) Call(mb, "OnEnable");
		}
		internal static void Activated(GameObject g)
		{
			if (!g._active || g.destroyed) return;
			g.wasActive = true;
			foreach (Component c in g.components.ToArray()) if (c is MonoBehaviour) Awaken((MonoBehaviour)c);
			foreach (Transform t in g._transform.children.ToArray()) Activated(t.go);
		}
		internal static void Deactivated(GameObject g)
		{
			foreach (Component c in g.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null) continue;
				StopCoroutines(mb, x => true);
				if (mb.awoken && mb.enabled) Call(mb, "OnDisable");
			}
			foreach (Transform t in g._transform.children.ToArray()) if (t.go._active) Deactivated(t.go);
		}

		// ---- placeholders
		static int fillDepth;
		internal static void FillFields(MonoBehaviour mb)
		{
			if (fillDepth > 4) return;
			fillDepth++;
			try
			{
				// On a prefab's root, when no field is named after it, its first ...Layer GameObject field is the root (the screen's layer).
				FieldInfo rootLayer = null;
				if (mb.go.assetRoot)
					foreach (FieldInfo f in mb.GetType().GetFields(All))
						if (f.FieldType == typeof(GameObject) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
						{
							if (f.Name == mb.go.name) { rootLayer = null; break; }
							if (rootLayer == null && f.Name.EndsWith("Layer")) rootLayer = f;
						}
				for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(All))
					{
						if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
						if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
						// An inspector array of a set length holds an object in each place: placeholder children named after the field and the index.
						if (f.FieldType.IsArray && f.FieldType.GetArrayRank() == 1 && IsRef(f.FieldType.GetElementType()) && f.GetValue(mb) is Array arr)
						{
							Type et = f.FieldType.GetElementType();
							for (int i = 0; i < arr.Length; i++)
								if (arr.GetValue(i) == null && (et == typeof(GameObject) || et == typeof(Transform) || CanAdd(et)))
								{
									Transform c = PlaceholderChild(mb.go._transform, f.Name + i);
									arr.SetValue(et == typeof(GameObject) ? c.go : et == typeof(Transform) ? (object)c : c.go.Lookup(et) ?? c.go.AddComponent(Concrete(et)), i);
								}
							continue;
						}
						if (f.GetValue(mb) != null) continue;
						Type ft = f.FieldType;
						// A field named after the object itself (a screen's layer on its prefab's root) is that object.
						Transform placeholder = f.Name == mb.go.name || f == rootLayer ? mb.go._transform : null;
						// Unity leaves an unassigned GameObject, Transform or component field
						// null; here it gets a placeholder child named after the field, or the
						// object itself, as chosen above.
						if (ft == typeof(GameObject)) f.SetValue(mb, (placeholder ?? PlaceholderChild(mb.go._transform, f.Name)).go);
						else if (ft == typeof(Transform)) f.SetValue(mb, placeholder ?? PlaceholderChild(mb.go._transform, f.Name));
						else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
						{
							// A scene's root controller is no part of a prefab or placeholder (a prefab cannot refer to a scene object): the field stays null.
							if (sceneControllers.Contains(ft)) continue;
							// A field named after a game script that an ancestor holds is that one (the screen's own script), not a new copy.
							Component own = null;
							if (typeof(MonoBehaviour).IsAssignableFrom(ft) && ft.Assembly != typeof(GameObject).Assembly && ft.Name.Contains(f.Name))
								for (Transform p = mb.go._transform._parent; p != null && own == null; p = p._parent) own = p.go.Lookup(ft);
							GameObject child = own != null ? null : PlaceholderChild(mb.go._transform, f.Name).go;
							f.SetValue(mb, own ?? child.Lookup(ft) ?? child.AddComponent(ft));
						}
						else if (ft.IsArray && IsRef(ft.GetElementType())) f.SetValue(mb, Array.CreateInstance(ft.GetElementType(), 0));
						else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && IsRef(ft.GetGenericArguments()[0])) f.SetValue(mb, Activator.CreateInstance(ft));
					}
			}
			finally { fillDepth--; }
		}
		static bool IsRef(Type t) { return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t); }
		internal static Transform PlaceholderChild(Transform parent, string name)
		{
			foreach (Transform c in parent.children) if (c.go.name == name) return c;
			GameObject g = new GameObject(name, false);
			g.sceneContent = g.placeholder = true;
			g._transform._parent = parent;
			parent.children.Add(g._transform);
			g.wasActive = g.activeInHierarchy;
			return g._transform;
		}
		internal static GameObject PlaceholderRoot(string name)
		{
			GameObject g = new GameObject(name, true);
			g.sceneContent = g.placeholder = true;
			g.wasActive = true;
			return g;
		}
		internal static Transform FindChild(Transform t, string path, bool makeMissing)
		{
			if (string.IsNullOrEmpty(path)) return t;
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in t.children) if (!c.go.destroyed && c.go.name == part) { next = c; break; }
				if (next == null)
				{
					if (!makeMissing) return null;
					next = PlaceholderChild(t, part);
				}
				t = next;
			}
			return t;
		}

		// ---- finding
		internal static IEnumerable<GameObject> ActiveObjects()
		{
			foreach (GameObject r in roots.ToArray())
				foreach (GameObject g in Walk(r, true)) yield return g;
		}
		internal static IEnumerable<GameObject> Walk(GameObject g, bool activeOnly)
		{
			if (g.destroyed || (activeOnly && !g._active)) yield break;
			yield return g;
			foreach (Transform c in g._transform.children.ToArray())
				foreach (GameObject x in Walk(c.go, activeOnly)) yield return x;
		}
		internal static IEnumerable<Object> FindAll(Type type)
		{
			foreach (GameObject g in ActiveObjects())
			{
				if (type.IsInstanceOfType(g)) yield return g;
				foreach (Component c in g.components.ToArray())
					if (!c.destroyed && type.IsInstanceOfType(c) && (!(c is Behaviour) || ((Behaviour)c).enabled)) yield return c;
			}
		}
		// An active object by name (first in hierarchy order) or by a path from a root; with makeMissing a placeholder when none.
		static bool unloading;
		internal static GameObject Find(string path, bool makeMissing)
		{
			if (string.IsNullOrEmpty(path)) return null;
			makeMissing &= !unloading;
			string p = path.TrimStart('/');
			if (p.IndexOf('/') < 0)
			{
				foreach (GameObject g in ActiveObjects()) if (g.name == p) return g;
				return makeMissing ? PlaceholderRoot(p) : null;
			}
			string[] parts = p.Split('/');
			foreach (GameObject r in roots.ToArray())
			{
				if (r.destroyed || !r._active || r.name != parts[0]) continue;
				Transform t = FindChild(r._transform, p.Substring(parts[0].Length + 1), false);
				if (t != null && t.go.activeInHierarchy) return t.go;
			}
			if (!makeMissing) return null;
			GameObject root = null;
			foreach (GameObject r in roots) if (!r.destroyed && r._active && r.name == parts[0]) { root = r; break; }
			if (root == null) root = PlaceholderRoot(parts[0]);
			return FindChild(root._transform, p.Substring(parts[0].Length + 1), true).go;
		}
		internal static string PathOf(GameObject g)
		{
			string p = g.name;
			for (Transform t = g._transform._parent; t != null; t = t._parent) p = t.go.name + "/" + p;
			return p;
		}

		// ---- coroutines
		internal static Coroutine DoneCoroutine() { return new Coroutine { done = true }; }
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			Coroutine co = new Coroutine { routine = routine, owner = owner, method = method };
			if (routine == null || owner.destroyed || !owner.go.activeInHierarchy)
			{
				// Unity logs an error when a coroutine is started on an inactive object; here
				// there is only a verbose note and the coroutine comes back already done.
				Verbose("coroutine not started: " + owner.GetType().Name + " is inactive");
				co.done = true;
				return co;
			}
			coroutines.Add(co);
			Step(co);
			return co;
		}
		static void Step(Coroutine co)
		{
			co.stepFrame = frameCount;
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { LogException(e); more = false; }
			if (!more) { co.done = true; return; }
			co.wait = co.routine.Current;
			WaitForSeconds w = co.wait as WaitForSeconds;
			if (w != null) co.resumeAt = time + w.seconds;
		}
		static bool Ready(Coroutine co)
		{
			object w = co.wait;
			if (w is WaitForSeconds) return time >= co.resumeAt - 1e-6;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			// Any other yielded value, null and WaitForEndOfFrame included, is ready at once, so
			// it resumes in the next frame's pass after Update; Unity resumes WaitForEndOfFrame at
			// the end of the same frame instead.
			return true;
		}
		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in coroutines) if (c.owner == (object)owner && !c.done && match(c)) c.done = true;
		}
		internal static void ResumeCoroutines()
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.destroyed || co.owner.go == null || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
				if (co.stepFrame == frameCount || !Ready(co)) continue;
				Step(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		// ---- the frame
		static bool Eligible(MonoBehaviour mb) { return !mb.destroyed && mb.awoken && mb.enabled && mb.go.activeInHierarchy; }
		internal static void Frame()
		{
			inFrame = true;
			try
			{
				frameCount++;
				// Real time moves a fixed sixtieth of a second per frame here, not by the wall
				// clock as in Unity.
				realtime += 1.0 / 60.0;
				time += Time.deltaTime;
				Input.BeginFrame();
				behaviours.RemoveAll(b => b.destroyed);
				MonoBehaviour[] snap = behaviours.ToArray();
				foreach (MonoBehaviour mb in snap) if (!mb.started && Eligible(mb)) { mb.started = true; Call(mb, "Start"); }
				// FixedUpdate runs exactly once per frame here; Unity runs it once per whole fixed
				// time step that has passed, which can be none or several in a frame.
				foreach (MonoBehaviour mb in snap) if (mb.started && Eligible(mb)) Call(mb, "FixedUpdate");
				foreach (MonoBehaviour mb in snap) if (mb.started && Eligible(mb)) Call(mb, "Update");
				ResumeCoroutines();
				foreach (MonoBehaviour mb in snap) if (mb.started && Eligible(mb)) Call(mb, "LateUpdate");
				Input.EndFrame();
				TouchScreenKeyboard.EndFrame();
				EndOfFrame();
			}
			finally { inFrame = false; }
		}
		static void EndOfFrame()
		{
			DestroyQueued();
			if (pendingScene != null)
			{
				string s = pendingScene;
				pendingScene = null;
				LoadScene(s);
			}
		}

		// ---- destruction
		internal static void QueueDestroy(Object o)
		{
			if ((object)o != null && !o.destroyed) destroyQueue.Add(o);
		}
		static void DestroyQueued()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] due = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in due) DestroyNow(o);
			}
		}
		internal static void DestroyNow(Object o)
		{
			if ((object)o == null || o.destroyed) return;
			GameObject g = o as GameObject;
			Component c = o as Component;
			if (g != null)
			{
				if (g.activeInHierarchy) Deactivated(g);
				DestroyTree(g);
				if (g._transform._parent != null) g._transform._parent.children.Remove(g._transform);
				else roots.Remove(g);
			}
			else if (c is Transform) DestroyNow(c.go);
			else if (c != null)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					StopCoroutines(mb, x => true);
					if (mb.awoken && mb.enabled && mb.go.activeInHierarchy) Call(mb, "OnDisable");
					if (mb.awoken) Call(mb, "OnDestroy");
				}
				c.destroyed = true;
				if (c.go != null) c.go.components.Remove(c);
			}
			else o.destroyed = true;
		}
		// Every OnDestroy of the tree runs before any of it is gone, so an OnDestroy still reaches the tree's other objects.
		static void DestroyTree(GameObject g)
		{
			CallOnDestroy(g);
			MarkDestroyed(g);
		}
		static void CallOnDestroy(GameObject g)
		{
			foreach (Transform t in g._transform.children.ToArray()) CallOnDestroy(t.go);
			foreach (Component c in g.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !c.destroyed)
				{
					StopCoroutines(mb, x => true);
					if (mb.awoken) Call(mb, "OnDestroy");
				}
			}
		}


		// ---- scenes
		internal static void RequestScene(string name, AsyncOperation op)
		{
			Host.LastRequestedScene = name;
			if (op != null) pendingOps.Add(op);
			if (inFrame || loading) pendingScene = name;
			else LoadScene(name);
		}
		// A load asked for while a scene is being made (in an Awake) waits for the end of the next frame, as in Unity.
		static bool loading;
		internal static void LoadScene(string name)
		{
			if (loading) { pendingScene = name; return; }
			loading = true;
			try { LoadSceneNow(name); } finally { loading = false; }
		}
		static void LoadSceneNow(string name)
		{
			Host.LastRequestedScene = name;
			// While the old scene goes, its content is gone too: a Find from an OnDestroy makes no placeholder.
			unloading = true;
			try {
				DestroyQueued();
				foreach (GameObject r in roots.ToArray()) if (!r.keepOnLoad) DestroyNow(r);
			} finally { unloading = false; }
			Application.loadedLevelName = name;
			Action create;
			if (Host.SceneTable.TryGetValue(name, out create))
			{
				try { create(); } catch (Exception e) { LogException(e); }
			}
			else Host.Output.WriteLine("scene " + name + " is not in the scene table");
			// As in Unity, what a scene object destroys in its Awake (a duplicate singleton) is gone before any Start.
			DestroyQueued();
			if (pendingScene != null) return;
			// Every pending asynchronous load counts as done as soon as the scene has been made,
			// whereas Unity's asynchronous loads take frames.
			foreach (AsyncOperation op in pendingOps) op._done = true;
			pendingOps.Clear();
		}

		// ---- Instantiate
		internal static Object Instantiate(Object original)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject g = original as GameObject;
			Component comp = original as Component;
			if (g == null && comp == null)
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject src = g ?? comp.go;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Component> made = new List<Component>();
			bool fromAsset = src.IsAsset;
			GameObject root = CopyTree(src, null, map, made, fromAsset);
			root.name = src.name + "(Clone)";
			foreach (Component c in made) Remap(c, map);
			roots.Add(root);
			foreach (GameObject x in Walk(root, false))
				foreach (Component c in x.components) if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			Activated(root);
			return g != null ? (Object)root : (Object)map[comp];
		}
		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> made, bool fromAsset)
		{
			GameObject g = new GameObject(src.name, false);
			g._active = src._active; g.tag = src.tag; g.layer = src.layer;
			g.placeholder = src.placeholder; g.sceneContent = src.sceneContent || fromAsset;
			Transform t = g._transform, st = src._transform;
			t._localPosition = st._localPosition; t._localRotation = st._localRotation; t._localScale = st._localScale;
			if (parent != null) { t._parent = parent; parent.children.Add(t); }
			map[src] = g; map[st] = t;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component cc = (Component)c.ShallowCopy();
				cc.go = g;
				MonoBehaviour mb = cc as MonoBehaviour;
				if (mb != null) { mb.awoken = false; mb.started = false; }
				cc.OnCloned();
				g.components.Add(cc);
				map[c] = cc;
				made.Add(cc);
			}
			foreach (Transform ch in st.children) if (!ch.go.destroyed) CopyTree(ch.go, t, map, made, fromAsset);
			return g;
		}
		static void Remap(Component c, Dictionary<object, object> map)
		{
			for (Type t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(All))
				{
					if (f.IsStatic || f.IsLiteral) continue;
					object v = f.GetValue(c), m;
					if (v == null) continue;
					if (v is Object) { if (map.TryGetValue(v, out m)) f.SetValue(c, m); }
					else if (v is Array && !f.IsInitOnly)
					{
						Array a = (Array)((Array)v).Clone();
						if (a.Rank == 1 && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
							for (int i = 0; i < a.Length; i++) { object e = a.GetValue(i); if (e != null && map.TryGetValue(e, out m)) a.SetValue(m, i); }
						f.SetValue(c, a);
					}
					else if (!f.IsInitOnly && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
					{
						IList l = (IList)Activator.CreateInstance(v.GetType());
						foreach (object e in (IList)v) l.Add(e != null && map.TryGetValue(e, out m) ? m : e);
						f.SetValue(c, l);
					}
				}
		}
	}
}
