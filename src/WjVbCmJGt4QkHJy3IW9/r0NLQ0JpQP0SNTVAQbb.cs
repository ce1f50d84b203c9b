namespace WjVbCmJGt4QkHJy3IW9
{
    /// <summary>
    /// The obfuscator's start hook, called first in some constructors. It has nothing to set up
    /// here and does nothing.
    /// </summary>
    internal static class r0NLQ0JpQP0SNTVAQbb
    {
        public static void o35oiSlzMOrmb()
        {
        }
    }
}
