/*
 * Supplies fixed strings through static read-only properties: short labels for tree-view entries
 * and two key strings. Each getter returns the same literal on every call, so nothing is stored,
 * computed or read from configuration, and callers can compare against these values directly.
 */
using AppKit;
using Foundation;

#region NameSpace

namespace quameVik.CoreFoundation
{
    public class ConstClass
    {
        public static string TREEVIEW_LABEL_MUSIC
        {
            get
            {
                return "Music";
            }
        }
        public static string TREEVIEW_LABEL_DATA
        {
            get
            {
                return "Data";
            }
        }
        public static string TREEVIEW_LABEL_DEVICE
        {
            get
            {
                return "Device";
            }
        }
        /// <summary>
        /// The text returned is the lowercase "fm", not the word in the property name, so code
        /// matching tree-view labels has to use this exact string.
        /// </summary>
        public static string TREEVIEW_LABEL_RADIO
        {
            get
            {
                return "fm";
            }
        }

        public static string TREEVIEW_LABEL_WEBSITE
        {
            get
            {
                return "Website";
            }

        }

        /// <summary>
        /// Returns "movie", and TREEVIEW_LABEL_NAVIGATION returns "map"; both are lowercase, unlike
        /// the capitalised labels above, so an ordinal comparison with "Movie" or "Map" would not
        /// match.
        /// </summary>
        public static string TREEVIEW_LABEL_FAMILYSTORE
        {
            get
            {
                return "movie";
            }
        }
        public static string TREEVIEW_LABEL_NAVIGATION
        {
            get
            {
                return "map";
            }
        }

        /// <summary>
        /// Both KEYOF properties return plain literal keys, so changing one changes the key for
        /// every caller at once.
        /// </summary>
        public static string KEYOFDOWNLOADUMENG
        {
            get
            {
                return "umeng";
            }
        }

        public static string KEYOFTONGBUTUI
        {
            get
            {
                return "welmero";
            }
        }

    }
}

#endregion
