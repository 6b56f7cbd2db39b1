/*
 * Starts the desktop application and handles its licensing, online checks and crash reports, all
 * through static state. Main installs the exception handlers, creates mainForm, calls
 * UpdateRegistrationUi and then runs the message loop. UpdateRegistrationUi binds a
 * registry-stored name and license to this machine through GetMachineId and HashWithSalt, checks
 * it against two embedded RSA public keys, and sets isRegistered, isPro and the form's title and
 * buttons. CheckNetworkAccess resolves and queries the vendor host, then fetches the latest
 * version string; several of its outcomes clear the stored key and call Application.Exit. The
 * crash handlers post exception text, tagged with the machine id, to ErrorReportUrl.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Heijden.DNS;
using App.Data;
using App.Export;
using App.Resources;
using CalendarExport;
using ContactModels;
using App.Backup.Errors;

namespace Backups
{
	static class AppStartup
	{
		/// <summary>
		/// Filled on the first GetMachineId call, so the WMI queries and the HMAC run once per
		/// process.
		/// </summary>
		static string cachedMachineId = null;

		/// <summary>
		/// Must be assigned before UpdateRegistrationUi runs, because that method writes to the
		/// form without a null check.
		/// </summary>
		public static FormMain mainForm = null;
		public static CallRecord[] calls;
		public static ContactEntry[] messages;
		public static Contact[] contacts;

#region Authentication

		/// <summary>
		/// Only UpdateRegistrationUi sets these flags; the user agent in CheckNetworkAccess reports
		/// their current values, which stay false until it has run.
		/// </summary>
		public static bool isRegistered = false;
		public static bool isPro = false;
		public static string registeredName = "";
		/// <summary>
		/// Compared with the trimmed text downloaded from LatestVersionUri.
		/// </summary>
		public static readonly string ShutdownCommand = "die";
		public static readonly string ForceUpdateCommand = "force";
		public static readonly byte[] EmptyBytes = new byte[0];
		public static readonly Uri LatestVersionUri = new Uri("http://www.vendor-site.example/latest-version");
		public static readonly string HelpUrl = "http://www.vendor-site.example/help-howto-and-support/?utm_source=app&utm_campaign=" + Application.ProductVersion;
		public static readonly string VideoHelpUrl = "http://www.vendor-site.example/help-video/?utm_source=app&utm_campaign=" + Application.ProductVersion;
		public static readonly int SecondaryLimit = 2;
		/// <summary>
		/// Substituted into FreeRestoreMessage and ProUpsellMessage once, when the type
		/// initializes.
		/// </summary>
		public static readonly int FreeRestoreLimit = 4;
		public static readonly int UnlimitedLimit = 99999999;
		public static string FreeRestoreMessage = String.Format("As the iPhone Backup Extractor is not registered, it will only restore {0} entries from databases.\n \nIt can be registered at http://www.vendor-site.example.", FreeRestoreLimit);
		public static string ProUpsellMessage = String.Format("Go Pro for encrypted backups support.\nThe standard version will only restore {0} entries from databases.\n \nYou can go Pro at http://www.vendor-site.example.", FreeRestoreLimit);
		public static readonly string ErrorReportUrl = "http://www.vendor-site.example/errorReport/";
		public static string lastError = null;

		static readonly System.Text.RegularExpressions.Regex localNetworkRegex = new System.Text.RegularExpressions.Regex("^(0\\.|127\\.0\\.0\\.1|192\\.168\\..*|172\\.((1[6-9])|(2[0-9])|(3[0-1]))\\..*|10\\..*|224\\..*|240\\..*|169\\.254\\..*)");

		static readonly string HostsFile = System.Environment.SystemDirectory + Path.DirectorySeparatorChar + "\\drivers\\etc\\hosts";

		public static string GetMachineId()
		{
			if (cachedMachineId != null)
			{
				return cachedMachineId;
			}
			// The fingerprint is the machine name followed by processor ids, baseboard
			// manufacturer and product, and OS serial. When a query fails, a fixed marker is
			// appended in its place, so the same failure on the same machine yields the same id.
			// Exception types not caught below escape uncached.
			StringBuilder sb = new StringBuilder();
			sb.Append(Environment.MachineName);
			#region CPU
			try
			{
				foreach(string s in HardwareIdentifiers.GetProcessorIds() )
				{
					sb.Append(s);
				}
			}
			catch (COMException)
			{
				// COMException and ManagementException append the same marker, so either failure
				// produces the same fingerprint.
				sb.Append("OtherNoCpu");
				Trace.WriteLine("GetCpuIds() threw COMException");
			}
			catch (ManagementException)
			{
				// It seems that if the CPU/motherboard/BIOS is too old some WMI objects are not
				// supported. This can cause various exceptions to be thrown.
				sb.Append("OtherNoCpu");
				Trace.WriteLine("GetCpuIds() threw ManagementException");
			}
			catch (NotImplementedException)
			{
				sb.Append("MonoNoCpu");
				Trace.WriteLine("GetCpuIds() threw NotImplementedException");
			}
			#endregion
			#region Motherboard Manufacturer
			try
			{
				sb.Append(HardwareIdentifiers.GetBaseBoardManufacturer());
			}
			catch (COMException)
			{
				// It seems that if the CPU/motherboard/BIOS is too old some WMI objects are not
				// supported. This can cause various exceptions to be thrown.
				sb.Append("OtherNoMotherManu");
				Trace.WriteLine("GetMotherboardManufacturer() threw COMException");
			}
			catch (ManagementException)
			{
				// It seems that if the CPU/motherboard/BIOS is too old some WMI objects are not
				// supported. This can cause various exceptions to be thrown.
				sb.Append("OtherNoMotherManu");
				Trace.WriteLine("GetMotherboardManufacturer() threw ManagementException");
			}
			catch (NotImplementedException)
			{
				// Can happen on old versions of Mono where the required WMI management objects
				// are not implemented
				sb.Append("MonoNoMotherManu");
				Trace.WriteLine("GetMotherboardManufacturer() threw NotImplementedException");
			}
			#endregion
			#region Motherboard Product ID
			try
			{
				sb.Append(HardwareIdentifiers.GetBaseBoardProduct());
			} 
			catch (COMException)
			{
				sb.Append("OtherNoMotherSKU");
				Trace.WriteLine("GetMotherboardSKU() threw COMException");
			}
			catch (ManagementException)
			{
				// It seems that if the CPU/motherboard/BIOS is too old some WMI objects are not
				// supported. This can cause various exceptions to be thrown.
				sb.Append("OtherNoMotherSKU");
				Trace.WriteLine("GetMotherboardSKU() threw ManagementException");
			}
			catch (NotImplementedException)
			{
				sb.Append("MonoNoMotherSKU");
				Trace.WriteLine("GetMotherboardSKU() threw NotImplementedException");
			}
			#endregion
			#region Windows Serial Number
			try
			{
				sb.Append(HardwareIdentifiers.GetOsSerialNumber());
			}
			catch (COMException)
			{
				sb.Append("OtherNoWindowsSerial");
				Trace.WriteLine("GetWindowsSerialNumber() threw COMException");
			}
			catch (ManagementException)
			{
				// It seems that if the CPU/motherboard/BIOS is too old some WMI objects are not
				// supported. This can cause various exceptions to be thrown.
				sb.Append("OtherNoWindowsSerial");
				Trace.WriteLine("GetWindowsSerialNumber() threw ManagementException");
			}
			catch (NotImplementedException)
			{
				sb.Append("MonoNoWindowsSerial");
				Trace.WriteLine("GetWindowsSerialNumber() threw NotImplementedException");
			}

			// Encoding.ASCII turns any non-ASCII character of the machine name into '?'. HMAC-SHA1
			// under the fixed key gives 20 bytes, which are turned into hex and passed to
			// FoldHexDigits with 20.
			HMACSHA1 encoder = new HMACSHA1();
			encoder.Key = System.Text.Encoding.ASCII.GetBytes("MACHINE_ID_HMAC_KEY_PLACEHOLDER");
			encoder.ComputeHash(System.Text.Encoding.ASCII.GetBytes(sb.ToString()));
			cachedMachineId = StringAndFileHelpers.FoldHexDigits(StringAndFileHelpers.BytesToHex(encoder.Hash), 20);
			return cachedMachineId;
			#endregion
		}

		/// <summary>
		/// Builds the hash input by appending " (appendix)" when an appendix is given, trimming,
		/// and collapsing repeated spaces, so "x   y" becomes "x  y" and then "x y". After Trim, no
		/// double space can sit at index 0, so the &gt; 0 test still catches every one. The SHA-1
		/// of that text is appended to currentUser as 40 uppercase hex digits.
		/// </summary>
		public static string HashWithSalt(string currentUser, string username, string appendix = "")
		{
			if (appendix != "")
			{
				username = username + " (" + appendix + ")";
			}
			username = username.Trim();
			while (username.IndexOf("  ") > 0) { username = username.Replace("  ", " "); }
			SHA1 sha1 = new SHA1Managed();
			byte[] usernameBytes = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(username));
			for (int i = 0; i < usernameBytes.Length; ++i)
			{
				currentUser = currentUser + usernameBytes[i].ToString("X2");
			}
			return currentUser;
		}

		/// <summary>
		/// Rewrites every whitespace character as a line break, so each token stands on its own
		/// line. Each line has '&gt;' replaced by a space and is trimmed. Blank lines, lines
		/// starting "--" and the bare words License, begins and ends are dropped. Kept tokens are
		/// joined by newlines in the returned text and without separators in data.
		/// </summary>
		public static string ExtractPemBody(string keyLocatedInText, string exactText)
		{
			string temp = "";
			foreach (char character in keyLocatedInText)
			{
				if (char.IsWhiteSpace(character))
				{
					temp += '\n'; // Replace with single new line
				}
				else
				{
					temp += character; // Record the character
				}
			}
			string returnString = "";
			string data = "";
			string[] lines = temp.Split('\n');
			foreach (string rawData in lines)
			{
				string line = rawData.Replace('>', ' ').Trim();
				if (line.Length == 0
					|| line.StartsWith("--")
					|| line == "License"
					|| line == "begins"
					|| line == "ends")
				{
					// Skip these lines, as they don't contain useful key data
				}
				else
				{
					returnString = returnString + line + Environment.NewLine;
					data += line;
				}
			}

			// Drops the trailing newline left after the last kept token.
			returnString = returnString.TrimEnd();

			// Return success if the new string starts correctly and matches the length with padding
			if (data.StartsWith(exactText)
				&& data.EndsWith("==")
				&& (data.Length - exactText.Length) % 4 == 0)
			{
				return returnString;
			}
			else
			{
				// Return nothing if the key is invalid
				return "";
			}
		}

		/// <summary>
		/// Reads two characters per byte, so "0aFF" gives {0x0A, 0xFF}. With odd-length input the
		/// array is sized by integer division, and the loop stops before the unpaired last
		/// character. Non-hex text throws FormatException, which the verifiers catch.
		/// </summary>
		private static byte[] HexStringToByteArray(string hexASCII)
		{
			byte[] ByteArray = new byte[hexASCII.Length / 2];

			for (int i = 0; i < hexASCII.Length - 1; i += 2)
				ByteArray[i / 2] = Convert.ToByte(hexASCII.Substring(i, 2), 16);

			return ByteArray;
		}

		/// <summary>
		/// keyLocatedInText is the tag expected at the start of the license body, data is the
		/// stored license text, and signatureHex is the expected message as hex. Any exception is
		/// printed to the console and yields false.
		/// </summary>
		public static bool VerifyLicenseSignature(string keyLocatedInText, string data, string signatureHex)
		{
			try
			{
				string strippedKey = ExtractPemBody(data, keyLocatedInText);
				// An empty result from ExtractPemBody, or a body no longer than the tag, has no
				// signature after the tag.
				if (strippedKey.Length <= keyLocatedInText.Length)
				{
					return false;
				}
				string exponentBase64 = "AQAB";

				// This the modulus that you can find in PEM public key. 
				// It looks like a long sequence of random symbols,  BASE64-encoded 
				string modulusBase64 = "tAwX1LA6VRogSQPTK3g9Q77Vc0WrAv5GdlbK+2jMSqYCvFkjXeHriyXXnf+Rg518FMKO8oDeLum1BxFBghXCzCaOSIrg+d1GEMXTrEaNECc+PSjJTuybYiR5v6HVQ8hFb3cbTkGuTS3FROw4XGvR2ouG3KFQUmRejzeep8pWnqNJulGHKFxlg0EmPOWIi4dZJCJzhtKC8Akax92rHGm4MQ==";

				// Create RSA-object and import key parameters into it 
				RSAParameters parameters = new RSAParameters();
				parameters.Exponent = Convert.FromBase64String(exponentBase64);
				parameters.Modulus = Convert.FromBase64String(modulusBase64);

				// The constructor's own key is replaced by ImportParameters; only the public
				// exponent and modulus are set, so this object can verify but not sign.
				RSACryptoServiceProvider rsaObject = new RSACryptoServiceProvider(1280);
				rsaObject.ImportParameters(parameters);

				// Convert the Base64 signature into byte[]
				byte[] signatureBytes = Convert.FromBase64String(strippedKey.Substring(keyLocatedInText.Length));

				// Convert hex digest to byte[]
				byte[] challengeBytes = HexStringToByteArray(signatureHex);

				// Create SHA1-hasher supplied with system OID code 
				object hasherOID = CryptoConfig.CreateFromName("SHA1");

				// Then verify the signature (PKCS1 padding here) 
				return rsaObject.VerifyData(challengeBytes, hasherOID, signatureBytes);
			}
			catch (Exception verificationException)
			{
				Console.WriteLine(verificationException.ToString());
			}
			return false;
		}
		/// <summary>
		/// Follows the same steps as VerifyLicenseSignature but checks against a second embedded
		/// modulus, so only licenses signed for that key pass.
		/// </summary>
		public static bool VerifyProLicense(string keyLocatedInText, string data, string signatureHex)
		{
			try
			{
				string strippedKey = ExtractPemBody(data, keyLocatedInText);
				if (strippedKey.Length <= keyLocatedInText.Length)
				{
					return false;
				}
				string exponentBase64 = "AQAB";

				// This the modulus that you can find in PEM public key. 
				// It looks like a long sequence of random symbols,  BASE64-encoded 
				string modulusBase64 = "1LYjiSstK81M7DNaQNpE8FiMxuSAIjsIwEWVO4ZXpd63pmSkB6fHDedeLlUTjrN2OJAzIH0xQO6JdfztOLr5HPz3S6DfNRsco29sxAGgJdtG1W+QjNLZt4YCv9cNRIa/PwMOoDrkot+JZ24l84MGUIAPWcRWToSmTJr+TYVvwEQlIxMU7Db7pA5ukd9vZ+B/LUxurq1EWQNMp5FaHru7nQ==";

				// This is the algorithm of signa RSA/SHA1 
				// Create RSA-object and import key parameters into it 
				RSAParameters parameters = new RSAParameters();
				parameters.Exponent = Convert.FromBase64String(exponentBase64);
				parameters.Modulus = Convert.FromBase64String(modulusBase64);

				RSACryptoServiceProvider rsaObject = new RSACryptoServiceProvider(1280);
				rsaObject.ImportParameters(parameters);

				// Convert the Base64 signature into byte[]
				byte[] signatureBytes = Convert.FromBase64String(strippedKey.Substring(keyLocatedInText.Length));

				// Convert hex digest to byte[]
				byte[] challengeBytes = HexStringToByteArray(signatureHex);

				// Create SHA1-hasher supplied with system OID code 
				object hasherOID = CryptoConfig.CreateFromName("SHA1");

				// Then verify the signature (PKCS1 padding here) 
				return rsaObject.VerifyData(challengeBytes, hasherOID, signatureBytes);

			}
			catch (Exception verificationException)
			{
				Console.WriteLine(verificationException.ToString());
			}
			return false;
		}

		/// <summary>
		/// The standard check runs first and the pro check second, so a license that passes the
		/// standard check never sets isPro. If neither passes and a name or license was stored, the
		/// key is cleared. If nothing was stored, the flags keep their previous values. The title
		/// and buttons then show one of three states: pro, registered and offered an upgrade, or
		/// unregistered.
		/// </summary>
		public static void UpdateRegistrationUi()
		{
			RegistryValueStore registry = new RegistryValueStore(Application.ProductName);
			string user = StringAndFileHelpers.ToStringOrEmpty(registry.ReadValue(("resu")));
			string license = StringAndFileHelpers.ToStringOrEmpty(registry.ReadValue("esnecil"));

			string currentMachine = GetMachineId();
			// The name is upper-cased before hashing, so "ab" and "AB" produce the same expected
			// message; leading, trailing and repeated spaces are normalized inside HashWithSalt.
			string currentUser = HashWithSalt(currentMachine, user.ToUpperInvariant());
	
			if (VerifyLicenseSignature("ipbe2", license, currentUser))
			{
				registeredName = user;
				isRegistered = true;
				isPro = false;
			}
			else if (VerifyProLicense("ipbe3", license, currentUser))
			{
				registeredName = user;
				isRegistered = true;
				isPro = true;
			}
			else if (user.Length > 0 || license.Length > 0)
			{
				ClearKey();
				isRegistered = false;
				isPro = false;
			}
			mainForm.Text = String.Format("iPhone Backup Extractor{0} [{1}]", (isRegistered && isPro ? " Pro" : ""), isRegistered ? registeredName : "UNREGISTERED");
			if (isRegistered && isPro)
			{
				mainForm.btnRegister.Hide();
				mainForm.toolStripSeparator2.Visible = false;
				mainForm.registerToolStripMenuItem.Visible = false;
			}
			else if (isRegistered)
			{
				mainForm.btnRegister.Text = mainForm.registerToolStripMenuItem.Text = "Go P&ro";
				mainForm.btnRegister.Show();
				mainForm.toolStripSeparator2.Visible = true;
				mainForm.registerToolStripMenuItem.Visible = true;
			}
			else
			{
				mainForm.btnRegister.Text = mainForm.registerToolStripMenuItem.Text = "&Register";
				mainForm.btnRegister.Show();
				mainForm.toolStripSeparator2.Visible = true;
				mainForm.registerToolStripMenuItem.Visible = true;
			}
		}

		private static void ClearKey()
		{
			RegistryValueStore registry = new RegistryValueStore(Application.ProductName);
			registry.DeleteValue("user");
			registry.DeleteValue("license");
		}
#endregion

		/// <summary>
		/// Runs three stages in order: a DNS address check, a TXT record check, and a version
		/// download. Application.Exit returns to its caller, so code after each Exit call in this
		/// method still runs.
		/// </summary>
		public static void CheckNetworkAccess()
		{
			bool noNetwork = false;
			try
			{
				foreach (IPAddress ip in Dns.GetHostEntry("www.vendor-site.example").AddressList)
				{
					// Set as soon as the lookup returns any address, and it gates the TXT check.
					// If resolution throws, the empty catch leaves it false and stage two is
					// skipped.
					noNetwork = true;
					if (localNetworkRegex.Match(ip.ToString()).Length > 0)
					{
						ClearKey();
						try
						{
							// The hosts file is rewritten only if it mentions the vendor host. A
							// failure to read or write it still shows the same message and exits.
							string everything = File.ReadAllText(HostsFile);
							Regex regex = new Regex("www.vendor-site.example", RegexOptions.IgnoreCase);
							if (regex.Match(everything).Length > 0)
							{
								everything = regex.Replace(everything, "not.vendor-site.example");
								File.WriteAllText(HostsFile, everything);
							}
							MessageBox.Show("Your computer is unable to resolve vendor-site.example correctly, and cannot run.\n\nPlease contact support@vendor-site.example for help.");
							Application.Exit();
						}
						catch
						{
							MessageBox.Show("Your computer is unable to resolve vendor-site.example correctly, and cannot run.\n\nPlease contact support@vendor-site.example for help.");
							Application.Exit();
						}
					}
				}
			}
			catch
			{
			}
			bool firewall = false;
			try
			{
				if (noNetwork)
				{
					DnsClient query = new DnsClient();
					// The check passes on a lookup error reported as exactly "Timeout Error" or on
					// any TXT record whose text is exactly "valid". Otherwise the key is cleared
					// and the app exits. Exceptions from the lookup are swallowed, which lets the
					// check pass.
					DnsLookupResult response = query.Lookup("www.vendor-site.example", QType.TXT, QClass.IN);
					if (response.Error == "Timeout Error")
					{
						firewall = true;
					}
					foreach (DnsTextRecord record in response.GetTextRecords())
					{
						if (record.Text == "valid")
						{
							firewall = true;
							break;
						}
					}
					if (!firewall)
					{
						ClearKey();
						MessageBox.Show("Your computer is unable to access vendor-site.example, and cannot run.\n\nPlease contact support@vendor-site.example for help.");
						Application.Exit();
					}
				}
			}
			catch
			{
			}

			{
				try
				{
					WebClient client = new WebClient();
					// String.Concat renders isRegistered as "True" or "False". Calling
					// GetMachineId here computes and caches the id if it has not been computed
					// yet.
					client.Headers.Add(
						"user-agent",
						String.Concat(
						  "IPE-",
						  Application.ProductVersion,
						  "-",
						  GetMachineId(),
						  "-",
						  isRegistered,
						  "-",
						  ComputerInfo.GetOperatingSystemSummary(),
						  "-",
						  isPro ? "pro" : "home"));

					// Only WebException is caught below; any other exception from the download or
					// comparison propagates to the caller.
					string version = StringAndFileHelpers.ToStringOrEmpty(client.DownloadString(LatestVersionUri)).Trim();
					
					if (version == ShutdownCommand)
					{
						ClearKey();
						Application.Exit();
					}
					if (version == ForceUpdateCommand)
					{
						ClearKey();
						MessageBox.Show("A new version of the iPhone Backup Extractor is available, providing critical updates.\n\nPlease download the updated version from http://www.vendor-site.example.");
						Application.Exit();
					}

					// The comparison is left to VersionCompare; a true result only shows a notice
					// and does not exit.
					if (VersionChecker.VersionCompare(Application.ProductVersion, version))
					{
						MessageBox.Show(
							String.Format("A new version of the iPhone Backup Extractor is available.\n\nVersion {0} has been released and can be downloaded from http://www.vendor-site.example.\n\nYou are using version {1}.",
							version, Application.ProductVersion));
					}

				}
				catch (WebException)
				{
					// Do nothing if an error occurs
				}
			}
		}
		#region Error handling

		/// <summary>
		/// The handlers are registered before the form is built, so later failures reach them;
		/// ThreadException covers exceptions on the UI thread and UnhandledException covers the
		/// rest.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Add handlers for exceptions
			AppDomain.CurrentDomain.UnhandledException += new System.UnhandledExceptionEventHandler(OnCurrentDomainUnhandledException);
			Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(OnApplicationThreadException);

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			try
			{
				mainForm = new FormMain();
			}
			catch (TypeInitializationException e)
			{
				// The message is chosen by searching the exception text for "libgdiplus".
				if (e.ToString().IndexOf("libgdiplus") > -1) // Bad X11 config on OS X?
				{
					Console.WriteLine("An error occurred accessing libgdiplus in your X11 libraries. It is likely that X11 is either not installed, or a symlink from /usr/X11 to /usr/X11R6 is required. See vendor-site.example/help-howto-and-support/ for more details.");
				}
				else
				{
					Console.WriteLine("An unhandled error occurred creating the main form. If running under OS X, this is likely due to a problem with your X11 installation. Please contact support@vendor-site.example for help.");
					Console.WriteLine("The error was as follows:");
					Console.WriteLine(e.ToString());
				}

				// Returning here is needed because no message loop has started and mainForm was
				// never assigned.
				Application.Exit();
				return;
			}

			// Authenticate
			UpdateRegistrationUi();
			

			Application.Run(mainForm);
		}

        /// <summary>
        /// A NotImplementedException whose trace mentions LinearGradientBrush.TranslateTransform
        /// gets its own message and exit and is not reported. Every other exception is posted first
        /// and then shown.
        /// </summary>
        static void OnApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
           	if(e.Exception != null){
				// Make sure to let the user know about System.NotImplementedException
				if(e.Exception.GetType() == typeof(System.NotImplementedException) && e.Exception.ToString().IndexOf("System.Drawing.Drawing2D.LinearGradientBrush.TranslateTransform") > -1){
					MessageBox.Show("We're sorry, but the application has found a fatal error and must close.\n\nIt appears that it is running under WINE, and that the GDI+ libraries are missing.\n\nOn some systems these can be installed by running `winetricks gdiplus`.\n\nFor further assistance please see vendor-site.example/help-howto-and-support/");
					Application.Exit();
					return;
				}
			
        		SendErrorReport(e.Exception.ToString());
        		MessageBox.Show(String.Concat("A error has occurred within iPhone Backup Extractor v", Application.ProductVersion, ", and it must close.\n\nWe're very sorry this happened and would love to fix the problem.\n\nPlease report this error to us at support@vendor-site.example:\n\n", e.Exception), "iPhone Backup Extractor", MessageBoxButtons.OK);
        	}

        }

        static void OnCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
           	// ExceptionObject is typed as object and may not be an Exception, so only its ToString
           	// text is reported.
           	if(e.ExceptionObject != null){
        		SendErrorReport(e.ExceptionObject.ToString());
				MessageBox.Show(String.Concat("A error has occurred within iPhone Backup Extractor v", Application.ProductVersion, ", and it must close.\n\nWe're very sorry this happened and would love to fix the problem.\n\nPlease report this error to us at support@vendor-site.example:\n\n", e.ExceptionObject), "iPhone Backup Extractor", MessageBoxButtons.OK);
        	}

        }

		// Posts the error in String format to ErrorReportUrl
		public static void ReportException(Exception e)
		{
			SendErrorReport(e.ToString());
		}

		// Posts the error in String format to ErrorReportUrl
		public static void SendErrorReport(string error)
		{
			try
			{
			System.Collections.Specialized.NameValueCollection data = new System.Collections.Specialized.NameValueCollection();
			data.Add("message", error);

			WebClient client = new WebClient();
			client.UploadValues(String.Concat(ErrorReportUrl, Application.ProductVersion, "-", GetMachineId(), "/"), "POST", data);

			}
			catch (System.Exception )
			{
				// The user's machine is likely getting network bound errors if it's throwing this
				// The application doesn't want to terminate, it just needs to quit silently having failed to report its errors.
			}
		}
#endregion
	}
}
