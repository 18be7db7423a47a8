namespace Nodus
{
	///Used by the string tools.
	public enum MathType
	{
		/// <summary>
		/// Operation categories the string tools use to sort operators.
		/// </summary>
		N_None,
		N_Add,
		N_Subtract,
		N_Multiply,
		N_Divide,
		N_Modulus,
		N_Equals,
		N_Misc,
		N_Bool,
		N_Other,
		N_Arithmetic,
	}
}
