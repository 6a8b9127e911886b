/*
 * Declares the COM interfaces of the native assembly cache API that the wrappers use to enumerate
 * cached assemblies, read their display names and walk their install references. PreserveSig on
 * each method makes it return its HRESULT as an int instead of throwing, so callers must check
 * every result themselves.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace System.GACManagedAccess
{
	// fusion.idl interfaces, declared up to the last method the wrappers call (vtable order kept).
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("CD193BC0-B4BC-11d2-9833-00C04FC31D2E")]
	internal interface IAssemblyName
	{
		[PreserveSig]
		int SetProperty(int PropertyId, IntPtr pvProperty, int cbProperty);

		[PreserveSig]
		int GetProperty(int PropertyId, IntPtr pvProperty, ref int pcbProperty);

		[PreserveSig]
		int Finalize();

		/// <summary>
		/// The caller supplies the StringBuilder and its capacity in pccDisplayName; dwDisplayFlags
		/// takes AssemblyNameDisplayFlags values.
		/// </summary>
		[PreserveSig]
		int GetDisplayName([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder szDisplayName, ref int pccDisplayName, uint dwDisplayFlags);
	}

	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("21b8916c-f28e-11d2-a473-00c04f8ef448")]
	internal interface IAssemblyEnum
	{
		/// <summary>
		/// Returns one name per call; callers stop enumerating on the HRESULT it returns.
		/// </summary>
		[PreserveSig]
		int GetNextAssembly(IntPtr pvReserved, out IAssemblyName ppName, int flags);
	}

	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("56b1a988-7c0c-4aa2-8639-c3eb5a90226f")]
	internal interface IInstallReferenceEnum
	{
		[PreserveSig]
		int GetNextInstallReferenceItem(out IInstallReferenceItem ppRefItem, int flags, IntPtr pvReserved);
	}

	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("582dac66-e678-449f-aba6-6faaec8a9394")]
	internal interface IInstallReferenceItem
	{
		[PreserveSig]
		int GetReference(out IntPtr ppRefData, int flags, IntPtr pvReserved);
	}
}
