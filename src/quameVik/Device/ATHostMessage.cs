/*
 * Holds the data for one host message as an event argument: a command type, the
 * GrappaID/GrappaData pair, per-type integer values (Media, Ringtone, VoiceMemo, Photo,
 * DisabledAssetTypes), a set of sync and asset flags, and an asset-ID dictionary. Every property
 * reads and writes its own private field, with no checks or side effects, so any part of the
 * program can fill in or change a message in any order after it is built.
 */
using System;
using System.Collections.Generic;

namespace quameVik.Device
{
	public class ATHostMessage : EventArgs
	{
		// Properties
		public ATHostCommandType CurrentCommand
		{
			get
			{
				return v_Command;
			}
			set
			{
				v_Command = value;
			}
		}
		public int GrappaID
		{
			get
			{
				return v_GrappaID;
			}
			set
			{
				v_GrappaID = value;
			}
		}
		/// <summary>
		/// The setter keeps the caller's array reference, so changes the caller makes to that array
		/// later show up through this property.
		/// </summary>
		public byte[] GrappaData
		{
			get
			{
				return v_GrappaData;
			}
			set
			{
				v_GrappaData = value;
			}
		}
		public int DisabledAssetTypes
		{
			get
			{
				return v_DisabledAssetTypes;
			}
			set
			{
				v_DisabledAssetTypes = value;
			}
		}
		public int Media
		{
			get
			{
				return v_Media;
			}
			set
			{
				v_Media = value;
			}
		}
		public int Ringtone
		{
			get
			{
				return v_Ringtone;
			}
			set
			{
				v_Ringtone = value;
			}
		}
		public int VoiceMemo
		{
			get
			{
				return v_VoiceMemo;
			}
			set
			{
				v_VoiceMemo = value;
			}
		}
		public int Photo
		{
			get
			{
				return v_Photo;
			}
			set
			{
				v_Photo = value;
			}
		}
		public bool AutoSync
		{
			get
			{
				return v_AutoSync;
			}
			set
			{
				v_AutoSync = value;
			}
		}
		public bool ManualSync
		{
			get
			{
				return v_ManualSync;
			}
			set
			{
				v_ManualSync = value;
			}
		}
		public bool SyncAllowed
		{
			get
			{
				return v_SyncAllowed;
			}
			set
			{
				v_SyncAllowed = value;
			}
		}
		public bool ReadyForSync
		{
			get
			{
				return v_ReadyForSync;
			}
			set
			{
				v_ReadyForSync = value;
			}
		}
		public bool AssetManifest
		{
			get
			{
				return v_bAssetManifest;
			}
			set
			{
				v_bAssetManifest = value;
			}
		}
		/// <summary>
		/// The setter replaces the whole dictionary, and null is accepted, so readers cannot assume
		/// the empty dictionary from the constructor is still here.
		/// </summary>
		public Dictionary<string, string> DictAssetID
		{
			get
			{
				return v_dictAssetID;
			}
			set
			{
				v_dictAssetID = value;
			}
		}
		public bool SyncFailed
		{
			get
			{
				return v_SyncFailed;
			}
			set
			{
				v_SyncFailed = value;
			}
		}
		public bool AssetMetrics
		{
			get
			{
				return v_BassetMetrics;
			}
			set
			{
				v_BassetMetrics = value;
			}
		}
		/// <summary>
		/// Only the dictionary is created here, so a new message has null GrappaData, zero for
		/// every int and false for every bool until they are set.
		/// </summary>
		public ATHostMessage()
		{
			this.v_dictAssetID = new Dictionary<string, string>();
		}
		private ATHostCommandType v_Command;
		private byte[] v_GrappaData;
		private int v_GrappaID;
		private int v_DisabledAssetTypes;
		private int v_Media;
		private int v_Ringtone;
		private int v_VoiceMemo;
		private int v_Photo;
		private bool v_AutoSync;
		private bool v_ManualSync;
		private bool v_SyncAllowed;
		private bool v_ReadyForSync;
		private bool v_bAssetManifest;
		private Dictionary<string, string> v_dictAssetID;
		private bool v_SyncFailed;
		private bool v_BassetMetrics;
	}

}
