// Stand-in for Windows CE's Microsoft.WindowsCE.Forms (MessageWindow, Message):
// only the members that CF.COM's ComObject uses.
using System;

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
	/// A window that only receives messages.
	/// </summary>
	public class MessageWindow : IDisposable
	{
		public IntPtr Hwnd { get; private set; }

		protected virtual void WndProc(ref Message m)
		{
		}//WndProc()

		public void Dispose()
		{
		}//Dispose()
	}//MessageWindow
}//Microsoft.WindowsCE.Forms
