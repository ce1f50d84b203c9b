namespace quameVik.CoreFoundation
{
    /// <summary>
    /// File names of the helper programs that sit in the application folder.
    /// </summary>
    public static class IOHelper
    {
        public const string AppFfmpeg = "ffmpeg";

        /// <summary>
        /// The voice decoder, the same program as Folder.WeChatAud2Wav.
        /// </summary>
        public const string AppDecoder = "silk_v3_decoder";

        /// <summary>
        /// Named as its marker file (Common.IstbWechatHelper looks for "wechathelper.txt").
        /// </summary>
        public const string AppWeChatHelper = "wechathelper";
    }

    /// <summary>
    /// Names of Apple's programs on Windows, where the iTunes folder is looked in.
    /// </summary>
    public static class AppleHelper
    {
        public const string AppItunesName = "iTunes.exe";
    }
}
