using System;
using System.Text;
using System.Runtime.InteropServices;

namespace System.GACManagedAccess
{
	// AssemblyCacheEnum
	//
	//      Encapsulates the IAssemblyEnum. Provides
	//		GetNextAssembly() to enumerate assemblies in the global cache.
	//		For more information see IAssemblyEnum.
	//
	//		Please see includes/fusion.idl for more information.
	//
	//
	[ComVisible(false)]
	public class AssemblyCacheEnum
	{

		/// <summary>
		/// A null name leaves the filter null, so every assembly in the global cache is enumerated.
		/// Any failing step throws from the constructor.
		/// </summary>
		public AssemblyCacheEnum(string assemblyName)
		{
			IAssemblyName nameObject = null;

			int hr = 0;

			if( assemblyName != null )
			{
				hr = Utils.CreateAssemblyNameObject(
					out nameObject,
					assemblyName, 
					CreateAssemblyNameObjectFlags.CANOF_PARSE_DISPLAY_NAME , 
					IntPtr.Zero );
			}

			// hr starts at zero so that a null name still reaches enumerator creation.
			if( hr >= 0 )
			{
				hr = Utils.CreateAssemblyEnum( 
					out m_AssemblyEnum, 
					IntPtr.Zero, 
					nameObject, 
					AssemblyCacheFlags.GAC, 
					IntPtr.Zero);
			}

			if( hr < 0 )
			{
				// Any errors here should be propogated to the caller.
				Marshal.ThrowExceptionForHR( hr );
			}
		}

		public string GetNextAssembly()
		{
			int hr = 0;
			IAssemblyName fusionName = null;

			// Once the end is reached, no further native call is made and every later call returns
			// null.
			if( done )
			{
				return null;
			}

			hr = m_AssemblyEnum.GetNextAssembly( IntPtr.Zero, out fusionName, 0);

			if( hr < 0 )
			{
				// Any errors here should be propogated to the caller.
				Marshal.ThrowExceptionForHR( hr );
			}

			if( fusionName != null )
			{
				string displayName = GetFullName( fusionName );
				return displayName;
			}

			// null means no more assemblies
			done = true;

			return null;
		}

		private string GetFullName( IAssemblyName fusionAsmName )
		{
			string displayName;
			// The buffer holds 1024 characters. A failing hr throws rather than returning a
			// partial name.
			StringBuilder sb = new StringBuilder(1024);

			int iBuflen = 1024;
			int hr = fusionAsmName.GetDisplayName( sb, ref iBuflen, 
				(uint)AssemblyNameDisplayFlags.ALL );

			if( hr < 0 )
			{
				// Any errors here should be propogated to the caller.
				Marshal.ThrowExceptionForHR( hr );
			}

			displayName = sb.ToString();
			return displayName;
		}

		private bool done;

		private IAssemblyEnum m_AssemblyEnum = null;
	}

	// AssemblyCacheInstallReferenceEnum
	//
	//
	//		Encapsulates the IInstallReferenceEnum. Provides methods
	//		to GetNextReference() for all references. For more information on how to
	//		use IInstallReferenceEnum, please see fusion.idl
	//
	//

	public class AssemblyCacheInstallReferenceEnum
	{

		public AssemblyCacheInstallReferenceEnum(string assemblyName)
		{
			IAssemblyName nameObject = null;

			int hr = Utils.CreateAssemblyNameObject( 
				out nameObject,
				assemblyName, 
				CreateAssemblyNameObjectFlags.CANOF_PARSE_DISPLAY_NAME, 
				IntPtr.Zero);

			if( hr >= 0 )
			{

				hr = Utils.CreateInstallReferenceEnum( out refEnum, nameObject, 0, IntPtr.Zero);
			}
			
			if( hr < 0 )
			{
				// Any errors here should be propogated to the caller.
				Marshal.ThrowExceptionForHR( hr );
			}

		}

		public InstallReference GetNextReference()
		{
			IInstallReferenceItem refItem = null;

			int hr = refEnum.GetNextInstallReferenceItem( out refItem, 0, IntPtr.Zero);

			// This code ends the enumeration, so the method returns null instead of throwing.
			if( hr == unchecked((int)0x80070103) )
			{
				return null;
			}

			if( hr < 0 )
			{
				// Any errors here should be propogated to the caller.
				Marshal.ThrowExceptionForHR( hr );
			}

			IntPtr refPtr;

			// These placeholder values are overwritten when the native structure is copied into
			// this object below.
			InstallReference reference = new InstallReference( Guid.Empty, string.Empty, string.Empty);

			hr = refItem.GetReference( out refPtr, 0, IntPtr.Zero);

			if( hr < 0 )
			{
				// Any errors here should be propogated to the caller.
				Marshal.ThrowExceptionForHR( hr );
			}

			Marshal.PtrToStructure( refPtr, reference );

			return reference;	
		}

		private IInstallReferenceEnum refEnum;
	}
}
