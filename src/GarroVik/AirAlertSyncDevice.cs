namespace GarroVik
{
    /// <summary>
    /// Target-list values of an announcement. All is "all", the word the announcement reader
    /// tests plainly for the same lists; None and the business device marker are not known from
    /// this source and are null.
    /// </summary>
    public static class AirAlertSyncDevice
    {
        public static string All = "all";

        public static string None;

        public static string GarroVik_Business;
    }
}
