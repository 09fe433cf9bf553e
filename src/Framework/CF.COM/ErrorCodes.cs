/*
 * Holds HRESULT values as named int constants, and the private constructor stops instances.
 * ComException.GetMessage reflects over these public fields and uses a field's name as the message
 * when no other text is found. The event sink returns E_FAIL and DISP_E_EXCEPTION from here.
 */
namespace Odyssey.CFCOM
{
	/// <summary>
	/// Describes some common Automation error codes
	/// </summary>
	public class ErrorCodes
	{
		private ErrorCodes()
		{
		}
	
		public const int E_NOTIMPL = -2147467263;
		public const int E_NOINTERFACE = -2147467262;
		public const int E_FAIL = -2147467259;
		public const int E_UNEXPECTED = -2147418113;
		public const int E_ACCESSDENIED = -2147024891;
		public const int E_OUTOFMEMORY = -2147024882;
		public const int E_INVALIDARG = -2147024809;
		public const int DISP_E_MEMBERNOTFOUND = -2147352573;
		public const int DISP_E_PARAMNOTFOUND = -2147352572;
		public const int DISP_E_TYPEMISMATCH = -2147352571;
		public const int DISP_E_UNKNOWNNAME = -2147352570;
		public const int DISP_E_BADVARTYPE = -2147352568;
		public const int DISP_E_EXCEPTION = -2147352567;
		public const int DISP_E_OVERFLOW = -2147352566;
		public const int DISP_E_BADINDEX = -2147352565;
		public const int DISP_E_BADPARAMCOUNT = -2147352562;
		public const int DISP_E_PARAMNOTOPTIONAL = -2147352561;
	}
}
