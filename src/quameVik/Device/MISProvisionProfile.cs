/*
 * Turns the raw bytes of a signed provisioning profile into a read-only object.
 * CreateProvisioningProfile wraps the bytes in a CFData, decodes the CMS envelope, then hands the
 * decoded dictionary to ParseProvisioningProfile, which copies known keys into private fields. The
 * IntPtr constructor skips decoding and parses a dictionary handle the caller already holds. Both
 * stages log and swallow exceptions, so a caller gets either null or an object whose unread fields
 * keep their defaults.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
	public class MISProvisionProfile
	{
        private string _name;

        private string _uuid;

        private string _serialNumber;

        private int _version;

        private DateTime _creationDate;

        private DateTime _expirationDate;

        private byte[] _developerCertificates;

        private object _provisionedDevices;

		public static MISProvisionProfile CreateProvisioningProfile(byte[] arrProvisioningProfile)
		{
			// Stays null when the input is null or when CFData creation or decoding throws before
			// the object is made, and that null is returned.
			MISProvisionProfile mISProvisionProfile = null;
			// intPtr receives the decoded content and intPtr1 the CFData; both are released after
			// the try, so they are freed on success and after a logged failure alike.
			IntPtr intPtr = IntPtr.Zero;
			IntPtr intPtr1 = IntPtr.Zero;
			try
			{
				if (arrProvisioningProfile != null)
				{
					// The array is pinned so the runtime cannot move the buffer while
					// CFDataCreate reads from it.
					GCHandle hData = GCHandle.Alloc(arrProvisioningProfile, GCHandleType.Pinned);
					try
					{
						IntPtr ptrData = Marshal.UnsafeAddrOfPinnedArrayElement(arrProvisioningProfile, 0);
						intPtr1 = CoreFoundation.CFDataCreate(IntPtr.Zero, ptrData, arrProvisioningProfile.Length);
					}
					finally
					{
						hData.Free();
					}
					// The decoded content is used as a dictionary by ParseProvisioningProfile.
					intPtr = CoreFoundation.CMSDecoderCopyContent(IntPtr.Zero, intPtr1);
					mISProvisionProfile = new MISProvisionProfile();
					MISProvisionProfile.ParseProvisioningProfile(intPtr, mISProvisionProfile);
				}
			}
			catch (Exception exception)
			{
				quameVik.CoreFoundation.Common.LogException(exception.ToString(), "MISProvisionProfile.CreateProvisioningProfile()");
			}
			if (intPtr != IntPtr.Zero)
			{
				CoreFoundation.CFRelease(intPtr);
			}
			if (intPtr1 != IntPtr.Zero)
			{
				CoreFoundation.CFRelease(intPtr1);
			}
			return mISProvisionProfile;
		}

		public MISProvisionProfile()
		{
			this._name = string.Empty;
			this._uuid = string.Empty;
			this._serialNumber = string.Empty;
			// Dates default to construction time, and they keep that value when the profile lacks
			// CreationDate or ExpirationDate.
			this._creationDate = DateTime.Now;
			this._expirationDate = DateTime.Now;
		}

		/// <summary>
		/// hProfileRef must already be a decoded dictionary; it is not released here, so the caller
		/// still owns it.
		/// </summary>
		public MISProvisionProfile(IntPtr hProfileRef)
		{
			this._name = string.Empty;
			this._uuid = string.Empty;
			this._serialNumber = string.Empty;
			this._creationDate = DateTime.Now;
			this._expirationDate = DateTime.Now;
			MISProvisionProfile.ParseProvisioningProfile(hProfileRef, this);
		}

		/// <summary>
		/// Each key is looked up on its own and a missing key leaves the default. An exception
		/// stops parsing at that key, leaving every later field at its default, and is only logged.
		/// </summary>
		private static void ParseProvisioningProfile(IntPtr hProfile, MISProvisionProfile profile)
		{
			try
			{
				IntPtr intPtr = IntPtr.Zero;
				intPtr = CoreFoundation.CFDictionaryGetValue(hProfile, CoreFoundation.CFSTR("Name"));
				if (intPtr != IntPtr.Zero)
				{
					profile._name = CoreFoundation.ManagedTypeFromCFType(intPtr).ToString();
				}
				intPtr = CoreFoundation.CFDictionaryGetValue(hProfile, CoreFoundation.CFSTR("UUID"));
				if (intPtr != IntPtr.Zero)
				{
					profile._uuid = CoreFoundation.ManagedTypeFromCFType(intPtr).ToString();
				}
				// Read as a 16-bit CFNumber and widened to int.
				profile._version = CoreFoundation.CFDictionaryGetInt32(hProfile, CoreFoundation.CFSTR("Version"), CFNumberType.KCFNumberSInt16Type);
				intPtr = CoreFoundation.CFDictionaryGetValue(hProfile, CoreFoundation.CFSTR("CreationDate"));
				if (intPtr != IntPtr.Zero)
				{
					profile._creationDate = (DateTime)CoreFoundation.ManagedTypeFromCFType(intPtr);
				}
				intPtr = CoreFoundation.CFDictionaryGetValue(hProfile, CoreFoundation.CFSTR("ExpirationDate"));
				if (intPtr != IntPtr.Zero)
				{
					profile._expirationDate = (DateTime)CoreFoundation.ManagedTypeFromCFType(intPtr);
				}
				intPtr = CoreFoundation.CFDictionaryGetValue(hProfile, CoreFoundation.CFSTR("ProvisionedDevices"));
				if (intPtr != IntPtr.Zero)
				{
					profile._provisionedDevices = CoreFoundation.ManagedTypeFromCFType(intPtr);
				}
				intPtr = CoreFoundation.CFDictionaryGetValue(hProfile, CoreFoundation.CFSTR("DeveloperCertificates"));
				if (intPtr != IntPtr.Zero)
				{
					// Only the first certificate is kept. With two certificates,
					// _developerCertificates holds the first one's bytes, and its serial number
					// string becomes SerialNumber.
					Array array = CoreFoundation.ManagedTypeFromCFType(intPtr) as Array;
					if (array.Length > 0)
					{
						profile._developerCertificates = (array.GetValue(0) as byte[]);
						X509Certificate x509Certificate = new X509Certificate(profile.DeveloperCertificates);
						if (x509Certificate != null)
						{
							profile._serialNumber = x509Certificate.GetSerialNumberString();
						}
					}
				}
				Console.WriteLine(string.Format("[MISProvisionProfile]:, UUID = {0}, DevelopCertSN = {1}, Name = {2}", profile.UUID, profile._serialNumber, profile._name));
			}
			catch (Exception exception)
			{
				quameVik.CoreFoundation.Common.LogException(exception.ToString(), "MISProvisionProfile.parseProvisioningProfile()");
			}
		}

		public string Name
		{
			get
			{
				return this._name;
			}
		}

		public string SerialNumber
		{
			get
			{
				return this._serialNumber;
			}
		}

		public string UUID
		{
			get
			{
				return this._uuid;
			}
		}

		public int Version
		{
			get
			{
				return this._version;
			}
		}

		public DateTime CreationDate
		{
			get
			{
				return this._creationDate;
			}
		}

		public DateTime ExpirationDate
		{
			get
			{
				return this._expirationDate;
			}
		}

		/// <summary>
		/// Holds the bytes of the first DeveloperCertificates entry only, or null when the key is
		/// missing or the array is empty.
		/// </summary>
		public byte[] DeveloperCertificates
		{
			get
			{
				return this._developerCertificates;
			}
		}

		/// <summary>
		/// The cast runs on each read. It gives null when ProvisionedDevices was absent and throws
		/// InvalidCastException if the stored value is not an object[].
		/// </summary>
		public object[] ProvisionedDevices
		{
			get
			{
				return (object[])this._provisionedDevices;
			}
		}
	}
}
