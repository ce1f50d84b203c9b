// Stand-in for macOS (Foundation): NSCoder, the archive a nib hands to initWithCoder:. Nothing is
// archived here; the type only lets initWithCoder: constructors be declared and called.
namespace Foundation
{
    [Register("NSCoder", true)]
    public class NSCoder : NSObject
    {
    }
}
