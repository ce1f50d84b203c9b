/*
 * Limits or vets the text typed into an AppKit text field. Values pass through as plain strings.
 * Each edit goes either to a subscribed handler or to a length check that cuts the text down to
 * MaxLength. The formatter is attached either through the two-argument constructor or by assigning
 * it to a field yourself.
 */
using AppKit;
using Foundation;

namespace GarroVik
{
    public class CustomTextFieldFormatter : NSFormatter
    {
        public delegate bool IsPartialStringValidHander(CustomTextFieldFormatter formatter, string partialString, out string newString);

        /// <summary>
        /// When a handler is subscribed, it alone decides each edit and MaxLength is not applied.
        /// </summary>
        public event IsPartialStringValidHander IsPartialStringValidEvent;
        private readonly int _maxLength;

        public int MaxLength
        {
            get { return _maxLength; }
        }

        public CustomTextFieldFormatter(int maxLength)
        {
            _maxLength = maxLength;
        }

        /// <summary>
        /// Becomes the field's formatter at once.
        /// </summary>
        public CustomTextFieldFormatter(NSTextField textField, int maxLength) : this(maxLength)
        {
            if (textField != null)
            {
                textField.Formatter = this;
            }
        }

        public override string StringFor(NSObject value)
        {
            return value == null ? "" : value.ToString();
        }

        public override bool GetObjectValue(out NSObject obj, string str, out NSString error)
        {
            obj = (NSString)str;
            error = new NSString("");
            return true;
        }

        public override bool IsPartialStringValid(string partialString, out string newString, out NSString error)
        {
            // The out parameters get a value on every path, with an empty error string when an
            // edit is refused.
            newString = "";
            error = new NSString("");

            if (IsPartialStringValidEvent != null)
            {
                return IsPartialStringValidEvent(this, partialString, out newString);
            }
            // Text that is too long is refused by returning false, and its first MaxLength
            // characters are offered instead; with a max of 4, "abcde" gives "abcd".
            if (partialString.Length > _maxLength)
            {
                newString = partialString.Substring(0, _maxLength);
                return false;
            }
            return true;
        }
    }

}
