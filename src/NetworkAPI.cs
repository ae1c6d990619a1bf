/*
 * A thin P/Invoke layer over the Windows networking APIs. EnumNetDiskShares asks Netapi32 for a
 * server's level-1 share records, walks the native array and keeps only plain disk shares.
 * MapNetworkDrive builds a NETRESOURCE and calls WNetAddConnection2, holding the password in
 * unmanaged memory only for the duration of the call. GetConnectionPath and DeleteConnection
 * resolve and remove a drive mapping by its local name. The enums and structs mirror native
 * layouts, so their field order and values must stay as they are.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace GalsaRex
{
    public class NetworkAPI
    {
        /// <summary>
        /// Field order and Unicode string marshalling must match the native SHARE_INFO_1 layout,
        /// because entries are read straight from the buffer by pointer offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHARE_INFO_1
        {
            public string shi1_netname;
            public uint shi1_type;
            public string shi1_remark;
        }

        /// <summary>
        /// These are the Win32 and network-management status codes returned by the imports. The
        /// NERR entries are offsets from NERR_BASE, so NERR_NetNameNotFound is 2100 + 210 = 2310.
        /// </summary>
        public enum ErrorCodes : uint
        {
            ERROR_SUCCESS = 0,
            ERROR_ACCESS_DENIED = 5,
            ERROR_NOT_ENOUGH_MEMORY = 8,
            ERROR_BAD_NETPATH = 53,
            NERR_Invalid_Parameter = 87,
            NERR_Invalid_Name = 123,
            NERR_Invalid_Level = 124,
            NERR_More_Data = 234,
            NERR_No_More_Items = 259,
            NERR_Session_Credential_Conflict = 1219,
            NERR_Not_Authenticated = 1244,
            NERR_LOGON_FAILURE = 1326,
            NERR_BASE = 2100,
            NERR_UnknownDevDir = (NERR_BASE + 16),
            NERR_DuplicateShare = (NERR_BASE + 18),
            NERR_BufTooSmall = (NERR_BASE + 23),
            NERR_NetNameNotFound = (NERR_BASE + 210),
        }

        /// <summary>
        /// STYPE_SPECIAL is a flag bit combined with the base type, so an administrative disk share
        /// reports 0x80000000 rather than 0.
        /// </summary>
        public enum SHARE_TYPE : uint
        {
            STYPE_DISKTREE = 0,
            STYPE_PRINTQ = 1,
            STYPE_DEVICE = 2,
            STYPE_IPC = 3,
            STYPE_SPECIAL = 0x80000000
        }

        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern ErrorCodes NetShareEnum(
                 string ServerName,
                 int level,
                 out IntPtr bufPtr,
                 uint prefmaxlen,
                 out int entriesread,
                 out int totalentries,
                 ref int resume_handle);

        [DllImport("Netapi32.dll", SetLastError = true)]
        private static extern int NetApiBufferFree(IntPtr Buffer);
        /// <summary>
        /// Passing this as prefmaxlen makes the API allocate one buffer that holds every entry,
        /// which is why EnumNetDiskShares makes a single call and never reuses resume_handle.
        /// </summary>
        const uint MAX_PREFERRED_LENGTH = 0xFFFFFFFF;

        /// <summary>
        /// These are WNetAddConnection2 flag bits. MapNetworkDrive adds them together, which gives
        /// the same result as OR only because each distinct bit is added at most once.
        /// </summary>
        const int CONNECT_UPDATE_PROFILE = 0x01;
        const int CONNECT_INTERACTIVE = 0x08;
        const int CONNECT_PROMPT = 0x10;
        const int CONNECT_REDIRECT = 0x80;
        const int CONNECT_CMD_SAVECRED = 0x00001000;

        public static List<string> EnumNetDiskShares(string Server)
        {
            List<string> shares = new List<string>();

            int entriesread = 0;
            int totalentries = 0;
            int resume_handle = 0;
            IntPtr bufPtr = IntPtr.Zero;

            // Level 1 selects SHARE_INFO_1 records. On success, bufPtr points to an API-owned
            // buffer of entriesread records, which must be released with NetApiBufferFree.
            ErrorCodes res = NetShareEnum
            (
                Server,
                1,
                out bufPtr,
                MAX_PREFERRED_LENGTH,
                out entriesread,
                out totalentries,
                ref resume_handle
            );

            // Any status other than success returns null, so callers must treat null as failure
            // and an empty list as a server with no plain disk shares.
            if (res == ErrorCodes.ERROR_SUCCESS)
            {
                IntPtr currentPtr = bufPtr;
                int structSize = Marshal.SizeOf(typeof(SHARE_INFO_1));
                try
                {
                    for (int i = 0; i < entriesread; i++)
                    {
                        var struc = (SHARE_INFO_1)
                        Marshal.PtrToStructure(currentPtr, typeof(SHARE_INFO_1));

                        // The exact comparison with 0 keeps only ordinary disk shares. Printer
                        // queues (1), IPC (3) and special shares carrying the 0x80000000 bit are
                        // all skipped.
                        if (struc.shi1_type == (uint)SHARE_TYPE.STYPE_DISKTREE)
                            shares.Add(struc.shi1_netname);

                        // The pointer advances by the marshalled struct size through a 64-bit
                        // address, so the walk works in both 32- and 64-bit processes.
                        currentPtr = new IntPtr(currentPtr.ToInt64() + structSize);
                    }
                }
                finally
                {
                    // The buffer is freed even if marshalling throws; PtrToStructure has already
                    // copied the strings into managed memory.
                    NetApiBufferFree(bufPtr);
                }


                return shares;
            }
            return null;
        }

        public enum ResourceScope
        {
            RESOURCE_CONNECTED = 1,
            RESOURCE_GLOBALNET = 2,
            RESOURCE_REMEMBERED = 3,
            RESOURCE_RECENT = 4,
            RESOURCE_CONTEXT = 5
        }

        public enum ResourceType
        {
            RESOURCETYPE_ANY = 0,
            RESOURCETYPE_DISK = 1,
            RESOURCETYPE_PRINT = 2,
            RESOURCETYPE_RESERVED = 3
        }

        public enum ResourceUsage
        {
            RESOURCEUSAGE_CONNECTABLE = 0x00000001,
            RESOURCEUSAGE_CONTAINER = 0x00000002,
            RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004,
            RESOURCEUSAGE_SIBLING = 0x00000008,
            RESOURCEUSAGE_ATTACHED = 0x00000010,
            RESOURCEUSAGE_ALL = (RESOURCEUSAGE_CONNECTABLE | RESOURCEUSAGE_CONTAINER | RESOURCEUSAGE_ATTACHED),
        }

        public enum ResourceDisplayType
        {
            RESOURCEDISPLAYTYPE_GENERIC = 0x00000000,
            RESOURCEDISPLAYTYPE_DOMAIN = 0x00000001,
            RESOURCEDISPLAYTYPE_SERVER = 0x00000002,
            RESOURCEDISPLAYTYPE_SHARE = 0x00000003,
            RESOURCEDISPLAYTYPE_FILE = 0x00000004,
            RESOURCEDISPLAYTYPE_GROUP = 0x00000005,
            RESOURCEDISPLAYTYPE_NETWORK = 0x00000006,
            RESOURCEDISPLAYTYPE_ROOT = 0x00000007,
            RESOURCEDISPLAYTYPE_SHAREADMIN = 0x00000008,
            RESOURCEDISPLAYTYPE_DIRECTORY = 0x00000009,
            RESOURCEDISPLAYTYPE_TREE = 0x0000000a,
            RESOURCEDISPLAYTYPE_NDSCONTAINER = 0x0000000b
        }
        /// <summary>
        /// Declared as a class so that it is marshalled as a pointer to the native structure, which
        /// is what WNetAddConnection2 takes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class NETRESOURCE
        {
            public ResourceScope dwScope;
            public ResourceType dwType;
            public ResourceDisplayType dwDisplayType;
            public ResourceUsage dwUsage;
            public string lpLocalName;
            public string lpRemoteName;
            public string lpComment;
            public string lpProvider;
            public NETRESOURCE(ResourceScope resourceScope, ResourceType resourceType, ResourceDisplayType resourceDisplayType, ResourceUsage resourceUsage, string localName, string devicePath, string comment, string provider)
            {
                dwScope = resourceScope;
                dwType = resourceType;
                dwDisplayType = resourceDisplayType;
                dwUsage = resourceUsage;
                lpLocalName = localName;
                lpRemoteName = devicePath;
                lpComment = comment;
                lpProvider = provider;
            }

        }
        [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2", CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int WNetAddConnection2(NETRESOURCE lpNetResource, IntPtr lpPassword, string lpUsername, int dwFlags);

        public static int MapNetworkDrive(string unc, string drive, string user, SecureString password, bool savecredentials, bool requestPasswordThroughWindows)
        {
            // A null provider lets Windows pick the network provider from the remote name.
            NETRESOURCE NetworkResource = new NETRESOURCE(0, ResourceType.RESOURCETYPE_DISK, ResourceDisplayType.RESOURCEDISPLAYTYPE_GENERIC, 0, drive, unc, null, null);
            NetworkResource.dwType = ResourceType.RESOURCETYPE_DISK;
            NetworkResource.lpLocalName = drive;
            NetworkResource.lpRemoteName = unc;
            NetworkResource.lpProvider = null;

            // The SecureString is copied into a zero-terminated unmanaged Unicode buffer, the form
            // WNetAddConnection2 takes for its password.
            IntPtr zeroTermOfPassword = Marshal.SecureStringToGlobalAllocUnicode(password);

            // Flags start as CONNECT_UPDATE_PROFILE plus CONNECT_CMD_SAVECRED, giving 0x1001.
            // Asking Windows for the password adds CONNECT_INTERACTIVE and CONNECT_PROMPT, giving
            // 0x1019.
            int flags = CONNECT_UPDATE_PROFILE;

            flags += CONNECT_CMD_SAVECRED;

            if (requestPasswordThroughWindows)
                flags += (CONNECT_INTERACTIVE + CONNECT_PROMPT);

            try
            {
                // Returns the Win32 status directly: 0 on success, or for example 1219 when a
                // session to the same server already uses conflicting credentials.
                return WNetAddConnection2(NetworkResource, zeroTermOfPassword, user, flags);
            }
            finally
            {
                // The plaintext password buffer is zeroed before it is freed, whether the call
                // succeeded, failed or threw.
                Marshal.ZeroFreeGlobalAllocUnicode(zeroTermOfPassword);
            }
        }

        [DllImport("mpr.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string localName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName, ref int length);

        public static string GetConnectionPath(string local)
        {
            // The builder is sized to 255 characters, and that capacity is passed by reference so
            // the API can report the length it needs.
            int capacity = 255;
            StringBuilder sb = new StringBuilder(capacity);
            // ShareInfo passes a bare root such as "Z:" here and compares the returned text with a
            // share's UNC path.
            WNetGetConnection(local, sb, ref capacity);
            return sb.ToString();
        }

        [DllImport("mpr.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int WNetCancelConnection([MarshalAs(UnmanagedType.LPTStr)] string Name, bool ForceCond);

        public static int DeleteConnection(string UncServerName, string UseName)
        {
            // Cancels the mapping by its local name, for example "Z:", and forces the disconnect
            // even with open files; the result is the Win32 status, 0 on success.
            var res = WNetCancelConnection(UseName, true);
            return res;
        }

        [DllImport("Mpr.dll", EntryPoint = "WNetOpenEnumA")]
        private static extern ErrorCodes WNetOpenEnum(ResourceScope dwScope, ResourceType dwType, ResourceUsage dwUsage, NETRESOURCE p, out IntPtr lphEnum);

        [DllImport("Mpr.dll")]
        private static extern ErrorCodes WNetCloseEnum(IntPtr hEnum);

        [DllImport("Mpr.dll", EntryPoint = "WNetEnumResourceA")]
        private static extern ErrorCodes WNetEnumResource(IntPtr hEnum, ref uint lpcCount, IntPtr buffer, ref uint lpBufferSize);
    }
}
