/*
 * Draws one line of text in which numbered placeholders such as {0} and {1} are replaced by values
 * shown in their own color and font. SetDisplayText stores the template and values, and drops the
 * values when any index lacks its placeholder, so the template is then drawn as plain text.
 * DrawRect caches two attribute dictionaries, one for the template text and one for values. It
 * measures the fully substituted string to place the line by Alignment, then draws text segments
 * and values left to right, advancing x by each measured width plus padding. Changing the value
 * color or font clears the value attributes so the next draw rebuilds them.
 */
using System;
using System.Text.RegularExpressions;

using AppKit;
using CoreGraphics;
using Foundation;

using Serilog;

namespace GarroVik
{
    [Register("tbColorfulLabel")]
    public class tbColorfulLabel : NSTextField
    {
        private NSColor _color;
        private string _displayText;
        /// <summary>
        /// Attributes for template text, built once on the first draw from the TextColor, Font and
        /// Alignment current at that moment; nothing in this class clears it.
        /// </summary>
        private NSMutableDictionary _dictText;
        /// <summary>
        /// Attributes for values; when null, DrawRect rebuilds them from ValueColor, ValueFont and
        /// IsBoldValue.
        /// </summary>
        private NSMutableDictionary _dictValue;
        private Regex _regex;
        private string[] _values;
        private NSFont _valueFont;

        public NSFont ValueFont
        {
            get
            {
                // With no value font set, the label's Font is read once and remembered, so later
                // changes to Font no longer reach it.
                if (_valueFont == null)
                {
                    _valueFont = Font;
                }
                return _valueFont;
            }
            set
            {
                _valueFont = value;
                // Drops the cached value attributes so DrawRect rebuilds them with the new font.
                _dictValue = null;
                NeedsDisplay = true;
            }
        }

        public bool IsBoldValue { get; set; }

        public string DisplayText
        {
            get
            {
                if (_displayText == null)
                {
                    _displayText = "";
                }
                return _displayText;
            }
            set
            {
                _displayText = value;
            }
        }

        public string[] Values
        {
            get
            {
                // An empty array is normalized to null, so DrawRect treats empty and null alike
                // and skips substitution.
                if (_values != null && _values.Length == 0)
                {
                    _values = null;
                }
                return _values;
            }
            set
            {
                _values = value;
            }
        }

        public NSColor ValueColor
        {
            get
            {
                if (_color == null)
                {
                    // Falls back to a fixed device RGB color, assigned through the setter so the
                    // cached value attributes are dropped and a redraw is requested.
                    ValueColor = NSColor.FromDeviceRgba((nfloat)0.937f, (nfloat)0.427f, (nfloat)0.098f, (nfloat)1f);
                }
                return _color;
            }
            set
            {
                _color = value;
                _dictValue = null;
                NeedsDisplay = true;
            }
        }

        public float ValuePadding { get; set; }

        public tbColorfulLabel()
        {
            Initialize();
        }

        public tbColorfulLabel(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Starts with one empty value; the empty default template has no {0}, so the first
            // lookup in DrawRect fails inside its guarded loop and nothing is drawn.
            Values = new string[] { "" };
        }

        private Regex AnalysisRegex
        {
            get
            {
                // Matches a brace-wrapped run of digits such as {12}, and is created on first use.
                if (_regex == null)
                {
                    _regex = new Regex("\\{\\d+\\}");
                }
                return _regex;
            }
        }

        public void SetDisplayText(string displayText, string[] values)
        {
            DisplayText = displayText;
            Values = values;
            // Each index from 0 to Length-1 must appear as {index}: "Hi {0}" with two values lacks
            // {1}, so Values becomes null and "Hi {0}" is drawn literally.
            if (values != null)
            {
                for (int index = 0; index < values.Length; index++)
                {
                    if (!DisplayText.Contains("{" + index + "}"))
                    {
                        Values = null;
                        break;
                    }
                }
            }
            NeedsDisplay = true;
        }

        public void SetDisplayText(string displayText, string[] values, NSColor valueColor, NSFont valueFont, bool boldFont)
        {
            DisplayText = displayText;
            Values = values;
            ValueColor = valueColor;
            IsBoldValue = boldFont;
            // Stored after IsBoldValue; the setter clears the cached value attributes, so the
            // font change applies on the next draw.
            ValueFont = valueFont;
            // Same placeholder check as the shorter overload; the color, font and bold setting are
            // kept even when the values are dropped.
            if (values != null)
            {
                for (int index = 0; index < values.Length; index++)
                {
                    if (!DisplayText.Contains("{" + index + "}"))
                    {
                        Values = null;
                        break;
                    }
                }
            }
            NeedsDisplay = true;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            using (new NSAutoreleasePool())
            {
                try
                {
                    dirtyRect = new CGRect((nfloat)0f, (nfloat)0f, Bounds.Width, Bounds.Height);
                    if (_dictText == null)
                    {
                        _dictText = getStringDictionary(TextColor, Font);
                    }
                    if (_dictValue == null)
                    {
                        _dictValue = getStringDictionary(ValueColor, ValueFont, IsBoldValue);
                    }

                    nfloat totalWidth = 0;
                    nfloat x = 0f;
                    string text = DisplayText;
                    if (Values != null)
                    {
                        // Width is measured on the fully substituted string with the text
                        // attributes for every character, plus padding on both sides of each
                        // value; two values with ValuePadding 3 add 12 points.
                        for (int index = 0; index < Values.Length; index++)
                        {
                            text = text.Replace("{" + index + "}", Values[index]);
                        }
                        using (var measured = new NSString(text))
                        {
                            totalWidth += measured.StringSize(_dictText).Width;
                            totalWidth += (nfloat)(2f * ValuePadding * Values.Length);
                        }
                    }

                    // With Frame.Width 200 and totalWidth 120, Right starts at 80 and Center at
                    // 40; any alignment not listed leaves x at 0.
                    if (Alignment == NSTextAlignment.Right)
                    {
                        x = Frame.Width - totalWidth;
                    }
                    else if (Alignment == NSTextAlignment.Center)
                    {
                        x = (Frame.Width - totalWidth) / (nfloat)2;
                    }
                    else if (Alignment == NSTextAlignment.Left)
                    {
                        x = (nfloat)0f;
                    }

                    text = DisplayText;
                    if (Values != null)
                    {
                        try
                        {
                            // Placeholders are consumed in index order: the text before {index} is
                            // drawn, then the value, then the text is cut after the placeholder. A
                            // placeholder missing from what remains gives IndexOf -1, Substring
                            // throws, and the empty catch ends the loop with the remainder kept
                            // for the final draw, so {0} must come before {1}.
                            for (int index = 0; index < Values.Length; index++)
                            {
                                string placeholder = "{" + index + "}";
                                int position = text.IndexOf(placeholder);
                                using (var part = new NSString(text.Substring(0, position)))
                                {
                                    nfloat partWidth = part.StringSize(_dictText).Width;
                                    part.DrawString(new CGPoint(x, (nfloat)0), _dictText);
                                    x += partWidth + (nfloat)ValuePadding;
                                }
                                using (var value = new NSString(Values[index]))
                                {
                                    nfloat valueWidth = value.StringSize(_dictValue).Width;
                                    value.DrawString(new CGPoint(x, (nfloat)0), _dictValue);
                                    x += valueWidth + (nfloat)ValuePadding;
                                }
                                text = text.Substring(position + placeholder.Length);
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Whatever follows the last consumed placeholder, or the whole template when
                    // Values is null, is drawn in text attributes at the current x.
                    if (text.Length > 0)
                    {
                        using (var rest = new NSString(text))
                        {
                            rest.DrawString(new CGPoint(x, (nfloat)0), _dictText);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure is logged as a warning and the rest of the frame is skipped
                    // instead of escaping DrawRect.
                    Log.Warning(ex, "tbColorfulLabel.DrawRect");
                }
            }
        }

        /// <summary>
        /// The paragraph style takes the label's Alignment at build time and uses middle
        /// truncation.
        /// </summary>
        private NSMutableDictionary getStringDictionary(NSObject color, NSObject font)
        {
            var attributes = new NSMutableDictionary();
            var paragraphStyle = new NSMutableParagraphStyle();
            paragraphStyle.Alignment = Alignment;
            paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            attributes.SetValueForKey(color, NSStringAttributeKey.ForegroundColor);
            attributes.SetValueForKey(paragraphStyle, NSStringAttributeKey.ParagraphStyle);
            attributes.SetValueForKey(font, NSStringAttributeKey.Font);
            return attributes;
        }

        /// <summary>
        /// Builds the same three attributes as the overload above, for the value color and font.
        /// </summary>
        private NSMutableDictionary getStringDictionary(NSObject color, NSObject font, bool bold)
        {
            var attributes = new NSMutableDictionary();
            var paragraphStyle = new NSMutableParagraphStyle();
            paragraphStyle.Alignment = Alignment;
            paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingMiddle;
            attributes.SetValueForKey(color, NSStringAttributeKey.ForegroundColor);
            attributes.SetValueForKey(paragraphStyle, NSStringAttributeKey.ParagraphStyle);
            attributes.SetValueForKey(font, NSStringAttributeKey.Font);
            return attributes;
        }
    }
}
