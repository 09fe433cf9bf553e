using System;

namespace Odyssey.CFCOM
{
	/// <summary>
	/// Describes how a member of a Component Object is invoked
	/// </summary>
	[Flags]
	public enum InvokeFlags : int
	{
		DISPATCH_METHOD = 1,
		DISPATCH_PROPERTYGET = 2,
		DISPATCH_PROPERTYPUT = 4,
		DISPATCH_PROPERTYPUTREF = 8,
		/// <summary>
		/// CallMethod and GetProperty are both 3, allowing either a method or a property get.
		/// SetProperty is 12. Invoke passes the value cast to ushort.
		/// </summary>
		CallMethod = DISPATCH_METHOD | DISPATCH_PROPERTYGET,
		GetProperty = DISPATCH_METHOD | DISPATCH_PROPERTYGET,
		SetProperty = DISPATCH_PROPERTYPUT | DISPATCH_PROPERTYPUTREF,
	}//InvokeFlags
}//Odyssey.CFCOM
