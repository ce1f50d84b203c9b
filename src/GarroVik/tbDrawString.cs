/*
 * Draws one line of text in which placeholders {0}, {1}, … are replaced by values painted in a
 * second color, with padding around each value. SetDisplayText stores the template and the values,
 * drops the values when a placeholder is missing, and requests a redraw. DrawRect measures the
 * fully substituted line to find its start X from the field's alignment. It then walks the
 * template left to right, drawing each literal piece in TextColor and each value in ValueColor,
 * and finally any trailing text. The two attribute dictionaries share the field's font and are
 * cached across draws.
 */
using Foundation;
using System;
using System.Text.RegularExpressions;


namespace GarroVik
{
    [Register("tbDrawString")]
    public class tbDrawString : AppKit.NSTextField
    {
        /// <summary>
        /// Attributes for the literal parts, built from TextColor and Font on the first draw and
        /// kept from then on.
        /// </summary>
        private Foundation.NSMutableDictionary _dictStr;
        /// <summary>
        /// Attributes for the values, built from ValueColor and the same Font. Sharing the font
        /// means widths measured with one dictionary match text drawn with the other.
        /// </summary>
        private Foundation.NSMutableDictionary _dictText;
        private string _displayText;
        private AppKit.NSColor _color;
        private Regex _regex;
        /// <summary>文字内容</summary>
        public string DisplayText
        {
            // Returns an empty string rather than null, so DrawRect can call Replace and IndexOf
            // without a null check.
            get
            {
                if (this._displayText == null)
                {
                    this._displayText = "";
                }
                return this._displayText;
            }
            set { this._displayText = value; }
        }
        /// <summary>格式化变量内容</summary>
        private string[] _values;
        public string[] Values
        {
            // An empty array reads back as null, so DrawRect draws the template as plain text.
            get
            {
                if (this._values != null && this._values.Length == 0)
                {
                    this._values = null;
                }
                return this._values;
            }
            set { this._values = value; }
        }
        /// <summary>格式化颜色</summary>
        public AppKit.NSColor ValueColor
        {
            // On first read a fixed default color is stored through the setter, which also clears
            // the cached value attributes.
            get
            {
                if (this._color == null)
                {
                    this.ValueColor = AppKit.NSColor.FromDeviceRgba(0.937f, 0.427f, 0.098f, 1f);
                }
                return this._color;
            }
            set
            {
                this._color = value;
                // Clearing the cache makes the next DrawRect rebuild the value attributes with the
                // new color.
                this._dictText = null;
                this.NeedsDisplay = true;
            }
        }
        /// <summary>边距</summary>
        public float ValuePadding { get; set; }

        public tbDrawString()
        {
            this.Initialize();
        }

        public tbDrawString(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }

        void Initialize()
        {
            // One empty value, so Values starts out non-null.
            this.Values = new string[] { "" };
        }
        Regex AnalysisRegex
        {
            get
            {
                if (this._regex == null)
                {
                    this._regex = new Regex("\\{\\d+\\}");
                }
                return this._regex;
            }
        }
        /// <summary>
        /// Keeps the values only if each index from 0 to values.Length - 1 has its placeholder in
        /// the text. For example, "{0} of {1}" with three values lacks "{2}", so Values becomes
        /// null and the template is drawn literally, braces included.
        /// </summary>
        public void SetDisplayText(string displayText, string[] values)
        {
            this.DisplayText = displayText;
            this.Values = values;
            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (!this.DisplayText.Contains("{" + i + "}"))
                    {
                        this.Values = null; break;
                    }
                }
            }
            this.NeedsDisplay = true;
        }
        public override void DrawRect(CoreGraphics.CGRect dirtyRect)
        {
            // Releases autoreleased Objective-C objects made while measuring and drawing when each
            // draw ends.
            using (new Foundation.NSAutoreleasePool())
            {
                try
                {
                    dirtyRect = new CoreGraphics.CGRect(0, 0, this.Bounds.Width, this.Bounds.Height);

                    if (this._dictStr == null)
                    {
                        this._dictStr = getStringDictionary(this.TextColor, this.Font);
                    }
                    if (this._dictText == null)
                    {
                        this._dictText = getStringDictionary(this.ValueColor, this.Font);
                    }
                    string tmpStr = null;
                    nfloat tmpLen = 0;
                    nfloat tmpPos = 0f;
                    int i;
                    #region 总长
                    // Total width is the substituted line measured with the literal attributes
                    // plus padding. For example, "Hi {0}" with the value "Bob" and padding 4
                    // measures "Hi Bob" and adds 2 × 4 × 1 = 8.
                    tmpLen = 0;
                    tmpStr = this.DisplayText;
                    if (this.Values != null)
                    {
                        for (i = 0; i < this.Values.Length; i++)
                        {
                            tmpStr = tmpStr.Replace("{" + i + "}", this.Values[i]);
                        }
                        using (Foundation.NSString fullStr = new Foundation.NSString(tmpStr))
                        {
                            tmpLen += fullStr.StringSize(this._dictStr).Width;
                            tmpLen += 2f * this.ValuePadding * this.Values.Length;
                        }
                    }
                    else
                    {
                        using (Foundation.NSString fullStr = new Foundation.NSString(tmpStr))
                        {
                            tmpLen += fullStr.StringSize(this._dictStr).Width;
                        }
                    }
                    #endregion
                    #region 计算起始起始位置
                    // Right alignment ends the text at the frame's right edge. Center halves the
                    // leftover space: a width of 200 and a total of 120 give 40. Any alignment not
                    // listed starts at 0.
                    if (this.Alignment == AppKit.NSTextAlignment.Right)
                    {
                        tmpPos = this.Frame.Width - tmpLen;
                    }
                    else if (this.Alignment == AppKit.NSTextAlignment.Center)
                    {
                        tmpPos = (this.Frame.Width - tmpLen) / 2;
                    }
                    else if (this.Alignment == AppKit.NSTextAlignment.Left)
                    {
                        tmpPos = 0;
                    }
                    #endregion
                    tmpStr = this.DisplayText;
                    if (this.Values != null)
                    {
                        try
                        {
                            // Each pass draws the text before placeholder i, then value i, then
                            // keeps only what follows the placeholder. Placeholders must therefore
                            // appear in ascending order. If one is not found, Substring throws,
                            // the empty catch ends the loop, and the rest is drawn as plain text
                            // below.
                            for (i = 0; i < this.Values.Length; i++)
                            {
                                string match = "{" + i + "}";
                                int start = 0;
                                int index = tmpStr.IndexOf(match);

                                using (Foundation.NSString partStr = new Foundation.NSString(tmpStr.Substring(start, index)))
                                {
                                    nfloat str1Len = partStr.StringSize(this._dictStr).Width;
                                    partStr.DrawString(new CoreGraphics.CGPoint(tmpPos, 0), this._dictStr);
                                    tmpPos += str1Len + this.ValuePadding;
                                }

                                using (Foundation.NSString valueStr = new Foundation.NSString(this.Values[i]))
                                {
                                    nfloat str2Len = valueStr.StringSize(this._dictText).Width;
                                    valueStr.DrawString(new CoreGraphics.CGPoint(tmpPos, 0), this._dictText);
                                    tmpPos = tmpPos + str2Len + this.ValuePadding;
                                }

                                //4.截取剩余字符串
                                tmpStr = tmpStr.Substring(index + match.Length);
                            }
                        }
                        catch { }
                    }
                    // Draws what follows the last handled placeholder, or the whole template when
                    // Values is null.
                    if (tmpStr.Length > 0)
                    {
                        using (Foundation.NSString extra = new Foundation.NSString(tmpStr))
                        {
                            extra.DrawString(new CoreGraphics.CGPoint(tmpPos, 0), this._dictStr);
                        }
                    }
                }
                catch (Exception ex)
                {
                    GarroVik.Log.Warning(ex, "tbDrawString.DrawRect");
                }
            }
        }

        /// <summary>
        /// The paragraph style copies the field's Alignment and truncates in the middle.
        /// </summary>
        private Foundation.NSMutableDictionary getStringDictionary(Foundation.NSObject color, Foundation.NSObject font)
        {
            Foundation.NSMutableDictionary dictionary = new Foundation.NSMutableDictionary();
            AppKit.NSMutableParagraphStyle paragraph = new AppKit.NSMutableParagraphStyle();
            paragraph.Alignment = this.Alignment;
            paragraph.LineBreakMode = AppKit.NSLineBreakMode.TruncatingMiddle;
            dictionary.SetValueForKey(color, AppKit.NSStringAttributeKey.ForegroundColor);
            dictionary.SetValueForKey(paragraph, AppKit.NSStringAttributeKey.ParagraphStyle);
            dictionary.SetValueForKey(font, AppKit.NSStringAttributeKey.Font);
            return dictionary;
        }
    }
}
