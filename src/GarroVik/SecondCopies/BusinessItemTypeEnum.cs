/*
 * Business item kinds with fixed codes 0 to 3; Item is the default.
 */
namespace GarroVik
{
    public enum BusinessItemTypeEnum
    {
        Item = 0,
        Classify = 1,
        Groups = 2,
        Device = 3,
    }
}
