/*
 * Numbers the states of a background file task.
 */
namespace GarroVik
{
    /// <summary>
    /// Air background 状态
    /// </summary>
    public enum AirFileTaskStateEnum
    {
        Wait = 0,
        Start = 1,
        Running = 2,
        Stop = 3,
        Pause = 4,
        Deleted = 5,
        Fail = 6,
        Completed = 7,
        /// <summary>
        /// CalculateSize has no explicit value, so it follows Completed as 8.
        /// </summary>
        CalculateSize
    }
}
