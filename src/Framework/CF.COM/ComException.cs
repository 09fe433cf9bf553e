using System;

namespace Odyssey.CFCOM
{
	/// <summary>
	/// Exception thrown by the ComObject and ComControl classes
	/// </summary>
	public class ComException : Exception
	{
		/// <summary>
		/// Stays 0 when the parameterless constructor is used.
		/// </summary>
		private int m_errorCode;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public ComException()
		{
		}//ComException()

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="errorCode">The HRESULT of the error</param>
		public ComException(int errorCode) : base(GetMessage(errorCode, null))
		{
			m_errorCode = errorCode;
		}//ComException()
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="errorCode">The HRESULT of the error</param>
		/// <param name="message">The error message</param>
		public ComException(int errorCode, string message) : base(GetMessage(errorCode, message))
		{
			m_errorCode = errorCode;
		}//ComException()

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="errorCode">The HRESULT of the error</param>
		/// <param name="message">The error message</param>
		/// <param name="inner">The inner exception</param>
		public ComException(int errorCode, string message, System.Exception inner) : base(GetMessage(errorCode, message), inner)
		{
			m_errorCode = errorCode;
		}//ComException()

		/// <summary>
		/// Gets the error code
		/// </summary>
		public int ErrorCode
		{
			get { return m_errorCode; }
		}//ErrorCode()

		/// <summary>
		/// Gets a friendly error message
		/// </summary>
		/// <param name="hr">The error code</param>
		/// <param name="message">An optional error message</param>
		/// <returns>A friendly error message</returns>
		private static string GetMessage(int hr, string message)
		{
			// A non-empty message from the caller wins over the native lookup.
			string msg = (null != message && 0 < message.Length)
				? message
				: Utility.cf.ErrorCodeToMessage(hr);
			if(null == msg || msg.Length == 0)
			{
				///// Either no code message found or generated, check reflection for known names.
				msg = null;
				// Fallback: the name of a public ErrorCodes field equal to hr. Renaming a constant
				// changes the message text.
				System.Reflection.FieldInfo[] xFields = typeof(ErrorCodes).GetFields();
				for(int i = 0, cFields = xFields.Length; i < cFields && null == msg; i++)
				{
					// GetValue returns a boxed int and Equals(hr) boxes hr too, so values are
					// compared, not references.
					if(xFields[i].GetValue(null).Equals(hr))
						msg = xFields[i].Name; //error description not found, using name
				}
				if(null == msg)
				{
					msg = "Unknown Error"; ///// Known name not found, use generic message.
				}
			}
			
			// X prints the two's-complement bits of a negative int, e.g. hr = -1 gives
			// "0xFFFFFFFF: " followed by the message.
			return string.Format("0x{0:X}: {1}", hr, msg);
		}//GetMessage()
	}//ComException
}//Odyssey.CFCOM
