using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// PF_FILTER_DESCRIPTOR of the IP Helper API: one filter rule as the Pf* functions take it.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _PF_FILTER_DESCRIPTOR
{
	public uint dwFilterFlags;
	public uint dwRule;
	public int pfatType;
	public byte* SrcAddr;
	public byte* SrcMask;
	public byte* DstAddr;
	public byte* DstMask;
	public uint dwProtocol;
	public uint fLateBound;
	public ushort wSrcPort;
	public ushort wDstPort;
	public ushort wSrcPortHighRange;
	public ushort wDstPortHighRange;
}

/// <summary>
/// Native IP Helper packet filtering entry points; every status comes back as a raw return code,
/// never as an exception.
/// </summary>
internal class Module
{
	/// <summary>
	/// PreserveSig hands the native return value through as-is; SuppressUnmanagedCodeSecurity skips
	/// the permission stack walk on each call.
	/// </summary>
	[DllImport("iphlpapi.dll")]
	[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint PfDeleteInterface(void* p0);

	[DllImport("iphlpapi.dll")]
	[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    unsafe public static extern uint PfBindInterfaceToIPAddress(void* p0, int p1, byte* p2);

    [DllImport("iphlpapi.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    unsafe public static extern uint PfCreateInterface(uint p0, int p1, int p2, int p3, int p4, void** p5);

    [DllImport("iphlpapi.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    unsafe public static extern uint PfAddFiltersToInterface(void* p0, uint p1, _PF_FILTER_DESCRIPTOR* p2, uint p3,
                                                  _PF_FILTER_DESCRIPTOR* p4, void** p5);

    [DllImport("iphlpapi.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    unsafe public static extern uint PfAddGlobalFilterToInterface(void* p0, int p1);

    [DllImport("iphlpapi.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    unsafe public static extern uint PfRemoveFiltersFromInterface(void* p0, uint p1, _PF_FILTER_DESCRIPTOR* p2, uint p3,
                                                     _PF_FILTER_DESCRIPTOR* p4);

    [DllImport("iphlpapi.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    unsafe public static extern uint PfRemoveGlobalFilterFromInterface(void* p0, int p1);

    /// <summary>
    /// Detaches the interface from its adapter; the handle remains valid until PfDeleteInterface.
    /// </summary>
    [DllImport("iphlpapi.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	unsafe public static extern uint PfUnBindInterface(void* p0);

	[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	unsafe public static extern int NativeHelper(void* p0, uint p1, void* p2);
}
