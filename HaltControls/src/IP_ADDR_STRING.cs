/*
 * A packed native list node: Next points to the following node in unmanaged memory, then two
 * 16-character inline strings.
 */
using System;
using System.Runtime.InteropServices;

namespace HaltControls
{
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    internal struct IP_ADDR_STRING 
    {
        public IntPtr Next;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)] public string IpAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)] public string IpMask;
        public uint Context;
    } 
}
