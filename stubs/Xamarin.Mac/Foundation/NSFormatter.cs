// Stand-in for macOS (Foundation): NSFormatter, the base of a control's formatter; subclasses
// override the conversions, which the control calls while editing.
namespace Foundation
{
    [Register("NSFormatter", true)]
    public class NSFormatter : NSObject
    {
        public virtual string StringFor(NSObject value) => null;

        public virtual bool GetObjectValue(out NSObject obj, string str, out NSString error)
        {
            obj = null;
            error = null;
            return false;
        }

        public virtual bool IsPartialStringValid(string partialString, out string newString, out NSString error)
        {
            newString = null;
            error = null;
            return true;
        }
    }
}
