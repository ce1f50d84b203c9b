/*
 * Carries the details of an available software update as settable properties: version strings,
 * download and log links, a hash, an inner version number, and ignore and force flags.
 */
using System;
namespace GarroVik {
    public class AirSoftUpdateArgs : EventArgs {
        public AirSoftUpdateArgs() {
        }
        public string CurrentVersion { get; set; }
        public string NewVersion { get; set; }
        public string FileUrl { get; set; }
        public string UpdateLogUrl { get; set; }
        public string NavigateUrl { get; set; }
        public string HashCode { get; set; }
        public int InnerVersion { get; set; }
        public bool CanIgnore { get; set; }
        public bool IsForce { get; set; }
    }
}
