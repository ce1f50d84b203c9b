namespace GarroVik
{
    /// <summary>
    /// Air feature type enum.
    /// </summary>
    public enum AirFeatureTypeEnum
    {
        /// <summary>
        /// The air mirror.
        /// </summary>
        AirMirror = 24, 
        /// <summary>
        /// The camera.
        /// </summary>
        Camera = 25,  
        /// <summary>
        /// The virtual display.
        /// </summary>
        VirtualDisplay = 26,  
        /// <summary>
        /// The file manager.
        /// </summary>
        Filemanager = 29 
    }
}
