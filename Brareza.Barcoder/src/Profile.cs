/*
 * Stores one user's profile settings and a list of permission GUIDs, and turns that list into
 * yes/no feature flags through HasPermission. Permissions are filled with AddPermission or by
 * replacing the list, and are emptied with ClearAllPermissions. Device access is decided lazily.
 * The first read of IsAuthorized hashes the device identifier with MD5, compares the digest with
 * the stored Device bytes and caches the answer for later reads.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using FenriNor;

namespace Brareza.Barcoder
{
	public class Profile
	{
		public Profile()
		{
			m_permissions = new List<Guid>();
		}

		public Guid ProfileId
		{
			get { return m_id; }
			set { m_id = value; }
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public ClientPlatform Platform
		{
			// Always returns the same platform value, whatever the profile holds.
			get { return ClientPlatform.ConsoleActiveX; }
		}

		public string UserName
		{
			get { return m_userName; }
			set { m_userName = value; }
		}
		public string Password
		{
			get { return m_password; }
			set { m_password = value; }
		}
		public string ServerName
		{
			get { return m_serverName; }
			set { m_serverName = value; }
		}
		public bool SecureMode
		{
			get;
			set;
		}
		public string Language
		{
			get { return m_language; }
			set { m_language = value; }
		}

        public bool CanCreate
        {
            get
            {
                return HasPermission(AllowCreate);
            }
        }
        public static readonly Guid AllowMultiOwners = new Guid("367e49de-0083-409a-b24f-80a02cb0c44e");
        public static readonly Guid AllowCreate = new Guid("756ffffe-127f-4440-b9a3-427923618209");
        public static readonly Guid AutoPopulateBarcodeFromSystemNumberId = new Guid(0x7c8c1048, 0xc367, 0x49f6, 0xa9, 8, 0x4b, 0x57, 230, 9, 0xd6, 0xd3);
        public static readonly Guid AutoPopulateSystemNumberFromBarcodeId = new Guid(0x9ed7e0b7, 0xf203, 0x4316, 160, 0xe3, 0xba, 0x45, 15, 0xf9, 0x93, 13);

        /// <summary>
        /// Compared against the bytes GetDeviceHash returns; null means the profile is not tied to
        /// any device.
        /// </summary>
        public byte[] Device
        {
            get;
            set;
        }

        public List<Guid> Permissions
        {
            get { return m_permissions; }
            set { m_permissions = value; }
        }

        /// <summary>
        /// Scans the list in order and stops at the first equal GUID, so duplicates added by
        /// AddPermission do not change the result; an empty list gives false.
        /// </summary>
        public bool HasPermission(Guid permission)
        {
            foreach (Guid guid in m_permissions)
            {
                if (guid == permission)
                    return true;
            }
            return false;
        }

		public bool IsAuthorized
		{
			get
			{
				// Computed only on the first read, so later changes to Device are not reflected
				// unless the setter assigns a new value.
				if (!m_isAuthorized.HasValue)
				{
					m_isAuthorized = new Nullable<bool>(IsStorageAccessible());
				}
				return m_isAuthorized.Value;
			}
			set
			{
				// Assigning overrides the device check, and the stored value is returned from then
				// on.
				m_isAuthorized = new Nullable<bool>(value);
			}
		}

		public bool HideSystemNumber
		{
			get { return HasPermission(HideSystemNumberId); }
		}

		public bool AutoPopulateBarcodeFromSystemNumber
		{
			get { return HasPermission(AutoPopulateBarcodeFromSystemNumberId); }
		}

		public bool AutoPopulateSystemNumberFromBarcode
		{
			get { return HasPermission(AutoPopulateSystemNumberFromBarcodeId); }
		}

		public static readonly Guid HideSystemNumberId = new Guid("0505C83C-9D88-4c97-B109-B966DF255497");


		public static byte[] GetDeviceHash()
		{
			MD5 md5Enc = MD5.Create();
			// Hashes the UTF-8 bytes of DeviceInfo.Id into a 16-byte MD5 digest; the same
			// identifier always yields the same bytes.
			byte[] hash = md5Enc.ComputeHash(Encoding.UTF8.GetBytes(DeviceInfo.Id));
			md5Enc.Clear();
			return hash;
		}

		private bool IsStorageAccessible()
		{
			byte[] hash = GetDeviceHash();
			byte[] deviceRestriction = Device;
			if (deviceRestriction == null)       //null is no restriction.
			{
				return true;                     //We are accessible
			}
			// A stored restriction of any length other than 16 bytes can never match, so it is
			// rejected before comparing.
			if (deviceRestriction.Length != hash.Length)
			{
				return false;
			}
			// Compares byte by byte and returns false at the first difference; digests differing
			// only in their last byte fail on the final pass.
			for (int i = 0; i < deviceRestriction.Length && i < hash.Length; i++)
			{
				if (deviceRestriction[i] != hash[i])
				{
					return false;
				}
			}
			return true;
		}

		private Guid m_id = Guid.Empty;
		private string m_name = String.Empty;
		private List<Guid> m_permissions;
		private string m_serverName = String.Empty;
        private string m_userName = String.Empty;
        private string m_password = String.Empty;
		private string m_language = String.Empty;
		/// <summary>
		/// Null means the device check has not run yet; see IsAuthorized.
		/// </summary>
		private Nullable<bool> m_isAuthorized = null;

		public void ClearAllPermissions()
		{
			m_permissions.Clear();
		}

		public void AddPermission(Guid permissionId)
		{
			// Appends without checking for duplicates, going through the Permissions property, so
			// it adds to whichever list was last assigned.
			Permissions.Add(permissionId);
		}
	}
}
