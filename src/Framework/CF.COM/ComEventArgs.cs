using System;

namespace Odyssey.CFCOM
{
	/// <summary>
	/// Delegate declaration.
	/// </summary>
	public delegate void ComEventHandler(object sender, ComEventArgs e);

	/// <summary>
	/// Defines a class for Component Object events and their arguments
	/// </summary>
	public class ComEventArgs : EventArgs
	{
		/// <summary>
		/// When raised by ComObject, Name is never null (empty if missing) and Parameters is never
		/// null (empty if missing).
		/// </summary>
		private string m_eventName;
		private object[] m_parameters;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">The event name</param>
		/// <param name="parameters">The parameters passed from the Component Object</param>
		public ComEventArgs(string name, object[] parameters)
		{
			m_eventName = name;
			// The array is kept as given. OutParameter elements in it are read back after handlers
			// return, so a handler sets their Value to answer the event source.
			m_parameters = parameters;
		}//ComEventArgs()

		/// <summary>
		/// Gets the event name
		/// </summary>
		public string Name
		{
			get { return m_eventName; }
		}//Name()

		/// <summary>
		/// Gets the parameters
		/// </summary>
		public object[] Parameters
		{
			get { return m_parameters; }
		}//Parameters()
	}//ComEventArgs
}//Odyssey.CFCOM
