using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using App.Backup;
using App.Export;
using Backups;

namespace App.Backup.Errors
{
    /// <summary>
    /// Helpers for turning backup paths into writable local names, restoring files, and reporting
    /// errors.
    /// </summary>
    static class FileHelper
    {
        /// <summary>
        /// Replaces accented characters with a best guess at an equivalent ASCII character
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string RemoveDiacritics(string str) 
        {
            // See http://www.codeproject.com/KB/cs/Stripping_Unwanted_Chars.aspx
            var normalizedString = str.Normalize(NormalizationForm.FormD);
            var RemoveDiacriticsStringBuilder = new StringBuilder();

            for (int i = 0; i < normalizedString.Length; i++)
            {
                var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(normalizedString[i]);
                if (unicodeCategory != UnicodeCategory.NonSpacingMark) 
                {
                        RemoveDiacriticsStringBuilder.Append(normalizedString[i]);
                }
            }

            return RemoveDiacriticsStringBuilder.ToString();
        }

        /// <summary>
        /// Given a string to sanitize, and a maximum length, returns a string containing only the allowable characters for a filename, with a max length of maxlength
        /// </summary>
        /// <param name="unsanitized"></param>
        /// <param name="maxlength"></param>
        /// <returns></returns>
        public static string SanitizeFileName(string unsanitized, int maxlength)
        {
            // Accents are stripped first so that letters such as é keep their base letter instead
            // of becoming an underscore.
            unsanitized = RemoveDiacritics(unsanitized);
            string reservedChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());

            string sanitized = "";
            foreach (char c in unsanitized)
            {
                // Keeps only printable ASCII that is allowed in a file name; every other character
                // becomes one underscore, so the length is kept until the trim and the cut below.
                // Example: "a:b" becomes "a_b".
                if (c >= ' ' && c <= '~' && reservedChars.IndexOf(c) < 0)
                {
                    sanitized += c;
                }
                else
                {
                    sanitized += '_';
                }
            }
            // Trimming happens before the length cut, so a name with trailing spaces can lose them
            // and still be truncated to maxlength.
            sanitized = sanitized.Trim();

            if (sanitized.Length > maxlength)
                return sanitized.Substring(0, maxlength);
            else
                return sanitized;
        }

        /// <summary>
        /// Given an unsanitized path, remove unreachable characters, and return a sanitized path string
        /// </summary>
        /// <param name="unsanitized"></param>
        /// <returns></returns>
        public static string SanitizePath(string unsanitized)
        {
            List<string> sanitizedPathSegments = new List<string>();

            // Backup paths use forward slashes; each segment is cleaned on its own and joined with
            // the local separator, so no segment can hold a separator.
            foreach (string segment in unsanitized.Split('/'))
            {
                string name = SanitizeFileName(segment, 256);

                // A segment made up only of dots and spaces would refer to the current or a parent directory
                if (name.Length > 0 && name.Trim('.', ' ').Length == 0)
                {
                    // Example: ".." becomes "__", so the result cannot climb out of the output
                    // folder.
                    name = new string('_', name.Length);
                }

                sanitizedPathSegments.Add(name);
            }

            return String.Join(Path.DirectorySeparatorChar.ToString(), sanitizedPathSegments.ToArray());
        }

        /// <summary>
        /// Given a backup file, the base path to write files, and the backup's key bag, restore this file
        /// </summary>
        /// <param name="item">the file to restore/extract</param>
        /// <param name="outputbasepath">the directory to extra the file into</param>
        /// <param name="keyBag">the key bag that decrypts an encrypted file</param>
        public static void RestoreFile(BackupFile item, string outputbasepath, object keyBag)
        {
            // The output location is always a sanitized path beneath outputbasepath.
            outputbasepath += Path.DirectorySeparatorChar + FileHelper.SanitizePath(item.relativePath);
            FileInfo outfile;
            try
            {
                outfile = new FileInfo(outputbasepath);
            }
            catch (PathTooLongException pe)
            {
                throw new ExtractionException("Cannot restore file to " + outputbasepath + ": the path is too long for this computer to handle, try restoring to a shorter directory path", pe);
            }

            if (!Directory.Exists(outfile.DirectoryName))
            {
                try
                {
                    Directory.CreateDirectory(outfile.DirectoryName);
                }
                catch (UnauthorizedAccessException uae)
                {
                    throw new ExtractionException("The file " + outputbasepath + " could not be written as access is not permitted", uae);
                }
            }

            if (outfile.Exists) 
            {
                try
                {
                    // An existing file is removed first, so a restore replaces it; if it cannot be
                    // removed, the restore stops.
                    File.Delete(outfile.FullName);
                }
                catch (Exception) 
                {
                    throw new ExtractionException("The file " + outputbasepath + " already exists and cannot be replaced");
                }
            }

            // Each known failure is wrapped in an ExtractionException carrying a readable message
            // and the original as the inner exception; other exception types pass through
            // unchanged.
            try
            {
                item.ExtractTo(outputbasepath, keyBag);
            }
            catch (FileNotFoundException fe)
            {
                throw new ExtractionException("The backup file " + outputbasepath + " could not be found (\"" + fe.Message + "\")", fe);
            }
            catch (IOException ioe)
            {
                throw new ExtractionException("The backup file couldn't be restored to " + outputbasepath + " as an access error occurred (\"" + ioe.Message + "\")", ioe);
            }
            catch (BackupIncompleteException sce)
            {
                throw new ExtractionException("The backup file " + item.SourcePath + " couldn't be found, but we need this to restore " + outputbasepath + ", and the backup might be corrupt", sce);
            }
            catch (UnauthorizedAccessException uae)
            {
                throw new ExtractionException("The file " + outputbasepath + " could not be written as access is not permitted", uae);
            }        
        }

        /// <summary>
        /// Reports the exception before showing it, and limits the displayed text to 2000
        /// characters so the message box stays readable.
        /// </summary>
        public static void ShowError(Exception ex)
        {
            AppStartup.ReportException(ex);

            // Trim the message to a maximum length
            string info = String.Concat(ex);
            if (info.Length > 2000)
            {
                info = info.Substring(0, 2000);
            }

            MessageBox.Show(
                "A error has occurred within the iPhone Backup Extractor, likely because of a backup format inconsistency.\n\n" +
                "Please report this error to us at support@vendor-help.example:\n\n" + info,
                        "iPhone Backup Extractor", MessageBoxButtons.OK
            );
        }

        /// <summary>
        /// Sets the check state on every node at every depth, recursing depth first.
        /// </summary>
        public static void SetNodesChecked(TreeNodeCollection nodes, bool checkState, List<string> ignoreType)
        {
            foreach (TreeNode node in nodes)
            {
                node.Checked = checkState;
                SetNodesChecked(node.Nodes, checkState, ignoreType);
            }
        }
    }
}
