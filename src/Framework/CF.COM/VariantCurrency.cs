using System;

namespace Odyssey.CFCOM
{
	/// <summary>
	/// Inform the Component Object the C# decimal type should be treated as a VARIANT CURRENCY type
	/// </summary>
	public class VariantCurrency
	{
		/// <summary>
		/// Sent as Value * 10000, truncated toward zero to a long, so only four decimal places
		/// survive: 1.23456 goes out as 12345 and comes back as 1.2345. Values past the long range
		/// divided by 10000 throw OverflowException.
		/// </summary>
		private decimal m_value;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public VariantCurrency()
		{
		}//VariantCurrency()

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">The value as a c# decimal that will be passed as a Currency type to the Component Object</param>
		public VariantCurrency(decimal value)
		{
			m_value = value;
		}//VariantCurrency()

		/// <summary>
		/// Accesses the decimal
		/// </summary>
		public decimal Value
		{
			get { return m_value; }
			set { m_value = value; }
		}//Value()

#region Object overrides

		/// <summary>
		/// Tests for equality
		/// </summary>
		/// <param name="obj">Object to test</param>
		/// <returns>True if the test object is a VariantCurrency object with a value the same as this one</returns>
		public override bool Equals(object obj)
		{
			// Value equality. decimal compares numerically, so 1.0 and 1.00 are equal and give the
			// same hash.
			return obj is VariantCurrency && (obj as VariantCurrency).m_value == this.m_value;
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

	}//VariantCurrency
}//Odyssey.CFCOM
