/*
 * Shared helpers for export code: building non-colliding file paths, reducing text to short
 * ASCII-only names, hex conversion and folding, copying and searching byte arrays, and count
 * formatting. GetUniqueFilePath loops over IncrementFileName, which uses GetFileExtension to split
 * off the extension before adding or bumping a trailing "-N" counter. No state is kept beyond the
 * two read-only encoding fields.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;


namespace App.Export
{
    internal static class StringAndFileHelpers
    {
        public static readonly Encoding Latin1Encoding = Encoding.GetEncoding("iso-8859-1");

        public static readonly Encoding Utf8Encoding = new UTF8Encoding();

        /// <summary>
        /// Keeps renaming until neither a file nor a directory has that path, so if "a.txt",
        /// "a-1.txt" and "a-2.txt" exist the result is "a-3.txt".
        /// </summary>
        public static string GetUniqueFilePath(string path)
        {
            while (File.Exists(path) || Directory.Exists(path))
            {
                path = StringAndFileHelpers.IncrementFileName(path);
            }
            return path;
        }

        public static string IncrementFileName(string path)
        {
            string extension = StringAndFileHelpers.GetFileExtension(path.ToCharArray()) ?? "";
            int extensionLength = extension.Length;
            if (extensionLength > 0)
            {
                path = path.Substring(0, checked(path.Length - extensionLength - 1));
                extension = "." + extension;
            }
            // Traced for "report-1.txt": the extension "txt" is cut off with its dot, the text
            // after the last '-' parses as 1, and the result is "report-2.txt"; "my-file.txt"
            // cannot parse "file" and becomes "my-file-1.txt".
            int startIndex = path.LastIndexOf('-');
            if (startIndex == checked(path.Length - 1))
            {
                return path + "1" + extension;
            }
            int number;
            if (startIndex != -1)
            {
                startIndex = checked(startIndex + 1);
                if (int.TryParse(path.Substring(startIndex), out number))
                {
                    return path.Substring(0, startIndex) + checked(number + 1) + extension;
                }
            }
            return path + "-1" + extension;
        }

        public static string ToSafeName(string value, int maxLength = 50)
        {
            // Characters outside ASCII come back as '?' from the ASCII decoder and are then
            // removed by the first regex, so "Café Ltd." becomes "Caf Ltd".
            string text = StringAndFileHelpers.ToAsciiString(value);
            text = Regex.Replace(text, "[^a-zA-Z0-9\\s'-]", "");
            text = Regex.Replace(text, "\\s+", " ").Trim();
            // Trimming again after the cut to maxLength drops a space the cut may leave at the
            // end.
            text = text.Substring(0, (text.Length <= maxLength) ? text.Length : maxLength).Trim();
            return text;
        }

        public static string ToAsciiString(string value)
        {
            return Encoding.ASCII.GetString(Encoding.GetEncoding("Windows-1252").GetBytes(value));
        }

        public static string ToStringOrEmpty(object value)
        {
            if (value == null)
            {
                return "";
            }
            string text = value.ToString();
            if (text != null)
            {
                return text;
            }
            return "";
        }

        public static byte[] GetByteRange(byte[] data, int offset, int length)
        {
            return StringAndFileHelpers.CopyByteRange(data, checked((uint)offset), length);
        }

        public static byte[] CopyByteRange(byte[] data, uint offset, int length)
        {
            byte[] array = new byte[length];
            Array.Copy(data, offset, array, 0, length);
            return array;
        }

        public static string JoinStrings(string[] values, string separator)
        {
            StringBuilder result = new StringBuilder(checked(values.Length * 3));
            if (values.Length == 0)
            {
                return "";
            }
            foreach (string text in values)
            {
                result.Append(text).Append(separator);
            }
            // Every value is followed by the separator, and the final one is cut off here:
            // ["a","b"] with "," builds "a,b," and returns "a,b".
            return result.ToString(0, checked(result.Length - separator.Length));
        }

        public static string FoldHexDigits(string input, int length)
        {
            if (input.Length < length)
            {
                throw new ArgumentException("Input string must be at least length");
            }
            // Slots start as '\0', which HexDigitValue maps to -1, so the first character folded
            // into each slot is lowered by one.
            char[] array = new char[length];
            int num = 0;
            string text = input;
            for (int i = 0; i < text.Length; i++)
            {
                char value = text[i];
                // Input characters are spread round-robin over the length slots and summed into
                // each slot, minus 15 while above 15; with length 2, "12" gives -1+1=0 and -1+2=1,
                // so "01".
                int sum = checked(StringAndFileHelpers.HexDigitValue(array[num]) + StringAndFileHelpers.HexDigitValue(value));
                while (sum > 15)
                {
                    sum = checked(sum - 15);
                }
                array[num] = Convert.ToString(sum, 16)[0];
                num = checked(num + 1);
                if (num == length)
                {
                    num = 0;
                }
            }
            return new string(array).ToUpper();
        }

        private static int HexDigitValue(char digit)
        {
            // Returns -1 for any character not in this uppercase list, including lowercase hex
            // letters and '\0'.
            return "0123456789ABCDEF".IndexOf(digit);
        }

        public static string ByteToHex(byte value)
        {
            return StringAndFileHelpers.BytesToHex(new byte[] { value });
        }

        public static string BytesToHex(byte[] data)
        {
            StringBuilder stringBuilder = new StringBuilder();
            checked
            {
                for (int i = 0; i < data.Length; i++)
                {
                    stringBuilder.Append(data[i].ToString("X2"));
                }
                return stringBuilder.ToString();
            }
        }

        public static string FormatCount(long count)
        {
            if (count == 0L)
            {
                return "0";
            }
            // The "#,###" pattern renders zero as an empty string, hence the explicit "0" above;
            // 1234567 becomes "1,234,567" with the current culture's group separator.
            return string.Format("{0:#,###}", count);
        }

        public static string GetFileExtension(char[] path)
        {
            int lastSlash = Array.LastIndexOf<char>(path, '/');
            if (lastSlash == -1)
            {
                lastSlash = 0;
            }
            int startIndex = checked(Array.LastIndexOf<char>(path, '.') + 1);
            // The extension is the text after the last '.', kept only when that dot is not before
            // the last '/': "a/b.c" gives "c", "a.b/c" gives null, and "file." gives "".
            if (startIndex != 0 && lastSlash <= startIndex)
            {
                return new string(path).Substring(startIndex, checked(path.Length - startIndex));
            }
            return null;
        }

        public static int IndexOfBytes(byte[] data, byte[] pattern)
        {
            return StringAndFileHelpers.IndexOfBytesFrom(data, pattern, 0);
        }

        public static int IndexOfBytesFrom(byte[] data, byte[] pattern, int start)
        {
            checked
            {
                for (; start < data.Length; start++)
                {
                    // Jumps straight to the next occurrence of the first pattern byte and gives up
                    // once fewer bytes remain than the pattern needs; the pattern must have at
                    // least one byte, since pattern[0] is read.
                    start = Array.IndexOf<byte>(data, pattern[0], start);
                    if (start == -1 || data.Length - start < pattern.Length)
                    {
                        return -1;
                    }
                    bool match = true;
                    for (int i = 1; i < pattern.Length; i++)
                    {
                        if (data[start + i] != pattern[i])
                        {
                            match = false;
                            break;
                        }
                    }
                    // For data {1,2,1,3} and pattern {1,3}, the candidate at 0 fails on the second
                    // byte, the loop moves on and the search returns 2.
                    if (match)
                    {
                        return start;
                    }
                }
            }
            return -1;
        }
    }
}
