using System;
using System.Collections;
using System.ComponentModel;
using Microsoft.WindowsCE.Forms;
using Odyssey.CFCOM.Utility;

namespace Odyssey.CFCOM
{
	/// <summary>
	/// Defines methods and properties for working with a Component Object
	/// </summary>
	public class ComObject : Component, IDisposable, IEnumerable
	{
		/// <summary>
		/// Zero means no object. Otherwise this instance owns one reference, which privateDispose
		/// releases.
		/// </summary>
		private IntPtr m_hObj = IntPtr.Zero;
		private string m_progID = string.Empty;
		private ComEventHandler m_onComEvent = null;
		private MessageWindow m_MsgWin = null;
		/// <summary>
		/// Only meaningful while m_MsgWin is non-null, and reset to 0 together with it.
		/// </summary>
		private uint m_connectionPointCookie = 0;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public ComObject()
		{
		}//ComObject()

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="progID">The Component Object ProgID</param>
		public ComObject(string progID)
		{
			// Throws ComException if creation fails.
			this.ProgID = progID;
		}//ComObject()

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="handle">The raw IUnknown pointer</param>
		public ComObject(IntPtr handle)
		{
			// The Handle setter adds its own reference. The caller still owns the reference it
			// passed.
			this.Handle = handle;
		}//ComObject()

		/// <summary>
		/// Destructor
		/// </summary>
		~ComObject()
		{
			///// Destroy resources.
			Dispose(false);
		}//Finalize()

		/// <summary>
		/// Destroys the object
		/// </summary>
		public virtual void Dispose()
		{
			///// Destroy resources.
			Dispose(true);
		}//Dispose()

		/// <summary>
		/// Handles Dispose calls
		/// </summary>
		/// <param name="disposing">Disposing or Finalizing</param>
		protected override void Dispose(bool disposing)
		{
			// privateDispose takes the opposite flag. When finalizing, the message window is not
			// disposed because it may already be finalized.
			this.privateDispose(!disposing);
			base.Dispose(disposing);
		}//Dispose()

		/// <summary>
		/// Gets an enumerator for the object
		/// </summary>
		/// <returns>An enumerator</returns>
		public virtual IEnumerator GetEnumerator()
		{
			// Each enumerator reads the "Var" property on its own first pass.
			return new ComEnumerator(this);
		}//GetEnumerator()

		/// <summary>
		/// Invokes a method or accesses a property
		/// </summary>
		/// <param name="member">Member to call or property to access</param>
		/// <param name="flags">Bitwise combination of InvokeFlags enum values specifying how the method or property is to be invoked</param>
		/// <param name="parameters">Supplies the parameters to be used in a method, or a single parameter to be used for a put operation</param>
		/// <returns>The return value of the invoked method, or null if the method has no return value</returns>
		public virtual object Invoke(string member, InvokeFlags flags, params object[] parameters)
		{
			/// Declare flags.
			object retval = null;
			// Every native allocation starts at zero so the finally block frees only what was
			// created, both on success and on throw.
			IntPtr vars = IntPtr.Zero;
			IntPtr varResult = IntPtr.Zero;
			IntPtr excepInfo = IntPtr.Zero;
			IntPtr outvar = IntPtr.Zero;
			
			try
			{
				/// Declare flags.
				string devmsg = null;

				/// Convert C# object array to variant.
				int hr = cf.g_VarToVariant(parameters, out vars);
				// If the parameters cannot be converted, the call is never made and the conversion
				// error is thrown.
				if(0 <= hr)
				{
					/// Invoke method or access property.
					hr = cf.g_Invoke(m_hObj, member, (ushort)flags, vars, out varResult, out excepInfo);
					if(0 <= hr)
					{
						/// Convert variant to C# object result.
						if(IntPtr.Zero != varResult)
						{
							// varResult stays zero for members with no return value, which leaves
							// retval null.
							hr = cf.g_VariantToVar(varResult, out retval);
						}
						if(0 <= hr)
						{
							/// Convert [out] variants to C# parameter OutParameter.
							for(int i = 0; i < parameters.Length; i++)
							{
								// Index i in parameters matches element i of vars because the
								// array was converted element by element in order. Only
								// OutParameter entries are copied back.
								if(parameters[i] is OutParameter)
								{
									///// Get value.
									cf.g_GetOutVar(vars, i, out outvar);
									if(IntPtr.Zero != outvar)
									{
										object o = null;
										cf.g_VariantToVar(outvar, out o);
										((OutParameter)parameters[i]).Value = o;
										cf.g_DeleteVariant(outvar); ///// delete output parameter
										// Zeroed so the finally block does not delete it a second
										// time.
										outvar = IntPtr.Zero;
									}
								}
							}
						}
					}
					else
					{
						///// Error.
						if(IntPtr.Zero != excepInfo)
						{
							///// Get exception error info if available.
							object exep = null;
							// The exception info becomes the message only when it converts to a
							// string; otherwise the native lookup supplies the text.
							cf.g_VariantToVar(excepInfo, out exep);
							if(exep is string)
							{
								devmsg = exep as string;
							}
						}
					}
				}
				// One check covers failures from conversion, from the call itself and from result
				// conversion.
				if(0 > hr)
				{
					throw new ComException(hr, devmsg);
				}
			}
			finally
			{
				// Freed in reverse order of allocation. Each pointer is zero unless the step that
				// sets it ran.
				if(IntPtr.Zero != outvar)
				{
					cf.g_DeleteVariant(outvar);
				}
				if(IntPtr.Zero != excepInfo)
				{
					cf.g_DeleteVariant(excepInfo);
				}
				if(IntPtr.Zero != varResult)
				{
					cf.g_DeleteVariant(varResult);
				}
				if(IntPtr.Zero != vars)
				{
					cf.g_DeleteVariant(vars);
				}
		
			}
			return retval;
		}//Invoke()

		/// <summary>
		/// Gets the interface name for the Component Object
		/// </summary>
		/// <returns>Interface name for the Component Object</returns>
		public virtual string GetInterfaceName()
		{
			return cf.g_InterfaceName(m_hObj);
		}//GetInterfaceName()

		/// <summary>
		/// Gets the IID for the Component Object
		/// </summary>
		/// <returns>IID for the Component Object</returns>
		public virtual Guid GetInterfaceGuid()
		{
			return cf.g_InterfaceGuid(m_hObj);
		}//GetInterfaceGuid()

		/// <summary>
		/// Gets and sets the raw IUnknown pointer
		/// </summary>
		public virtual IntPtr Handle
		{
			get { return m_hObj; }
			set
			{
				/// Destroy.
				this.privateDispose(false);
				
				/// Set.
				if(IntPtr.Zero != value)
				{
					// AddRef comes before storing, so this instance owns a reference independent
					// of the caller's.
					cf.g_AddRef(value);
					m_hObj = value;

					// Handlers attached before an object existed get their sink now.
					if(null != m_onComEvent)
						this.privateCreateSink();
				}
			}//set
		}//Handle()

		/// <summary>
		/// Gets and sets the ProgID of the Component Object
		/// </summary>
		public virtual string ProgID
		{
			get { return m_progID; }
			set
			{
				///// Release existing resources.
				this.privateDispose(false);
				
				///// Create Component Object.
				if(null != value && 0 < value.Length)
				{
					int hr = cf.g_CreateFromProgID(
						value,
						out m_hObj);
					// The old object is already released, so on failure m_progID stays empty.
					if(0 > hr)
					{
						///// Error.
						throw new ComException(hr);
					}
					m_progID = value;
					if(null != m_onComEvent)
						this.privateCreateSink();
				}
			}
		}//ProgID

		/// <summary>
		/// Event for handling COM events
		/// </summary>
		public event ComEventHandler ComEvent
		{
			add
			{
				// The sink is created for the first handler. With no object yet this does nothing,
				// and the Handle or ProgID setter creates the sink later.
				if(null == m_onComEvent)
					this.privateCreateSink();
				/// No duplicates.
				m_onComEvent -= value;
				m_onComEvent += value;
			}
			remove
			{
				m_onComEvent -= value;
				// Removing the last handler disconnects and destroys the sink.
				if(null == m_onComEvent)
					this.privateDestroySink(false);
			}
		}//ComEvent event

		/// <summary>
		/// Raises the ComEvent event when a COM event notification is received
		/// </summary>
		/// <param name="e">The event arguments</param>
		protected virtual void OnComEvent(ComEventArgs e)
		{
			if(null != m_onComEvent)
				m_onComEvent(this, e);
		}//OnComEvent()

		/// <summary>
		/// Register a license key at run time.
		/// </summary>
		/// <param name="license">License key</param>
		public static void AddLicense(string license)
		{
			cf.AddLicense(license);
		}//AddLicense()

		////////////////////////////////////////////////////////////////////////////////
		// PRIVATE METHODS
		////////////////////////////////////////////////////////////////////////////////

		private void privateDispose(bool finalizing)
		{
			// The sink is disconnected before the release because disconnecting needs m_hObj.
			this.privateDestroySink(finalizing);
			if(IntPtr.Zero != m_hObj)
			{
				cf.g_Release(m_hObj);
			}
			m_hObj = IntPtr.Zero;
			m_progID = string.Empty;
		}//privateDispose()

		private void privateCreateSink()
		{
			// Only one sink exists at a time; any current one is torn down first.
			this.privateDestroySink(false);
			if(IntPtr.Zero != m_hObj)
			{
				///// The Windows message receiver.
				m_MsgWin = new applicationEvents(this);
				///// Connect sink to COM object.
				int hr = cf.g_ConnectToConnectionPoint(
					m_hObj,
					m_MsgWin.Hwnd,
					out m_connectionPointCookie);
				// On failure no sink remains and no exception is raised, so events simply do not
				// arrive.
				if(0 > hr)
				{
					///// Cleanup.
					m_MsgWin.Dispose();
					m_MsgWin = null;
					m_connectionPointCookie = 0;
				}
			}
		}//privateCreateSink()
		
		private void privateDestroySink(bool finalizing)
		{
			if(null != m_MsgWin)
			{
				// Uses the cookie from the connect call. When finalizing, the window object is
				// only dropped, not disposed.
				cf.g_DisconnectFromConnectionPoint(m_hObj, m_connectionPointCookie);
				/// Triggers WM_DESTROY in sink, release m_MsgWin handle.
				if(!finalizing)
				{
					m_MsgWin.Dispose();
				}
			}
			// Cleared unconditionally so repeated calls are no-ops.
			m_MsgWin = null;
			m_connectionPointCookie = 0;
		}//privateDestroySink()
		
		////////////////////////////////////////////////////////////////////////////////
		//	APPLICATION EVENTS CLASSES
		////////////////////////////////////////////////////////////////////////////////

		/////////////////////////////////////////////////////////
		// COM OBJECT
		/////////////////////////////////////////////////////////
		private class applicationEvents : MessageWindow
		{
			/// <summary>
			/// Hidden message window whose handle is given to the connection point. Notifications
			/// arrive as messages and are raised on the owner.
			/// </summary>
			private ComObject m_owner;

			public applicationEvents(ComObject owner)
			{
				m_owner = owner;
			}//applicationEvents()

			protected override void WndProc(ref Message m)
			{
				base.WndProc (ref m);
				switch(m.Msg)
				{
					// 0x0400 is WM_USER. WParam holds a variant array with the event name at index
					// 0 and slots 1 and 2 for an error code and message. LParam holds the
					// parameter array.
					case 0x0400: ///// COM event notification.
						m.Result = IntPtr.Zero;
						string strEvent = null;
						object[] nEventPars = null;
						try
						{
							if(m.WParam != IntPtr.Zero)
							{
								object objEvent = null;
								cf.g_VariantToVar(m.WParam, out objEvent); ///// get name
								if(objEvent is object[])
								{
									object[] pvarPars = (object[])objEvent;
									if(pvarPars.Length >= 1)
									{
										if(pvarPars[0] is string)
										{
											strEvent = (string)pvarPars[0];
										}
									}
								}
							}
							// A missing name or parameter array becomes an empty string or an
							// empty array, so handlers never see null.
							if(null == strEvent)
							{
								strEvent = string.Empty;
							}
							
							if(m.LParam != IntPtr.Zero)
							{
								object objPars = null;
								cf.g_VariantToVar(m.LParam, out objPars); ///// get parameters
								if(objPars is object[])
								{
									nEventPars = (object[])objPars;
								}
							}

							if(null == nEventPars)
							{
								nEventPars = new object[0];
							}
							
							///// Fire event.
							ComEventArgs e = new ComEventArgs(strEvent, nEventPars);
							// Handlers run synchronously on this window's thread. Afterwards each
							// OutParameter is written back by index into the LParam array.
							m_owner.OnComEvent(e);
							
							///// Convert C# parameters [out] to variant.
							for(int i = 0; i < nEventPars.Length; i++)
							{
								if(nEventPars[i] is OutParameter)
								{
									IntPtr varValue = IntPtr.Zero;
									cf.g_VarToVariant(nEventPars[i], out varValue);
									if(IntPtr.Zero != varValue)
									{
										cf.g_SetOutVar(m.LParam, i, varValue);
										cf.g_DeleteVariant(varValue);
									}
								}
							}
						}
						catch(Exception e)
						{
							// Any exception from a handler or a conversion is reported back. The
							// code is the ComException code or else E_FAIL, the message goes with
							// it, and the message result is DISP_E_EXCEPTION.
							object nErrorCode = ErrorCodes.E_FAIL;
							if(e is ComException)
							{
								nErrorCode = ((ComException)e).ErrorCode;
							}
							///// Convert and set error output parameter.
							IntPtr varErrorCode = IntPtr.Zero;
							cf.g_VarToVariant(nErrorCode, out varErrorCode);
							if(IntPtr.Zero != varErrorCode)
							{
								cf.g_SetOutVar(m.WParam, 1, varErrorCode);
								cf.g_DeleteVariant(varErrorCode);
							}

							///// Convert and set error message output parameter.
							IntPtr varMessage = IntPtr.Zero;
							cf.g_VarToVariant(e.Message, out varMessage);
							if(IntPtr.Zero != varMessage)
							{
								cf.g_SetOutVar(m.WParam, 2, varMessage);
								cf.g_DeleteVariant(varMessage);
							}

							m.Result = new IntPtr(ErrorCodes.DISP_E_EXCEPTION);
						}
						finally
						{
							// Disposable parameters, such as ComObject values from VT_DISPATCH,
							// are disposed once dispatch ends, so handlers must not keep them.
							// Values wrapped in OutParameter are not disposed here.
							if(null != nEventPars)
							{
								///// Cleanup COM Event parameter objects.
								foreach(object o in nEventPars)
								{
									if(o is IDisposable)
									{
										((IDisposable)o).Dispose();
									}
								}
							}
						}
	
						break;
				}
			}
		}//applicationEvents
	}//ComObject
}//Odyssey.CFCOM
