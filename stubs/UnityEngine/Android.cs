// Stand-in for the Unity engine: the Android Java bridge (AndroidJavaClass/Object). There is no Java here: calls answer a new bridge object or a default value; a runnable passed to a call runs at once.
using System;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }
		internal string className;
		static T Answer<T>(object[] args)
		{
			foreach (object a in args ?? new object[0]) { AndroidJavaRunnable r = a as AndroidJavaRunnable; if (r != null) r(); }
			if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject("java.lang.Object");
			return default(T);
		}
		public void Call(string methodName, params object[] args) { Answer<object>(args); }
		public T Call<T>(string methodName, params object[] args) { return Answer<T>(args); }
		public void CallStatic(string methodName, params object[] args) { Answer<object>(args); }
		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(args); }
		public T Get<T>(string fieldName) { return Answer<T>(null); }
		public T GetStatic<T>(string fieldName) { return Answer<T>(null); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
