using System;

namespace App.Data
{
    /// <summary>
    /// One text message. ServiceCenter is the other party's number.
    /// </summary>
    internal sealed class ContactEntry
    {
        public string ServiceCenter;
        public DateTime Date;
        public string Message;
        public bool Received;

        public ContactEntry(string serviceCenter, DateTime date, string message, bool received)
        {
            this.ServiceCenter = serviceCenter;
            this.Date = date;
            this.Message = message;
            this.Received = received;
        }
    }
}
