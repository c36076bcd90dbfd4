/*
 * Defines a LUID split into two 32-bit halves and a single-entry privileges record.
 */
using System;
using System.Security.Principal;

namespace peltazo.api.win32
{
	public struct LUID
	{
		public Int32 LowPart;
		public Int32 HighPart;
	}

	public struct TOKEN_PRIVILEGES
	{
		public UInt32 PrivilegeCount;
		public LUID Luid;
		public UInt32 Attributes;
	}
}
