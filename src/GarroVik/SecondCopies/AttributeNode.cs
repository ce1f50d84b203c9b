/*
 * Describes one styled span of text for AppKit rendering. It holds a style key such as bold, link
 * or color together with its value, position numbers, font settings, and an optional color or text
 * attachment.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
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
        public const string Cursor_Key = "cursor";
        public string Key { get; set; }
        public string Value { get; set; }

        public int Location { get; set; }
        public int Index { get; set; }
        public string KeyValue { get; set; }
        public float FontSize { get; set; }
        public string FontName { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }

        public NSColor TextColor { get; set; }
        public NSTextAttachment AttachmentCell { get; set; }

        /// <summary>
        /// Plain-text node: Key is empty and Index stays 0.
        /// </summary>
        public AttributeNode(string value)
        {
            Location = 0;
            Key = "";
            Value = value;
        }

        public AttributeNode(string key, string value, int index)
        {
            Location = 0;
            Key = key;
            Value = value;
            Index = index;
        }

        /// <summary>
        /// Chains to the three-argument constructor, then adds KeyValue.
        /// </summary>
        public AttributeNode(string key, string keyValue, string value, int index) : this(key, value, index)
        {
            KeyValue = keyValue;
        }

        /// <summary>
        /// Joins Key and Index with a hyphen; for example, Key "link" with Index 3 gives "link-3".
        /// </summary>
        public string IndexKey
        {
            get
            {
                return string.Format("{0}-{1}", Key, Index);
            }
        }

        /// <summary>
        /// Tests Key against "icon", not against Image_Cell_Key.
        /// </summary>
        public bool IsImage
        {
            get
            {
                return Key.Compare("icon");
            }
        }
    }
}
