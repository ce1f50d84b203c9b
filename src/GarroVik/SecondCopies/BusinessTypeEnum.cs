/*
 * Plan codes 0 to 3; None is 0, the default for an unset plan.
 */
namespace GarroVik
{
    public enum BusinessTypeEnum
    {
        None = 0,
        Basic =1,
        Pro =2,
        Enterprise=3,
    }
}
