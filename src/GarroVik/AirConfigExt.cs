/*
 * Declares two subclasses of AirConfig and AirConfigKey that add nothing beyond a parameterless
 * constructor.
 */
using Newtonsoft.Json.Linq;
namespace GarroVik
{
    public class AirConfigExt:AirConfig
    {
        public AirConfigExt()
        {
        }

    }
    public class AirConfigKeyExt : AirConfigKey
    {
        public AirConfigKeyExt()
        {
        }
    }
}
