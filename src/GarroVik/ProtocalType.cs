namespace GarroVik
{
    /// <summary>
    /// Message types of the announcement pushes. Their texts are not in this source: null, like a
    /// hidden string, so no message type equals them.
    /// </summary>
    public static class ProtocalType
    {
        public static string Mt_Alert_Anns;

        public static string Mt_Alert_Anns_Multi;
    }
}
