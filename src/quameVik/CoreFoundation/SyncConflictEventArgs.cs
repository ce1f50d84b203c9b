/*
 * Passes a sync conflict to a handler: the two conflicting records as untyped objects, the
 * handler's choice in SelectType (starting at None) and an UnPrompt flag (starting false).
 */
namespace quameVik.CoreFoundation
{
    using System;

    public class SyncConflictEventArgs : EventArgs
    {
        /// <summary>
        /// Typed as object, so a handler must cast SrcData and DesData to the record type it
        /// expects.
        /// </summary>
        private object _srcData;
        private object _desData;
        private SelectType _Select;
        

        public SyncConflictEventArgs()
        {
            this._Select = SelectType.None;
        }

        public object SrcData
        {
            set
            {
                this._srcData = value;
            }
            get
            {
                return this._srcData;
            }
        }

        public object DesData
        {
            set
            {
                this._desData = value;
            }
            get
            {
                return this._desData;
            }
        }

        public SelectType SelectType
        {
            set
            {
                this._Select = value;
            }
            get
            {
                return this._Select;
            }
        }
        /// <summary>
        /// Not set by the constructor, so it starts false.
        /// </summary>
        private bool unPrompt;
        public bool UnPrompt
        {
            get
            {
                return unPrompt;
            }

            set
            {
                unPrompt = value;
            }
        }
    }
}
