/*
 * Loads a property list, binary or XML, into a tree of PListValue objects whose root must be a
 * dictionary. FromFile reads the bytes and hands them to FromBytes. FromBytes checks the first
 * eight bytes for the binary signature, then passes the data to BinaryPlistReader or to the XML
 * path. The XML path skips the plist wrapper and walks elements recursively through ReadXmlValue.
 * Any failure on the way, including a root that is not a dictionary, leaves FromBytes as a single
 * CorruptBackupException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using App.Backup;
using App.Plist.Binary;
using Backups;

namespace Manifest
{
    /// <summary>
    /// One plist value: string, bool, long, double, DateTime (UTC), byte[],
    /// Dictionary&lt;string, PListValue&gt; or List&lt;PListValue&gt;.
    /// </summary>
    sealed class PListValue
    {
        /// <summary>
        /// Holds one of the types listed above, and callers cast it to the type they expect; a dict
        /// or array nests further PListValue objects, so a document is a tree reached from GetRoot.
        /// </summary>
        public object Value;

        public PListValue(object value)
        {
            this.Value = value;
        }
    }

    /// <summary>
    /// A property list, binary (bplist00) or XML, whose root is a dictionary.
    /// </summary>
    sealed class PListDocument
    {
        /// <summary>
        /// Set only by FromBytes; a document made with new and never filled has a null root.
        /// </summary>
        private Dictionary<string, PListValue> root;

        /// <summary>
        /// Reads a plist file. File errors pass on as they are; content that isn't a plist
        /// dictionary becomes CorruptBackupException.
        /// </summary>
        public static PListDocument FromFile(string path)
        {
            return FromBytes(File.ReadAllBytes(path));
        }

        /// <summary>
        /// Picks the reader by content, not by file name, so an XML plist saved under any name
        /// still parses.
        /// </summary>
        public static PListDocument FromBytes(byte[] data)
        {
            PListDocument document = new PListDocument();
            try
            {
                PListValue value;
                if (IsBinary(data))
                {
                    value = BinaryPlistReader.Read(data);
                }
                else
                {
                    // The branch taken for anything that lacks the binary signature, including
                    // data shorter than eight bytes.
                    XmlNode node = XmlLoader.LoadXmlElement(data);
                    // The document element is <plist>, holding the value itself.
                    if (node.Name == "plist")
                    {
                        node = FirstElement(node);
                    }
                    value = ReadXmlValue(node);
                }
                // A root that is an array or a scalar fails this cast, and the resulting
                // InvalidCastException is wrapped below like any other parse error.
                document.root = (Dictionary<string, PListValue>)value.Value;
            }
            catch (Exception ex)
            {
                // Keeps the original exception as the inner one, so the exact cause is still
                // available to whoever catches it.
                throw new CorruptBackupException("The data is not a readable plist: " + ex.Message, ex);
            }
            return document;
        }

        /// <summary>
        /// The root dictionary.
        /// </summary>
        public Dictionary<string, PListValue> GetRoot()
        {
            // Returns the document's own dictionary, not a copy, so changes made through it are
            // seen by later callers.
            return this.root;
        }

        private static bool IsBinary(byte[] data)
        {
            // A file that is exactly eight bytes and matches counts as binary; a shorter one goes
            // to the XML path.
            byte[] magic = Encoding.ASCII.GetBytes("bplist00");
            if (data.Length < magic.Length)
            {
                return false;
            }
            for (int i = 0; i < magic.Length; i++)
            {
                if (data[i] != magic[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Skips whitespace text and other non-element nodes, so &lt;plist&gt; written across
        /// several lines still yields its value; with no element inside, the FormatException ends
        /// up wrapped by FromBytes.
        /// </summary>
        private static XmlNode FirstElement(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child is XmlElement)
                {
                    return child;
                }
            }
            throw new FormatException("<" + node.Name + "> holds no value");
        }

        private static PListValue ReadXmlValue(XmlNode node)
        {
            switch (node.Name)
            {
                case "string":
                    return new PListValue(node.InnerText);
                case "integer":
                    // The text is trimmed first, so a value like " 42 " reads as 42; a number
                    // outside the long range throws, and FromBytes wraps that error.
                    return new PListValue(long.Parse(node.InnerText.Trim(), CultureInfo.InvariantCulture));
                case "real":
                    return new PListValue(double.Parse(node.InnerText.Trim(), CultureInfo.InvariantCulture));
                case "true":
                    return new PListValue(true);
                case "false":
                    return new PListValue(false);
                case "date":
                    // A date with no offset is taken as UTC and the result is kept in UTC, so
                    // "2011-05-01T10:00:00Z" and "2011-05-01T10:00:00" both give 10:00 UTC.
                    return new PListValue(DateTime.Parse(node.InnerText.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal));
                case "data":
                    return new PListValue(Convert.FromBase64String(node.InnerText));
                case "array":
                    List<PListValue> list = new List<PListValue>();
                    // Non-element children such as indentation text are skipped, so only real
                    // values count toward the list.
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        if (child is XmlElement)
                        {
                            list.Add(ReadXmlValue(child));
                        }
                    }
                    return new PListValue(list);
                case "dict":
                    // Children alternate: <key>, then its value.
                    Dictionary<string, PListValue> dict = new Dictionary<string, PListValue>();
                    string key = null;
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        if (!(child is XmlElement))
                        {
                            continue;
                        }
                        // Whatever element holds the key position supplies its InnerText as the
                        // key; a key left without a value at the end is dropped, and a repeated
                        // key keeps its later value.
                        if (key == null)
                        {
                            key = child.InnerText;
                        }
                        else
                        {
                            dict[key] = ReadXmlValue(child);
                            key = null;
                        }
                    }
                    return new PListValue(dict);
                default:
                    throw new FormatException("Unknown plist element <" + node.Name + ">");
            }
        }
    }
}
