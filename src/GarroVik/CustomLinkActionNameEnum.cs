namespace GarroVik
{
    /// <summary>
    /// Actions of the links in the add-device text.
    /// </summary>
    public enum CustomLinkActionNameEnum
    {
        download,
        copyUrl
    }
}
