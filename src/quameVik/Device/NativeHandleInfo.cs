using System;

namespace quameVik.Device
{
    /// <summary>
    /// Native handle information.
    /// </summary>
    internal class NativeHandleInfo
    {
        /// <summary>
        /// The reference.
        /// </summary>
        public IntPtr Reference;

        /// <summary>
        /// The identifier.
        /// </summary>
        public int Id;

        /// <summary>
        /// The handle.
        /// </summary>
        private IntPtr handle;

        /// <summary>
        /// Whether the handle is valid.
        /// </summary>
        private bool isValid;

        /// <summary>
        /// Gets or sets the handle; setting it also updates <see cref="IsValid"/>.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return handle;
            }
            set
            {
                handle = value;
                // Validity follows the handle: a zero handle is invalid and any nonzero handle
                // valid. Example: assigning IntPtr.Zero sets IsValid to false.
                isValid = Handle != IntPtr.Zero;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the handle is valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return isValid;
            }
            internal set
            {
                // This internal setter can make IsValid disagree with Handle; the next Handle
                // assignment recomputes it.
                isValid = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:quameVik.Device.NativeHandleInfo"/> class.
        /// </summary>
        public NativeHandleInfo()
        {
            // Both pointers start at zero, so a new instance reports IsValid false until a nonzero
            // handle is set.
            Reference = IntPtr.Zero;
            handle = IntPtr.Zero;
        }
    }
}
