// Stand-in for Windows CE's Microsoft.WindowsCE.Forms (MessageWindow, Message): only the
// members that CF.COM's ComObject uses, over the window table of the coredll stand-in.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsCE.Forms
{
	/// <summary>
	/// A window message.
	/// </summary>
	public struct Message
	{
		public IntPtr HWnd { get; set; }
		public int Msg { get; set; }
		public IntPtr WParam { get; set; }
		public IntPtr LParam { get; set; }
		public IntPtr Result { get; set; }
	}//Message

	/// <summary>
	/// A window that only receives messages, each handed to WndProc.
	/// </summary>
	public class MessageWindow : IDisposable
	{
		private delegate IntPtr WindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		///// Alive as long as the window.
		private WindowProc m_proc;

		public MessageWindow()
		{
			m_proc = new WindowProc(privateWndProc);
			this.Hwnd = CreateWindow(IntPtr.Zero, m_proc);
		}//MessageWindow()

		~MessageWindow()
		{
			DestroyWindow(this.Hwnd);
		}//Finalize()

		public IntPtr Hwnd { get; private set; }

		protected virtual void WndProc(ref Message m)
		{
		}//WndProc()

		public void Dispose()
		{
			DestroyWindow(this.Hwnd);
			this.Hwnd = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}//Dispose()

		private IntPtr privateWndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			Message m = new Message { HWnd = hWnd, Msg = msg, WParam = wParam, LParam = lParam };
			this.WndProc(ref m);
			return m.Result;
		}//privateWndProc()

		[DllImport("coredll")]
		private extern static IntPtr CreateWindow(IntPtr hWndParent, WindowProc proc);
		[DllImport("coredll")]
		private extern static bool DestroyWindow(IntPtr hWnd);
	}//MessageWindow
}//Microsoft.WindowsCE.Forms
