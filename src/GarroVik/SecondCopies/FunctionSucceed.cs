/*
 * Three-way outcome; the default 0 is None, which is separate from Failure 2.
 */
namespace GarroVik
{
    public enum FunctionSucceed
    {
        None = 0,
        Succeed = 1,
        Failure = 2,
    }
}
