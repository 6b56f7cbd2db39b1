/*
 * Exception type raised when restoring a backup file fails, carrying a message and, optionally,
 * the underlying cause.
 */
using System;

namespace App.Export
{
    sealed class ExtractionException : System.ApplicationException
    {
        public ExtractionException(string message)
            : base(message)
        {
        }

        public ExtractionException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }
}
