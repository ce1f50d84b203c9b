using System;

namespace quameVik.Device
{
    /// <summary>
    /// House arrest session information.
    /// </summary>
    internal class HouseArrestSession
    {
        /// <summary>
        /// The connection handle.
        /// </summary>
        public IntPtr Handle;

        /// <summary>
        /// The socket.
        /// </summary>
        public int Socket;

        /// <summary>
        /// The application identifier.
        /// </summary>
        public string Identifier;

        /// <summary>
        /// The house arrest type.
        /// </summary>
        public HouseArrestType ArrestType;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:quameVik.Device.HouseArrestSession"/> class.
        /// </summary>
        public HouseArrestSession()
        {
            // Identifier starts empty rather than null; Handle and Socket keep their zero defaults
            // until set.
            Identifier = string.Empty;
            ArrestType = HouseArrestType.None;
        }
    }
}
