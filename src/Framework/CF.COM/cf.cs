using System;
using System.Runtime.InteropServices;

namespace Odyssey.CFCOM.Utility
{
	/// <summary>
	/// DLL wrapper class, provides CF.NET thunking techniques for variants and CF.NET.
	/// </summary>
	internal class cf
	{
		/// <summary>
		/// VARIANT type codes. VT_ARRAY and VT_BYREF are flag bits combined with an element type,
		/// e.g. VT_ARRAY | VT_I4 is 0x2003.
		/// </summary>
		private const ushort VT_EMPTY = 0;
		private const ushort VT_NULL = 1;
		private const ushort VT_I2 = 2;
		private const ushort VT_I4 = 3;
		private const ushort VT_R4 = 4;
		private const ushort VT_R8 = 5;
		private const ushort VT_CY = 6;
		private const ushort VT_DATE = 7;
		private const ushort VT_BSTR = 8;
		private const ushort VT_DISPATCH = 9;
		private const ushort VT_ERROR = 10;
		private const ushort VT_BOOL = 11;
		private const ushort VT_VARIANT = 12;
		private const ushort VT_DECIMAL = 14;
		private const ushort VT_UI1 = 17;
		private const ushort VT_ARRAY = 0x2000;
		private const ushort VT_BYREF = 0x4000;

		////////////////////////////////////////////////////////////////////////////////
		// C# TO VARIANT
		////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		///  Variant failure containment.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#1")]
		private static extern int g_CreateFailureResult(uint dwError, out IntPtr pvar);

		/// <summary>
		///  Release a result allocated by the library.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#2")]
		private static extern int g_DeleteFailureResult(IntPtr varResult);

		/// <summary>
		///  C# byte/0..255 to variant.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#3")]
		private static extern int g_CreateValueResult(ushort vt, ref byte val, uint dwError, out IntPtr pvar);
		
		/// <summary>
		///  C# short to variant.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#3")]
		private static extern int g_CreateValueResult(ushort vt, ref short val, uint dwError, out IntPtr pvar);
		
		/// <summary>
		///  C# int to variant.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#3")]
		private static extern int g_CreateValueResult(ushort vt, ref int val, uint dwError, out IntPtr pvar);
		
		/// <summary>
		///  C# long to variant.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#3")]
		private static extern int g_CreateValueResult(ushort vt, ref long val, uint dwError, out IntPtr pvar);
		
		/// <summary>
		///  C# float to variant.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#3")]
		private static extern int g_CreateValueResult(ushort vt, ref float val, uint dwError, out IntPtr pvar);
		
		/// <summary>
		///  C# double to variant.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#3")]
		private static extern int g_CreateValueResult(ushort vt, ref double val, uint dwError, out IntPtr pvar);
		
		/// <summary>
		///  C# decimal to variant.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#3")]
		private static extern int g_CreateValueResult(ushort vt, ref decimal val, uint dwError, out IntPtr pvar);
		
		/// <summary>
		///  C# string to variant.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#3")]
		private static extern int g_CreateValueResult(ushort vt, string val, uint dwError, out IntPtr pvar);
		
		/// <summary>
		///  C# long (handle) to variant.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#3")]
		private static extern int g_CreateValueResult(ushort vt, IntPtr val, uint dwError, out IntPtr pvar);
		
		/// <summary>
		///  C# long (handle) to variant.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#3")]
		private static extern int g_CreateValueResult(ushort vt, ref IntPtr val, uint dwError, out IntPtr pvar);
	
		/// <summary>
		///  C# byte/0..255 array to variant.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#3")]
		private static extern int g_CreateValueResult(ushort vt, byte[] val, uint dwError, out IntPtr pvar);

		/// <summary>
		///  C# int array to variant array.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#3")]
		private static extern int g_CreateValueResult(ushort vt, int[] val, uint dwError, out IntPtr pvar);
		
		/// <summary>
		///  Variant to C# byte/0..255.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#4")]
		private static extern int g_GetValueResult(IntPtr pvar, out ushort vt, ref byte val, ref uint dwError);
		
		/// <summary>
		///  Variant to C# short.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#4")]
		private static extern int g_GetValueResult(IntPtr pvar, out ushort vt, ref short val, ref uint dwError);
		
		/// <summary>
		///  Variant to C# int.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#4")]
		private static extern int g_GetValueResult(IntPtr pvar, out ushort vt, ref int val, ref uint dwError);
		
		/// <summary>
		///  Variant to C# long.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#4")]
		private static extern int g_GetValueResult(IntPtr pvar, out ushort vt, ref long val, ref uint dwError);
		
		/// <summary>
		///  Variant to C# float.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#4")]
		private static extern int g_GetValueResult(IntPtr pvar, out ushort vt, ref float val, ref uint dwError);
		
		/// <summary>
		///  Variant to C# double.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#4")]
		private static extern int g_GetValueResult(IntPtr pvar, out ushort vt, ref double val, ref uint dwError);
		
		/// <summary>
		///  Variant to C# decimal.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#4")]
		private static extern int g_GetValueResult(IntPtr pvar, out ushort vt, ref decimal val, ref uint dwError);
		
		/// <summary>
		///  Variant to C# string.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#4")]
		private static extern int g_GetValueResult(IntPtr pvar, out ushort vt, IntPtr val, ref uint dwError);
		
		/// <summary>
		///  Variant to C# long (handle).
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#4")]
		private static extern int g_GetValueResult(IntPtr pvar, out ushort vt, ref IntPtr val, ref uint dwError);
		
		/// <summary>
		///  Variant to C# byte array.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#4")]
		private static extern int g_GetValueResult(IntPtr pvar, out ushort vt, byte[] val, ref uint dwError);
		
		/// <summary>
		///  Variant array to C# int array.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#4")]
		private static extern int g_GetValueResult(IntPtr pvar, out ushort vt, int[] val, ref uint dwError);

		/// <summary>
		///  Release variant from g_CreateValueResult().
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#5")]
		private static extern int g_DeleteValueResult(IntPtr v);

		/// <summary>
		///  Sets new value to a [out] or [in,out] variant array member.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#6")]
		private static extern int g_SetOutVarByHandle(IntPtr vars, int[] var_index, int cvar_index, IntPtr v);

		/// <summary>
		///  Gets value as variant of a [out] or [in,out] variant array member.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#7")]
		private static extern int g_GetOutVarByHandle(IntPtr vars, int[] var_index, int cvar_index, out IntPtr v);

		////////////////////////////////////////////////////////////////////////////////
		// COM WRAPPER
		////////////////////////////////////////////////////////////////////////////////
	
		/// <summary>
		///  Create a COM object from a ProgID.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#8")]
		private static extern int WinCreateFromProgID(string progID, out IntPtr phandle);

		/// <summary>
		///  Invoke a property or method by name.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#9")]
		private static extern int WinInvoke(IntPtr hObj, string member, ushort wFlags, IntPtr pvarInput, out IntPtr pvarResult, out IntPtr pvarExceptionInfo);

		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#10")]
		private static extern int WinQueryObject(IntPtr p, out IntPtr phandle);

		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#11")]
		private static extern int WinCreateFromHandle(IntPtr p, out IntPtr phandle);

		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#12")]
		private static extern int WinDestroy(IntPtr handle);
	
		/// <summary>
		///  Do IUnknown::AddRef().
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#13")]
		private static extern int WinAddRef(IntPtr handle);

		/// <summary>
		///  Release the COM object.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#14")]
		private static extern int WinRelease(IntPtr handle);

		////////////////////////////////////////////////////////////////////////////////
		// UTILITY
		////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		///  Convert a COM HRESULT to a error message.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#15")]
		private static extern int g_ErrorCodeToMessage(int errCode, out IntPtr ppszMessage);

		#region API
	
		////////////////////////////////////////////////////////////////////////////////
		// IConnectionPoint Wrappers.
		////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		///  Connect a window receiving events to the object's connection point.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#16")]
		private static extern int WinConnectToConnectionPoint(IntPtr hObj, IntPtr hWnd, out uint xConnectionPointCookie);

		/// <summary>
		/// Takes the cookie returned by WinConnectToConnectionPoint.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#17")]
		private static extern int WinDisconnectFromConnectionPoint(IntPtr hObj, uint xCookie);

		////////////////////////////////////////////////////////////////////////////////
		// ActiveX control hosting
		////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		///  Create an ActiveX control from a ProgID.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#18")]
		private static extern int WinCreateCOMControl(IntPtr hWndParent, string progID, out IntPtr hControl, out IntPtr hObj);

		////////////////////////////////////////////////////////////////////////////////
		// Interface information
		////////////////////////////////////////////////////////////////////////////////

		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#19")]
		private static extern int WinInterfaceName(IntPtr h, out IntPtr ppInterfaceName, IntPtr iid);

		/// <summary>
		/// Shares ordinal #19 with WinInterfaceName. Each wrapper passes zero for the output it
		/// does not use.
		/// </summary>
		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#19")]
		private static extern int WinInterfaceGuid(IntPtr h, IntPtr ppInterfaceName, byte[] iid);

		////////////////////////////////////////////////////////////////////////////////
		// Licensing
		////////////////////////////////////////////////////////////////////////////////

		[DllImport("Odyssey.CFCOM.1248.dll", EntryPoint="#20")]
		private static extern int WinAddLicense(string license);
	
		#endregion API

		/// <summary>
		/// Static members only.
		/// </summary>
		private cf()
		{
		}

		////////////////////////////////////////////////////////////////////////////////
		// C# / VARIANT EXPORT WRAPPER FUNCTIONS
		////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		///  Release a variant.
		/// </summary>
		public static int g_DeleteVariant(IntPtr v)
		{
			// Frees variants made by this library, including results, exception info and [out]
			// values.
			return g_DeleteValueResult(v);
		}//g_DeleteVariant()

		/// <summary>
		///  Set a variant value in an existing VARIANT.
		/// </summary>
		public static int g_SetOutVar(IntPtr vars, int i, IntPtr value)
		{
			///// Set value.
			int[] index_var = new int[1];
			// A one-element index array addresses a one-dimensional variant array.
			index_var[0] = i;			
			return g_SetOutVarByHandle(vars, index_var, 1, value);
		}//g_SetOutVar()

		/// <summary>
		///  Get a variant value in an existing VARIANT.
		/// </summary>
		public static int g_GetOutVar(IntPtr vars, int i, out IntPtr value)
		{
			///// Get value.
			int[] index_var = new int[1];
			index_var[0] = i;			
			return g_GetOutVarByHandle(vars, index_var, 1, out value);
		}//g_GetOutVar()

		/// <summary>
		///  Convert a C# value to a new variant, an OutParameter to a [out] variant of its value.
		/// </summary>
		public static int g_VarToVariant(object o, out IntPtr pvar)
		{
			// pvar is zero whenever no variant is produced, including for unsupported types.
			pvar = IntPtr.Zero;
			// Each case calls the #3 overload whose managed type matches the vt it passes. The
			// native entry reads val according to vt, so a vt must never be paired with another
			// managed type. For arrays the dwError argument carries the element count. string[]
			// and other reference-type arrays reach the object[] case through array covariance;
			// byte[] and int[] do not.
			switch(o)
			{
				case null:
					// null goes out as VT_EMPTY, and both VT_EMPTY and VT_NULL come back as null.
					return g_CreateValueResult(VT_EMPTY, IntPtr.Zero, 0, out pvar);
				case byte val:
					return g_CreateValueResult(VT_UI1, ref val, 0, out pvar);
				case short val:
					return g_CreateValueResult(VT_I2, ref val, 0, out pvar);
				case int val:
					return g_CreateValueResult(VT_I4, ref val, 0, out pvar);
				case float val:
					return g_CreateValueResult(VT_R4, ref val, 0, out pvar);
				case double val:
					return g_CreateValueResult(VT_R8, ref val, 0, out pvar);
				case decimal val:
					return g_CreateValueResult(VT_DECIMAL, ref val, 0, out pvar);
				case string val:
					return g_CreateValueResult(VT_BSTR, val, 0, out pvar);
				case bool val:
					// VARIANT_BOOL uses -1 for true and 0 for false.
					short boolVal = (short)(val ? -1 : 0);
					return g_CreateValueResult(VT_BOOL, ref boolVal, 0, out pvar);
				case DateTime val:
					// Example: 1900-01-01 12:00 gives 2.5. A value smaller than one day of ticks
					// is read as a time on 1899-12-30.
					double date = DateConverter.ToOADate(val.Ticks);
					return g_CreateValueResult(VT_DATE, ref date, 0, out pvar);
				case VariantCurrency val:
					// Example: 12.3456 becomes 123456. Fractions beyond four places are truncated.
					long cy = decimal.ToInt64(val.Value * 10000);
					return g_CreateValueResult(VT_CY, ref cy, 0, out pvar);
				case VariantError val:
					int scode = val.Value;
					return g_CreateValueResult(VT_ERROR, ref scode, 0, out pvar);
				case ComObject val:
					// A ComObject without an object passes a zero handle.
					return g_CreateValueResult(VT_DISPATCH, val.Handle, 0, out pvar);
				case byte[] val:
					return g_CreateValueResult(VT_ARRAY | VT_UI1, val, (uint)val.Length, out pvar);
				case int[] val:
					return g_CreateValueResult(VT_ARRAY | VT_I4, val, (uint)val.Length, out pvar);
				case object[] val:
					///// Variant array, set element by element.
					int hr = g_CreateValueResult(VT_ARRAY | VT_VARIANT, IntPtr.Zero, (uint)val.Length, out pvar);
					// Stops at the first failing element.
					for(int i = 0; i < val.Length && 0 <= hr; i++)
					{
						IntPtr element = IntPtr.Zero;
						hr = g_VarToVariant(val[i], out element);
						if(0 <= hr)
						{
							hr = g_SetOutVar(pvar, i, element);
							g_DeleteVariant(element);
						}
					}
					// On failure the partial array is freed, so the caller gets only an error and
					// a zero pointer.
					if(0 > hr && IntPtr.Zero != pvar)
					{
						g_DeleteVariant(pvar);
						pvar = IntPtr.Zero;
					}
					return hr;
				case OutParameter val:
					///// [out] variant referring to a copy of the value.
					IntPtr value = IntPtr.Zero;
					hr = g_VarToVariant(val.Value, out value);
					// If the value cannot be converted, nothing is created and pvar stays zero.
					if(0 <= hr)
					{
						hr = g_CreateValueResult(VT_BYREF | VT_VARIANT, value, 0, out pvar);
						g_DeleteVariant(value);
					}
					return hr;
			}
			// Types without a case, such as long, uint, char or other array types, give
			// DISP_E_TYPEMISMATCH.
			return ErrorCodes.DISP_E_TYPEMISMATCH;
		}//g_VarToVariant()

		/// <summary>
		///  Convert a variant to a C# value, a [out] variant to its value.
		/// </summary>
		public static int g_VariantToVar(IntPtr pvar, out object o)
		{
			ushort vt;
			// Callers here do not need the type; privateVariantToVar reports it for the array
			// case.
			return privateVariantToVar(pvar, out o, out vt);
		}//g_VariantToVar()

		private static int privateVariantToVar(IntPtr pvar, out object o, out ushort vt)
		{
			o = null;
			uint count = 0;
			///// Get type and count.
			int hr = g_GetValueResult(pvar, out vt, IntPtr.Zero, ref count);
			if(0 > hr)
			{
				return hr;
			}
			switch(vt)
			{
				case VT_EMPTY:
				case VT_NULL:
					break;
				case VT_UI1:
					byte byteVal = 0;
					hr = g_GetValueResult(pvar, out vt, ref byteVal, ref count);
					o = byteVal;
					break;
				case VT_I2:
					short shortVal = 0;
					hr = g_GetValueResult(pvar, out vt, ref shortVal, ref count);
					o = shortVal;
					break;
				case VT_I4:
					int intVal = 0;
					hr = g_GetValueResult(pvar, out vt, ref intVal, ref count);
					o = intVal;
					break;
				case VT_R4:
					float floatVal = 0;
					hr = g_GetValueResult(pvar, out vt, ref floatVal, ref count);
					o = floatVal;
					break;
				case VT_R8:
					double doubleVal = 0;
					hr = g_GetValueResult(pvar, out vt, ref doubleVal, ref count);
					o = doubleVal;
					break;
				case VT_DECIMAL:
					decimal decimalVal = 0;
					hr = g_GetValueResult(pvar, out vt, ref decimalVal, ref count);
					o = decimalVal;
					break;
				case VT_BSTR:
					IntPtr bstr = IntPtr.Zero;
					hr = g_GetValueResult(pvar, out vt, ref bstr, ref count);
					// count is the exact length, so embedded null characters are kept.
					o = Marshal.PtrToStringUni(bstr, (int)count);
					break;
				case VT_BOOL:
					short boolVal = 0;
					hr = g_GetValueResult(pvar, out vt, ref boolVal, ref count);
					// Any non-zero VARIANT_BOOL reads as true.
					o = 0 != boolVal;
					break;
				case VT_DATE:
					double date = 0;
					hr = g_GetValueResult(pvar, out vt, ref date, ref count);
					// Example: 2.5 becomes 1900-01-01 12:00.
					o = new DateTime(DateConverter.FromOADate(date));
					break;
				case VT_CY:
					long cy = 0;
					hr = g_GetValueResult(pvar, out vt, ref cy, ref count);
					// Example: 123456 becomes 12.3456.
					o = new VariantCurrency((decimal)cy / 10000);
					break;
				case VT_ERROR:
					int scode = 0;
					hr = g_GetValueResult(pvar, out vt, ref scode, ref count);
					o = new VariantError(scode);
					break;
				case VT_DISPATCH:
					IntPtr handle = IntPtr.Zero;
					hr = g_GetValueResult(pvar, out vt, ref handle, ref count);
					// The new ComObject adds its own reference, and a zero handle gives an empty
					// ComObject. The receiver owns it and disposes it.
					o = new ComObject(handle);
					break;
				case VT_ARRAY | VT_UI1:
					// The buffer is sized from the count reported by the first call.
					byte[] bytes = new byte[count];
					hr = g_GetValueResult(pvar, out vt, bytes, ref count);
					o = bytes;
					break;
				case VT_ARRAY | VT_I4:
					int[] ints = new int[count];
					hr = g_GetValueResult(pvar, out vt, ints, ref count);
					o = ints;
					break;
				case VT_ARRAY | VT_VARIANT:
					///// Element by element, [out] elements as OutParameter.
					object[] vars = new object[count];
					// Stops at the first failing element. o is still set to the partly filled
					// array, and hr holds the error.
					for(int i = 0; i < vars.Length && 0 <= hr; i++)
					{
						IntPtr element = IntPtr.Zero;
						hr = g_GetOutVar(pvar, i, out element);
						if(0 <= hr)
						{
							ushort vtElement;
							// Elements are converted recursively. An element holding VT_BYREF is
							// wrapped in OutParameter so its value can later be written back at
							// the same index.
							hr = privateVariantToVar(element, out vars[i], out vtElement);
							if(0 != (vtElement & VT_BYREF))
							{
								vars[i] = new OutParameter(vars[i]);
							}
							g_DeleteVariant(element);
						}
					}
					o = vars;
					break;
				case VT_BYREF | VT_VARIANT:
					IntPtr referred = IntPtr.Zero;
					// A by-ref variant is unwrapped to the value it refers to. Only the array case
					// adds the OutParameter wrapping.
					hr = g_GetValueResult(pvar, out vt, ref referred, ref count);
					if(0 <= hr)
					{
						hr = g_VariantToVar(referred, out o);
					}
					break;
				default:
					// Any other vt, including array types other than UI1, I4 and VARIANT, leaves o
					// null.
					hr = ErrorCodes.DISP_E_BADVARTYPE;
					break;
			}
			return hr;
		}//privateVariantToVar()

		////////////////////////////////////////////////////////////////////////////////
		// COM OPERATIONS
		////////////////////////////////////////////////////////////////////////////////
		
		/// <summary>
		///  Create a COM object from an ProgID.
		/// </summary>
		public static int g_CreateFromProgID(string progID, out IntPtr phandle)
		{
			return WinCreateFromProgID(progID, out phandle);
		}

		/// <summary>
		///  Invoke a property or method by name.
		/// </summary>
		public static int g_Invoke(IntPtr hObj, string member, ushort wFlags, IntPtr pvarInput, out IntPtr pvarResult, out IntPtr pvarExceptionInfo)
		{
			return WinInvoke(hObj, member, wFlags, pvarInput, out pvarResult, out pvarExceptionInfo);
		}

		public static int g_QueryObject(IntPtr p, out IntPtr phandle)
		{
			return WinQueryObject(p, out phandle);
		}

		public static int g_CreateFromHandle(IntPtr p, out IntPtr phandle)
		{
			return WinCreateFromHandle(p, out phandle);
		}

		public static int g_Destroy(IntPtr h)
		{
			return WinDestroy(h);
		}

		/// <summary>
		///  Do IUnknown::AddRef().
		/// </summary>
		public static int g_AddRef(IntPtr h)
		{
			return WinAddRef(h);
		}
		
		/// <summary>
		///  Release the COM object.
		/// </summary>
		public static int g_Release(IntPtr h)
		{
			return WinRelease(h);
		}
		
		/// <summary>
		///  Convert a error code returned from a function to a text message.
		/// </summary>
		public static string ErrorCodeToMessage(int nErrorCode)
		{
			string strResult = null;
			IntPtr value = IntPtr.Zero;
			// The message buffer is freed with g_DeleteFailureResult. The result is null when
			// there is no message, and ComException then falls back to ErrorCodes names.
			g_ErrorCodeToMessage(nErrorCode, out value);
			if(IntPtr.Zero != value)
			{
				strResult = Marshal.PtrToStringUni(value);
				g_DeleteFailureResult(value);
			}
			return strResult;
		}//ErrorCodeToMessage()

		/// <summary>
		///  Connect an event window to the object's connection point.
		/// </summary>
		public static int g_ConnectToConnectionPoint(IntPtr hObj, IntPtr hWnd, out uint xConnectionPointCookie)
		{
			return WinConnectToConnectionPoint(hObj, hWnd, out xConnectionPointCookie);
		}

		/// <summary>
		///  Disconnect from the object's connection point.
		/// </summary>
		public static int g_DisconnectFromConnectionPoint(IntPtr hObj, uint xCookie)
		{
			return WinDisconnectFromConnectionPoint(hObj, xCookie);
		}

		/// <summary>
		///  Create an ActiveX control window and its COM object.
		/// </summary>
		public static int g_CreateCOMControl(IntPtr hWndParent, string progID, out IntPtr hControl, out IntPtr hObj)
		{
			return WinCreateCOMControl(hWndParent, progID, out hControl, out hObj);
		}

		/// <summary>
		///  Gets the interface name of a COM object.
		/// </summary>
		public static string g_InterfaceName(IntPtr h)
		{
			IntPtr name = IntPtr.Zero;
			// Returns an empty string when the native call gives no name. The buffer is freed with
			// g_DeleteFailureResult.
			WinInterfaceName(h, out name, IntPtr.Zero);
			string strResult = null;
			if(IntPtr.Zero != name)
			{
				strResult = Marshal.PtrToStringUni(name);
				g_DeleteFailureResult(name);
			}
			if(null == strResult)
			{
				strResult = string.Empty;
			}
			return strResult;
		}//g_InterfaceName()

		/// <summary>
		///  Gets the IID of a COM object.
		/// </summary>
		public static Guid g_InterfaceGuid(IntPtr h)
		{
			// A GUID is 16 bytes, filled in place by the native call.
			byte[] iid = new byte[16];
			WinInterfaceGuid(h, IntPtr.Zero, iid);
			return new Guid(iid);
		}//g_InterfaceGuid()
		
		/// <summary>
		///  Adds a license key to the device store.
		/// </summary>
		public static int AddLicense(string license)
		{
			return WinAddLicense(license);
		}

		////////////////////////////////////////////////////////////////////////////////
		// UTILITIES
		////////////////////////////////////////////////////////////////////////////////
	
		private class Info
		{
			/// Number of ticks per millisecond
			internal const long TicksPerMillisecond = 10000;

			/// Number of ticks per second
			internal const long TicksPerSecond = TicksPerMillisecond * 1000;

			// Number of ticks per minute 600000000
			internal const long TicksPerMinute = TicksPerSecond * 60;

			// Number of ticks per hour 36000000000
			internal const long TicksPerHour = TicksPerMinute * 60;

			// Number of ticks per day 864000000000
			internal const long TicksPerDay = TicksPerHour * 24;

			// Milliseconds per time unit
			internal const int MillisPerSecond = 1000;

			// Milliseconds per minute
			internal const int MillisPerMinute = MillisPerSecond * 60;

			// Milliseconds per hour 
			internal const int MillisPerHour = MillisPerMinute * 60;

			// Milliseconds per day 
			internal const int MillisPerDay = MillisPerHour * 24;

			// Number of days in a non-leap year
			internal const int DaysPerYear = 365;

			// Number of days in 4 years
			internal const int DaysPer4Years = DaysPerYear * 4 + 1;

			// Number of days in 100 years
			internal const int DaysPer100Years = DaysPer4Years * 25 - 1;

			// Number of days in 400 years
			internal const int DaysPer400Years = DaysPer100Years * 4 + 1;

			// Number of days from 1/1/0001 to 12/30/1899
			internal const int DaysTo1899 = 693593;

			// Number of days from 1/1/0001 to 12/31/9999
			internal const int DaysTo10000 = DaysPer400Years * 25 - 366;

			/// <summary>
			/// The last tick of 9999-12-31: DaysTo10000 is 3652059 days, times TicksPerDay, minus
			/// one.
			/// </summary>
			internal const long MaxTicks = DaysTo10000 * TicksPerDay - 1;

			/// <summary>
			/// Cast to long first, because 3652059 days of 86400000 ms is about 3.16e14, beyond the
			/// int range.
			/// </summary>
			internal const long MaxMillis = (long)DaysTo10000 * MillisPerDay;

			/// <summary>
			/// Ticks at 1899-12-30 midnight, which is OA date 0.0.
			/// </summary>
			internal const long DoubleDateOffset = DaysTo1899 * TicksPerDay;
			// The minimum OA date is 0100/01/01 (Note it's year 100).
			// The maximum OA date is 9999/12/31
			internal const long OADateMinAsTicks = (DaysPer100Years - DaysPerYear) * TicksPerDay;

			internal const long DateTimeMaxTicks = MaxTicks;

			// All OA dates must be greater than (not >=) OADateMinAsDouble
			internal const double OADateMinAsDouble = -657435.0;

			// All OA dates must be less than (not <=) OADateMaxAsDouble
			internal const double OADateMaxAsDouble = 2958466.0;
		}

		private static class DateConverter
		{
			public static double ToOADate(long ticks)
			{
				// Zero ticks (DateTime.MinValue) maps to 0.0 rather than to a year-1 date.
				if (ticks == 0)
					return 0.0;

				// Example: 6 hours of ticks becomes 1899-12-30 06:00, which is 0.25.
				if (ticks < Info.TicksPerDay)			   // This is a ticks value
					ticks += Info.DoubleDateOffset;  // convert to double date range
	
				// Dates before year 100 cannot be OA dates and give 0.0.
				if (ticks < Info.OADateMinAsTicks)
					return 0.0;
				// Truncated to whole milliseconds, counted from 1899-12-30.
				long millis = (ticks - Info.DoubleDateOffset) / Info.TicksPerMillisecond;

				// Negative OA dates count whole days backward but the fraction forward. Example:
				// 1899-12-29 06:00 is -64800000 ms and frac is the same, so millis -= 21600000 *
				// 2, giving -108000000, which is -1.25.
				if (millis < 0) 
				{
					long frac = millis % Info.MillisPerDay;
					if (frac != 0) millis -= (Info.MillisPerDay + frac) * 2;
				}
				return (double)millis / Info.MillisPerDay;
			}//ToOADate()

			public static long FromOADate(double d)
			{
				// Out-of-range doubles are clamped to year 100 or to the last tick, not rejected.
				if (d <= Info.OADateMinAsDouble)
					return Info.OADateMinAsTicks;
				if (d >= Info.OADateMaxAsDouble)
					return Info.DateTimeMaxTicks;

				// Conversion to long will not cause an overflow here, as at this point the "d" is in between OADateMin and OADateMax
				long millis = (long)(d * Info.MillisPerDay + (d >= 0 ? 0.5 : -0.5));
				// The interesting thing here is when you have a value like 12.5 it all positive 12 days and 12 hours from 01/01/1899
				// However if you a value of -12.25 it is minus 12 days but still positive 6 hours, almost as though you meant -11.75 all negative
				// This line below fixes up the millis in the negative case
				if (millis < 0) 
				{
					// Example: -1.25 gives -108000000 ms. The remainder -21600000, doubled, is
					// subtracted, leaving -64800000, which is 1899-12-29 06:00.
					millis -= (millis % Info.MillisPerDay) * 2;
				}

				// Shifts the base from 1899-12-30 to 0001-01-01.
				millis += Info.DoubleDateOffset / Info.TicksPerMillisecond;

				// Clamped to DateTime.MinValue ticks below and to the last tick above.
				if (millis < 0)
					return 0L;
				if (millis >= Info.MaxMillis)
					return Info.DateTimeMaxTicks;
				return millis * Info.TicksPerMillisecond;
			}//FromOADate()
		}//DateConverter
	
	}//class cf
}//Odyssey.CFCOM.Utility
