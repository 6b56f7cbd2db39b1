/*
 * Represents one device backup folder. The constructor reads Info.plist, Manifest.plist and
 * Status.plist, skipping any that are missing or corrupt, and fills in device details, encryption
 * data from the key bag, and the list of file names. File names come either from a manifest
 * database or from .mdinfo/.mdbackup files on disk. Lookups, record counts and exports choose a
 * database file by product version, extract it with KeyBag, and query or export it. Counts and
 * media lists are computed once and cached in fields. Equality, hashing and ordering all depend
 * only on BackupPath.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using App.Plist.Binary;
using Manifest;
using App.Export;
using ContactModels;
using App.Backup.Errors;
using App.Backup;
using Backups;
using App.Data;
using App.Resources;
using System.Management;
using Exporters;

namespace Backups
{
	internal sealed class IosBackup : IComparable
	{
	    /// <summary>
	    /// These fixed names are matched against FileNames and used as FilesByName keys. The
	    /// Legacy, plain and V4 variants are chosen by the version checks in the Get*File methods.
	    /// </summary>
	    public readonly static string CallHistoryLegacyFile = "a49bfab36504be1bf563c1d1813b05efd6076717";

	    public readonly static string CalendarLegacyFile = "14ee8cdc3e6e0220399ff210246e1c92b7df89a0";

	    public readonly static string ContactsLegacyFile = "adb8c77534444e97c31ff15924d50f3ed1fbd3b1";

	    public readonly static string MessagesFile = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";

	    public readonly static string ContactsFile = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";

	    public readonly static string CalendarFile = "2041457d5fe04d39d0ab481178355df6781e6858";

	    public readonly static string NotesLegacyFile = "740b7eaf93d6ea5d305e88bb349c8e9643f48c3b";

	    public readonly static string NotesFile = "ca3bc056d4da0bbf88b5fb3be254f3b7147e639c";

	    public readonly static string CallHistoryFile = "ff1324e6b949111b2fb449ecddb50c89c3699a78";

	    public readonly static string CallHistoryV4File = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";

	    public readonly static string CellLocationFile = "4096c9ec676f2847dc283405900e284a7c815836";

	    public readonly static string ContactImagesFile = "cd6702cea29fe89cf280a76794405adb17f9a0ee";

	    /// <summary>
	    /// Holds the raw Product Type from Info.plist. Seven known codes are replaced with a
	    /// readable model name. The value stays "Unknown type" when the key is absent.
	    /// </summary>
	    public string ProductType;

	    public string SerialNumber;

	    public string DeviceName;

	    public string ProductVersion;

	    public string Imei;

	    public string BackupPath;

	    /// <summary>
	    /// Set only from Status.plist and false by default, so a missing or unreadable status file
	    /// counts as not succeeded.
	    /// </summary>
	    public bool BackupSucceeded;

	    public bool Encrypted;

	    /// <summary>
	    /// IterationCount, KeySalt and WrappedKey are cut out of the raw BackupKeyBag bytes in the
	    /// constructor. They keep their defaults (0 and empty arrays) when the manifest has no key
	    /// bag.
	    /// </summary>
	    public int IterationCount;

	    /// <summary>
	    /// Holds a loaded BackupKeys when Manifest.plist has a BackupKeyBag, and is null otherwise.
	    /// It is passed unchanged to ManifestReader, Database.GetExtractedTable and ExtractTo.
	    /// </summary>
	    public object KeyBag;

	    public DateTime LastBackupDate;

	    public byte[] AuthData;

	    public byte[] BackupData;

	    public byte[] AuthSignature;

	    public byte[] KeySalt;

	    public byte[] WrappedKey;

	    public string AuthVersion;

	    public bool IsFlagged;

	    /// <summary>
	    /// Entries are file names without extension. Every constructor path sets this array, and
	    /// the Has*Database checks search it.
	    /// </summary>
	    public string[] FileNames;

	    /// <summary>
	    /// For manifest-based backups the constructor fills this. Otherwise it stays null until
	    /// LoadFiles parses each file, and IsFilesLoaded reports exactly that null test.
	    /// </summary>
	    public Dictionary<string, BackupFile> FilesByName;

	    /// <summary>
	    /// Each media list stays null until its Get*Files method first runs, and is then reused
	    /// without rescanning.
	    /// </summary>
	    private List<BackupFile> PhotoFiles;

	    private List<BackupFile> RecordingFiles;

	    private List<BackupFile> VideoFiles;

	    private List<BackupFile> VoicemailFiles;

	    /// <summary>
	    /// A value of -1 means not yet counted. A failed or impossible count returns 0 without
	    /// storing it, so the next call tries again.
	    /// </summary>
	    private int NoteCount;

	    private int MessageCount;

	    private int ContactCount;

	    private int CallCount;

	    private int EventCount;

	    private int CellLocationCount;

		public IosBackup(string path)
		{
		    this.ProductType = "Unknown type";
		    this.SerialNumber = "";
		    this.DeviceName = "Missing name";
		    this.ProductVersion = "0.0";
		    this.Imei = "";
		    this.LastBackupDate = System.DateTime.MinValue;
		    this.AuthData = new byte[0];
		    this.BackupData = new byte[0];
		    this.AuthSignature = new byte[0];
		    this.KeySalt = new byte[0];
		    this.WrappedKey = new byte[0];
		    this.AuthVersion = "";
		    this.NoteCount = -1;
		    this.MessageCount = -1;
		    this.ContactCount = -1;
		    this.CallCount = -1;
		    this.EventCount = -1;
		    this.CellLocationCount = -1;
		    this.BackupPath = path;
		    // A plist left null here is skipped by the matching block below, so its fields keep
		    // the defaults set above.
		    PListDocument infoPlist = null;
		    PListDocument manifestPlist = null;
		    PListDocument statusPlist = null;
            // Only CorruptBackupException is caught around each read. Any other exception from
            // PListDocument.FromFile leaves the constructor.
            if (System.IO.File.Exists(string.Concat(path, System.IO.Path.DirectorySeparatorChar, "Info.plist")))
            {
                try
                {
                    infoPlist = PListDocument.FromFile(string.Concat(path, System.IO.Path.DirectorySeparatorChar, "Info.plist"));
                }
                catch (CorruptBackupException)
                {
                    Console.WriteLine(string.Concat(path, System.IO.Path.DirectorySeparatorChar, "Info.plist: invalid info."));
                }
            }
            else
            {
                Console.WriteLine(string.Concat(path, System.IO.Path.DirectorySeparatorChar, "Info.plist: missing."));
            }
            if (System.IO.File.Exists(string.Concat(path, System.IO.Path.DirectorySeparatorChar, "Manifest.plist")))
            {
                try
                {
                    manifestPlist = PListDocument.FromFile(string.Concat(path, System.IO.Path.DirectorySeparatorChar, "Manifest.plist"));
                }
                catch (CorruptBackupException)
                {
                    Console.WriteLine(string.Concat(path, System.IO.Path.DirectorySeparatorChar, "Manifest.plist: invalid manifest."));
                }
            }
            else
            {
                Console.WriteLine(string.Concat(path, System.IO.Path.DirectorySeparatorChar, "Manifest.plist: missing."));
            }
            if (System.IO.File.Exists(string.Concat(path, System.IO.Path.DirectorySeparatorChar, "Status.plist")))
            {
                try
                {
                    statusPlist = PListDocument.FromFile(string.Concat(path, System.IO.Path.DirectorySeparatorChar, "Status.plist"));
                }
                catch (CorruptBackupException)
                {
                    Console.WriteLine(string.Concat(path, System.IO.Path.DirectorySeparatorChar, "Status.plist: invalid info."));
                }
            }
            else
            {
                Console.WriteLine(string.Concat(path, System.IO.Path.DirectorySeparatorChar, "Status.plist: missing."));
            }
            // Each manifest key is optional. A missing key leaves that field at its default.
            if (manifestPlist != null)
            {
                if (manifestPlist.GetRoot().ContainsKey("AuthSignature"))
                {
                    this.AuthSignature = (byte[])manifestPlist.GetRoot()["AuthSignature"].Value;
                }
                if (manifestPlist.GetRoot().ContainsKey("AuthData"))
                {
                    this.AuthData = (byte[])manifestPlist.GetRoot()["AuthData"].Value;
                }
                if (manifestPlist.GetRoot().ContainsKey("Data"))
                {
                    this.BackupData = (byte[])manifestPlist.GetRoot()["Data"].Value;
                }
                if (manifestPlist.GetRoot().ContainsKey("AuthVersion"))
                {
                    this.AuthVersion = (string)manifestPlist.GetRoot()["AuthVersion"].Value;
                }
                // IsEncrypted may be stored as a bool or an integer. For an integer, only 1 counts
                // as encrypted.
                if (manifestPlist.GetRoot().ContainsKey("IsEncrypted"))
                {
                    if (manifestPlist.GetRoot()["IsEncrypted"].Value.GetType() == typeof(bool))
                    {
                        this.Encrypted = (bool)manifestPlist.GetRoot()["IsEncrypted"].Value;
                    }
                    else
                    {
                        this.Encrypted = (long)manifestPlist.GetRoot()["IsEncrypted"].Value == 1;
                    }
                }
                if (manifestPlist.GetRoot().ContainsKey("BackupKeyBag"))
                {
                    byte[] keyBag = (byte[])manifestPlist.GetRoot()["BackupKeyBag"].Value;
                    this.KeyBag = new BackupKeys();
                    ((BackupKeys)this.KeyBag).Load(keyBag);
                    // The key bag is scanned for ASCII tags. Each tag is taken as 4 tag bytes,
                    // then 4 length bytes, then the value, and only the first match of each tag is
                    // used.
                    int saltIndex = StringAndFileHelpers.IndexOfBytes(keyBag, System.Text.Encoding.ASCII.GetBytes("SALT"));
                    int iterIndex = StringAndFileHelpers.IndexOfBytes(keyBag, System.Text.Encoding.ASCII.GetBytes("ITER"));
                    int wrappedKeyIndex = StringAndFileHelpers.IndexOfBytes(keyBag, System.Text.Encoding.ASCII.GetBytes("WPKY"));
                    // The length is built from the last two bytes of the 4-byte length field, at
                    // tag start + 6 and + 7. Example: a tag at index 10 with bytes 0x00 0x14 at 16
                    // and 17 gives length 20.
                    int saltLength = checked(keyBag[saltIndex + 4 + 2] * 256 + keyBag[saltIndex + 4 + 3]);
                    int iterLength = checked(keyBag[iterIndex + 4 + 2] * 256 + keyBag[iterIndex + 4 + 3]);
                    int wrappedKeyLength = checked(keyBag[wrappedKeyIndex + 4 + 2] * 256 + keyBag[wrappedKeyIndex + 4 + 3]);
                    // The value starts 8 bytes after the tag start. Continuing the example, the
                    // salt is the 20 bytes at indexes 18 to 37.
                    this.KeySalt = StringAndFileHelpers.GetByteRange(keyBag, checked(saltIndex + 4 + 4), saltLength);
                    // The count is read from the last two bytes of the ITER value. Example: a
                    // 4-byte value ending in 0x27 0x10 gives 39 * 256 + 16 = 10000.
                    this.IterationCount = checked(keyBag[iterIndex + 4 + 4 + iterLength - 2] * 256 + keyBag[iterIndex + 4 + 4 + iterLength - 1]);
                    this.WrappedKey = StringAndFileHelpers.GetByteRange(keyBag, checked(wrappedKeyIndex + 4 + 4), wrappedKeyLength);
                }
            }
            if (infoPlist != null)
            {
                if (infoPlist.GetRoot().ContainsKey("Last Backup Date"))
                {
                    this.LastBackupDate = (DateTime)infoPlist.GetRoot()["Last Backup Date"].Value;
                }
                if (infoPlist.GetRoot().ContainsKey("Serial Number"))
                {
                    this.SerialNumber = (string)infoPlist.GetRoot()["Serial Number"].Value;
                }
                if (infoPlist.GetRoot().ContainsKey("Device Name"))
                {
                    this.DeviceName = (string)infoPlist.GetRoot()["Device Name"].Value;
                }
                if (infoPlist.GetRoot().ContainsKey("Product Version"))
                {
                    this.ProductVersion = (string)infoPlist.GetRoot()["Product Version"].Value;
                }
                if (infoPlist.GetRoot().ContainsKey("IMEI"))
                {
                    this.Imei = (string)infoPlist.GetRoot()["IMEI"].Value;
                }
                if (infoPlist.GetRoot().ContainsKey("Product Type"))
                    this.ProductType = (string)infoPlist.GetRoot()["Product Type"].Value;
                // Only these seven exact codes are renamed. Any other code stays as read.
                if (this.ProductType == "iPhone1,1")
                {
                    this.ProductType = "iPhone";
                }
                else if (this.ProductType == "iPhone1,2")
                {
                    this.ProductType = "iPhone 3G";
                }
                else if (this.ProductType == "iPhone2,1")
                {
                    this.ProductType = "iPhone 3GS";
                }
                else if (this.ProductType == "iPhone3,1")
                {
                    this.ProductType = "iPhone 4";
                }
                else if (this.ProductType == "iPod1,1")
                {
                    this.ProductType = "iPod Touch";
                }
                else if (this.ProductType == "iPod2,1")
                {
                    this.ProductType = "iPod Touch 2G";
                }
                else if (this.ProductType == "iPad1,1")
                {
                    this.ProductType = "iPad";
                }
            }
            if (statusPlist != null)
            {
                // The first key found decides the result. If "Backup Success" exists but is false,
                // StatusName and SnapshotState are never checked.
                if (statusPlist.GetRoot().ContainsKey("Backup Success"))
                {
                    if ((bool)statusPlist.GetRoot()["Backup Success"].Value)
                    {
                        this.BackupSucceeded = true;
                    }
                }
                else if (statusPlist.GetRoot().ContainsKey("StatusName"))
                {
                    if ((string)statusPlist.GetRoot()["StatusName"].Value == "finished")
                    {
                        this.BackupSucceeded = true;
                    }
                }
                else if (statusPlist.GetRoot().ContainsKey("SnapshotState") && (string)statusPlist.GetRoot()["SnapshotState"].Value == "finished")
                {
                    this.BackupSucceeded = true;
                }
            }
            // Still at the default means Info.plist gave no name, so the folder's own name is
            // shown instead.
            if (this.DeviceName == "Missing name")
            {
                this.DeviceName = (new System.IO.DirectoryInfo(path)).Name;
            }
            // A version starting with '0' means Info.plist gave none. If a manifest database
            // exists, the version becomes "4.0" so the next check reads that manifest.
            if (this.ProductVersion[0] == '0' && ManifestReader.ManifestExists(path))
            {
                this.ProductVersion = "4.0";
            }
            // Manifest layout: FilesByName is keyed by the file-name part of each SourcePath. When
            // a key repeats, the first entry is kept and an error report is sent for the later
            // one.
            if (this.ProductVersion[0] >= '4' && ManifestReader.ManifestExists(path))
            {
                BackupFile[] files = ManifestReader.ReadManifest(path, this.KeyBag);
                this.FilesByName = new Dictionary<string, BackupFile>();
                for (int i = 0; i < files.Length; i++)
                {
                    BackupFile file = files[i];
                    if (!this.FilesByName.ContainsKey(System.IO.Path.GetFileName(file.SourcePath)))
                    {
                        this.FilesByName.Add(System.IO.Path.GetFileName(file.SourcePath), file);
                    }
                    else
                    {
                        AppStartup.SendErrorReport(string.Format("{0} already in files array", System.IO.Path.GetFileName(file.SourcePath)));
                    }
                }
                // FileNames takes the dictionary's keys, so it holds no duplicates.
                this.FileNames = new List<string>(this.FilesByName.Keys).ToArray();
            }
            else
            {
                // Legacy layout: .mdinfo files are used when any exist, otherwise .mdbackup files.
                // No parsing happens here, and FilesByName stays null for LoadFiles.
                List<string> backupFiles = new List<string>();
                string[] infoFiles = System.IO.Directory.GetFiles(this.BackupPath, "*.mdinfo");
                if (infoFiles.Length <= 0)
                {
                    backupFiles.AddRange(System.IO.Directory.GetFiles(this.BackupPath, "*.mdbackup"));
                }
                else
                {
                    backupFiles.AddRange(System.IO.Directory.GetFiles(this.BackupPath, "*.mdinfo"));
                    // An unknown version with .mdinfo files becomes "2.0.2". That makes
                    // IsVersionAbove201 true, so GetFilePath later adds .mdinfo to match the files
                    // found.
                    if (this.ProductVersion == "0.0")
                    {
                        this.ProductVersion = "2.0.2";
                    }
                }
                List<string> names = new List<string>();
                foreach (string backupFile in backupFiles)
                {
                    names.Add(System.IO.Path.GetFileNameWithoutExtension(backupFile));
                }
                this.FileNames = names.ToArray();
            }
		}

		/// <summary>
		/// Both returned paths end with a directory separator. The Library path is returned without
		/// checking that it exists.
		/// </summary>
		public static string GetDefaultBackupPath()
		{
			string roamingPath = string.Concat(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), System.IO.Path.DirectorySeparatorChar, "Apple Computer", System.IO.Path.DirectorySeparatorChar, "MobileSync", System.IO.Path.DirectorySeparatorChar, "Backup", System.IO.Path.DirectorySeparatorChar);
			// Uses the Windows roaming profile path when it exists or when not on Unix or macOS.
			// Otherwise it uses the home Library path.
			if (System.IO.Directory.Exists(roamingPath) || !ComputerInfo.IsUnix())
			{
				return roamingPath;
			}
			return string.Concat(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), System.IO.Path.DirectorySeparatorChar, "Library", System.IO.Path.DirectorySeparatorChar, "Application Support", System.IO.Path.DirectorySeparatorChar, "MobileSync", System.IO.Path.DirectorySeparatorChar, "Backup", System.IO.Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// The version is padded on the right from "0.0.0" to at least five characters, then the
		/// characters at 0, 2 and 4 are compared. Example: "3.1" becomes "3.1.0" and "2" becomes
		/// "2.0.0".
		/// </summary>
		public bool IsVersionAbove202()
		{
			string version = "0.0.0";
			if (this.ProductVersion.Length < version.Length)
			{
				version = string.Concat(this.ProductVersion, version.Substring(this.ProductVersion.Length));
			}
			else
			{
				version = this.ProductVersion;
			}
			// This is true for anything after 2.0.2. "2.0.2" gives false, "2.1" gives true because
			// character 2 is '1', and "2.0.5" gives true.
			return version[0] > '2' || version[0] == '2' && (version[2] > '0' || version[2] == '0' && version[4] > '2');
		}

		public bool IsVersion4OrLater()
		{
			string version = "0.0.0";
			if (this.ProductVersion.Length < version.Length)
			{
				version = string.Concat(this.ProductVersion, version.Substring(this.ProductVersion.Length));
			}
			else
			{
				version = this.ProductVersion;
			}
			// Only the first character is compared, so "4.0" and "5.1" give true and "3.2" gives
			// false.
			return version[0] >= '4';
		}

		public bool IsVersionAbove201()
		{
			string version = "0.0.0";
			if (this.ProductVersion.Length < version.Length)
			{
				version = string.Concat(this.ProductVersion, version.Substring(this.ProductVersion.Length));
			}
			else
			{
				version = this.ProductVersion;
			}
			// Same as IsVersionAbove202 except the last digit uses >=, so "2.0.2" itself gives
			// true and "2.0.1" gives false.
			return version[0] > '2' || version[0] == '2' && (version[2] > '0' || version[2] == '0' && version[4] >= '2');
		}

		/// <summary>
		/// Loads files on first use. A name not present after loading, including one whose parse
		/// failed in LoadFiles, throws BackupIncompleteException.
		/// </summary>
		public BackupFile GetFileByHash(string hash)
		{
			if (!this.IsFilesLoaded())
			{
				Console.WriteLine("GetFiles is not ready, calling it now... please wait.");
				this.LoadFiles();
			}
			if (!this.FilesByName.ContainsKey(hash))
			{
				throw new BackupIncompleteException(string.Format("Hash file {0} not found", hash));
			}
			return this.FilesByName[hash];
		}

		/// <summary>
		/// Example: name "abc" in a backup at version "2.0.2" gives BackupPath + separator +
		/// "abc.mdinfo", while version "2.0" gives "abc.mdbackup".
		/// </summary>
		private string GetFilePath(string name)
		{
			if (!this.IsVersionAbove201())
			{
				return string.Format("{0}{1}{2}{3}", this.BackupPath, System.IO.Path.DirectorySeparatorChar, name, ".mdbackup");
			}
			else
			{
				return string.Format("{0}{1}{2}{3}", this.BackupPath, System.IO.Path.DirectorySeparatorChar, name, ".mdinfo");
			}
		}

		public string[] GetFileNames()
		{
			return this.FileNames;
		}

		public bool IsFilesLoaded()
		{
			return this.FilesByName != null;
		}

		/// <summary>
		/// Runs only while FilesByName is null. Each name is parsed from its path. Files that are
		/// encrypted, corrupt, unparseable, missing or unreadable are logged and left out, so the
		/// dictionary can hold fewer entries than FileNames. Other exceptions propagate with
		/// FilesByName already set and partly filled.
		/// </summary>
		public Dictionary<string, BackupFile> LoadFiles()
		{
			string name;
			if (this.FilesByName == null)
			{
				FilesByName = new Dictionary<string, BackupFile>();
				string[] names = GetFileNames();
				for (int i = 0; i < names.Length; i++)
				{
					name = names[i];
					string filePath = this.GetFilePath(name);
					try
					{
						this.FilesByName.Add(name, BackupFile.ParseBackupFile(filePath));
                    }
                    catch (EncryptedBackupException)
                    {
                        Console.WriteLine(string.Concat("The file ", filePath, " could not be read as it was encrypted."));
                    }
                    catch (CorruptBackupException)
                    {
                        Console.WriteLine(string.Concat("The file ", filePath, " could not be read as it appears to be corrupt."));
                    }
                    catch (BackupParseException)
                    {
                        Console.WriteLine(string.Concat("The file ", filePath, " could not be read, and it is probably not a backup file. The team would love to try and fix this."));
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        Console.WriteLine(string.Concat("The file ", filePath, " could not be found."));
                    }
                    catch (System.IO.DirectoryNotFoundException)
                    {
                        Console.WriteLine(string.Concat("The file's ", filePath, " directory could not be found. Perhaps the backup is incomplete."));
                    }
                    catch (System.IO.IOException ex)
                    {
                        Console.WriteLine(string.Concat("The file ", filePath, " could not be read (\"", ex.Message, "\"). Perhaps it is open in another program or iTunes is overwriting your backup."));
                    }
				}
			}
			return this.FilesByName;
		}

		/// <summary>
		/// Counts names found at construction, not files that parsed successfully.
		/// </summary>
		public int GetFileCount()
		{
			return this.FileNames.Length;
		}

		/// <summary>
		/// Matching is case-insensitive substring search on relativePath. The result is cached
		/// after the first call.
		/// </summary>
		public List<BackupFile> GetPhotoFiles()
		{
			if (this.PhotoFiles == null)
			{
				List<BackupFile> files = new List<BackupFile>();
				foreach (BackupFile value in this.LoadFiles().Values)
				{
					// A file is kept only if its path contains .jpg, .gif or .png and also
					// contains library/sms/ or media/dcim/. Example:
					// "Media/DCIM/100APPLE/IMG_1.JPG" is kept, while "Library/Other/a.png" is
					// skipped.
					if (value.relativePath.ToLower().IndexOf(".jpg") <= -1 && value.relativePath.ToLower().IndexOf(".gif") <= -1 && value.relativePath.ToLower().IndexOf(".png") <= -1 || value.relativePath.ToLower().IndexOf("library/sms/") <= -1 && value.relativePath.ToLower().IndexOf("media/dcim/") <= -1)
					{
						continue;
					}
					files.Add(value);
				}
				this.PhotoFiles = files;
			}
			return this.PhotoFiles;
		}

		public int GetPhotoCount()
		{
			return this.GetPhotoFiles().Count;
		}

		public List<BackupFile> GetRecordingFiles()
		{
			if (this.RecordingFiles == null)
			{
				List<BackupFile> files = new List<BackupFile>();
				foreach (BackupFile value in this.LoadFiles().Values)
				{
					// A file needs both media/recordings/ and .m4a somewhere in its lowercased
					// path.
					if (value.relativePath.ToLower().IndexOf("media/recordings/") <= -1 || value.relativePath.ToLower().IndexOf(".m4a") <= -1)
					{
						continue;
					}
					files.Add(value);
				}
				this.RecordingFiles = files;
			}
			return this.RecordingFiles;
		}

		public int GetRecordingCount()
		{
			return this.GetRecordingFiles().Count;
		}

		public List<BackupFile> GetVoicemailFiles()
		{
			if (this.VoicemailFiles == null)
			{
				List<BackupFile> files = new List<BackupFile>();
				foreach (BackupFile value in this.LoadFiles().Values)
				{
					// A file needs both library/voicemail/ and .amr somewhere in its lowercased
					// path.
					if (value.relativePath.ToLower().IndexOf("library/voicemail/") <= -1 || value.relativePath.ToLower().IndexOf(".amr") <= -1)
					{
						continue;
					}
					files.Add(value);
				}
				this.VoicemailFiles = files;
			}
			return this.VoicemailFiles;
		}

		public int GetVoicemailCount()
		{
			return this.GetVoicemailFiles().Count;
		}

		public List<BackupFile> GetVideoFiles()
		{
			if (this.VideoFiles == null)
			{
				List <BackupFile> files = new List<BackupFile>();
				foreach (BackupFile value in this.LoadFiles().Values)
				{
					// A file needs both media/dcim/ and .mov, so video and photo files under
					// media/dcim/ are told apart only by extension.
					if (value.relativePath.ToLower().IndexOf("media/dcim/") <= -1 || value.relativePath.ToLower().IndexOf(".mov") <= -1)
					{
						continue;
					}
					files.Add(value);
				}
				this.VideoFiles = files;
			}
			return this.VideoFiles;
		}

		public int GetVideoCount()
		{
			return this.GetVideoFiles().Count;
		}

		/// <summary>
		/// If the database is absent, or extraction or the query fails with one of the caught
		/// exceptions, the method returns 0 and leaves CallCount at -1 so a later call tries again.
		/// </summary>
		public int GetCallCount()
		{
			if (this.CallCount <= -1)
			{
				if (!this.HasCallDatabase())
				{
					return 0;
				}
				try
				{
					// The query's single result cell (first row, first column) is parsed as an
					// int. GetCallFile picks the variant by version.
					this.CallCount = int.Parse(Database.GetExtractedTable(this.GetCallFile(), this.KeyBag, "SELECT COUNT(rowid) FROM call", true)[0][0]);
					return this.CallCount;
				}
				catch (System.IO.IOException)
				{
                    return 0;
                }
                catch (DatabaseCorruptException)
                {
                    return 0;
                }
                catch (BackupIncompleteException)
                {
                    return 0;
                }
			}
			return this.CallCount;
		}

		public int GetMessageCount()
		{
			if (this.MessageCount <= -1)
			{
				if (!this.HasMessageDatabase())
				{
					return 0;
				}
				try
				{
					this.MessageCount = int.Parse(Database.GetExtractedTable(this.GetMessageFile(), this.KeyBag, "SELECT COUNT(rowid) FROM message", true)[0][0]);
					return this.MessageCount;
				}
				catch (System.IO.IOException)
				{
                    return 0;
                }
                catch (DatabaseCorruptException)
                {
                    return 0;
                }
                catch (BackupIncompleteException)
                {
                    return 0;
                }
			}
			return this.MessageCount;
		}

		public int GetContactCount()
		{
			if (this.ContactCount <= -1)
			{
				if (!this.HasContactDatabase())
				{
					return 0;
				}
				try
				{
					this.ContactCount = int.Parse(Database.GetExtractedTable(this.GetContactFile(), this.KeyBag, "SELECT COUNT(rowid) FROM abperson", true)[0][0]);
					return this.ContactCount;
				}
				catch (System.IO.IOException)
				{
                    return 0;
                }
                catch (DatabaseCorruptException)
                {
                    return 0;
                }
                catch (BackupIncompleteException)
                {
                    return 0;
                }
			}
			return this.ContactCount;
		}

		public int GetEventCount()
		{
			if (this.EventCount <= -1)
			{
				if (!this.HasEventDatabase())
				{
					return 0;
				}
				try
				{
					// The calendar table name depends on the version string. Example: "5.1" or
					// "6.0" compares at or above "5" and uses calendaritem, while "4.3" uses
					// event.
					if (string.Compare(this.ProductVersion, "5") >= 0)
					{
						this.EventCount = int.Parse(Database.GetExtractedTable(this.GetCalendarFile(), this.KeyBag, "SELECT COUNT(rowid) FROM calendaritem", true)[0][0]);
						return this.EventCount;
					}
					else
					{
						this.EventCount = int.Parse(Database.GetExtractedTable(this.GetCalendarFile(), this.KeyBag, "SELECT COUNT(rowid) FROM event", true)[0][0]);
						return this.EventCount;
					}
				}
				catch (System.IO.IOException)
				{
                    return 0;
                }
                catch (DatabaseCorruptException)
                {
                    return 0;
                }
                catch (BackupIncompleteException)
                {
                    return 0;
                }
			}
			return this.EventCount;
		}

		public int GetNoteCount()
		{
			if (this.NoteCount <= -1)
			{
				if (!this.HasNoteDatabase())
				{
					return 0;
				}
				try
				{
					// From major version '4' on, the count uses znote rows with a non-null
					// zcreationdate. Earlier versions count rows of note.
					this.NoteCount = int.Parse(Database.GetExtractedTable(this.GetNoteFile(), this.KeyBag, (this.ProductVersion[0] >= '4' ? "SELECT COUNT(zcreationdate) FROM znote" : "SELECT COUNT(rowid) FROM note"), true)[0][0]);
					return this.NoteCount;
				}
				catch (System.IO.IOException)
				{
                    return 0;
                }
                catch (DatabaseCorruptException)
                {
                    return 0;
                }
                catch (BackupIncompleteException)
                {
                    return 0;
                }
			}
			return this.NoteCount;
		}

		/// <summary>
		/// Unlike the other counts, a result is stored even when it is 0 or the database is absent,
		/// so later calls return it without querying again.
		/// </summary>
		public int GetCellLocationCount()
		{
			int gsmCount = 0;
			int cdmaCount = 0;
			if (this.CellLocationCount > -1)
			{
				return this.CellLocationCount;
			}
			if (this.HasCellLocationDatabase())
			{
				try
				{
					// Each of the two tables is counted on its own. A failure in one, including a
					// SQLite error such as a missing table, counts that table as 0 and does not
					// affect the other.
					gsmCount = int.Parse(Database.GetExtractedTable(this.GetCellLocationFile(), this.KeyBag, "SELECT COUNT(Timestamp) FROM CellLocation", true)[0][0]);
				}
				catch (System.IO.IOException)
				{
                    gsmCount = 0;
                }
                catch (DatabaseCorruptException)
                {
                    gsmCount = 0;
                }
                catch (BackupIncompleteException)
                {
                    gsmCount = 0;
                }
                catch (Mono.Data.Sqlite.SqliteException)
                {
                    gsmCount = 0;
				}
				try
				{
					cdmaCount = int.Parse(Database.GetExtractedTable(this.GetCellLocationFile(), this.KeyBag, "SELECT COUNT(Timestamp) FROM CdmaCellLocation", true)[0][0]);
				}
				catch (System.IO.IOException)
				{
                    cdmaCount = 0;
                }
                catch (DatabaseCorruptException)
                {
                    cdmaCount = 0;
                }
                catch (BackupIncompleteException)
                {
                    cdmaCount = 0;
                }
                catch (Mono.Data.Sqlite.SqliteException)
				{
                    cdmaCount = 0;
                }
			}
			this.CellLocationCount = checked(gsmCount + cdmaCount);
			return this.CellLocationCount;
		}

		/// <summary>
		/// Checks whether either name variant is present, regardless of version. GetCalendarFile
		/// then picks one name by version, so this can be true while the chosen name is absent,
		/// which makes GetFileByHash throw BackupIncompleteException.
		/// </summary>
		public bool HasEventDatabase()
		{
			if (System.Array.IndexOf<string>(this.FileNames, CalendarFile) <= -1)
			{
				return System.Array.IndexOf<string>(this.FileNames, CalendarLegacyFile) > -1;
			}
			return true;
		}

		public bool HasNoteDatabase()
		{
			if (System.Array.IndexOf<string>(this.FileNames, NotesLegacyFile) <= -1)
			{
				return System.Array.IndexOf<string>(this.FileNames, NotesFile) > -1;
			}
			return true;
		}

		public bool HasContactDatabase()
		{
			if (System.Array.IndexOf<string>(this.FileNames, ContactsFile) <= -1)
			{
				return System.Array.IndexOf<string>(this.FileNames, ContactsLegacyFile) > -1;
			}
			return true;
		}

		/// <summary>
		/// Only one message file name exists, so no version choice applies here or in
		/// GetMessageFile.
		/// </summary>
		public bool HasMessageDatabase()
		{
			return System.Array.IndexOf<string>(this.FileNames, MessagesFile) > -1;
		}

		/// <summary>
		/// True if any of the three call history variants is listed.
		/// </summary>
		public bool HasCallDatabase()
		{
			if (System.Array.IndexOf<string>(this.FileNames, CallHistoryFile) <= -1)
			{
				if (System.Array.IndexOf<string>(this.FileNames, CallHistoryV4File) <= -1)
				{
					return System.Array.IndexOf<string>(this.FileNames, CallHistoryLegacyFile) > -1;
				}
				else
				{
					return true;
				}
			}
			else
			{
				return true;
			}
		}

		public bool HasCellLocationDatabase()
		{
			return System.Array.IndexOf<string>(this.FileNames, CellLocationFile) > -1;
		}

		/// <summary>
		/// Versions up to and including 2.0.2 use the legacy name. Contacts follow the same rule,
		/// while notes switch at major version 4.
		/// </summary>
		public BackupFile GetCalendarFile()
		{
			if (!this.IsVersionAbove202())
			{
				return this.GetFileByHash(CalendarLegacyFile);
			}
			return this.GetFileByHash(CalendarFile);
		}

		public BackupFile GetNoteFile()
		{
			if (!this.IsVersion4OrLater())
			{
				return this.GetFileByHash(NotesLegacyFile);
			}
			return this.GetFileByHash(NotesFile);
		}

		public BackupFile GetContactFile()
		{
			if (!this.IsVersionAbove202())
			{
				return this.GetFileByHash(ContactsLegacyFile);
			}
			return this.GetFileByHash(ContactsFile);
		}

		public BackupFile GetMessageFile()
		{
			return this.GetFileByHash(MessagesFile);
		}

		/// <summary>
		/// Three tiers by version. Example: "2.0.1" uses the legacy name, "3.1" uses
		/// CallHistoryFile, and "4.2" uses CallHistoryV4File.
		/// </summary>
		public BackupFile GetCallFile()
		{
			if (!this.IsVersion4OrLater())
			{
				if (!this.IsVersionAbove202())
				{
					return this.GetFileByHash(CallHistoryLegacyFile);
				}
				else
				{
					return this.GetFileByHash(CallHistoryFile);
				}
			}
			else
			{
				return this.GetFileByHash(CallHistoryV4File);
			}
		}

		public BackupFile GetCellLocationFile()
		{
			return this.GetFileByHash(CellLocationFile);
		}

		/// <summary>
		/// Every export follows the same steps. The selected database is extracted with KeyBag to a
		/// temp file with a new GUID name, that file is handed to BackupExporter, and the finally
		/// block deletes it even when extraction or export throws.
		/// </summary>
		public void ExportMessages(string destination, int limit)
		{
			string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Concat(System.Guid.NewGuid(), ".tmp"));
			try
			{
				this.GetMessageFile().ExtractTo(tempPath, this.KeyBag);
				BackupExporter.ExportMessages(destination, tempPath, limit);
			}
			finally
			{
				System.IO.File.Delete(tempPath);
			}
		}

		/// <summary>
		/// ExportCalendarItems and ExportEvents both read the same calendar file and differ only in
		/// the BackupExporter method called.
		/// </summary>
		public void ExportCalendarItems(string destination, int limit)
		{
			string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Concat(System.Guid.NewGuid(), ".tmp"));
			try
			{
				this.GetCalendarFile().ExtractTo(tempPath, this.KeyBag);
				BackupExporter.ExportCalendarItems(destination, tempPath, limit);
			}
			finally
			{
				System.IO.File.Delete(tempPath);
			}
		}

		public void ExportEvents(string destination, int limit)
		{
			string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Concat(System.Guid.NewGuid(), ".tmp"));
			try
			{
				this.GetCalendarFile().ExtractTo(tempPath, this.KeyBag);
				BackupExporter.ExportEvents(destination, tempPath, limit);
			}
			finally
			{
				System.IO.File.Delete(tempPath);
			}
		}

		public void ExportCellLocations(string destination, int limit)
		{
			string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Concat(System.Guid.NewGuid(), ".tmp"));
			try
			{
				this.GetCellLocationFile().ExtractTo(tempPath, this.KeyBag);
				BackupExporter.ExportCellLocations(destination, tempPath, limit);
			}
			finally
			{
				System.IO.File.Delete(tempPath);
			}
		}

		/// <summary>
		/// Reads the same cell location file as ExportCellLocations. Only the BackupExporter method
		/// called differs.
		/// </summary>
		public void ExportCdmaCellLocations(string destination, int limit)
		{
			string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Concat(System.Guid.NewGuid(), ".tmp"));
			try
			{
				this.GetCellLocationFile().ExtractTo(tempPath, this.KeyBag);
				BackupExporter.ExportCdmaCellLocations(destination, tempPath, limit);
			}
			finally
			{
				System.IO.File.Delete(tempPath);
			}
		}

		/// <summary>
		/// The product version is also passed on, since the notes database layout differs across
		/// versions, as GetNoteCount's two queries show.
		/// </summary>
		public void ExportNotes(string destination, int limit)
		{
			string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Concat(System.Guid.NewGuid(), ".tmp"));
			try
			{
				this.GetNoteFile().ExtractTo(tempPath, this.KeyBag);
				BackupExporter.ExportNotes(destination, tempPath, this.ProductVersion, limit);
			}
			finally
			{
				System.IO.File.Delete(tempPath);
			}
		}

		public void ExportContacts(string destination, int limit)
		{
			string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Concat(System.Guid.NewGuid(), ".tmp"));
			try
			{
				this.GetContactFile().ExtractTo(tempPath, this.KeyBag);
				BackupExporter.ExportContacts(destination, tempPath, limit);
			}
			finally
			{
				System.IO.File.Delete(tempPath);
			}
		}

		/// <summary>
		/// No Has check comes first, so a backup without this file throws BackupIncompleteException
		/// from GetFileByHash.
		/// </summary>
		public void ExportContactPhotos(string destination, int limit)
		{
			string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Concat(System.Guid.NewGuid(), ".tmp"));
			try
			{
				this.GetFileByHash(ContactImagesFile).ExtractTo(tempPath, this.KeyBag);
				BackupExporter.ExportContactPhotos(destination, tempPath, limit);
			}
			finally
			{
				System.IO.File.Delete(tempPath);
			}
		}

		public void ExportContactsVcf(string destination, int limit)
		{
			string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Concat(System.Guid.NewGuid(), ".tmp"));
			try
			{
				this.GetContactFile().ExtractTo(tempPath, this.KeyBag);
				BackupExporter.ExportContactsVcf(destination, tempPath, limit);
			}
			finally
			{
				System.IO.File.Delete(tempPath);
			}
		}

		public void ExportCallHistory(string destination, int limit)
		{
			string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), string.Concat(System.Guid.NewGuid(), ".tmp"));
			try
			{
				this.GetCallFile().ExtractTo(tempPath, this.KeyBag);
				BackupExporter.ExportCallHistory(destination, tempPath, limit);
			}
			finally
			{
				System.IO.File.Delete(tempPath);
			}
		}

		/// <summary>
		/// Shows the last backup date, then the device name. CompareTo also falls back to this text
		/// for objects of other types.
		/// </summary>
		public override string ToString()
		{
			return string.Concat(this.LastBackupDate.ToShortDateString(), ": ", this.DeviceName);
		}

		/// <summary>
		/// Only an object of exactly this type can be equal. Subclasses cannot exist because the
		/// class is sealed.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (object.ReferenceEquals(null, obj))
			{
				return false;
			}
			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}
			if (obj.GetType() != typeof(IosBackup))
			{
				return false;
			}
			return this.IsSameBackup((IosBackup)obj);
		}

		/// <summary>
		/// The argument is compared to this object, not the other way round, so sorting puts
		/// backups in descending path order. Objects of other types are ordered by their ToString
		/// text, also descending.
		/// </summary>
		int System.IComparable.CompareTo(object obj)
		{
			if (obj.GetType() != typeof(IosBackup))
			{
				return obj.ToString().CompareTo(this.ToString());
			}
			else
			{
				return ((IosBackup)obj).BackupPath.CompareTo(this.BackupPath);
			}
        }

		/// <summary>
		/// Two backups are the same only when their BackupPath strings match exactly, case
		/// included. A path differing only by a trailing separator counts as a different backup.
		/// </summary>
		public bool IsSameBackup(IosBackup other)
		{
			if (object.ReferenceEquals(null, other))
			{
				return false;
			}
			if (object.ReferenceEquals(this, other))
			{
				return true;
			}
			return object.Equals(other.BackupPath, this.BackupPath);
		}

		/// <summary>
		/// Hashes the same BackupPath that Equals compares, so equal backups give equal hashes. A
		/// null path gives 0.
		/// </summary>
		public override int GetHashCode()
		{
			if (this.BackupPath == null)
			{
				return 0;
			}
			return this.BackupPath.GetHashCode();
		}
	}
}
