/*
 * COM interop declaration of the Windows Script Host shortcut interface. ComImport with this Guid
 * binds it to the existing COM interface, and TypeIdentifier makes it an embedded, type-equivalent
 * interop type, so no separate interop assembly is required. Instances come from the COM object
 * model rather than being constructed in C#. Each member is reached by its DispId, and strings
 * cross the boundary marshalled as BSTR.
 */
namespace IWshRuntimeLibrary
{
	[System.Runtime.InteropServices.ComImport]
	[System.Runtime.InteropServices.Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
	[System.Reflection.DefaultMember("FullName")]
	[System.Runtime.InteropServices.TypeIdentifier]
	public interface IWshShortcut
	{
		/// <summary>
		/// DispId 0 is the COM default member, matching the DefaultMember attribute on the
		/// interface.
		/// </summary>
		[System.Runtime.InteropServices.DispId(0)]
		string FullName
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[System.Runtime.InteropServices.DispId(0)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
		}

		[System.Runtime.InteropServices.DispId(1003)]
		string IconLocation
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[System.Runtime.InteropServices.DispId(1003)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			// Setters pass the string into COM only ([In]), so nothing is marshalled back.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			[param: System.Runtime.InteropServices.In]
			[System.Runtime.InteropServices.DispId(1003)]
			set;
		}

		[System.Runtime.InteropServices.DispId(1005)]
		string TargetPath
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[System.Runtime.InteropServices.DispId(1005)]
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			get;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
			[param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
			[param: System.Runtime.InteropServices.In]
			[System.Runtime.InteropServices.DispId(1005)]
			set;
		}

		/// <summary>
		/// Changes to IconLocation or TargetPath reach the shortcut file only when Save is called.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[System.Runtime.InteropServices.DispId(2001)]
		void Save();
	}
}
