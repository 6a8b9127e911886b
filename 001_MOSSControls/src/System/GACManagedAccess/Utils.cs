/*
 * Declares the native entry points and flag enums used to create an assembly name, enumerate the
 * assembly cache and enumerate install references. Each function returns an HRESULT as an int and
 * hands out its object through the out parameter.
 */
using System;
using System.Runtime.InteropServices;

namespace System.GACManagedAccess
{
	internal enum CreateAssemblyNameObjectFlags
	{
		CANOF_DEFAULT = 0,
		CANOF_PARSE_DISPLAY_NAME = 1,
	}

	[Flags]
	internal enum AssemblyCacheFlags
	{
		ZAP = 1,
		GAC = 2,
		DOWNLOAD = 4,
	}

	[Flags]
	internal enum AssemblyNameDisplayFlags
	{
		VERSION = 0x01,
		CULTURE = 0x02,
		PUBLIC_KEY_TOKEN = 0x04,
		PROCESSORARCHITECTURE = 0x20,
		RETARGETABLE = 0x80,
		/// <summary>
		/// Combines all five display flags into 0xA7 (0x01 | 0x02 | 0x04 | 0x20 | 0x80), so a
		/// display name includes every listed part.
		/// </summary>
		ALL = VERSION | CULTURE | PUBLIC_KEY_TOKEN | PROCESSORARCHITECTURE | RETARGETABLE
	}

	// fusion.dll entry points (mapped to the native stand-in under Mono by MOSSControls.dll.config).
	internal static class Utils
	{
		[DllImport("fusion.dll")]
		internal static extern int CreateAssemblyNameObject(out IAssemblyName ppAssemblyNameObj, [MarshalAs(UnmanagedType.LPWStr)] string szAssemblyName, CreateAssemblyNameObjectFlags flags, IntPtr pvReserved);

		[DllImport("fusion.dll")]
		internal static extern int CreateAssemblyEnum(out IAssemblyEnum ppEnum, IntPtr pUnkReserved, IAssemblyName pName, AssemblyCacheFlags flags, IntPtr pvReserved);

		[DllImport("fusion.dll")]
		internal static extern int CreateInstallReferenceEnum(out IInstallReferenceEnum ppRefEnum, IAssemblyName pName, int dwFlags, IntPtr pvReserved);
	}
}
