// Stand-in for the Unity engine: MonoBehaviour (coroutines by IEnumerator or by method name) and the yield instructions.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Runtime.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Runtime.FindMethod(GetType(), methodName, value != null);
			if (m == null) m = Runtime.FindMethod(GetType(), methodName, value == null);
			// A method that is not found gives an already finished coroutine and at most a verbose
			// note, where Unity logs an error.
			if (m == null) { Runtime.Verbose("coroutine " + methodName + " not found on " + GetType().Name); return Runtime.DoneCoroutine(); }
			IEnumerator e = m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value }) as IEnumerator;
			if (e == null) return Runtime.DoneCoroutine();
			return Runtime.StartCoroutine(this, e, methodName);
		}
		public void StopCoroutine(string methodName) { Runtime.StopCoroutines(this, c => c.method == methodName); }
		public void StopAllCoroutines() { Runtime.StopCoroutines(this, c => true); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator routine;
		internal string method;
		internal MonoBehaviour owner;
		internal bool done;
		internal object wait;
		internal double resumeAt;
		internal int stepFrame;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal bool _done;
		public bool isDone { get { return _done; } }
	}
}
