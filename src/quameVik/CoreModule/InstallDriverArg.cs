/*
 * Event arguments that carry one settable boolean result back to the raiser.
 */
using quameVik.CoreFoundation;
using quameVik.Device;

namespace quameVik.CoreModule
{
    public class InstallDriverArg : System.EventArgs
    {
        public bool Result { get; set; }
    }
}
