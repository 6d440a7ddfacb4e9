/*
 * A packed, sequential record for marshaling from native memory, with inline fixed-length
 * character buffers, a pointer, an embedded IP_ADDR_STRING list head and three flag words.
 */
using System;
using System.Runtime.InteropServices;

namespace HaltControls
{
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    internal struct FIXED_INFO 
      {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=132)] public string HostName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=132)] public string DomainName;
        public IntPtr CurrentDnsServer;
        public IP_ADDR_STRING DnsServerList;
        public uint NodeType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)] public string ScopeId;
        public uint EnableRouting;
        public uint EnableProxy;
        public uint EnableDns;
      }; 
}
