using System;
using System.ComponentModel;

namespace LibTools
{
	/// <summary>
	/// Offers the script languages that ScriptEngine.AssemblyGenerator compiles, for a property
	/// edited in a property grid: "C#" and "VB", and no other value.
	/// </summary>
	public class RuleLanguageConverter : StringConverter
	{
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			return new StandardValuesCollection(new string[] { "C#", "VB" });
		}
	}
}
