// Stand-in for the HOTween tweening plug-in (Holoville.HOTween): a tween starts on the frame
// after it is made and keeps its target untouched until its delay and duration have passed in
// game time (a duration of 0: on that next frame), then sets the end values by
// name (property or field, public or not) and fires its completion callback. Tweens whose
// target was destroyed are dropped without a callback.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

namespace Holoville.HOTween.Core
{
	public delegate void TweenCallback();
	public delegate void TweenCallbackWParms(TweenEvent e);
}

namespace Holoville.HOTween.Plugins
{
	public class ABSTweenPlugin
	{
		// The value the property has when the tween ends.
		internal virtual object EndValue { get { return null; } }
	}

	public class PlugVector3Path : ABSTweenPlugin
	{
		private readonly Vector3[] path;

		public PlugVector3Path(Vector3[] path, PathType pathType) : this(path, EaseType.Linear, pathType) { }
		public PlugVector3Path(Vector3[] path, EaseType easeType, PathType pathType) { this.path = path; }

		internal override object EndValue { get { return path[path.Length - 1]; } }
	}
}

namespace Holoville.HOTween
{
	public enum EaseType { Linear, EaseInSine, EaseOutSine, EaseInOutSine }

	public enum PathType { Linear, Curved }

	public class TweenEvent
	{
		public object[] parms { get; internal set; }
	}

	public class TweenParms
	{
		internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		internal float delay;
		internal TweenCallback onComplete;
		internal TweenCallbackWParms onCompleteWParms;
		internal object[] onCompleteParms;

		public TweenParms Prop(string propName, object endVal) { props.Add(new KeyValuePair<string, object>(propName, endVal)); return this; }
		public TweenParms Prop(string propName, ABSTweenPlugin plugin) { props.Add(new KeyValuePair<string, object>(propName, plugin.EndValue)); return this; }
		public TweenParms Ease(EaseType easeType) { return this; }
		public TweenParms Delay(float delay) { this.delay = delay; return this; }
		public TweenParms OnComplete(TweenCallback function) { onComplete = function; return this; }
		public TweenParms OnComplete(TweenCallbackWParms function, params object[] funcParms) { onCompleteWParms = function; onCompleteParms = funcParms; return this; }
	}

	public class Tweener
	{
		internal object target;
		internal TweenParms parms;
		internal float timeLeft;
		internal int startFrame;

		// Sets the end values and fires the callback.
		internal void Complete()
		{
			foreach (KeyValuePair<string, object> prop in parms.props) HOTween.SetMember(target, prop.Key, prop.Value);
			if (parms.onComplete != null) parms.onComplete();
			if (parms.onCompleteWParms != null) parms.onCompleteWParms(new TweenEvent { parms = parms.onCompleteParms });
		}
	}

	public static class HOTween
	{
		private static readonly List<Tweener> tweens = new List<Tweener>();
		private static HOTweenRunner runner;

		public static Tweener To(object target, float duration, TweenParms parms)
		{
			Tweener t = new Tweener { target = target, parms = parms, timeLeft = duration + parms.delay, startFrame = Time.frameCount };
			tweens.Add(t);
			if (runner == null)
			{
				GameObject go = new GameObject("HOTween");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<HOTweenRunner>();
			}
			return t;
		}

		internal static void Step(float deltaTime)
		{
			foreach (Tweener t in tweens.ToArray())
			{
				UnityEngine.Object obj = t.target as UnityEngine.Object;
				if (t.target == null || (obj is UnityEngine.Object && obj == null)) { tweens.Remove(t); continue; }
				if (t.startFrame == Time.frameCount) continue;
				t.timeLeft -= deltaTime;
				if (t.timeLeft > 0.0001f) continue; // a frame's float steps may leave a crumb
				tweens.Remove(t);
				t.Complete();
			}
		}

		internal static void SetMember(object target, string name, object value)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				PropertyInfo p = type.GetProperty(name, flags | BindingFlags.DeclaredOnly);
				if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType)); return; }
				FieldInfo f = type.GetField(name, flags | BindingFlags.DeclaredOnly);
				if (f != null) { f.SetValue(target, Convert(value, f.FieldType)); return; }
			}
		}

		private static object Convert(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value)) return value;
			return System.Convert.ChangeType(value, type);
		}
	}

	// Drives the tweens from the frame loop in game time.
	internal class HOTweenRunner : MonoBehaviour
	{
		void Update() { HOTween.Step(Time.deltaTime); }
	}
}
