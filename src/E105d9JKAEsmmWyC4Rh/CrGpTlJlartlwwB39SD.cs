namespace E105d9JKAEsmmWyC4Rh
{
    /// <summary>
    /// The obfuscator's hidden-string lookup, the same role as GarroVik.StringTable. The hidden
    /// strings are not in this source and are not decoded: every id gives null, so callers that
    /// prefix, split or compare with the result must tolerate a null text.
    /// </summary>
    internal static class CrGpTlJlartlwwB39SD
    {
        public static string hjZBvPduTcf(int id)
        {
            return null;
        }
    }
}
