namespace GarroVik
{
    /// <summary>
    /// Air device type.
    /// </summary>
    public enum AirDeviceType
    {
        /// <summary>
        /// The unknow.
        /// </summary>
        Unknow = 0,
        /// <summary>
        /// The android.
        /// </summary>
        Android = 21,
        /// <summary>
        /// The iOS.
        /// </summary>
        iOS = 22,    
        /// <summary>
        /// The windows.
        /// </summary>
        Windows = 23,
        /// <summary>
        /// The mac.
        /// </summary>
        Mac = 24,
        /// <summary>
        /// The web.
        /// </summary>
        Web = 26,
        /// <summary>
        /// The friend.
        /// </summary>
        Friend = 6,

        /// <summary>
        /// The AndDroid_RemoteSupport.
        /// </summary>
        AndDroid_RemoteSupport = 51,
        /// <summary>
        /// The iOS_RemoteSupport.
        /// </summary>
        iOS_RemoteSupport = 52,
        /// <summary>
        /// The win_RemoteSupport.
        /// </summary>
        Win_RemoteSupport = 53,
        /// <summary>
        /// The mac_RemoteSupport.
        /// </summary>
        Mac_RemoteSupport = 54
    }
}
