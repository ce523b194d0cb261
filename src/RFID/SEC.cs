using System;
using System.Runtime.InteropServices;

namespace RFID
{
    public static class SEC
    {
        /// <summary>
        /// The network settings a device answers the search with, byte for byte as sent.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct CFGBody
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] MAC;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] LocalIP;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] SubnetMask;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] Gateway;
            /// <summary>
            /// Marshalled in the host's byte order, so on little-endian machines the low byte of
            /// the port comes first.
            /// </summary>
            public ushort LocalPort;
        }

        public static object BytesToStuct(byte[] bytes, Type type)
        {
            byte[] buf = new byte[Marshal.SizeOf(type)];
            // Short or long input is tolerated: 4 bytes leave bytes 4 to 19 of the 20-byte buffer
            // zero, and 30 bytes lose their last 10.
            Array.Copy(bytes, buf, Math.Min(bytes.Length, buf.Length));
            GCHandle handle = GCHandle.Alloc(buf, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), type);
            }
            finally
            {
                handle.Free();
            }
        }

        public static byte[] StructToBytes(object obj)
        {
            byte[] buf = new byte[Marshal.SizeOf(obj)];
            GCHandle handle = GCHandle.Alloc(buf, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(obj, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return buf;
        }
    }
}
