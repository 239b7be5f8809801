// Stand-in for NGUI's EventDelegate (the NGUI plug-in is not available here): a method on a component, called by name with parameters read from objects' fields or properties, as NGUI's inspector wiring does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class EventDelegate
{
	const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	/// <summary>One argument: the value of <see cref="field"/> (a field or property) of <see cref="obj"/>, or obj itself when field is empty.</summary>
	[Serializable]
	public class Parameter
	{
		public Object obj;
		public string field;

		public Parameter() { }
		public Parameter(Object obj, string field) { this.obj = obj; this.field = field; }

		internal object Read()
		{
			if (string.IsNullOrEmpty(field)) return obj;
			if (obj == null) return null;
			for (Type t = obj.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, Members);
				if (f != null) return f.GetValue(obj);
				PropertyInfo p = t.GetProperty(field, Members);
				if (p != null) return p.GetValue(obj);
			}
			Debug.LogError("Could not find field or property '" + field + "' on " + obj.GetType());
			return null;
		}
	}

	public MonoBehaviour target;
	public string methodName;
	public Parameter[] parameters = new Parameter[0];

	public EventDelegate() { }
	public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

	/// <summary>Calls the target's method (public or private) with the parameters' current values.</summary>
	public bool Execute()
	{
		if (target == null || string.IsNullOrEmpty(methodName)) return false;
		Parameter[] ps = parameters ?? new Parameter[0];
		MethodInfo method = null;
		for (Type t = target.GetType(); method == null && t != null; t = t.BaseType)
			method = t.GetMethods(Members).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == ps.Length);
		if (method == null)
		{
			Debug.LogError("Could not find method '" + methodName + "' with " + ps.Length + " parameter(s) on " + target.GetType());
			return false;
		}
		method.Invoke(target, ps.Select(p => p == null ? null : p.Read()).ToArray());
		return true;
	}

	/// <summary>Runs every delegate of the list; an exception is logged and the others still run (as NGUI does).</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray())
		{
			if (d == null) continue;
			try { d.Execute(); }
			catch (Exception e) { Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e); }
		}
	}
}
