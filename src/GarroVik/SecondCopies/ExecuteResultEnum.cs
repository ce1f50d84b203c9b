/*
 * Outcome of an execution, where Unknow is -100 and the default 0 is None.
 */
namespace GarroVik
{
    public enum ExecuteResultEnum
    {
        Unknow = -100,
        Ok = 1,
        None = 0,
    }
}
