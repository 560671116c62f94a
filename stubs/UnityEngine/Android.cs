// Stand-in for the Android device bridge (UnityEngine.AndroidJavaObject / AndroidJavaClass): records each call
// and answers the type's default. The device's callbacks come from the host's `send` command.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		/// <summary>Every call made on the device since the host last cleared the list.</summary>
		public static readonly List<string> Calls = new List<string>();
		/// <summary>What a device activity left in its static fields ("CLASS.FIELD"), as the host sets it.</summary>
		public static readonly Dictionary<string, string> Statics = new Dictionary<string, string>();
		protected string className;
		public AndroidJavaObject(string className, params object[] args) { this.className = className; Record("new", args); }
		protected void Record(string method, object[] args)
		{
			Calls.Add(className + "." + method + "(" + string.Join(", ", (args ?? new object[0]).Select(Show)) + ")");
		}
		static string Show(object a)
		{
			if (a == null) return "null";
			if (a is string) return "\"" + a + "\"";
			if (a is Array) return ((Array)a).GetType().GetElementType().Name + "[" + ((Array)a).Length + "]";
			return Convert.ToString(a, System.Globalization.CultureInfo.InvariantCulture);
		}
		public void Call(string method, params object[] args) { Record(method, args); }
		public T Call<T>(string method, params object[] args) { Record(method, args); return default(T); }
		public void CallStatic(string method, params object[] args) { Record(method, args); }
		public T CallStatic<T>(string method, params object[] args) { Record(method, args); return default(T); }
		public T Get<T>(string field) { Record("get " + field, null); return default(T); }
		public T GetStatic<T>(string field)
		{
			Record("get " + field, null);
			string value;
			return Statics.TryGetValue(className + "." + field, out value) ? (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture) : default(T);
		}
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
