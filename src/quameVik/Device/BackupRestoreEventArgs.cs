/*
 * Carries the progress of a backup or restore operation to event handlers, and inherits Cancel
 * from CancelEventArgs. Completed and Progress share the percentage field: marking the operation
 * complete forces it to 100, while Progress holds at 99 until Completed is true. So assigning
 * Progress = 100 before Completed = true stores 99, and the later Completed assignment lifts it to
 * 100.
 */
using System;
using System.ComponentModel;

namespace quameVik.Device
{
    /// <summary>
    /// Backup restore event arguments.
    /// </summary>
    public class BackupRestoreEventArgs : CancelEventArgs
    {
        /// <summary>
        /// The is complete.
        /// </summary>
        private bool isComplete;

        /// <summary>
        /// The percent_complete.
        /// </summary>
        private double percentComplete;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:quameVik.Device.BackupRestoreEventArgs"/> class.
        /// </summary>
        public BackupRestoreEventArgs()
        { }

        /// <summary>
        /// Gets or sets a value indicating whether this 
        /// <see cref="T:quameVik.Device.BackupRestoreEventArgs"/> is complete.
        /// </summary>
        /// <value><c>true</c> if is complete; otherwise, <c>false</c>.</value>
        public bool Completed
        {
            get
            {
                return isComplete;
            }
            set
            {
                isComplete = value;
                // Setting Completed back to false does not lower the stored percentage.
                if (isComplete)
                {
                    percentComplete = (double)100.0;
                }
            }
        }

        /// <summary>
        /// Gets or sets the percent complete.
        /// </summary>
        /// <value>The percent complete.</value>
        public double Progress
        {
            get
            {
                return percentComplete;
            }
            set
            {
                // Out-of-range input is clamped first, so 120 becomes 100 and -5 becomes 0.
                if (value > 100)
                {
                    value = 100.0;
                }
                else if (value < 0)
                {
                    value = 0;
                }
                // Stops the percentage reaching 100 early: while incomplete, 100 (or clamped 120)
                // is stored as 99.
                if ((value == (double)100.0) && (!isComplete))
                {
                    value = (double)99.0;
                }
                percentComplete = value;
            }
        }

        /// <summary>
        /// Raw byte and item counters. Nothing in this class derives Progress from them.
        /// </summary>
        private long m_BytesDone = 0;
        private long m_BytesTotal = 0;
        private long m_ItemsDone = 0;
        internal long BytesDone { get { return m_BytesDone; } set { m_BytesDone = value; } }
        internal long BytesTotal { get { return m_BytesTotal; } set { m_BytesTotal = value; } }
        internal long ItemsDone { get { return m_ItemsDone; } set { m_ItemsDone = value; } }

        private string m_Speed = string.Empty;
        private string m_Path = string.Empty;
        private string m_Command = string.Empty;
        private string m_ErrorMsg = string.Empty;
        private string m_StrPath = string.Empty;
        private int m_errCode;
        private bool m_Result;
        private ProgressType m_ProgressType;
        public string Speed { get { return m_Speed; } set { m_Speed = value; } }
        public string CurrentPath { get { return m_Path; } set { m_Path = value; } }
        internal string Command { get { return m_Command; } set { m_Command = value; } }
        public string ErrorMsg { get { return m_ErrorMsg; } set { m_ErrorMsg = value; } }
        public string StrPath { get { return m_StrPath; } set { m_StrPath = value; } }
        public int errCode { get { return m_errCode; } set { m_errCode = value; } }
        /// <summary>
        /// Handlers can read Result and ProgressType, but only code in the same assembly can set
        /// them.
        /// </summary>
        public bool Result { get { return m_Result; } internal set { m_Result = value; } }
        public ProgressType ProgressType { get { return m_ProgressType; } internal set { m_ProgressType = value; } }
    }
}
