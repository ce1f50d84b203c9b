using System;
namespace quameVik.Device
{
    /// <summary>
    /// Talking status event arguments.
    /// </summary>
    public class TalkingStatusEventArgs : EventArgs
    {
        /// <summary>
        /// The percent complete.
        /// </summary>
        private int percentComplete;

        /// <summary>
        /// The errmsg.
        /// </summary>
        private string errmsg = "";

        /// <summary>
        /// The error description.
        /// </summary>
        private string errorDescription = "";

        /// <summary>
        /// The cancel.
        /// </summary>
        private bool cancel;

        /// <summary>
        /// Starts as None, but both constructors overwrite it, so a constructed instance never
        /// reports None unless a setter assigns it.
        /// </summary>
        private kApplicationStatus installState = kApplicationStatus.None;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:quameVik.Device.TalkingStatusEventArgs"/> class.
        /// </summary>
        /// <param name="percent">Percent.</param>
        public TalkingStatusEventArgs(int percent)
        {
            percentComplete = percent;
            // The percent-only constructor always reports the BackupDocument state and leaves both
            // message strings empty.
            installState = kApplicationStatus.BackupDocument;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:quameVik.Device.TalkingStatusEventArgs"/> class.
        /// </summary>
        /// <param name="installState">Install state.</param>
        /// <param name="percent">Percent.</param>
        /// <param name="LastErrMsg">Last error message.</param>
        /// <param name="errorDescription">Error description.</param>
        public TalkingStatusEventArgs(kApplicationStatus installState, int percent, string LastErrMsg, string errorDescription)
        {
            this.installState = installState;
            // The percent is stored without any range check, so values outside 0 to 100 pass
            // through unchanged.
            percentComplete = percent;
            // Null messages are kept as null here, replacing the empty-string defaults.
            this.errmsg = LastErrMsg;
            this.errorDescription = errorDescription;
        }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public string ErrMsg
        {
            get
            {
                return errmsg;
            }
            set
            {
                errmsg = value;
            }
        }

        /// <summary>
        /// Gets or sets the error description.
        /// </summary>
        /// <value>The error description.</value>
        public string ErrorDescription
        {
            get
            {
                return errorDescription;
            }
            set
            {
                errorDescription = value;
            }
        }


        /// <summary>
        /// Gets the percent complete.
        /// </summary>
        /// <value>The percent complete.</value>
        public int PercentComplete
        {
            get
            {
                return percentComplete;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this 
        /// <see cref="T:quameVik.Device.TalkingStatusEventArgs"/> cancel.
        /// </summary>
        /// <value><c>true</c> if cancel; otherwise, <c>false</c>.</value>
        public bool Cancel
        {
            get
            {
                return cancel;
            }

            set
            {
                // The assigned value is stored as given, so false lets the operation continue.
                cancel = value;
            }
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public kApplicationStatus State
        {
            get
            {
                return installState;
            }
            set
            {
                // The state stays writable after construction, unlike the percent, which is fixed.
                installState = value;
            }
        }
    }
}
