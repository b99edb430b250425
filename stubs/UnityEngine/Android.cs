// Stand-in for the Unity engine's Java bridge. There is no JVM here: a "Java class" is the C#
// class of the same full name (the native app stand-in in AndroidApp.cs), called by reflection.
using System;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal readonly object instance;
		internal Type type;

		internal AndroidJavaObject(object instance)
		{
			this.instance = instance;
			type = instance != null ? instance.GetType() : null;
		}

		public T Get<T>(string fieldName)
		{
			return convert<T>(member(fieldName, BindingFlags.Instance).GetValue(instance));
		}

		/// <summary>
		/// There is nothing to release here; Unity's Dispose frees the Java reference.
		/// </summary>
		public void Dispose()
		{
		}

		internal FieldInfo member(string name, BindingFlags kind)
		{
			FieldInfo field = type.GetField(name, kind | BindingFlags.Public);
			if (field == null) {
				throw new MissingFieldException(type.FullName, name);
			}
			return field;
		}

		internal static T convert<T>(object value)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) {
				return (T)(object)(value == null ? null : new AndroidJavaObject(value));
			}
			return (T)value;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(null)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				type = assembly.GetType(className);
				if (type != null) {
					break;
				}
			}
			if (type == null) {
				throw new TypeLoadException("java.lang.ClassNotFoundException: " + className);
			}
		}

		public void CallStatic(string methodName, params object[] args)
		{
			invoke(methodName, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return convert<T>(invoke(methodName, args));
		}

		public T GetStatic<T>(string fieldName)
		{
			return convert<T>(member(fieldName, BindingFlags.Static).GetValue(null));
		}

		private object invoke(string methodName, object[] args)
		{
			object[] javaArgs = new object[args.Length];
			for (int i = 0; i < args.Length; i++) {
				AndroidJavaObject o = args[i] as AndroidJavaObject;
				javaArgs[i] = o != null ? o.instance : args[i];
			}
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public)) {
				// Overloads are told apart only by argument count, and the first match is taken;
				// Unity instead matches the JNI signature built from the argument types.
				if (method.Name == methodName && method.GetParameters().Length == javaArgs.Length) {
					try {
						return method.Invoke(null, javaArgs);
					} catch (TargetInvocationException e) {
						throw e.InnerException;
					}
				}
			}
			throw new MissingMethodException(type.FullName, methodName);
		}
	}

	public static class AndroidJNI
	{
		// No JVM to attach a thread to.
		public static int AttachCurrentThread()
		{
			return 0;
		}

		public static int DetachCurrentThread()
		{
			return 0;
		}
	}
}
