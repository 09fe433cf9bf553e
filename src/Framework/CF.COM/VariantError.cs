using System;

namespace Odyssey.CFCOM
{
	/// <summary>
	/// Inform the Component Object the C# int type should be treated as a VARIANT ERROR type
	/// </summary>
	public class VariantError
	{
		/// <summary>
		/// Wrapping the int makes g_VarToVariant send VT_ERROR instead of VT_I4. VT_ERROR values
		/// read back also arrive as VariantError.
		/// </summary>
		private int m_value;

		/// <summary>
		/// Constructor
		/// </summary>
		public VariantError()
		{
		}//VariantError()

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">The value as a c# int that will be passed as an Error type to the Component Object</param>
		public VariantError(int value)
		{
			m_value = value;
		}//VariantError()

		/// <summary>
		/// Accesses the int
		/// </summary>
		public int Value
		{
			get { return m_value; }
			set { m_value = value; }
		}//Value

#region Object overrides
		
		/// <summary>
		/// Tests for equality
		/// </summary>
		/// <param name="obj">Object to test</param>
		/// <returns>True if the test object is a VariantError object with a value the same as this one</returns>
		public override bool Equals(object obj)
		{
			// Equal when both are VariantError with the same code. The hash follows the int, so it
			// stays consistent with Equals.
			return obj is VariantError && (obj as VariantError).m_value == this.m_value;
		}//Equals()

		/// <summary>
		/// Gets the hash code for the object
		/// </summary>
		/// <returns>The hash code</returns>
		public override int GetHashCode()
		{
			return m_value.GetHashCode();
		} //GetHashCode()
#endregion

	}//VariantError
}//Odyssey.CFCOM
