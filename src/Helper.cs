using System;

namespace Nodus
{
	/// <summary>
	/// Shared helpers for array values and SubTypeOf wrappers held as object.
	/// </summary>
	public static class Helper
	{
		/// <summary>
		/// The length of the array given, 0 for null.
		/// </summary>
		public static int GetArrayLength(object ArrayObject)
		{
			if (ArrayObject == null)
			{
				return 0;
			}
			return ((Array)ArrayObject).Length;
		}

		/// <summary>
		/// Sets the type held by a SubTypeOf wrapper whose closed type is WrapperType.
		/// </summary>
		public static void SetSubType(this object Wrapper, Type WrapperType, Type SubType)
		{
			WrapperType.GetField("Type").SetValue(Wrapper, SubType);
		}

		/// <summary>
		/// Returns the type held by a SubTypeOf wrapper whose closed type is WrapperType.
		/// </summary>
		public static Type GetSubType(this object Wrapper, Type WrapperType)
		{
			return (Type)WrapperType.GetField("Type").GetValue(Wrapper);
		}
	}
}
