/*
 * Wraps the Win32 IP Helper library and kernel32 through P/Invoke and turns their raw results into
 * managed structures. Each public method calls the native function, walks the returned table or
 * linked list at fixed byte offsets, and copies each field into arrays, IPEndPoints, IPAddresses
 * or ArrayLists before returning a status code, with NO_ERROR meaning success. GetTcpTable,
 * GetUdpTable, GetNetworkParams and GetAdaptersInfo first call with no buffer to learn the size,
 * then allocate that much and call again. The private _IP_ADDR_STRING and _IP_ADAPTER_INFO layouts
 * are used only to read native memory, and the helpers at the end convert state numbers and port
 * bytes.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Collections;

namespace velnotec.mimeRia {

	/// <summary>
	/// Win32 IP Helper API wrapper (IPHLPAPI.DLL)
	/// </summary>
	/// <remarks>Reference: http://msdn2.microsoft.com/en-us/library/aa366073.aspx</remarks>
	public class IPHelperAPI {
		/// <summary>
		/// The tcp state into its integer value for conversion
		/// </summary>
		public enum TcpState : int {
			/// <summary>
			/// Values start at 1 and each following member takes the next integer, so Listen is 2
			/// and DeleteTCB is 12; ConvertTcpStateToEnum maps raw state numbers onto these names.
			/// </summary>
			Closed = 1,
			Listen,
			SynSent,
			SynReceived,
			Established,
			FinWait1,
			FinWait2,
			CloseWait,
			Closing,
			LastAck,
			TimeWait,
			DeleteTCB
		}
		
		/// <summary>
		/// Fifteen ints in sequential order, filled in place by GetTcpStatistics through a ref
		/// argument, so their order and count must stay as they are.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MIB_TCPSTATS {
			public int dwRtoAlgorithm;
			public int dwRtoMin;
			public int dwRtoMax;
			public int dwMaxConn;
			public int dwActiveOpens;
			public int dwPassiveOpens;
			public int dwAttemptFails;
			public int dwEstabResets;
			public int dwCurrEstab;
			public int dwInSegs;
			public int dwOutSegs;
			public int dwRetransSegs;
			public int dwInErrs;
			public int dwOutRsts;
			public int dwNumConns;
		}

		/// <summary>
		/// GetTcpTable fills this field by field from its byte buffer; it is not passed to native
		/// code.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MIB_TCPROW {
			public TcpState state;
			public IPEndPoint local;
			public IPEndPoint remote;
		}

		/// <summary>
		/// After a successful GetTcpTable, dwNumEntries equals table.Length.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MIB_TCPTABLE {
			public int dwNumEntries;
			public MIB_TCPROW[] table;
		}
		
		/// <summary>
		/// Same as MIB_TCPROW plus the owning process id, which GetTcpTableEx reads as the sixth
		/// 4-byte value of each native row.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MIB_TCPROW_EX {
			public TcpState state;
			public IPEndPoint local;
			public IPEndPoint remote;
			public int dwProcessId;
		}
		
		[StructLayout(LayoutKind.Sequential)]
		public struct MIB_TCPTABLE_EX {
			public int dwNumEntries;
			public MIB_TCPROW_EX[] table;
		}
		
		/// <summary>
		/// Five ints filled in place by GetUdpStatistics, so their order must match the native
		/// record.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MIB_UDPSTATS {
			public int dwInDatagrams;
			public int dwNoPorts;
			public int dwInErrors;
			public int dwOutDatagrams;
			public int dwNumAddrs;
		}

		/// <summary>
		/// Each native UDP row supplies only a local address and port, read in GetUdpTable as two
		/// 4-byte values.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MIB_UDPROW {
			public IPEndPoint local;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct MIB_UDPTABLE {
			public int dwNumEntries;
			public MIB_UDPROW[] table;
		}
		
		/// <summary>
		/// Filled by GetUdpTableEx from 12-byte rows holding address, port and process id.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct MIB_UDPROW_EX {
			public IPEndPoint local;
			public int dwProcessId;
		}
		
		[StructLayout(LayoutKind.Sequential)]
		public struct MIB_UDPTABLE_EX {
			public int dwNumEntries;
			public MIB_UDPROW_EX[] table;
		}

		/// <summary>
		/// GetNetworkParams casts the raw native int to this type, so a value not listed here is
		/// still stored with that number.
		/// </summary>
		public enum NodeType : int {
			Unknown		= 0,
			Broadcast	= 1,
			PeerToPeer	= 2,
			Mixed		= 4,
			Hybrid		= 8
		}

		/// <summary>
		/// Managed result of GetNetworkParams; dnsServers holds IPAddress objects and stays empty
		/// when no server entry has text.
		/// </summary>
		public struct FIXED_INFO {
			public string hostName;
			public string domainName;
			public ArrayList dnsServers;
			public NodeType type;
			public string scopeId;
			public bool enableRouting;
			public bool enableProxy;
			public bool enableDNS;
		}

		/// <summary>
		/// Managed copy built by GetAdaptersInfo; the three lists hold IPAddress objects, address
		/// is cut to the native length, and the WINS and lease fields are set only for adapters
		/// that report a DHCP server.
		/// </summary>
		public struct IP_ADAPTER_INFO {
			public string adapterName;
			public string description;
			public byte[] address;
			public int index;
			public uint type;
			public bool dhcpEnabled;
			public ArrayList ipAddressList;
			public ArrayList gatewayList;
			public ArrayList dhcpServerList;
			public bool haveWins;
			public IPAddress primaryWinsServer;
			public IPAddress secondaryWinsServer;
			public TimeSpan leaseObtained;
			public TimeSpan leaseExpires;
		}

		/// <summary>
		/// Native linked-list node: Next points to the following node or is zero at the end, and
		/// both strings are fixed 16-character buffers, enough for a dotted IPv4 address and its
		/// terminator.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct _IP_ADDR_STRING {
			public IntPtr Next;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)]
			public string ipAddress;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)]
			public string ipMask;
			public Int32 context;
		}

		/// <summary>
		/// Read with Marshal.PtrToStructure, so field order and the fixed sizes 260, 132 and 8 must
		/// match the native record, or every later field would be read from the wrong offset.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct _IP_ADAPTER_INFO {
			public IntPtr next;
			public int comboIndex;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=260)]
			public string adapterName;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=132)]
			public string description;
			/// <summary>
			/// Number of meaningful bytes in address; GetAdaptersInfo copies only this many.
			/// </summary>
			public uint addressLength; 
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U1)]
			public byte[] address;
			public int index;
			public uint type;
			public uint dhcpEnabled;
			public IntPtr currentIpAddress;
			/// <summary>
			/// The first list node is embedded here rather than pointed to; further nodes are
			/// reached through its Next.
			/// </summary>
			public _IP_ADDR_STRING ipAddressList;
			public _IP_ADDR_STRING gatewayList;
			public _IP_ADDR_STRING dhcpServer;
			public Int32 haveWins;
			public _IP_ADDR_STRING primaryWinsServer;
			public _IP_ADDR_STRING secondaryWinsServer;
			public long leaseObtained;
			public long leaseExpires;
		}

		/// <summary>
		/// Success value returned by the native calls and by the wrapper methods in this class.
		/// </summary>
		public const int NO_ERROR = 0;

		#region Stats

		[DllImport("iphlpapi.dll", EntryPoint = "GetTcpStatistics", SetLastError = true)]
		public static extern int GetTcpStatistics(ref MIB_TCPSTATS stats);

		[DllImport("iphlpapi.dll", EntryPoint = "GetUdpStatistics", SetLastError = true)]
		public static extern int GetUdpStatistics(ref MIB_UDPSTATS pStats);
		
		#endregion

		#region TCP/UDP tables

		// Win2000 +
		[DllImport("iphlpapi.dll", EntryPoint = "GetTcpTable", SetLastError = true)]
		private static extern int InternalGetTcpTable(byte [] pTcpTable, ref int pdwSize, bool bOrder);
		
		/// <summary>
		/// pdwSize goes in as the buffer size and comes back as the size needed, which lets a call
		/// with a null buffer report how much to allocate.
		/// </summary>
		[DllImport("iphlpapi.dll", EntryPoint = "GetUdpTable", SetLastError = true)]
		private static extern int InternalGetUdpTable(byte [] pUdpTable, ref int pdwSize, bool bOrder);
		
		// XPSP2+ only
		[DllImport("iphlpapi.dll", EntryPoint = "AllocateAndGetTcpExTableFromStack", SetLastError = true)]
		private static extern int InternalAllocateAndGetTcpExTableFromStack(ref IntPtr pTable, bool bOrder, IntPtr heap, int zero, int flags);

		[DllImport("iphlpapi.dll", EntryPoint = "AllocateAndGetUdpExTableFromStack", SetLastError = true)]
		private static extern int InternalAllocateAndGetUdpExTableFromStack(ref IntPtr pTable, bool bOrder, IntPtr heap, int zero, int flags);
		
		/// <summary>
		/// The returned process heap handle is passed to both AllocateAndGet imports as the heap to
		/// allocate the table from.
		/// </summary>
		[DllImport("kernel32", EntryPoint = "GetProcessHeap", SetLastError = true)]
		private static extern IntPtr InternalGetProcessHeap();
		
		#endregion

		#region IP Information
		/// <summary>
		/// Called first with IntPtr.Zero so pdwSize reports the needed size, then again with
		/// unmanaged memory of that size.
		/// </summary>
		[DllImport("iphlpapi.dll", EntryPoint = "GetNetworkParams", SetLastError = true)]
		private static extern int InternalGetNetworkParams(IntPtr pFixedInfo, ref int pdwSize);

		[DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersInfo", SetLastError=true)]
		private static extern int InternalGetAdaptersInfo(IntPtr pIpAdapterInfo, ref uint pulSize);
		#endregion

		#region TCP Table Methods

		/// <summary>
		/// Get all stateful TCP connections via GetTcpTable()
		/// </summary>
		/// <param name="table">the MIB_TCPTABLE structure</param>
		/// <returns>Error code if something goes wrong. Check this against IPHelperAPI.ERROR codes</returns>
		public static int GetTcpTable(ref MIB_TCPTABLE table) {
			byte[] buffer = null;
			int bytesNeeded = 0;
			// Any nonzero result from this first call is taken as the size report; the call is
			// retried once, and a second failure is returned to the caller.
			int result = InternalGetTcpTable(buffer, ref bytesNeeded, true);
			if (result != NO_ERROR) {
				buffer = new byte[bytesNeeded];
				result = InternalGetTcpTable(buffer, ref bytesNeeded, true);
				if (result != NO_ERROR) {
					return result;
				}
			}
			// The buffer holds a 4-byte entry count, then rows of five 4-byte values: state, local
			// address, local port, remote address, remote port, 20 bytes per row.
			int offset = 0;
			// get the number of entries in the table
			table.dwNumEntries = BitConverter.ToInt32(buffer, offset);
			offset += 4;
			table.table = new MIB_TCPROW[table.dwNumEntries];
			for(int i = 0; i < table.dwNumEntries; i++) {
				// which state is the tcp connection in?
				int iState = System.Convert.ToInt32(buffer[offset]);
				// Only the first byte of the 4-byte state field is read; every value from 1 to 12
				// fits in it.
				table.table[i].state = ConvertTcpStateToEnum(iState);
				offset += 4;
				// address bytes are in "reverse" order
				string ipAddress = buffer[offset].ToString()+"."+buffer[offset+1].ToString()+"."+
					buffer[offset+2].ToString()+"."+buffer[offset+3].ToString();
				offset += 4;
				// The first two bytes hold the port high byte first, so bytes 0x1F, 0x90, 0, 0
				// give 0x1F00 + 0x90 = 7,936 + 144 = 8080; the upper two bytes add nothing when
				// zero.
				int port = (buffer[offset] << 8) + buffer[offset+1] + (buffer[offset+2] << 24) + (buffer[offset+3] << 16);
				offset += 4;
				table.table[i].local = new IPEndPoint(IPAddress.Parse(ipAddress),port);

				ipAddress = buffer[offset].ToString()+"."+buffer[offset+1].ToString()+"."+
					buffer[offset+2].ToString()+"."+buffer[offset+3].ToString();
				offset += 4;
				if (ipAddress == "0.0.0.0") {
					port = 0;
				}
				else {
					port = (buffer[offset] << 8) + buffer[offset+1] + (buffer[offset+2] << 24) + (buffer[offset+3] << 16);
				}
				// The offset still advances past the remote port when it was not read, keeping the
				// 20-byte row stride.
				offset += 4;
				table.table[i].remote = new IPEndPoint(IPAddress.Parse(ipAddress),port);
			}
			return NO_ERROR;
		}
		
		/// <summary>
		/// Get all stateful TCP connections via AllocateAndGetTcpExTableFromStack(), for Windows XP SP2+ only
		/// </summary>
		public static int GetTcpTableEx(ref MIB_TCPTABLE_EX table) {
			int bytesNeeded = 100000;
			IntPtr pBytes = IntPtr.Zero;
			// The native function allocates the table itself on the process heap and writes its
			// address into pBytes.
			int result = InternalAllocateAndGetTcpExTableFromStack(ref pBytes, true, InternalGetProcessHeap(), 0, 2);
			if (result != NO_ERROR) {
				Marshal.FreeHGlobal(pBytes);
				pBytes = IntPtr.Zero;
				return result;
			}
			// The entry count is the first value of the table; it is read here, this table is
			// released, and a second table is fetched below.
			int num = (int)Marshal.ReadIntPtr(pBytes);
			// Get new size of pBytes now
			Marshal.FreeHGlobal(pBytes);
			pBytes = IntPtr.Zero;
			// each MIB_TCPROW_EX struct = 6 ints = 24 bytes
			int structSize = 24;
			bytesNeeded = num*structSize + 4;
			// The rows parsed below come from this second table, and the count is read again from
			// it so the loop matches its own rows.
			result = InternalAllocateAndGetTcpExTableFromStack(ref pBytes, true, InternalGetProcessHeap(), 0, 2);
			if (result != NO_ERROR) {
				Marshal.FreeHGlobal(pBytes);
				pBytes = IntPtr.Zero;
				return result;
			}
			IntPtr tempp = pBytes;
			num = (int)Marshal.ReadIntPtr(tempp);
			table.dwNumEntries = num;
			table.table = new MIB_TCPROW_EX[num];
			// move along to first index
			tempp = (IntPtr)((int)tempp + 4);
			// Each row is six 4-byte values in order: state, local address, local port, remote
			// address, remote port, process id, which is the 24-byte stride.
			for(int i=0;i<num;i++) {
				table.table[i].state = ConvertTcpStateToEnum((int)Marshal.ReadIntPtr(tempp));
				tempp = (IntPtr)((int)tempp + 4);
				uint addr = (uint)(int)Marshal.ReadIntPtr(tempp);
				tempp = (IntPtr)((int)tempp + 4);
				uint port = (uint)(int)Marshal.ReadIntPtr(tempp);
				tempp = (IntPtr)((int)tempp + 4);
				table.table[i].local = new IPEndPoint(addr, (int)ConvertTcpPort(port));
				addr = (uint)(int)Marshal.ReadIntPtr(tempp);
				tempp = (IntPtr)((int)tempp + 4);
				port = 0;
				if (addr != 0) {
					port = (uint)(int)Marshal.ReadIntPtr(tempp);
					port = ConvertTcpPort(port);
				}
				// The pointer moves past the remote port in both cases, so the process id is read
				// from the sixth slot.
				tempp = (IntPtr)((int)tempp + 4);
				table.table[i].remote = new IPEndPoint(addr, (int)port);
				table.table[i].dwProcessId = (int)Marshal.ReadIntPtr(tempp);
				// start of next struct
				tempp = (IntPtr)((int)tempp + 4);
			}
			Marshal.FreeHGlobal(pBytes);
			tempp = IntPtr.Zero;
			return NO_ERROR;
		}
		#endregion // tcp table methods

		#region UDP Table Methods
		/// <summary>
		/// Get all UDP listeners via GetUdpTable()
		/// </summary>
		/// <param name="table">the MIB_UDPTABLE structure</param>
		/// <returns>Error code if something goes wrong. Check this against IPHelperAPI.ERROR codes</returns>
		public static int GetUdpTable(ref MIB_UDPTABLE table) {
			byte[] buffer = null;
			int bytesNeeded = 0;
			// Same two-call sizing as GetTcpTable: a null buffer first, then a buffer of the
			// reported size.
			int result = InternalGetUdpTable(buffer, ref bytesNeeded, true);
			if (result != NO_ERROR) {
				buffer = new byte[bytesNeeded];
				result = InternalGetUdpTable(buffer, ref bytesNeeded, true);
				if (result != NO_ERROR) {
					return result;
				}
			}
			// Rows are 8 bytes, local address then local port, decoded the same way as the local
			// side in GetTcpTable.
			int offset = 0;
			// get the number of entries in the table
			table.dwNumEntries = BitConverter.ToInt32(buffer, offset);
			offset += 4;
			table.table = new MIB_UDPROW[table.dwNumEntries];
			for(int i = 0; i < table.dwNumEntries; i++) {
				// address bytes are in "reverse" order
				string ipAddress = buffer[offset].ToString()+"."+buffer[offset+1].ToString()+"."+
					buffer[offset+2].ToString()+"."+buffer[offset+3].ToString();
				offset += 4;
				int port = (buffer[offset] << 8) + buffer[offset+1] + (buffer[offset+2] << 24) + (buffer[offset+3] << 16);
				offset += 4;
				table.table[i].local = new IPEndPoint(IPAddress.Parse(ipAddress),port);
			}
			return NO_ERROR;
		}
		
		/// <summary>
		/// Get all info for UDP connections on XP SP2+
		/// </summary>
		public static int GetUdpTableEx(ref MIB_UDPTABLE_EX table) {
			int bytesNeeded = 100000;
			IntPtr pBytes = IntPtr.Zero;
			int result = InternalAllocateAndGetUdpExTableFromStack(ref pBytes, true, InternalGetProcessHeap(), 0, 2);
			if (result != NO_ERROR) {
				Marshal.FreeHGlobal(pBytes);
				pBytes = IntPtr.Zero;
				return result;
			}
			// As in GetTcpTableEx, the count is read from the first table, that table is released,
			// and a second one is fetched and parsed.
			int num = (int)Marshal.ReadIntPtr(pBytes);
			// Get new size of pBytes now
			Marshal.FreeHGlobal(pBytes);
			pBytes = IntPtr.Zero;
			// each MIB_UDPROW_EX struct = 3 ints = 12 bytes
			int structSize = 12;
			bytesNeeded = num*structSize + 4;
			result = InternalAllocateAndGetUdpExTableFromStack(ref pBytes, true, InternalGetProcessHeap(), 0, 2);
			if (result != NO_ERROR) {
				Marshal.FreeHGlobal(pBytes);
				pBytes = IntPtr.Zero;
				return result;
			}
			IntPtr tempp = pBytes;
			num = (int)Marshal.ReadIntPtr(tempp);
			table.dwNumEntries = num;
			table.table = new MIB_UDPROW_EX[num];
			// move along to first index
			tempp = (IntPtr)((int)tempp + 4);
			// Each 12-byte row holds local address, local port and process id; the port goes
			// through ConvertTcpPort as TCP ports do.
			for(int i=0;i<num;i++) {
				uint addr = (uint)(int)Marshal.ReadIntPtr(tempp);
				tempp = (IntPtr)((int)tempp + 4);
				uint port = (uint)(int)Marshal.ReadIntPtr(tempp);
				tempp = (IntPtr)((int)tempp + 4);
				table.table[i].local = new IPEndPoint(addr, (int)ConvertTcpPort(port));
				table.table[i].dwProcessId = (int)Marshal.ReadIntPtr(tempp);
				// start of next struct
				tempp = (IntPtr)((int)tempp + 4);
			}
			Marshal.FreeHGlobal(pBytes);
			tempp = IntPtr.Zero;
			return NO_ERROR;
		}
		#endregion // udp table methods

		#region IP Information

		/// <summary>
		/// Returns available network parameters.
		/// </summary>
		/// <param name="info">FIXED_INFO structure to fill in</param>
		/// <returns>error code (check 0 = NO_ERROR)</returns>
		public static int GetNetworkParams(ref FIXED_INFO info) {
			IntPtr pFixedInfo = IntPtr.Zero;

			int bytesNeeded = 0;
			// On a failed second call the unmanaged buffer is freed before the error is returned.
			int result = InternalGetNetworkParams(pFixedInfo, ref bytesNeeded);
			if (result != NO_ERROR) {
				pFixedInfo = Marshal.AllocHGlobal(bytesNeeded);
				result = InternalGetNetworkParams(pFixedInfo, ref bytesNeeded);
				if (result != NO_ERROR) {
					Marshal.FreeHGlobal(pFixedInfo);
					pFixedInfo = IntPtr.Zero;
					return result;
				}
			}

			IntPtr tmpPtr = pFixedInfo;
			// PtrToStringAnsi stops at the first zero byte, so each name is read from the start of
			// its fixed 132-byte field and the pointer then jumps the full field width.
			info.hostName = Marshal.PtrToStringAnsi(tmpPtr);

			// See Iphlpapi.h for the definition of this structure
			tmpPtr = (IntPtr)((int)tmpPtr + 132);
			info.domainName = Marshal.PtrToStringAnsi(tmpPtr);

			// After the host name and domain name the pointer sits at offset 264; skipping the
			// 4-byte pointer below reaches the embedded first DNS entry at 268.
			tmpPtr = (IntPtr)((int)tmpPtr + 132);
			
			// Skip CurrentDNS 
			tmpPtr = (IntPtr)((int)tmpPtr + 4);

			// Start getting DNS servers
			IntPtr next = tmpPtr;
			// The embedded first entry and each node reached through Next are read until Next is
			// zero; entries with empty address text are left out.
			info.dnsServers = new ArrayList();
			while (next != IntPtr.Zero) {
				_IP_ADDR_STRING ipAddr = (_IP_ADDR_STRING) Marshal.PtrToStructure(next, typeof(_IP_ADDR_STRING));
				if (ipAddr.ipAddress.Length > 0) {
					info.dnsServers.Add(IPAddress.Parse(ipAddr.ipAddress));
				}
				
				next = ipAddr.Next;
			}

			// tmpPtr still points at the embedded first entry, so one _IP_ADDR_STRING size is
			// skipped to reach the node type, however many servers are chained; in a 32-bit
			// process that is 4 + 16 + 16 + 4 = 40 bytes.
			tmpPtr = (IntPtr)((int)tmpPtr + Marshal.SizeOf(typeof(_IP_ADDR_STRING)));
			info.type = (NodeType)Marshal.ReadInt32(tmpPtr);
			
			tmpPtr = (IntPtr)((int)tmpPtr + 4);
			// The scope id sits in a 260-byte field; the three flags after it are 4-byte ints, and
			// only the value 1 counts as true.
			info.scopeId = Marshal.PtrToStringAnsi(tmpPtr);
			tmpPtr = (IntPtr)((int)tmpPtr + 260);
			
			info.enableRouting = (Marshal.ReadInt32(tmpPtr) == 1);
			tmpPtr = (IntPtr)((int)tmpPtr + 4);

			info.enableProxy = (Marshal.ReadInt32(tmpPtr) == 1);
			tmpPtr = (IntPtr)((int)tmpPtr + 4);

			info.enableDNS = (Marshal.ReadInt32(tmpPtr) == 1);

			Marshal.FreeHGlobal(pFixedInfo);

			pFixedInfo = IntPtr.Zero;
			return NO_ERROR;
		}

		/// <summary>
		/// Enumerate all adapter information. At the end of this method, the <paramref name="infos"/> parameter should contain
		/// a list of all IP_ADAPTER_INFO structures that represent adapter information on the local computer.
		/// </summary>
		public static int GetAdaptersInfo(ref ArrayList infos) {
			IntPtr pBytes = IntPtr.Zero;
			uint bytesNeeded = 0;
			// infos is replaced before any native call, so on error the caller gets an empty list.
			infos = new ArrayList();

			// Sizing and freeing follow the same two-call pattern as GetNetworkParams, with an
			// unsigned size.
			int result = InternalGetAdaptersInfo(pBytes, ref bytesNeeded);
			if (result != NO_ERROR) {
				pBytes = Marshal.AllocHGlobal((int) bytesNeeded);
				result = InternalGetAdaptersInfo(pBytes, ref bytesNeeded);
				if (result != NO_ERROR) {
					Marshal.FreeHGlobal(pBytes);
					pBytes = IntPtr.Zero;
					return result;
				}
			}
			
			IntPtr tmpPtr = pBytes;
			// Adapter records form a native linked list; each record's next field gives the
			// following one, and the loop ends when it is zero.
			while (tmpPtr != IntPtr.Zero) {
				IP_ADAPTER_INFO tmpInfo = new IP_ADAPTER_INFO();
				_IP_ADAPTER_INFO adapterInfo = (_IP_ADAPTER_INFO) Marshal.PtrToStructure(tmpPtr, typeof(_IP_ADAPTER_INFO));
				tmpInfo.adapterName = adapterInfo.adapterName;
				tmpInfo.description = adapterInfo.description;
				// Only addressLength of the 8 address bytes are kept, e.g. 6 for an Ethernet MAC
				// address.
				tmpInfo.address = new byte[adapterInfo.addressLength];
				Array.Copy(adapterInfo.address, 0, tmpInfo.address, 0, adapterInfo.addressLength);
				tmpInfo.index = adapterInfo.index;
				tmpInfo.type = adapterInfo.type;
				tmpInfo.dhcpEnabled = (adapterInfo.dhcpEnabled == 1);

				tmpInfo.ipAddressList = new ArrayList();
				// The embedded first IP address is added without an empty check, then any chained
				// nodes follow.
				IPAddress tmpAddress = IPAddress.Parse(adapterInfo.ipAddressList.ipAddress);
				tmpInfo.ipAddressList.Add(tmpAddress);
				IntPtr next = adapterInfo.ipAddressList.Next;
				while (next != IntPtr.Zero) {
					_IP_ADDR_STRING ipAddr = (_IP_ADDR_STRING) Marshal.PtrToStructure(next, typeof(_IP_ADDR_STRING));
					tmpAddress = IPAddress.Parse(ipAddr.ipAddress);
					tmpInfo.ipAddressList.Add(tmpAddress);
					next = ipAddr.Next;
				}
				
				tmpInfo.gatewayList = new ArrayList();
				// The embedded gateway is added only when its text is non-empty, but its Next
				// chain is followed either way.
				if (adapterInfo.gatewayList.ipAddress.Length > 0) {
					tmpAddress = IPAddress.Parse(adapterInfo.gatewayList.ipAddress);
					tmpInfo.gatewayList.Add(tmpAddress);
				}
				next = adapterInfo.gatewayList.Next;
				while (next != IntPtr.Zero) {
					_IP_ADDR_STRING ipAddr = (_IP_ADDR_STRING) Marshal.PtrToStructure(next, typeof(_IP_ADDR_STRING));
					tmpAddress = IPAddress.Parse(ipAddr.ipAddress);
					tmpInfo.gatewayList.Add(tmpAddress);
					next = ipAddr.Next;
				}
				
				tmpInfo.dhcpServerList = new ArrayList();
				// The DHCP server text is trimmed before the empty check; adapters failing it keep
				// default WINS and lease fields: haveWins false, null WINS addresses and zero
				// leases.
				if (adapterInfo.dhcpServer.ipAddress.Trim().Length != 0) {
					tmpAddress = IPAddress.Parse(adapterInfo.dhcpServer.ipAddress);
					tmpInfo.dhcpServerList.Add(tmpAddress);
					next = adapterInfo.dhcpServer.Next;
					while (next != IntPtr.Zero) {
						_IP_ADDR_STRING ipAddr = (_IP_ADDR_STRING) Marshal.PtrToStructure(next, typeof(_IP_ADDR_STRING));
						tmpAddress = IPAddress.Parse(ipAddr.ipAddress);
						tmpInfo.dhcpServerList.Add(tmpAddress);
						next = ipAddr.Next;
					}

					tmpInfo.haveWins = (adapterInfo.haveWins == 1);
					if (adapterInfo.primaryWinsServer.ipAddress.Length > 0) {
						tmpInfo.primaryWinsServer = IPAddress.Parse(adapterInfo.primaryWinsServer.ipAddress);
					}
					if (adapterInfo.secondaryWinsServer.ipAddress.Length > 0) {
						tmpInfo.secondaryWinsServer = IPAddress.Parse(adapterInfo.secondaryWinsServer.ipAddress);
					}
					// The native lease values are treated as seconds, so 3600 would become a
					// one-hour TimeSpan.
					tmpInfo.leaseObtained = TimeSpan.FromSeconds(adapterInfo.leaseObtained);
					tmpInfo.leaseExpires = TimeSpan.FromSeconds(adapterInfo.leaseExpires);
				}

				infos.Add(tmpInfo);
				
				// Advances to the next adapter record, or to zero after the last.
				tmpPtr = adapterInfo.next;
			}
			Marshal.FreeHGlobal(pBytes);
			pBytes = IntPtr.Zero;
			return NO_ERROR;
		}
		#endregion // iface info methods

		#region Helper Functions
		/// <summary>
		/// Goes through the number's text, so 5 parses to Established; Enum.Parse also accepts a
		/// numeric string with no matching member and returns that raw value.
		/// </summary>
		private static TcpState ConvertTcpStateToEnum(int state) {
			return (TcpState) System.Enum.Parse(typeof(TcpState), state.ToString());
		}

		/// <summary>
		/// Swaps the two low bytes of the port value: 0x901F, as read from memory bytes 0x1F, 0x90,
		/// becomes bytes 0x90, 0x1F, which BitConverter reads little-endian as 0x1F90 = 8080.
		/// </summary>
		private static ushort ConvertTcpPort(uint dwPort) {
			byte[] portBytes = new byte[2];
			portBytes[0] = Byte.Parse((dwPort >> 8).ToString());
			portBytes[1] = Byte.Parse((dwPort & 0xFF).ToString());

			return System.BitConverter.ToUInt16(portBytes, 0);
		}
		#endregion // helpers
	}
}
