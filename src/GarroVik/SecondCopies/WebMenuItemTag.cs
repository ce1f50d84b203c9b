/*
 * Six implicit tags numbered 0 to 5 in the declared order.
 */
namespace GarroVik
{
    public enum WebMenuItemTag
    {
        Copy,
        SearchInSpotlight,
        SearchWeb,
        LookUpInDictionary,
        CopyImageToClipboard,
        CopyLinkToClipboard
    }
}
