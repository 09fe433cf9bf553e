using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using Odyssey.CFCOM.Utility;

namespace Odyssey.CFCOM
{
	/// <summary>
	/// Summary description for ComControl.
	/// </summary>
	public class ComControl : Control
	{
		private string m_progID = string.Empty;
		private IntPtr m_hWnd;
		private IntPtr m_hControl;
		private ComObject m_xObj = new ComObject();
		
		public ComControl()
		{
			// Default size for a new control; the hosted window is sized to match in OnResize.
			this.Bounds = new Rectangle(0, 0, 120, 80);
		}
		~ComControl()
		{
			///// Destroy resources.
			Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
			// privateDispose takes the opposite flag. During finalization m_xObj may already be
			// finalized, so it is left alone and only the native window is destroyed.
			this.privateDispose(!disposing);
			base.Dispose(disposing);
		}//Dispose()

		////////////////////////////////////////////////////////////////////////////////
		// COM MEMBER INVOKATION
		////////////////////////////////////////////////////////////////////////////////

		public virtual object Invoke(string member, InvokeFlags flags, params object[] parameters)
		{
			return m_xObj.Invoke(member, flags, parameters);
		}//Invoke()

		////////////////////////////////////////////////////////////////////////////////
		// EMULATION OF C# AND VISUAL BASIC .NET CONTROL PROGID PROPERTY SET
		////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		///  Get and set the ProgID of the ActiveX control.
		/// </summary>
		public virtual string ProgID
		{
			get { return m_progID; }
			// Setting always tears down the current control first. A null or empty value leaves
			// the control with no hosted window and an empty ProgID.
			set
			{
				///// Release existing resources.
				this.privateDispose(false);
				
				///// Create an ActiveX control.
				if(null != value && 0 < value.Length)
				{
					// Capturing the mouse for a moment lets GetCapture return this control's
					// native window handle, which becomes the parent of the ActiveX window.
					// Capture is released at once.
					this.Capture = true;
					m_hWnd = GetCapture();
					this.Capture = false;
					IntPtr hObj = IntPtr.Zero;
					int hr = cf.g_CreateCOMControl(m_hWnd, value, out m_hControl, out hObj);
					// m_xObj.Handle adds its own reference. The reference returned by creation is
					// released right after, so m_xObj ends up holding the only one.
					if(0 <= hr)
					{
						///// Set the COM object handle.
						m_xObj.Handle = hObj;
						///// Release extra reference to the control object.
						cf.g_Release(hObj);
						m_progID = value;
						return;
					}
					else
					{
						// On failure the old control is already gone and ProgID stays empty.
						throw new ComException(hr);
					}
				}
			}//set
		}//ProgID

		////////////////////////////////////////////////////////////////////////////////
		// EMULATION OF C# AND VISUAL BASIC .NET CONTROL COMOBJECT PROPERTY GET
		////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		///  Get the ActiveX control object.
		/// </summary>
		public virtual ComObject ComObject
		{
			get { return m_xObj; }
		}

		////////////////////////////////////////////////////////////////////////////////
		// EMULATION OF C# AND VISUAL BASIC .NET CONTROL COMEVENT EVENT HANLDER
		////////////////////////////////////////////////////////////////////////////////

		public event ComEventHandler ComEvent
		{
			add { m_xObj.ComEvent += value; }
			remove { m_xObj.ComEvent -= value; }
		}//EventHandler

		////////////////////////////////////////////////////////////////////////////////
		// EMULATION OF C# AND VISUAL BASIC .NET CONTROL RESIZE AND FOCUS HANDLING
		////////////////////////////////////////////////////////////////////////////////

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			// Focus is forwarded to the hosted window so that keyboard input reaches the ActiveX
			// control.
			if(IntPtr.Zero != m_hControl)
				SetFocus(m_hControl);
		}

		protected override void OnResize(EventArgs e)
		{
			// The hosted window always fills the whole client area. It is moved before Resize
			// handlers run.
			if(IntPtr.Zero != m_hControl)
				MoveWindow(m_hControl, 0, 0, this.Width, this.Height, true);
			base.OnResize(e);
		}

		////////////////////////////////////////////////////////////////////////////////
		//	HELPERS
		////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		///  Free resources.
		/// </summary>
		private void privateDispose(bool finalizing)
		{
			// m_xObj has its own finalizer, so it is only disposed on an explicit Dispose.
			if(!finalizing)
			{
				m_xObj.Dispose();
			}
			if(IntPtr.Zero != m_hControl)
			{
				DestroyWindow(m_hControl);
			}
			// Fields are reset so that a second call, or a later ProgID set, finds nothing to
			// destroy.
			m_progID = string.Empty;
			m_hWnd = IntPtr.Zero;
			m_hControl = IntPtr.Zero;
		}//privateDispose()

		////////////////////////////////////////////////////////////////////////////////
		// API FUNCTIONS
		////////////////////////////////////////////////////////////////////////////////

		[DllImport("coredll")]
		private extern static IntPtr GetCapture();
		[DllImport("coredll")]
		private extern static IntPtr SetFocus(IntPtr hWnd);
		[DllImport("coredll")]
		private extern static bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);
		[DllImport("coredll")]
		private extern static bool DestroyWindow(IntPtr hWnd);

		////////////////////////////////////////////////////////////////////////////////
		// LICENSING
		////////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Register a license key at run time.
		/// </summary>
		/// <param name="license">License key</param>
		public static void AddLicense(string license)
		{
			cf.AddLicense(license);
		}//AddLicense()
	}//ComControl
}//Odyssey.CFCOM
