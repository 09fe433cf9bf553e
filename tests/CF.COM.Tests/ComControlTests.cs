/*
 * Runs one ComControl through its whole lifetime inside a shown Form: the ProgID is set once the
 * control has a parent, a property and a method go through Invoke, the fired event reaches
 * ComEvent, resizing shows as the object's Width and Height, and disposal zeroes the control's
 * handle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Odyssey.CFCOM.Tests
{
	/// <summary>
	/// ComControl hosting the stand-in bridge's StandIn.Control in a Form, under Xvfb.
	/// </summary>
	public class ComControlTests
	{
		[Fact]
		public void HostsResizesAndReleasesTheControl()
		{
			using(Form form = new Form())
			{
				ComControl control = new ComControl();
				form.Controls.Add(control);
				form.Show();
				string fired = null;
				control.ComEvent += delegate(object sender, ComEventArgs e) { fired = e.Name; };
				control.ProgID = "StandIn.Control";
				control.Invoke("Caption", InvokeFlags.SetProperty, "hello");
				Assert.Equal("hello", control.Invoke("Caption", InvokeFlags.GetProperty));
				control.Invoke("Fire", InvokeFlags.CallMethod, "Clicked");
				Assert.Equal("Clicked", fired);
				control.Size = new Size(200, 100);
				Assert.Equal(200, control.Invoke("Width", InvokeFlags.GetProperty));
				Assert.Equal(100, control.Invoke("Height", InvokeFlags.GetProperty));

				// A second owner of the same handle leaves something to call after the control
				// gives up its own.
				using(ComObject held = new ComObject(control.ComObject.Handle))
				{
					control.Dispose();
					Assert.Equal(IntPtr.Zero, control.ComObject.Handle);
					///// Its window is gone: no Width any more.
					Assert.Throws<ComException>(() => held.Invoke("Width", InvokeFlags.GetProperty));
				}
				ComControl unknown = new ComControl();
				form.Controls.Add(unknown);
				// An unknown ProgID fails at the assignment itself.
				Assert.Throws<ComException>(() => unknown.ProgID = "No.Such.Control");
			}
		}
	}
}
