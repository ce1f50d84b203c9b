/*
 * Three sort keys numbered 0 to 2, with FirstName as the default value.
 */
namespace GarroVik
{
    public enum SortMode
    {
        FirstName,
        LastName,
        Identifier
    }
}
