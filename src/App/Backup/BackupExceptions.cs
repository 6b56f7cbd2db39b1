using System;
using System.IO;

namespace App.Backup
{
    /// <summary>
    /// A plist that can't be read.
    /// </summary>
    sealed class CorruptBackupException : ApplicationException
    {
        public CorruptBackupException(string message)
            : base(message)
        {
        }

        public CorruptBackupException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }

    /// <summary>
    /// A readable plist that isn't a backup file's info.
    /// </summary>
    sealed class BackupParseException : ApplicationException
    {
        public BackupParseException(string message)
            : base(message)
        {
        }

        public BackupParseException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }

    /// <summary>
    /// An encrypted file with no unlocked key bag. Being an IOException, a count reads the database
    /// as 0 and a restore reports it for that file alone.
    /// </summary>
    sealed class EncryptedBackupException : IOException
    {
        public EncryptedBackupException(string message)
            : base(message)
        {
        }

        public EncryptedBackupException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }

    /// <summary>
    /// A file that the backup lists but doesn't hold, or a hash it doesn't know.
    /// </summary>
    sealed class BackupIncompleteException : ApplicationException
    {
        public BackupIncompleteException(string message)
            : base(message)
        {
        }

        public BackupIncompleteException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }

    /// <summary>
    /// SQLite says the file is not a database or is corrupt.
    /// </summary>
    sealed class DatabaseCorruptException : ApplicationException
    {
        public DatabaseCorruptException(string message)
            : base(message)
        {
        }

        public DatabaseCorruptException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }

    /// <summary>
    /// A Manifest.mbdb without its signature.
    /// </summary>
    sealed class ManifestException : ApplicationException
    {
        public ManifestException(string message)
            : base(message)
        {
        }

        public ManifestException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }
}
