namespace GarroVik
{
    public enum MicrophoneUseType
    {
        /// <summary>
        /// None is 0. Each use maps to one explicit value from 1 to 3.
        /// </summary>
        None = 0, 
        Voip = 1, //Voip 电话用途
        Recording = 2, //录音
        Listen = 3, //设备中的现场监听权限
    }
}
