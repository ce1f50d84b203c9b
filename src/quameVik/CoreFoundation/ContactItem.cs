/*
 * A labelled contact entry with one string value, starting empty, shared by Contact's phone,
 * email, URL, date, related, nickname and notes lists.
 */
namespace quameVik.CoreFoundation
{
    public class ContactItem : LabelItem
    {
        private string _value;

        public ContactItem()
        {
            this._value = string.Empty;
        }

        public string Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
            }
        }
    }
}
