/*
 * Carries a boolean result with an optional string tag; both can be set after the object is built.
 */
using System;
namespace GarroVik {
    public class BooleanEventArgs : EventArgs {

        bool _result;
        string _tag;
        /// <summary>
        /// The one-argument constructor sets Tag to an empty string, so Tag is not left null.
        /// </summary>
        public BooleanEventArgs(bool value) {
            Tag = "";
            Result = value;
        }

        public BooleanEventArgs(bool value, string tag) {
            Tag = tag;
            Result = value;
        }
        public bool Result {
            get { return _result; }
            set { _result = value; }
        }

        public string Tag {
            get { return _tag; }
            set { _tag = value; }
        }
    }
}
