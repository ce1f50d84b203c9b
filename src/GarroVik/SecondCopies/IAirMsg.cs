/*
 * Common fields of a message: string IDs for its source, type and identifier, plus the related
 * AirDevice.
 */
namespace GarroVik
{
    public interface IAirMsg
    {
        string PID { get; set; }
        string PIDSrc { get; set; }

        string From { get; set; }
        string PType { get; set; }

        string Identifier { get; set; }

        AirDevice Device { get; set; }
    }
}
