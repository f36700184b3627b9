/*
 * Creates objects by full type name and reaches their public instance members by name, ignoring
 * case. The constructor searches every loaded assembly for a concrete type of that name, or leaves
 * ClassValue to be set later. GetProperty, SetProperty and InvokeMethod find a member by name and
 * argument count, convert the arguments to its parameter types, and run it through Call. Call
 * rethrows the called member's own exception instead of the reflection wrapper. ClassValue must be
 * set before any member is used.
 */
using System;
using System.Reflection;

namespace EVVOLIN.HR.PR.Reflection
{
	/// <summary>
	/// 后期绑定：按ProgID(类的全名)创建对象，按名称(不区分大小写)存取属性和调用方法，同COM的后期绑定
	/// </summary>
	public class ReflectionBinding
	{
		private const BindingFlags _flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
		private object _classValue;

		/// <param name="progID">ProgID，即“库名.类名”</param>
		/// <param name="createInstance">true时立即创建对象；false时等待设置ClassValue</param>
		public ReflectionBinding(string progID, bool createInstance)
		{
			if (createInstance)
				_classValue = Activator.CreateInstance(FindType(progID));
		}

		public object ClassValue
		{
			get { return _classValue; }
			set { _classValue = value; }
		}

		/// <summary>
		/// Returns the first matching type in assembly load order that is neither an interface nor
		/// abstract, and throws TypeLoadException when no assembly has one.
		/// </summary>
		private static Type FindType(string progID)
		{
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = asm.GetType(progID, false, true);
				if (t != null && !t.IsInterface && !t.IsAbstract)
					return t;
			}
			throw new TypeLoadException("无法创建对象 " + progID);
		}

		public object GetProperty(string name, params object[] args)
		{
			// A lone null argument means no index, so GetProperty("Name", null) reads a plain
			// property rather than looking for a one-parameter indexer.
			if (args != null && args.Length == 1 && args[0] == null)
				args = null;
			PropertyInfo p = FindProperty(name, args == null ? 0 : args.Length);
			return Call(() => p.GetValue(_classValue, Convert(args, p.GetIndexParameters())));
		}

		public void SetProperty(string name, object value)
		{
			PropertyInfo p = FindProperty(name, 0);
			Call(() => { p.SetValue(_classValue, ConvertTo(value, p.PropertyType), null); return null; });
		}

		public object InvokeMethod(string name, params object[] args)
		{
			if (args == null)
				args = new object[0];
			foreach (MethodInfo m in _classValue.GetType().GetMethods(_flags))
			{
				// The first method in reflection order with the right name and parameter count
				// wins, so overloads with the same count are not told apart by parameter type.
				if (string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Length)
					return Call(() => m.Invoke(_classValue, Convert(args, m.GetParameters())));
			}
			throw new MissingMethodException(_classValue.GetType().FullName, name);
		}

		public void InvokeMethodVoid(string name, params object[] args)
		{
			InvokeMethod(name, args);
		}

		// 同COM：报告被调对象自己的错误
		private static object Call(Func<object> call)
		{
			try
			{
				return call();
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		private PropertyInfo FindProperty(string name, int indexCount)
		{
			foreach (PropertyInfo p in _classValue.GetType().GetProperties(_flags))
			{
				if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase) && p.GetIndexParameters().Length == indexCount)
					return p;
			}
			throw new MissingMemberException(_classValue.GetType().FullName, name);
		}

		private static object[] Convert(object[] args, ParameterInfo[] pars)
		{
			// A null result means no arguments, which reflection accepts for parameterless
			// members.
			if (args == null || args.Length == 0)
				return null;
			object[] values = new object[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				Type t = pars[i].ParameterType;
				// A by-ref parameter is converted to its element type.
				values[i] = ConvertTo(args[i], t.IsByRef ? t.GetElementType() : t);
			}
			return values;
		}

		private static object ConvertTo(object value, Type type)
		{
			// Null, values already of the target type, and values that are not IConvertible pass
			// through unchanged. Anything else goes through ChangeType, which turns "12" into 12
			// for an Int32 parameter and throws when it cannot convert.
			if (value == null || type.IsInstanceOfType(value) || !(value is IConvertible))
				return value;
			return System.Convert.ChangeType(value, type);
		}
	}
}
