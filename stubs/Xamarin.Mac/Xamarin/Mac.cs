// Stand-in for macOS (Xamarin.Mac): files name the namespace (`using Xamarin.Mac;`) and
// call nothing in it, so it holds no public type.
namespace Xamarin.Mac
{
    internal static class NamespaceMarker { }
}
