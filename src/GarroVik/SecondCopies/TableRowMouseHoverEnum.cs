/*
 * The default value of this type is Show, not Hide, because Show holds 0 and Hide holds 1.
 */
namespace GarroVik
{
    public enum TableRowMouseHoverEnum
    {
        Hide = 1,
        Show = 0,
        MustShow = 2,
        MustHide = 3
    }
}
