/*
 * Carries the new and old identifier of a contact whose ID changes; Contact's Identifier setter
 * fills it in (new, old) order.
 */
namespace quameVik.CoreFoundation
{
    using System;

    public class ContactEventArgs : EventArgs
    {
        private string _newID;
        private string _oldID;

        /// <summary>
        /// Both IDs default to string.Empty.
        /// </summary>
        public ContactEventArgs()
        {
            this._newID = string.Empty;
            this._oldID = string.Empty;
        }

        /// <summary>
        /// New ID comes first and old ID second; null arguments are stored as null, replacing the
        /// empty defaults.
        /// </summary>
        public ContactEventArgs(string newID, string oldID)
        {
            this._newID = string.Empty;
            this._oldID = string.Empty;
            this._newID = newID;
            this._oldID = oldID;
        }

        public string NewID
        {
            get
            {
                return this._newID;
            }
            set
            {
                this._newID = value;
            }
        }

        public string OldID
        {
            get
            {
                return this._oldID;
            }
            set
            {
                this._oldID = value;
            }
        }
    }
}
