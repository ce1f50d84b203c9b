namespace GarroVik
{
    /// <summary>
    /// Camera 请求方向
    /// </summary>
    public enum CameraDirectionEnum
    {
        //手机Camera
        Front = -3, //前置
        /// <summary>
        /// Front is -3 and Rear is -1, and None is -99 to stay clear of both.
        /// </summary>
        Rear = -1, //后置
        None = -99,
    }
}
