using System;
using System.Collections;
using System.Reflection;
using System.Text;

namespace CommonGui
{
	/// <summary>
	/// What the script editor's completion offers from the libraries that test scripts use
	/// (LibCommon, LibWeb, LibHTTP, LibTCP): the members of a class, and the parameters of a method.
	/// </summary>
	public class SignatureMethodManager
	{
		private Type[] m_types;

		public SignatureMethodManager()
		{
			ArrayList types = new ArrayList();
			foreach (Assembly assembly in new Assembly[] {
				typeof(LibCommon.Results).Assembly, typeof(LibWeb.WebPlayer).Assembly,
				typeof(LibHTTP.HttpRequest).Assembly, typeof(LibTCP.TcpRequest).Assembly })
			{
				foreach (Type type in assembly.GetTypes())
					if (type.IsPublic)
						types.Add(type);
			}
			m_types = (Type[])types.ToArray(typeof(Type));
		}

		/// <summary>
		/// The public methods and properties of the class named name, sorted and space-separated;
		/// empty when no class has that name.
		/// </summary>
		public string GetMethods(string name)
		{
			ArrayList names = new ArrayList();
			foreach (Type type in m_types)
			{
				if (type.Name != name)
					continue;
				foreach (MemberInfo member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
				{
					bool listed = (member is MethodInfo && !((MethodInfo)member).IsSpecialName) || member is PropertyInfo;
					if (listed && member.DeclaringType != typeof(object) && !names.Contains(member.Name))
						names.Add(member.Name);
				}
			}
			names.Sort(StringComparer.Ordinal);
			return string.Join(" ", (string[])names.ToArray(typeof(string)));
		}

		/// <summary>
		/// The parameter list of each public method named name (or of the constructors of the class
		/// named name), one "(type name, ...)" a line; empty when there is none.
		/// </summary>
		public string GetSignature(string name)
		{
			ArrayList signatures = new ArrayList();
			foreach (Type type in m_types)
			{
				ArrayList members = new ArrayList();
				if (type.Name == name)
					members.AddRange(type.GetConstructors());
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
					if (method.Name == name)
						members.Add(method);
				foreach (MethodBase method in members)
				{
					StringBuilder sb = new StringBuilder("(");
					ParameterInfo[] parameters = method.GetParameters();
					for (int i = 0; i < parameters.Length; i++)
					{
						if (i > 0)
							sb.Append(", ");
						sb.Append(parameters[i].ParameterType.Name).Append(' ').Append(parameters[i].Name);
					}
					sb.Append(')');
					if (!signatures.Contains(sb.ToString()))
						signatures.Add(sb.ToString());
				}
			}
			return string.Join("\n", (string[])signatures.ToArray(typeof(string)));
		}
	}
}
