/*
 * Exposes localized UI strings as static read-only properties, each of which passes its own key
 * text to the LocalString extension on every read, so nothing is cached here and each access
 * reflects the current lookup. Three status constants sit beside them; they are compile-time
 * literals and are not localized.
 */
namespace GarroVik
{
	/// <summary>
    /// Resource string key.
    /// </summary>
	public class ResourceStringKey
    {
		public static string Common_LearnMore
		{
			get
			{
				return "Common_LearnMore".LocalString();
			}
		}

		public static string Common_Abort
		{
			get
			{
				return "Common_Abort".LocalString();	
			}
		}

		public static string Common_Accept
		{
			get
			{
				return "Common_Accept".LocalString();	
			}
		}

		public static string Common_Yes
		{
			get
			{
				return "Common_Yes".LocalString();	
			}
		}
		
		public static string Common_Cancel
		{
			get
			{
				return "Common_Cancel".LocalString();
			}
		}

		public static string Common_Delete
        {
            get
            {
				return "Common_Delete".LocalString();	
            }
        }

        public static string Common_OK
        {
            get
            {
                return "Common_OK".LocalString();
            }
        }

		public static string Remote_Support_Title
        {
            get
            {
				return "Remote_Support_Title".LocalString();
            }
        }

        public static string Common_Confirm
        {
            get
            {
				return "Common_Confirm".LocalString();
            }
        }

		public static string Common_Save
        {
            get
            {
				return "Common_Save".LocalString();
            }
        }

		public static string Common_Retry
        {
            get
            {
                return "Common_Retry".LocalString();
            }
        }

		public static string Common_IKnown
        {
            get
            {
                return "Common_IKnown".LocalString();
            }
        }

		public static string Common_Close
        {
            get
            {
                return "Common_Close".LocalString();
            }
        }

        public static string Common_Error
        {
            get
            {
                return "Common_Error".LocalString();
            }
        }

		public static string Common_Unknown
        {
            get
            {
				return "Common_Unknown".LocalString();
            }
        }

		public static string Common_No
        {
            get
            {
                return "Common_No".LocalString();
            }
        }

		public static string Common_Exit
        {
            get
            {
                return "Common_Exit".LocalString();
            }
        }

		/// <summary>
		/// The property name starts with a lower-case letter, but the key passed to the lookup is
		/// "Common_Finish", so callers use this name while the resource table is searched with the
		/// capitalized key.
		/// </summary>
		public static string common_Finish
        {
            get
            {
                return "Common_Finish".LocalString();
            }
        }

        public static string Common_Continue
        {
            get
            {
                return "Common_Continue".LocalString();
            }
        }


		/// <summary>
		/// These constants are fixed strings and, unlike the properties above, are never run
		/// through LocalString.
		/// </summary>
		public const string AuthorizedStatus = "device";
		public const string AuthorizingStatus = "authorizing";
		public const string UnauthorizedStatus = "unauthorized";
    }
}
