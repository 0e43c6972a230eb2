/*
 * Wraps System.Reflection calls by name: creating instances, invoking instance and static methods,
 * and reading or writing public fields and properties. Passing a Type as the target selects static
 * members. Missing members are reported through Utils.UncaughtException and yield null instead of
 * an exception. Clone copies an object into a same-named class found in CloningAssemblies, using
 * its StoreCloningData and ConstructFromCloningData methods.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;

namespace BrariNo
{
	public class Reflection
	{
		//! A list of assemblies in which to search for classes for Clone(toClone).
		public static List<Assembly> CloningAssemblies = new List<Assembly>() { typeof(Reflection).Assembly };

		public static string GetClassName(object obj) {
			if (obj == null) {
				return null;
			}
			return obj.GetType().FullName;
		}

		public static Type GetType(object obj) {
			if (obj == null) {
				return null;
			}
			return obj.GetType();
		}

		public static Type GetTypeByName(string className) {
			// this is needed for this to always init, apparently!
			typeof(Reflection).Assembly.GetTypes();
			
			return typeof(Reflection).Assembly.GetType(className);
		}
		
		/// <summary>
		/// InvokeMember with CreateInstance picks the constructor that matches args.
		/// </summary>
		public static object CreateInstance(Type type, params Object[] args) {
			return type.InvokeMember(null, BindingFlags.CreateInstance, null, type, args);
		}
		public static bool HasMethod(String methodName, object obj) {
			return obj.GetType().GetMethod(methodName) != null;
		}
		/// <summary>
		/// A TargetInvocationException is unwrapped so callers see the exception thrown inside the
		/// invoked method. On MissingMethodException, if a method of that name has a different
		/// parameter count, args are cut or padded with nulls to that count and the call is
		/// retried. A 3-parameter method called with (a, b) gets (a, b, null); called with (a, b,
		/// c, d) it gets (a, b, c). Otherwise the failure is reported and null is returned.
		/// </summary>
		private static object InvokeMethodWorker(Type lookupMethodType, object obj, string methodName, params Object[] args)
		{
			try {
				return lookupMethodType.InvokeMember(methodName, BindingFlags.InvokeMethod, null, obj, args);
			} catch(TargetInvocationException e) {
				throw (e.InnerException);
			} catch(MissingMethodException e) {
				var method = lookupMethodType.GetMethod (methodName);
				if(method != null) {
					var argCount = method.GetParameters().Length;
					var newArgCount = args.Length;
					if(argCount != newArgCount) {
						// backwards compat, bleah:
						var newArgs = new object[argCount];
						for(int i = 0; i < argCount; ++i) {
							if(i >= newArgCount) {
								newArgs[i] = null;
							} else {
								newArgs[i] = args[i];
							}
						}
						return InvokeMethodWorker(lookupMethodType, obj, methodName, newArgs);
					}
				}
				Utils.UncaughtException("InvokeMethod:" + methodName, e);
				return null;
			}
		}

		/// <summary>
		/// The method is looked up on obj's runtime type, so obj must not be null.
		/// </summary>
		public static object InvokeMethod(String methodName, object obj, params Object[]args)
		{
			return InvokeMethodWorker(obj.GetType(), obj, methodName, args);
		}

		public static bool HasStaticMethod(String methodName, Type type) {
			return type.GetMethod(methodName) != null;
		}

		/// <summary>
		/// The Type is also passed as the target; InvokeMember ignores the target for static
		/// members.
		/// </summary>
		public static object InvokeStaticMethod(String methodName, Type type, params Object[]args)
		{
			return InvokeMethodWorker(type, type, methodName, args);
		}

		public static bool HasField(String propName, object obj) {
			return obj.GetType().GetField(propName) != null;
		}

		/// <summary>
		/// A Type argument reads a public static field of that type; any other object reads a
		/// public instance field of its runtime type.
		/// </summary>
		public static object GetField(string propName, object obj) {
			try {
				if ( obj is Type) {
					return ( obj as Type).InvokeMember(propName, BindingFlags.GetField | BindingFlags.Public | BindingFlags.Static, null, obj, new object[]{});
				} else {
					return obj.GetType().InvokeMember(propName, BindingFlags.GetField | BindingFlags.Instance | BindingFlags.Public, null, obj, new object[]{});
				}
			} catch(MissingFieldException e) {
				Utils.UncaughtException("GetField:" + propName, e);
				return null;
			}
		}

		public static object SetField(string propName, object obj, object val) {
			try {
				if ( obj is Type) {
					return ( obj as Type).InvokeMember(propName, BindingFlags.SetField | BindingFlags.Static | BindingFlags.Public, null, obj, new object[]{val});
				} else {
					return obj.GetType().InvokeMember(propName, BindingFlags.SetField | BindingFlags.Instance | BindingFlags.Public, null, obj, new object[]{val});
				}
			} catch(MissingFieldException e) {
				Utils.UncaughtException("SetField:" + propName, e);
				return null;
			}
		}

		public static bool HasProperty(string propName, object obj) {
			return obj.GetType().GetProperty(propName) != null;
		}

		/// <summary>
		/// Catches MissingMemberException, which also covers missing fields and methods.
		/// </summary>
		public static object GetProperty(string propName, object obj) {
			try {
				if ( obj is Type) {
					return ( obj as Type).InvokeMember(propName, BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Static, null, obj, new object[]{});
				} else {
					return obj.GetType().InvokeMember(propName, BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public, null, obj, new object[]{});
				}
			} catch(MissingMemberException e) {
				Utils.UncaughtException("GetProperty:" + propName, e);
				return null;
			}
		}

		public static object SetProperty(string propName, object obj, object val) {
			try {
				if ( obj is Type) {
					return ( obj as Type).InvokeMember(propName, BindingFlags.SetProperty | BindingFlags.Static | BindingFlags.Public, null, obj, new object[]{val});
				} else {
					return obj.GetType().InvokeMember(propName, BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.Public, null, obj, new object[]{val});
				}
			} catch(MissingMemberException e) {
				Utils.UncaughtException("SetProperty:" + propName, e);
				return null;
			}
		}

		/// <summary>
		/// toClone's StoreCloningData fills the data, and the first assembly in CloningAssemblies
		/// with a class of the same full name wins. That class's static ConstructFromCloningData
		/// builds the copy; the result is null when no assembly has the class.
		/// </summary>
		public static object Clone(object toClone)
		{
			var pass = new Dictionary<string, object>();
			string classNameToClone = GetClassName(toClone);
			InvokeMethod("StoreCloningData", toClone, Lang.StringDictionaryToRepr (pass));

			// The the class from the target assembly:
			Type targetClsType = null;
			foreach(var targetAssembly in CloningAssemblies) {
				targetClsType = targetAssembly.GetType(classNameToClone);
				if(targetClsType != null) break;
			}

			if(targetClsType == null) {
				return null;
			}
			return InvokeStaticMethod("ConstructFromCloningData", targetClsType, Lang.StringDictionaryToRepr(pass));
		}

		/// <summary>
		/// Copies each input entry into output, overwriting equal keys; an output that is not a
		/// Dictionary&lt;string, object&gt; is left untouched.
		/// </summary>
		public static void StoreCloningData(Dictionary<string, object> input, object output) {
			var outputNow = output as Dictionary<string, object>;
			if (outputNow != null) {
				foreach (var param in input.Keys) {
					outputNow[param] = input[param];
				}
			}
		}
	}
}
