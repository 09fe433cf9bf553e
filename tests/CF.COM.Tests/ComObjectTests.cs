/*
 * Tests ComObject against StandIn.PropertyBag, which keeps any name that gets set on it. Values
 * round-trip through SetProperty and GetProperty, and an OutParameter carries back what a method
 * or an event handler writes. Failures surface as ComException, and several ComObjects can share
 * one handle.
 */
using System;
using System.Collections;
using System.Drawing;
using Xunit;

namespace Odyssey.CFCOM.Tests
{
	/// <summary>
	/// ComObject over the stand-in bridge's StandIn.PropertyBag.
	/// </summary>
	public class ComObjectTests
	{
		private const string PropertyBag = "StandIn.PropertyBag";

		[Fact]
		public void EachTypeComesBackAsPut()
		{
			using(ComObject bag = new ComObject(PropertyBag))
			using(ComObject inner = new ComObject(PropertyBag))
			{
				// Each value is stored under its own name (P0, P1, ...). The list includes a
				// string with a character above U+FFFF (a surrogate pair) and nested arrays, which
				// Assert.Equal compares element by element.
				object[] values = {
					null, (byte)200, (short)-1234, 42, 1.5f, 2.25, 12345.6789m, "h\u00e9llo \u20ac\U0001D11E", true,
					new DateTime(2024, 2, 29, 13, 45, 30), new VariantCurrency(12.3456m), new VariantError(ErrorCodes.E_FAIL),
					new byte[] { 1, 2, 255 }, new int[] { -1, 0, int.MaxValue }, new object[] { 1, "two", new object[] { 3.0 } },
				};
				for(int i = 0; i < values.Length; i++)
				{
					bag.Invoke("P" + i, InvokeFlags.SetProperty, values[i]);
					Assert.Equal(values[i], bag.Invoke("P" + i, InvokeFlags.GetProperty));
				}
				inner.Invoke("Name", InvokeFlags.SetProperty, "inner");
				bag.Invoke("Object", InvokeFlags.SetProperty, inner);
				// An object put as a property comes back as a ComObject with the same Handle.
				using(ComObject back = (ComObject)bag.Invoke("Object", InvokeFlags.GetProperty))
				{
					Assert.Equal(inner.Handle, back.Handle);
					Assert.Equal("inner", back.Invoke("Name", InvokeFlags.GetProperty));
				}
			}
		}

		[Fact]
		public void OutParameterGetsWhatTheMethodWrites()
		{
			using(ComObject bag = new ComObject(PropertyBag))
			{
				bag.Invoke("X", InvokeFlags.SetProperty, 7);
				OutParameter value = new OutParameter();
				// TryGet returns whether the name exists and writes the value into the
				// OutParameter; for the unset Y it returns false and Value stays null.
				Assert.Equal(true, bag.Invoke("TryGet", InvokeFlags.CallMethod, "X", value));
				Assert.Equal(7, value.Value);
				OutParameter missing = new OutParameter();
				Assert.Equal(false, bag.Invoke("TryGet", InvokeFlags.CallMethod, "Y", missing));
				Assert.Null(missing.Value);
			}
		}

		[Fact]
		public void FailuresThrowComExceptionWithTheirMessage()
		{
			ComException e = Assert.Throws<ComException>(() => new ComObject("No.Such.Class"));
			// The message is the HRESULT in 0x-prefixed hex, a colon, then the text.
			Assert.Equal("0x800401F3: Invalid class string", e.Message);
			using(ComObject bag = new ComObject(PropertyBag))
			{
				e = Assert.Throws<ComException>(() => bag.Invoke("Missing", InvokeFlags.GetProperty));
				Assert.Equal(ErrorCodes.DISP_E_MEMBERNOTFOUND, e.ErrorCode);
				Assert.Equal("0x80020003: No value was put under 'Missing'", e.Message);
				///// No text from the bridge: the ErrorCodes name.
				e = Assert.Throws<ComException>(() => bag.Invoke("X", InvokeFlags.SetProperty, new object()));
				Assert.Equal("0x80020005: DISP_E_TYPEMISMATCH", e.Message);
			}
		}

		[Fact]
		public void ForeachEnumeratesTheValues()
		{
			using(ComObject bag = new ComObject(PropertyBag))
			{
				bag.Invoke("A", InvokeFlags.SetProperty, 1);
				bag.Invoke("B", InvokeFlags.SetProperty, "b");
				ArrayList seen = new ArrayList();
				// Enumerating the ComObject yields the stored values, not their names, here in the
				// order they were set.
				foreach(object o in bag)
				{
					seen.Add(o);
				}
				Assert.Equal(new object[] { 1, "b" }, seen.ToArray());
			}
		}

		[Fact]
		public void AttachedHandleOutlivesItsFirstOwner()
		{
			ComObject first = new ComObject(PropertyBag);
			first.Invoke("X", InvokeFlags.SetProperty, "kept");
			// After first is disposed and its Handle zeroed, the object still answers through
			// second.
			using(ComObject second = new ComObject(first.Handle))
			{
				first.Dispose();
				Assert.Equal(IntPtr.Zero, first.Handle);
				Assert.Equal("kept", second.Invoke("X", InvokeFlags.GetProperty));
			}
		}

		[Fact]
		public void EventReachesHandlerAndOutParameterComesBack()
		{
			using(ComObject bag = new ComObject(PropertyBag))
			{
				string name = null;
				object[] arrived = null;
				bag.ComEvent += delegate(object sender, ComEventArgs e)
				{
					name = e.Name;
					// Parameters arrive in the order given after the event name, with index 3
					// being the caller's OutParameter, so the handler reads the incoming 0 before
					// overwriting it.
					arrived = new object[] { e.Parameters[0], e.Parameters[1], e.Parameters[2], ((OutParameter)e.Parameters[3]).Value };
					((OutParameter)e.Parameters[3]).Value = "written";
				};
				OutParameter reply = new OutParameter(0);
				bag.Invoke("Fire", InvokeFlags.CallMethod, "Changed", 1, "two", 2.5, reply);
				Assert.Equal("Changed", name);
				Assert.Equal(new object[] { 1, "two", 2.5, 0 }, arrived);
				// The handler's write travels back through the Fire call.
				Assert.Equal("written", reply.Value);
			}
		}

		[Fact]
		public void HandlerFailureFailsTheCall()
		{
			using(ComObject bag = new ComObject(PropertyBag))
			{
				bag.ComEvent += delegate(object sender, ComEventArgs e) { throw new InvalidOperationException("handler failed"); };
				// A throwing handler makes the firing Invoke throw with code 0x80020009 and the
				// handler's message.
				ComException failure = Assert.Throws<ComException>(() => bag.Invoke("Fire", InvokeFlags.CallMethod, "Changed"));
				Assert.Equal("0x80020009: handler failed", failure.Message);
			}
		}

		[Fact]
		public void NothingArrivesAfterRemovalOrDisposal()
		{
			int seen = 0;
			ComEventHandler handler = delegate(object sender, ComEventArgs e) { seen++; };
			ComObject listener = new ComObject(PropertyBag);
			using(ComObject bag = new ComObject(listener.Handle))
			{
				listener.ComEvent += handler;
				bag.Invoke("Fire", InvokeFlags.CallMethod, "Changed");
				listener.ComEvent -= handler;
				bag.Invoke("Fire", InvokeFlags.CallMethod, "Changed");
				listener.ComEvent += handler;
				listener.Dispose();
				bag.Invoke("Fire", InvokeFlags.CallMethod, "Changed");
			}
			// Fire goes through bag but reaches listener over the shared handle; only the first
			// Fire counts, since removal and then disposal each stop delivery.
			Assert.Equal(1, seen);
		}

		[Fact]
		public void InterfaceNameAndGuid()
		{
			using(ComObject bag = new ComObject(PropertyBag))
			{
				Assert.Equal("IStandInPropertyBag", bag.GetInterfaceName());
				Assert.Equal(new Guid("5f3e2a10-7c41-4b9d-9a2e-610c3d58b714"), bag.GetInterfaceGuid());
			}
		}

		[Fact]
		public void AddLicenseIsRefusedAndChangesNothing()
		{
			// Neither call throws, and an unset name still fails afterwards.
			ComObject.AddLicense("any key");
			ComControl.AddLicense("any key");
			using(ComObject bag = new ComObject(PropertyBag))
			{
				Assert.Throws<ComException>(() => bag.Invoke("Missing", InvokeFlags.GetProperty));
			}
		}

		[Fact]
		public void OleColorTranslatesBothWays()
		{
			// Red sits in the low byte: FromArgb(1, 2, 3) gives 0x030201.
			Assert.Equal(Color.FromArgb(1, 2, 3), OleColorTranslator.FromOle(0x030201));
			Assert.Equal(0x030201, OleColorTranslator.ToOle(Color.FromArgb(1, 2, 3)));
			// A value with the top bit set names a system color rather than RGB, and translates
			// back unchanged.
			Assert.Equal(SystemColors.ControlLight, OleColorTranslator.FromOle(unchecked((int)0x80000016)));
			Assert.Equal(unchecked((int)0x80000016), OleColorTranslator.ToOle(SystemColors.ControlLight));
		}
	}
}
