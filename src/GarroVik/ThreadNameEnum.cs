namespace GarroVik
{
    /// <summary>
    /// Names the ThreadManager keeps worker threads under (through GetDescription).
    /// </summary>
    public enum ThreadNameEnum
    {
        getUserPackapk
    }
}
