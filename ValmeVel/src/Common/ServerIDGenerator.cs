/*
 * Produces a server identifier string and caches it in a static field mirrored to Global.ServerID.
 * GetSignature prefers the ServerId of the first valid licence file and only otherwise computes a
 * value from this machine's hardware. That value combines a processor identifier with the MAC
 * address of the first IP-enabled network adapter, hashes the text with MD5, and formats it as
 * dash-separated hex groups followed by a check part from ServerIDValidator. The static
 * constructor seeds the cache from Global.ServerID, so a stored value is reused until a refresh is
 * requested.
 */
using System
	;
using System.Collections.Generic;
using System.IO
	;
using System.Management
	;
using System.Security.Cryptography
	;
using System.Text
	;
using ValmeVel.BLL;
using ValmeVel.DAL;


namespace ValmeVel.Common
{
	public class ServerIDGenerator
	{
        static ServerIDGenerator()
        {
            signature = Global.ServerID;
            LicenseFileManager = new LicenseFileManager();
        }

        /// <summary>
        /// Settable within the assembly, so the source of licence files can be replaced before
        /// GetSignature runs.
        /// </summary>
        public static LicenseFileManager LicenseFileManager { get; internal set; }

		private static string signature;

		public static string GetSignature()
		{
			return GetSignature(false);
		}

		public static string GetSignature(bool refreshCache)
		{
			// Recomputes when the cache is null or empty or when refreshCache is true; otherwise
			// the cached value returns without touching licence files or hardware.
			if (string.IsNullOrEmpty(signature) || refreshCache)
			{
                List<LicenseFileDTO> licenseFiles = LicenseFileManager.GetValidLicenseFiles();
                if (licenseFiles != null && licenseFiles.Count > 0)
                {
                    // With several valid licence files, only the first one's ServerId is used.
                    signature = licenseFiles[0].ServerId;
                }
                else
                {
                    signature = GetCurrentSignature();
                }
                // Keeps Global.ServerID in step with the cached value.
                Global.ServerID = signature;
			}
			return signature;
		}

		public static string GetCurrentSignature()
		{
			// Either part may be empty when WMI yields nothing usable; the hash is still taken
			// over the prefixes and newline.
			string uniqueKey = "CPU-" + cpuId() + "\n" +
							   "MAC-" + firstEnabledNetworkCardMacId();
			return getHash(uniqueKey);    
		}

		private static String getHash(String s)
		{
			// Hash function Using MD5 Crypto Service Provider
			MD5 md5 = new MD5CryptoServiceProvider();
			// ASCII encoding turns any non-ASCII character into a question mark before hashing.
			ASCIIEncoding encoding = new ASCIIEncoding();
			byte[] bytes = encoding.GetBytes(s);
			return getHexString(md5.ComputeHash(bytes));
		}

		private static String getHexString(byte[] bt)
		{
			string s = string.Empty;
			s = BitConverter.ToString(bt);
			s = s.Replace("-", "");
			string temp = "";
			// Inserts a dash after every fourth hex digit except the last. The 16-byte MD5 digest
			// gives 32 digits, so seven dashes split it into eight groups of four, and one more
			// dash then precedes the check part.
			for (int i = 1; i <= s.Length; i++)
			{
				if (i % 4 == 0 && i < s.Length)
					temp = temp + s[i - 1] + "-";
				else
					temp = temp + s[i - 1];
			}
			return temp + "-" + ServerIDValidator.PickSignFromString(temp);
		}

		/// <summary>A method that validates an id in the same way that the server does prior to registering it.</summary>
		/// <returns>A flag indicating whether the id has a valid format.</returns>
		/// <param name="id">Server id value</param>
		public static bool ValidateServerIDFormat (string id)
		{
			return ServerIDValidator.ValidateServerIDFormat(id);
		}

		public static String ByteArrayToString(byte[] ba)
		{
			String hex = BitConverter.ToString(ba);
			return hex.Replace("-", "");
		}

		/// <summary>
		/// Returns the wanted property of the first instance whose wmiMustBeTrue property reads as
		/// True. If reading the wanted property throws, that instance is skipped and the search
		/// goes on. Returns an empty string when no instance qualifies.
		/// </summary>
		private static String identifier(string wmiClass, string wmiProperty, string wmiMustBeTrue)
		{
			String result = "";
			ManagementClass mc = new ManagementClass(wmiClass);
			ManagementObjectCollection moc = mc.GetInstances();
			foreach (ManagementObject mo in moc)
			{
				if (mo[wmiMustBeTrue].ToString() == "True")
				{
					//Only get the first one
					if (result == "")
					{
						try
						{
							result = mo[wmiProperty].ToString();
							break;
						}
						catch
						{
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Same first-instance search as identifier, without the filter property.
		/// </summary>
		private static String getHardwareIdentifier(string wmiClass, string wmiProperty)
		{
			String result = "";
			ManagementClass mc = new ManagementClass(wmiClass);
			ManagementObjectCollection moc = mc.GetInstances();
			foreach (ManagementObject mo in moc)
			{
				//Only get the first one
				if (result == "")
				{
					try
					{
						result = mo[wmiProperty].ToString();
						break;
					}
					catch
					{
					}
				}
			}
			return result;
		}

		//Return a hardware identifier
		private static String cpuId()
		{
			// Falls back step by step: UniqueId, then ProcessorId, then Name or, when Name is
			// empty, Manufacturer, with MaxClockSpeed appended on those last two paths. For
			// example, empty UniqueId and ProcessorId give Name followed by the clock speed.
			string retVal = getHardwareIdentifier("Win32_Processor", "UniqueId");
			if (retVal == "")
			{
				retVal = getHardwareIdentifier("Win32_Processor", "ProcessorId");
				if (retVal == "")
				{
					retVal = getHardwareIdentifier("Win32_Processor", "Name");
					if (retVal == "")
					{
						retVal = getHardwareIdentifier("Win32_Processor", "Manufacturer");
					}
					retVal += getHardwareIdentifier("Win32_Processor", "MaxClockSpeed");
				}
			}
			return retVal;
		}

		//BIOS Identifier
		private static String biosId()
		{
			return getHardwareIdentifier("Win32_BIOS", "Manufacturer")
			+ getHardwareIdentifier("Win32_BIOS", "SMBIOSBIOSVersion")
			+ getHardwareIdentifier("Win32_BIOS", "IdentificationCode")
			+ getHardwareIdentifier("Win32_BIOS", "SerialNumber")
			+ getHardwareIdentifier("Win32_BIOS", "ReleaseDate")
			+ getHardwareIdentifier("Win32_BIOS", "Version");
		}

		//Main physical hard drive ID
		private static String hardDiskId()
		{
			return getHardwareIdentifier("Win32_DiskDrive", "Model")
			+ getHardwareIdentifier("Win32_DiskDrive", "Manufacturer")
			+ getHardwareIdentifier("Win32_DiskDrive", "Signature")
			+ getHardwareIdentifier("Win32_DiskDrive", "TotalHeads");
		}

		//Motherboard ID
		private static String motherboardId()
		{
			return getHardwareIdentifier("Win32_BaseBoard", "Model")
			+ getHardwareIdentifier("Win32_BaseBoard", "Manufacturer")
			+ getHardwareIdentifier("Win32_BaseBoard", "Name")
			+ getHardwareIdentifier("Win32_BaseBoard", "SerialNumber");
		}

		//Primary video controller ID
		private static String videoCardId()
		{
			return getHardwareIdentifier("Win32_VideoController", "DriverVersion") + getHardwareIdentifier("Win32_VideoController", "Name");
		}

		//First enabled network card ID
		private static String firstEnabledNetworkCardMacId()
		{
			return identifier("Win32_NetworkAdapterConfiguration", "MACAddress", "IPEnabled");
		}
	
	}
}
