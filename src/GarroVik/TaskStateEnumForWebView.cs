namespace GarroVik
{
    /// <summary>
    /// Extra transfer states shown by the remote-support web page. The page is not in this source
    /// and neither are its numbers.
    /// </summary>
    public enum TaskStateEnumForWebView
    {
        lblMove,
        lblSend,
        lblPause,
        lblDownloaded
    }
}
