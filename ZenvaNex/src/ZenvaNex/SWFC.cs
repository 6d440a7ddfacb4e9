using System;
using System.Collections;
using System.Net;
using System.Runtime.InteropServices;

namespace ZenvaNex
{
    /// <summary>
    /// Per-adapter record keyed by IP address; hInterface points to unmanaged memory that holds the
    /// native filter interface handle, so native calls receive *hInterface.
    /// </summary>
    class SWInterface
    {
        public unsafe void** hInterface;		    // Interface handle
        public IPAddress ipAddress;		            // Interface IP address
         
		// Constructor which sets fields to null
        public unsafe SWInterface()
        {
            hInterface = null;
        }

        /*
         * Packet actions and address type of the IP Helper packet filter API
         */
        private const int PF_ACTION_FORWARD = 0;
        private const int PF_ACTION_DROP = 1;
        internal const int PF_IPV4 = 0;

        // Creates the native interface and binds it to the adapter address; returns the first
        // nonzero native status, 0 on success.
        public unsafe int Create(IPAddress ip, bool forwardPackets)
        {
            hInterface = (void**)Marshal.AllocHGlobal(sizeof(void*)).ToPointer();
            *hInterface = null;
            ipAddress = ip;

            int action = forwardPackets ? PF_ACTION_FORWARD : PF_ACTION_DROP;
            uint ret = NativeMethods.PfCreateInterface(0, action, action, 0, 1, hInterface);
            if (ret != 0)
                return (int)ret;

            byte[] address = ip.GetAddressBytes();
            fixed (byte* pAddress = address)
            {
                return (int)NativeMethods.PfBindInterfaceToIPAddress(*hInterface, PF_IPV4, pAddress);
            }
        }

        // Convert interface handle to a pointer and free its unmanaged memory
        internal unsafe void finalize()
        {
            // A null pointer means no handle memory was ever allocated, so there is nothing to
            // free.
            if (hInterface != null)
            {
                IntPtr pInterface = new IntPtr(hInterface);
                Marshal.FreeHGlobal(pInterface);
               
            }
        }
    }

    /// <summary>
    /// Plain data holder for one IP filter rule; direction takes IN_DIRECTION or OUT_DIRECTION.
    /// </summary>
    public class SWIpFilter
    {
        /* 
      	 * Constants for "direction" field
         */ 
        public const int IN_DIRECTION  = 0;
        public const int OUT_DIRECTION = 1;
        
        /* 
         * Constants for "sourcePort" and "destinationPort" fields
         */
        public const int ANY_TCPUDP_PORTS = 0;
       
        /* 
         * Constants for "sourcePort", "destinationPort" fields.
         * Represents an ICMP field that refers to a type or a code.
         */
        public const int ANY_ICMP_TYPES = 0xFF; 	
        /// <summary>
        /// 0xFF in the port fields acts as the wildcard for ICMP type or code, while 0 is the
        /// TCP/UDP port wildcard.
        /// </summary>
        public const int ANY_ICMP_CODES = 0xFF; 
 
        /* 
         * Constants for "protocol" field
         */
        public const int ANY_PROTOCOL = 0;
  	    public const int TCP_PROTOCOL = 6;	
  	    public const int UDP_PROTOCOL = 17;
  	    public const int ICMP_PROTOCOL = 1;

        public int direction;				// Filtering direction
        public IPAddress ipSource;              // Source IP address to filter
        public IPAddress ipDestination;         // Destination IP address to filter
        public IPAddress maskSource;            // Source IP address subnet
        public IPAddress maskDestination;       // Destination IP address subnet
  	    public int sourcePort;			        // Source port to filter
  	    public int destinationPort;		        // Destination port to filter
  	    public int protocol;			        // Protocol to filter

        public SWIpFilter()
        {
        }

    }

    /// <summary>
    /// Keeps one filter interface per adapter IP and owns those handles until CloseController or
    /// Dispose.
    /// </summary>
    public class SWFC  
    {

        /*
         * Global filterig modes
         */
        public const int GF_FRAGMENTS  = 2;
        public const int GF_STRONGHOST = 8;
        public const int GF_FRAGCACHE  = 9;


        //C# comes with a Hashtable class that is equivalent to the Java Hashtable or .NET IDictionary 
        //in that it holds key/value pairs. 
        public Hashtable interfaces;		        // Created interfaces

        protected bool disposed;

        /*
       	 * ***********PUBLIC METHODS**********
       	 */

        /*
         * Constructor.
         */
        public SWFC()
        {
            interfaces = new Hashtable();
            disposed = false;
        }

        /* 
         * Add specific global filters on the system to be applied after binding an interface
         * 
         @param: ip - The IP address of the adapter on which to activate the global filters
         @param: globalFilter - A constant for selecting the type of global filter
         @param: forwardPackets - A boolean variable that indicates whether to forward packets
	     */
        unsafe public int AddGlobalFilter(IPAddress ip, int globalFilter, bool forwardPackets)
        {
            SWInterface newInterface = GetOrCreateInterface(ip, forwardPackets);
            if (newInterface == null)
                return -1;

            // Returns the native status unchanged; 0 means success.
            return (int) NativeMethods.PfAddGlobalFilterToInterface(*newInterface.hInterface, globalFilter);
        }

        /* 
         * Adds one filter on the adapter, creating its interface as AddGlobalFilter does
         * 
         @param: ip - The IP address of the adapter on which to add the filter
         @param: filter - The filter rule; its direction chooses the input or output list
         @param: forwardPackets - A boolean variable that indicates whether to forward packets
	     */
        unsafe public int AddFilter(IPAddress ip, SWIpFilter filter, bool forwardPackets)
        {
            SWInterface newInterface = GetOrCreateInterface(ip, forwardPackets);
            if (newInterface == null)
                return -1;

            return ChangeFilter(newInterface, filter, true);
        }

        // The adapter's interface, created and stored on first use; null when creation fails.
        private SWInterface GetOrCreateInterface(IPAddress ip, bool forwardPackets)
        {
            // Keys are IPAddress values, so equal addresses share one interface; forwardPackets
            // only takes effect when that interface is first created.
            if (interfaces.Contains(ip))
                return (SWInterface)interfaces[ip];

            SWInterface newInterface = new SWInterface();
            // On a nonzero result the interface is not stored, so a later call for the same IP
            // tries creation again.
            if (newInterface.Create(ip, forwardPackets) != 0)
                return null;

            interfaces.Add(ip, newInterface);
            return newInterface;
        }

        /* 
         * Removes one filter added by AddFilter
         * 
         @param: ip - The IP address of the adapter from which to remove the filter
         @param: filter - The filter rule as it was added
	     */
        unsafe public int RemoveFilter(IPAddress ip, SWIpFilter filter)
        {
            // An IP without a created interface returns -1 and makes no native call.
            if (!interfaces.Contains(ip))
                return -1;

            return ChangeFilter((SWInterface)interfaces[ip], filter, false);
        }

        // Passes the filter as the one input filter (IN_DIRECTION) or the one output filter to
        // the native add or remove call; returns the native status.
        unsafe private int ChangeFilter(SWInterface swInterface, SWIpFilter filter, bool add)
        {
            byte[] srcAddr = filter.ipSource.GetAddressBytes();
            byte[] srcMask = filter.maskSource.GetAddressBytes();
            byte[] dstAddr = filter.ipDestination.GetAddressBytes();
            byte[] dstMask = filter.maskDestination.GetAddressBytes();

            fixed (byte* pSrcAddr = srcAddr, pSrcMask = srcMask, pDstAddr = dstAddr, pDstMask = dstMask)
            {
                _PF_FILTER_DESCRIPTOR descriptor = new _PF_FILTER_DESCRIPTOR();
                descriptor.pfatType = SWInterface.PF_IPV4;
                descriptor.SrcAddr = pSrcAddr;
                descriptor.SrcMask = pSrcMask;
                descriptor.DstAddr = pDstAddr;
                descriptor.DstMask = pDstMask;
                descriptor.dwProtocol = (uint)filter.protocol;
                descriptor.wSrcPort = (ushort)filter.sourcePort;
                descriptor.wDstPort = (ushort)filter.destinationPort;
                descriptor.wSrcPortHighRange = (ushort)filter.sourcePort;
                descriptor.wDstPortHighRange = (ushort)filter.destinationPort;

                bool input = filter.direction == SWIpFilter.IN_DIRECTION;
                uint inCount = input ? 1u : 0u;
                uint outCount = input ? 0u : 1u;
                _PF_FILTER_DESCRIPTOR* inFilter = input ? &descriptor : null;
                _PF_FILTER_DESCRIPTOR* outFilter = input ? null : &descriptor;

                if (add)
                    return (int)NativeMethods.PfAddFiltersToInterface(*swInterface.hInterface, inCount, inFilter, outCount, outFilter, null);
                return (int)NativeMethods.PfRemoveFiltersFromInterface(*swInterface.hInterface, inCount, inFilter, outCount, outFilter);
            }
        }

        /* 
         * Removes specific global filters applied in the system
         * 
         @param: ip - The IP address of the adapter on which to remove the global filters 
         @param: globalFilter - A constant for selecting the type of global filter
	     */
        unsafe public int RemoveGlobalFilter(IPAddress ip, int globalFilter)
        {
            SWInterface removeInterface = null;

            // An IP without a created interface returns -1 and makes no native call.
            if (interfaces.Contains(ip))
                removeInterface = (SWInterface)interfaces[ip];
            else
                return -1;

            // Returns the native status unchanged.
            return (int)NativeMethods.PfRemoveGlobalFilterFromInterface(*removeInterface.hInterface, globalFilter);
        }

        /* 
         * Closes the opened controller for all bound and unbound interfaces
         */
        unsafe public void CloseController()
        {
            SWInterface swInterface = null;
            IDictionaryEnumerator enumerator = null;

            // Each entry's handle memory is freed after unbinding and deleting, and the table is
            // emptied, so no deleted handle is used again.
            enumerator = interfaces.GetEnumerator();
            while (enumerator.MoveNext())
            {
                swInterface = (SWInterface)enumerator.Value;

                // Unbind interfaces on which global filers were applied
                NativeMethods.PfUnBindInterface(*swInterface.hInterface);

                // Delete interfaces on which global filers were applied
                NativeMethods.PfDeleteInterface(*swInterface.hInterface);
                swInterface.finalize();
            }
            interfaces.Clear();
        }

        /* 
         * Unbinds interfaces on which global filers were applied
         */
        unsafe public int UnbindInterfaces()
        {
            IDictionaryEnumerator enumerator = null;
            SWInterface swInterface = null;
            uint ret = 0;

            enumerator = interfaces.GetEnumerator();
            // Stops at the first failure and returns its code, leaving later interfaces bound; an
            // empty table returns 0.
            while (enumerator.MoveNext())
            {
                swInterface = (SWInterface)enumerator.Value;

                //Unbinds interfaces on which global filers were applied
                ret = NativeMethods.PfUnBindInterface(*swInterface.hInterface);
                if (ret != 0)
                    return (int)ret;
            }

            return (int)ret;
        }

        /* 
        * Allows the user to release the controller
        */
        public void Dispose()
        {
            // The flag makes repeated calls do nothing, so interfaces are never unbound or deleted
            // twice through Dispose.
            if (!disposed)
            {
                disposed = true;

                // Calls CloseController to clean up unmanaged resources  
                CloseController();

                // Takes this object off the finalization queue 
                // and prevents finalization code for this object from executing a second time. 
                GC.SuppressFinalize(this);
            }
        }

    }

}
