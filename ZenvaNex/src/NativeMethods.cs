/*
 * Declares the Windows IP Helper packet-filter entry points in iphlpapi.dll and the descriptor
 * struct they take for one filter rule. SWFC drives them in this order: PfCreateInterface, then
 * PfBindInterfaceToIPAddress to tie the interface to an adapter address, then add or remove
 * filters, and finally PfUnBindInterface and PfDeleteInterface. Each call returns a uint status
 * that the wrappers treat as success only when it is 0.
 */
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
	/// <summary>
	/// The four address and mask pointers refer to address bytes in managed arrays, so callers must
	/// keep those arrays pinned until the call returns, as the fixed block in ChangeFilter does.
	/// </summary>
	public byte* SrcAddr;
	public byte* SrcMask;
	public byte* DstAddr;
	public byte* DstMask;
	public uint dwProtocol;
	public uint fLateBound;
	/// <summary>
	/// Each port is a low bound paired with a high bound. ChangeFilter sets both bounds to the same
	/// value, so port 80 gives the range 80 to 80 and matches only that port.
	/// </summary>
	public ushort wSrcPort;
	public ushort wDstPort;
	public ushort wSrcPortHighRange;
	public ushort wDstPortHighRange;
}

internal class NativeMethods
{
	[DllImport("iphlpapi.dll")]
	[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint PfDeleteInterface(void* pInterface);

	[DllImport("iphlpapi.dll")]
	[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    unsafe public static extern uint PfBindInterfaceToIPAddress(void* pInterface, int pfatLinkType, byte* IPAddress);

    /// <summary>
    /// The new handle is written through ppInterface, so the caller must supply writable
    /// pointer-sized memory; SWInterface.Create allocates it with AllocHGlobal.
    /// </summary>
    [DllImport("iphlpapi.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    unsafe public static extern uint PfCreateInterface(uint dwName, int inAction, int outAction, int bUseLog, int bMustBeUnique, void** ppInterface);

    [DllImport("iphlpapi.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    unsafe public static extern uint PfAddFiltersToInterface(void* ih, uint cInFilters, _PF_FILTER_DESCRIPTOR* pfiltIn, uint cOutFilters,
                                                  _PF_FILTER_DESCRIPTOR* pfiltOut, void** pfHandle);

    [DllImport("iphlpapi.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    unsafe public static extern uint PfAddGlobalFilterToInterface(void* pInterface, int gfFilter);

    [DllImport("iphlpapi.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    unsafe public static extern uint PfRemoveFiltersFromInterface(void* ih, uint cInFilters, _PF_FILTER_DESCRIPTOR* pfiltIn, uint cOutFilters,
                                                     _PF_FILTER_DESCRIPTOR* pfiltOut);

    [DllImport("iphlpapi.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    unsafe public static extern uint PfRemoveGlobalFilterFromInterface(void* pInterface, int gfFilter);

    /// <summary>
    /// CloseController calls this before PfDeleteInterface on the same handle.
    /// </summary>
    [DllImport("iphlpapi.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	unsafe public static extern uint PfUnBindInterface(void* pInterface);

	[MethodImpl(MethodImplOptions.PreserveSig|MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
	unsafe public static extern int NativeHelper(void* p0, uint p1, void* p2);
}
