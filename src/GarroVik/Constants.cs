namespace GarroVik
{
    /// <summary>
    /// Cloud types of a transfer: AMS is the Amazon cloud (the one with a bucket and multipart
    /// data), LOCAL the local storage; the same codes as TaskAction's.
    /// </summary>
    public static class Constants
    {
        public const string AMS = TaskAction.AMAZON_CLOUD;

        public const string LOCAL = TaskAction.LOCAL_CLOUD;
    }
}
