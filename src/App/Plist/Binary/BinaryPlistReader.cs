/*
 * Decodes a binary property list into a tree of PListValue objects. The constructor reads the
 * trailer at the end of the data and the offset table it points to, and Read then decodes the top
 * object. ReadObject seeks to an object's offset and switches on the high nibble of its marker
 * byte. For arrays and dictionaries it recurses through object references. All reads share one
 * stream, and each ReadObject call moves its position, so a container collects every reference
 * before decoding any member.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Manifest;

namespace App.Plist.Binary
{
    /// <summary>
    /// Reads a binary property list (bplist00). Malformed data throws whatever the read runs
    /// into; PListDocument turns that into CorruptBackupException.
    /// </summary>
    sealed class BinaryPlistReader
    {
        /// <summary>
        /// Date objects are stored as seconds relative to this instant; a 0x3 object adds its
        /// double to it.
        /// </summary>
        static readonly DateTime AppleEpoch = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly MemoryStream stream;

        /// <summary>
        /// The byte position of each object, indexed by object number; the top object and every
        /// reference index into this array.
        /// </summary>
        private readonly long[] offsets;

        /// <summary>
        /// The width in bytes of each object reference inside arrays and dictionaries, taken from
        /// the trailer.
        /// </summary>
        private readonly int referenceSize;

        private readonly long topObject;

        private BinaryPlistReader(byte[] data)
        {
            this.stream = new MemoryStream(data, false);
            // The 32-byte trailer: bytes 6 and 7 give the sizes, then count, top object and
            // offset table start as 64-bit numbers.
            this.stream.Position = data.Length - 32 + 6;
            int offsetSize = this.stream.ReadByte();
            this.referenceSize = this.stream.ReadByte();
            long count = BigEndianReader.ReadInt64BigEndian(this.stream);
            this.topObject = BigEndianReader.ReadInt64BigEndian(this.stream);
            long tableStart = BigEndianReader.ReadInt64BigEndian(this.stream);
            // The table holds count entries of offsetSize bytes each; an entry width other than 1,
            // 2, 4 or 8 makes ReadNumber throw.
            this.offsets = new long[count];
            this.stream.Position = tableStart;
            for (long i = 0; i < count; i++)
            {
                this.offsets[i] = this.ReadNumber(offsetSize);
            }
        }

        /// <summary>
        /// Returns the top object of the plist.
        /// </summary>
        public static PListValue Read(byte[] data)
        {
            BinaryPlistReader reader = new BinaryPlistReader(data);
            return reader.ReadObject(reader.topObject);
        }

        /// <summary>
        /// Reads a big-endian number of 1, 2, 4 or 8 bytes; the shorter ones are unsigned.
        /// </summary>
        private long ReadNumber(int size)
        {
            switch (size)
            {
                case 1:
                    return this.stream.ReadByte();
                case 2:
                    return BigEndianReader.ReadUInt16BigEndian(this.stream);
                case 4:
                    return BigEndianReader.ReadUInt32BigEndian(this.stream);
                case 8:
                    return BigEndianReader.ReadInt64BigEndian(this.stream);
                default:
                    throw new FormatException("Unsupported number size " + size);
            }
        }

        private byte[] ReadBytes(long count)
        {
            byte[] bytes = new byte[count];
            // A short read means a length reaches past the end of the data, and it throws rather
            // than returning a partly filled array.
            if (this.stream.Read(bytes, 0, bytes.Length) != bytes.Length)
            {
                throw new EndOfStreamException();
            }
            return bytes;
        }

        /// <summary>
        /// The count in the marker's low nibble, or, when that is 0xF, the integer object that
        /// follows the marker.
        /// </summary>
        private long ReadCount(int marker)
        {
            if ((marker & 0xF) != 0xF)
            {
                return marker & 0xF;
            }
            // For example, a string marker 0x5F followed by 0x10 0x14 has a 1-byte count of 20; a
            // 0x11 there would mean a 2-byte count.
            int intMarker = this.stream.ReadByte();
            if ((intMarker & 0xF0) != 0x10)
            {
                throw new FormatException("Bad count marker");
            }
            return this.ReadNumber(1 << (intMarker & 0xF));
        }

        private long[] ReadReferences(long count)
        {
            long[] references = new long[count];
            for (long i = 0; i < count; i++)
            {
                references[i] = this.ReadNumber(this.referenceSize);
            }
            return references;
        }

        private PListValue ReadObject(long index)
        {
            // Offsets are absolute, so an object is read correctly wherever an earlier read left
            // the stream.
            this.stream.Position = this.offsets[index];
            int marker = this.stream.ReadByte();
            switch (marker >> 4)
            {
                case 0x0:
                    if (marker == 0x08)
                    {
                        return new PListValue(false);
                    }
                    if (marker == 0x09)
                    {
                        return new PListValue(true);
                    }
                    // Any other 0x0 marker, such as 0x00, becomes a null value.
                    return new PListValue(null);
                case 0x1:
                    // The low nibble is the log2 of the byte count: 0x10 is 1 byte and 0x13 is 8,
                    // while 0x14 and above throw in ReadNumber.
                    return new PListValue(this.ReadNumber(1 << (marker & 0xF)));
                case 0x2:
                    // Low nibble 2 is a 4-byte float, widened to double; any other low nibble is
                    // read as an 8-byte double.
                    if ((marker & 0xF) == 2)
                    {
                        int bits = (int)BigEndianReader.ReadUInt32BigEndian(this.stream);
                        return new PListValue((double)BitConverter.ToSingle(BitConverter.GetBytes(bits), 0));
                    }
                    return new PListValue(BitConverter.Int64BitsToDouble(this.ReadNumber(8)));
                case 0x3:
                    return new PListValue(AppleEpoch.AddSeconds(BitConverter.Int64BitsToDouble(this.ReadNumber(8))));
                case 0x4:
                    return new PListValue(this.ReadBytes(this.ReadCount(marker)));
                case 0x5:
                    return new PListValue(Encoding.ASCII.GetString(this.ReadBytes(this.ReadCount(marker))));
                case 0x6:
                    // The count is in UTF-16 code units, so the byte length is twice the count.
                    return new PListValue(Encoding.BigEndianUnicode.GetString(this.ReadBytes(this.ReadCount(marker) * 2)));
                case 0x8:
                    // The low nibble holds the byte count minus one: 0x80 is 1 byte and 0x87 is 8,
                    // while widths of 3, 5, 6 or 7 throw.
                    return new PListValue(this.ReadNumber((marker & 0xF) + 1));
                case 0xA:
                    // Every reference is read before any member, because each member's ReadObject
                    // call seeks elsewhere and would lose the place in the list.
                    long[] items = this.ReadReferences(this.ReadCount(marker));
                    List<PListValue> list = new List<PListValue>();
                    foreach (long item in items)
                    {
                        list.Add(this.ReadObject(item));
                    }
                    return new PListValue(list);
                case 0xD:
                    long count = this.ReadCount(marker);
                    // Keys and values are two consecutive reference lists of the same length, and
                    // the key at i pairs with the value at i.
                    long[] keys = this.ReadReferences(count);
                    long[] values = this.ReadReferences(count);
                    Dictionary<string, PListValue> dict = new Dictionary<string, PListValue>();
                    for (long i = 0; i < count; i++)
                    {
                        // A key that is not a string fails the cast, and a repeated key keeps the
                        // value read last.
                        dict[(string)this.ReadObject(keys[i]).Value] = this.ReadObject(values[i]);
                    }
                    return new PListValue(dict);
                default:
                    // Other object kinds, such as sets, are not decoded.
                    throw new FormatException(string.Format("Unknown object marker 0x{0:X2}", marker));
            }
        }
    }
}
