// Stand-in for the Heijden.DNS library, which no package registry serves. It holds only what
// AppStartup.CheckNetworkAccess calls, and hands each query on to the DnsClient package.
using System.Collections.Generic;
using System.Linq;
using DnsClient;

namespace Heijden.DNS
{
    public enum QType
    {
        TXT = 16
    }

    public enum QClass
    {
        IN = 1
    }

    public sealed class DnsTextRecord
    {
        public string Text;

        public DnsTextRecord(string text)
        {
            Text = text;
        }
    }

    public sealed class DnsLookupResult
    {
        /// <summary>
        /// "" when the server answered, the server's error text, or "Timeout Error" when no
        /// answer came.
        /// </summary>
        public string Error = "";

        private readonly List<DnsTextRecord> textRecords = new List<DnsTextRecord>();

        public DnsTextRecord[] GetTextRecords()
        {
            return textRecords.ToArray();
        }

        internal void AddTextRecord(string text)
        {
            textRecords.Add(new DnsTextRecord(text));
        }
    }

    public sealed class DnsClient
    {
        public DnsLookupResult Lookup(string name, QType type, QClass queryClass)
        {
            DnsLookupResult result = new DnsLookupResult();
            try
            {
                IDnsQueryResponse response = new LookupClient().Query(name, (QueryType)type, (QueryClass)queryClass);
                if (response.HasError)
                {
                    result.Error = response.ErrorMessage;
                }
                foreach (global::DnsClient.Protocol.TxtRecord record in response.Answers.TxtRecords())
                {
                    foreach (string text in record.Text)
                    {
                        result.AddTextRecord(text);
                    }
                }
            }
            catch (DnsResponseException e)
            {
                result.Error = e.Code == DnsResponseCode.ConnectionTimeout ? "Timeout Error" : e.Message;
            }
            return result;
        }
    }
}
