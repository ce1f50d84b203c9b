// Stand-in for macOS (CoreLocation): a file names the namespace (`using CoreLocation;`) and calls
// nothing in it, so the namespace holds no public type.
namespace CoreLocation
{
    internal static class NamespaceMarker { }
}
