/*
 * Holds one styled fragment of text: its key, value and position, plus font, color and attachment
 * settings, and builds an NSFont from the font settings when asked. The string constants are the
 * key names a fragment can carry. The Font property combines FontName, FontSize and the bold,
 * italic and thin flags through ThemeFont.
 */
using System;
using AppKit;
using Foundation;
using Newtonsoft.Json;
namespace GarroVik
{
    public class AttributeNode
    {
        public const string Image_Cell_Key = "image_cell";
        public const string Bold_Key = "bold";
        public const string Italic_Key = "italic";
        public const string ItalicBold_Key = "italicbold";
        public const string BoldItalic_Key = "bolditalic";
        public const string Link_Key = "link";
        public const string Color_Key = "color";
        public const string BoldColor_Key = "boldcolor";
        public const string ColorBold_Key = "colorbold";
        public const string Cursor_Key = "cursor";
        public const string Style_Key = "style";
        public const string Underline_Key = "underline";
        public string Key { get; set; }
        public string Value { get; set; }
        public int Location { get; set; }
        public int Index { get; set; }
        public string KeyValue { get; set; }
        public float FontSize { get; set; }
        public string FontName { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public bool IsThin { get; set; }
        public bool Cursor { get; set; }
        public NSColor TextColor { get; set; }
        public NSTextAttachment AttachmentCell { get; set; }
        /// <summary>
        /// Builds a keyless fragment; Location and Index stay 0.
        /// </summary>
        public AttributeNode(string value)
        {
            Location = 0;
            Key = string.Empty;
            Value = value;
        }
        public AttributeNode(string key, string value, int index)
        {
            Location = 0;
            Key = key;
            Value = value;
            this.Index = index;
        }
        /// <summary>
        /// Chains to the three-argument constructor first, then adds KeyValue.
        /// </summary>
        public AttributeNode(string key, string keyValue,string value, int index) : this(key,value,index)
        {
            this.KeyValue = keyValue;
        }

        /// <summary>
        /// A positive size is required. With no usable name it falls back to the system font, so an
        /// empty FontName with FontSize 12 gives the system font at 12, while any size of 0 or less
        /// gives null. Bold plus italic is checked first, then bold, italic and thin in that order,
        /// so IsThin only counts when neither bold nor italic is set.
        /// </summary>
        public NSFont Font
        {
            get
            {
                var fontName = FontName;
                var fontSize = FontSize;
                if (!fontName.IsNotEmpty() || fontSize <= 0)
                {
                    if (fontSize > 0)
                    {
                        fontName = ThemeFont.SystemFontName;
                    }
                    else
                    {
                        return null;
                    }
                }
                if (IsBold && IsItalic)
                {
                    return ThemeFont.ItalicBoldFontOfSize(fontName, (nfloat)fontSize);
                }
                else if (IsBold)
                {
                    return ThemeFont.BoldFontOfSize(fontName, (nfloat)fontSize);
                }
                else if (IsItalic)
                {
                    return ThemeFont.ItalicFontOfSize(fontName, (nfloat)fontSize);
                }
                else if (IsThin)
                {
                    return ThemeFont.ThinFontOfSize(fontName, (nfloat)fontSize);
                }
                else
                {
                    return ThemeFont.FontOfSize(fontName, (nfloat)fontSize);
                }
            }
        }

        /// <summary>
        /// Key "bold" with Index 3 gives "title_bold_3".
        /// </summary>
        public string IndexKey => $"title_{Key}_{Index}";
        public bool IsImage => Key.Compare("image");
    }
}
