/*
 * Diff operations with fixed codes 0 to 2; DELETE is 0 and therefore the default.
 */
namespace GarroVik
{
    public enum Operation
    {
        DELETE = 0,
        INSERT = 1,
        EQUAL = 2,
    }
}
