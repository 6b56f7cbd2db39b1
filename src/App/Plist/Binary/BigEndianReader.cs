/*
 * Turns bytes read from a stream into numbers stored most significant byte first. Each method
 * reads exactly its type's width and reverses the bytes on little-endian machines before
 * conversion.
 */
using System;
using System.IO;

namespace App.Plist.Binary
{
    /// <summary>
    /// Reads big-endian numbers from a stream.
    /// </summary>
    static class BigEndianReader
    {
        public static ushort ReadUInt16BigEndian(Stream stream)
        {
            // The buffer starts zeroed, so any byte the read does not fill stays 0.
            byte[] n = new byte[2];

            stream.Read(n, 0, n.Length);
            // Example: bytes 0x01 0x02 become 0x02 0x01 on a little-endian machine, so ToUInt16
            // yields 0x0102 = 258.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(n);

            return BitConverter.ToUInt16(n, 0);
        }

        public static int ReadInt32BigEndian(Stream stream)
        {
            byte[] n = new byte[4];

            stream.Read(n, 0, n.Length);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(n);

            return BitConverter.ToInt32(n, 0);
        }

        public static uint ReadUInt32BigEndian(Stream stream)
        {
            byte[] n = new byte[4];

            stream.Read(n, 0, n.Length);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(n);

            return BitConverter.ToUInt32(n, 0);
        }

        /// <summary>
        /// The same approach widened to eight bytes, giving a signed 64-bit value.
        /// </summary>
        public static long ReadInt64BigEndian(Stream stream)
        {
            byte[] n = new byte[8];

            stream.Read(n, 0, n.Length);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(n);

            return BitConverter.ToInt64(n, 0);
        }
    }
}
