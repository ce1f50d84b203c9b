/*
 * Splits a name text into last name, first name, middle name, prefix and suffix, in that order,
 * separated by ';', and keeps the text and the parts in step. Setting Value parses the parts
 * again. Setting any part rebuilds the text from all five parts with UpdateValue. The public
 * constructor builds the text from the given parts and fills the other item fields itself, while
 * the internal constructor parses text handed to the base item.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace quameVik.CoreFoundation
{
    public class vName : vItem
    {
        private string mFirstName;
        private string mHonorificPerfix;
        private string mHonorificSuffix;
        private string mLastName;
        private string mMiddleName;
        public string FirstName
        {
            get
            {
                return this.mFirstName;
            }
            set
            {
                // Rebuilds the stored value from the parts, so the value just set here is kept.
                this.mFirstName = value;
                this.UpdateValue();
            }
        }
        public string HonorificPerfix
        {
            get
            {
                return this.mHonorificPerfix;
            }
            set
            {
                this.mHonorificPerfix = value;
                this.UpdateValue();
            }
        }
        public string HonorificSuffix
        {
            get
            {
                return this.mHonorificSuffix;
            }
            set
            {
                this.mHonorificSuffix = value;
                this.UpdateValue();
            }
        }
        public string LastName
        {
            get
            {
                return this.mLastName;
            }
            set
            {
                this.mLastName = value;
                this.UpdateValue();
            }
        }
        public string MiddleName
        {
            get
            {
                return this.mMiddleName;
            }
            set
            {
                this.mMiddleName = value;
                this.UpdateValue();
            }
        }
        public override string Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                // ResolveValue parses mValue, not the argument, so the base setter must run first.
                base.Value = value;
                this.ResolveValue();
            }
        }
        internal vName(string name, string parameters, string value, bool isCustom, Dictionary<string, string> dictExtend) : base(name, parameters, value, isCustom, dictExtend)
        {
            this.mFirstName = "";
            this.mHonorificPerfix = "";
            this.mHonorificSuffix = "";
            this.mLastName = "";
            this.mMiddleName = "";
            this.ResolveValue();
        }
        /// <summary>
        /// Sets the fields directly rather than through the setters, so the text is built only
        /// once. The item gets the name from vItemName.Name, no parameters, no custom flag and type
        /// NotSpecified.
        /// </summary>
        public vName(string lastName, string firstName, string midName, string prefix, string suffix)
        {
            this.mFirstName = "";
            this.mHonorificPerfix = "";
            this.mHonorificSuffix = "";
            this.mLastName = "";
            this.mMiddleName = "";
            this.mLastName = lastName;
            this.mFirstName = firstName;
            this.mMiddleName = midName;
            this.mHonorificPerfix = prefix;
            this.mHonorificSuffix = suffix;
            this.mValue = string.Format("{0};{1};{2};{3};{4}", new object[]
            {
                this.mLastName,
                this.mFirstName,
                this.mMiddleName,
                this.mHonorificPerfix,
                this.mHonorificSuffix
            });
            this.mType = vLabelType.NotSpecified;
            this.mIsCustom = false;
            this.mParameters = string.Empty;
            this.mDictExtend = new Dictionary<string, string>();
            this.mName = vItemName.Name;
        }
        internal void ResolveValue()
        {
            // The limit of 5 leaves every ';' after the fourth one inside the suffix part. For
            // example, "Doe;John" gives last name "Doe" and first name "John", and leaves the
            // middle name, prefix and suffix empty.
            string[] rawParts = this.mValue.Split(new char[]
            {
                ';'
            }, 5);
            string[] parts = new string[5];
            for (int i = 0; rawParts != null && i < 5; i++)
            {
                if (i < rawParts.Length)
                {
                    parts[i] = rawParts[i].Replace("\\;", ";");
                }
                else
                {
                    parts[i] = string.Empty;
                }
            }
            this.mLastName = parts[0];
            this.mFirstName = parts[1];
            this.mMiddleName = parts[2];
            this.mHonorificPerfix = parts[3];
            this.mHonorificSuffix = parts[4];
            // Runs after the suffix is set, so it can cut a suffix that still holds extra
            // ';'-separated pieces.
            this.ResolveSuffix(parts[4]);
        }
        /// <summary>
        /// With four or more pieces, only the first is kept: "Jr.;a;b;c" becomes "Jr.", while
        /// "Jr.;a" stays as it is. Null or empty input changes nothing, and any exception leaves
        /// the suffix that ResolveValue set.
        /// </summary>
        private void ResolveSuffix(string v)
        {
            try
            {
                if (!string.IsNullOrEmpty(v))
                {
                    if (v.Contains(";"))
                    {
                        List<string> list = new List<string>();
                        string[] pieces = v.Split(';');
                        foreach (string item in pieces)
                        {
                            list.Add(item);
                        }
                        if (list.Count > 3)
                        {
                            this.mHonorificSuffix = list[0];
                        }
                        list.Clear();
                        list = null;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Joins the parts with ';' as they stand, without escaping; NameLowFormat is the escaping
        /// variant.
        /// </summary>
        private void UpdateValue()
        {
            this.mValue = string.Format("{0};{1};{2};{3};{4}", new object[]
            {
                this.mLastName,
                this.mFirstName,
                this.mMiddleName,
                this.mHonorificPerfix,
                this.mHonorificSuffix
            });
        }
        /// <summary>
        /// Joins the five parts like UpdateValue, but escapes ';' inside a part as "\;" and adds no
        /// trailing ';'. Every part must be non-null, since Replace is called on each.
        /// </summary>
        internal string NameLowFormat()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(this.mLastName.Replace(";", "\\;") + ";");
            stringBuilder.Append(this.mFirstName.Replace(";", "\\;") + ";");
            stringBuilder.Append(this.mMiddleName.Replace(";", "\\;") + ";");
            stringBuilder.Append(this.mHonorificPerfix.Replace(";", "\\;") + ";");
            stringBuilder.Append(this.mHonorificSuffix.Replace(";", "\\;"));
            return stringBuilder.ToString();
        }
    }
}
