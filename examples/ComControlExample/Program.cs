/*
 * Demonstrates the Odyssey.CFCOM wrappers from a console: a ComControl on a shown Form has its
 * size read back through Invoke, and a ComObject gets typed properties set and read, a method call
 * with an out argument, a handled event and enumeration.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Odyssey.CFCOM;

namespace Odyssey.CFCOM.Example
{
	/// <summary>
	/// A Form hosting a ComControl, and a ComObject put to work; prints what each call returns.
	/// </summary>
	public class Program
	{
		public static void Main()
		{
			// The using blocks dispose in reverse order, so bag goes first and form last.
			using(Form form = new Form())
			using(ComControl control = new ComControl())
			using(ComObject bag = new ComObject("StandIn.PropertyBag"))
			{
				form.Controls.Add(control);
				form.Show();
				control.ProgID = "StandIn.Control";
				control.Size = new Size(160, 90);
				Console.WriteLine("control {0}: {1} x {2}", control.ComObject.GetInterfaceName(),
					control.Invoke("Width", InvokeFlags.GetProperty), control.Invoke("Height", InvokeFlags.GetProperty));

				// Each value is set as property P0, P1 and so on, then read back to print its
				// runtime type.
				object[] values = { 42, 2.5, "text", true, new DateTime(2024, 2, 29, 13, 45, 0), new VariantCurrency(9.99m), new int[] { 1, 2, 3 } };
				for(int i = 0; i < values.Length; i++)
				{
					bag.Invoke("P" + i, InvokeFlags.SetProperty, values[i]);
					object back = bag.Invoke("P" + i, InvokeFlags.GetProperty);
					Console.WriteLine("get P{0}: {1} {2}", i, back.GetType().Name, Show(back));
				}

				OutParameter value = new OutParameter();
				object held = bag.Invoke("TryGet", InvokeFlags.CallMethod, "P2", value);
				Console.WriteLine("TryGet P2: {0}, [out] {1}", held, value.Value);

				// The handler is attached before Fire is invoked; it casts the second event
				// parameter to OutParameter and overwrites its Value.
				bag.ComEvent += delegate(object sender, ComEventArgs e)
				{
					Console.WriteLine("event {0}({1}, {2})", e.Name, e.Parameters[0], ((OutParameter)e.Parameters[1]).Value);
					((OutParameter)e.Parameters[1]).Value = "handled";
				};
				OutParameter reply = new OutParameter("asked");
				bag.Invoke("Fire", InvokeFlags.CallMethod, "Changed", 7, reply);
				Console.WriteLine("Fire: [out] {0}", reply.Value);

				foreach(object o in bag)
				{
					Console.WriteLine("foreach: {0}", Show(o));
				}
			}
		}//Main()

		private static object Show(object o)
		{
			// Unwraps VariantCurrency to its Value and joins an int array, so {1,2,3} prints as
			// 1,2,3.
			return o is VariantCurrency ? ((VariantCurrency)o).Value : o is int[] ? string.Join(",", (int[])o) : o;
		}//Show()
	}//Program
}//Odyssey.CFCOM.Example
