/*
 * Describes a user profile for Windows profile calls. Sequential layout, 4-byte packing and the
 * Auto charset marshal the strings as native TCHAR pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace peltazo.api.win32
{
	[StructLayout(LayoutKind.Sequential, Pack=4, CharSet=CharSet.Auto)]
	public struct PROFILEINFO 
	{
	   /// <summary>
	   /// Must hold the marshaled size of the struct before the struct is passed.
	   /// </summary>
	   public uint dwSize;             
	   public uint dwFlags;            
	   [MarshalAs(UnmanagedType.LPTStr)]
		public string lpUserName;       
	   [MarshalAs(UnmanagedType.LPTStr)]
		public string lpProfilePath;    
	   [MarshalAs(UnmanagedType.LPTStr)]
		public string lpDefaultPath;    
	   [MarshalAs(UnmanagedType.LPTStr)]
		public string lpServerName;     
	   [MarshalAs(UnmanagedType.LPTStr)]
		public string lpPolicyPath;     
	   public IntPtr hProfile;
	}
}
