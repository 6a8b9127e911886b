/*
 * Mirrors a native structure in sequential layout. The constructor stores the type's own marshaled
 * size in cbSize, and flags stays zero.
 */
using System;
using System.Runtime.InteropServices;

namespace System.GACManagedAccess
{
	// FUSION_INSTALL_REFERENCE: who holds an assembly in the global cache.
	[StructLayout(LayoutKind.Sequential)]
	public class InstallReference
	{
		public InstallReference(Guid guidScheme, string identifier, string description)
		{
			cbSize = Marshal.SizeOf(typeof(InstallReference));
			this.guidScheme = guidScheme;
			this.identifier = identifier;
			this.description = description;
		}

		int cbSize;
		int flags;
		Guid guidScheme;
		[MarshalAs(UnmanagedType.LPWStr)]
		string identifier;
		[MarshalAs(UnmanagedType.LPWStr)]
		string description;
	}
}
