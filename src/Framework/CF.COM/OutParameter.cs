namespace Odyssey.CFCOM
{
	/// <summary>
	/// Defines a pointer to a value used when making COM Invoke calls
	/// </summary>
	public class OutParameter
	{
		/// <summary>
		/// As an Invoke parameter it becomes a by-ref variant, and Value is replaced with the
		/// returned value. As an event parameter, the handler sets Value to answer the source.
		/// </summary>
		private object m_value;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public OutParameter()
		{
		}//OutParameter()

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value">The value of the out parameter</param>
		public OutParameter(object value)
		{
			m_value = value;
		}//OutParameter()

		/// <summary>
		/// Gets and sets the value of the OutParameter object
		/// </summary>
		public object Value
		{
			get { return m_value; }
			set { m_value = value; }
		}//Value()
	}//OutParameter
}//Odyssey.CFCOM
