// Stand-in for macOS (MobileCoreServices UTType): the uniform type identifiers the code compares with.
using Foundation;

namespace MobileCoreServices
{
    public static class UTType
    {
        public static NSString GIF { get; } = new NSString("com.compuserve.gif");
    }
}
