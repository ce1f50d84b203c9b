/*
 * Holds a timestamp with global, local and TLS port numbers as plain settable properties.
 */
namespace GarroVik
{
    /// <summary>
    /// 免Root参数
    /// </summary>
    public class NonrootParameter
    {
        public int Timestamp { get; set; }
        public int GlobalPort { get; set; }
        public int LocalPort { get; set; }
        public int TlsPort { get; set; }
    }
}
