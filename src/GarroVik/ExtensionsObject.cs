/*
 * Extension helpers for a macOS remote-support client, grouped into five areas: account warning
 * checks, rectangle and size orientation helpers, string and JSON helpers, a small tag markup that
 * becomes attributed text, and the group and device tree behind an outline view. Markup text goes
 * through ToAttributeItems into nodes, then ToValue gives the plain string, and CreateAttributes
 * applies fonts, links, cursors and image attachments at each node's Location. The NSTextView path
 * stores its nodes on a TBTextViewDelegate so that ClearAttributes can undo them later without
 * being passed the list. The tree is built in order: LoadUserGrounps adds nested groups under a
 * root, and then LoadUserDevices hangs devices under groups it finds already in that tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    /// <summary>
    /// Stateless: every member is a static extension or helper, and the only state they share is
    /// what they read and write on the objects passed in.
    /// </summary>
    public static class ExtensionsObject
    {
        /// <summary>
        /// True when a remote-support user should see a warning: either expiry login status, a
        /// non-None plan with 1 to 7 days left (0 or negative days do not count here), an overdue
        /// trial or paid account, or more counselors in use than the limit allows.
        /// </summary>
        public static bool AllowShowWarningView(this AirRSUser user)
        {
            return user.LoginStatus == LoginStatus.ExpireLongTime ||
               user.LoginStatus == LoginStatus.ExpireShortTime ||
               (user.RSType != RSTypeEnum.None && user.Expire_Days <= 7 && user.Expire_Days > 0) ||
               user.IsTrialUserOverdue || user.IsPayUserOverdue ||
                user.CounselorLimit < user.CounselorUsingCount;
        }

        /// <summary>
        /// A signed-in remote-support account: present and with a Success login status.
        /// </summary>
        public static bool IsValid(this AirRSUser user)
        {
            return user != null && user.LoginStatus == UserLoginStatusEnum.Success;
        }

        /// <summary>
        /// Same idea for the non-remote-support user: either expiry status, the two D2d expiry
        /// statuses, or 1 to 7 days left; unlike the AirRSUser overload, the days check does not
        /// depend on a plan type.
        /// </summary>
        public static bool AllowShowWarningView(this AirUser user)
        {
            return user.LoginStatus == LoginStatus.ExpireShortTime ||
               user.LoginStatus == LoginStatus.D2d_Expire ||
               user.LoginStatus == LoginStatus.D2d_ExpireActivelyUnbound ||
                user.LoginStatus == LoginStatus.ExpireLongTime ||
                (user.Expire_Days <= 7 && user.Expire_Days > 0);
        }

        /// <summary>
        /// A square rect (equal width and height) reports Vertical, because only a strictly wider
        /// rect is Horizontal.
        /// </summary>
        public static CGRectDirectionEnum Direction(this CGRect rect)
        {
            if (rect.Width > rect.Height)
            {
                return CGRectDirectionEnum.Horizontal;
            }

            return CGRectDirectionEnum.Vertical;
        }

        /// <summary>
        /// Same rule as the CGRect overload, applied to a size: 100x100 gives Vertical, 101x100
        /// gives Horizontal.
        /// </summary>
        public static CGRectDirectionEnum Direction(this CGSize rect)
        {
            if (rect.Width > rect.Height)
            {
                return CGRectDirectionEnum.Horizontal;
            }

            return CGRectDirectionEnum.Vertical;
        }

        /// <summary>
        /// Loose string equality: both sides are trimmed and compared case-insensitively; if either
        /// side is null the result is false, even when both are null. The tree and markup code
        /// below uses this everywhere for ids and keys.
        /// </summary>
        public static bool Compare(this string s1, string s2, string replaceText = "")
        {
            bool result = false;
            if (s1 != null && s2 != null)
            {
                if (replaceText.IsEmpty())
                {
                    result = string.Compare(s1.Trim(), s2.Trim(), true) == 0;
                }
                else
                {
                    // With replaceText set, each occurrence is removed from both trimmed strings
                    // before comparing, e.g. " Ab-C" and "abc" with "-" compare equal.
                    result = string.Compare(s1.Trim().Replace(replaceText, ""), s2.Trim().Replace(replaceText, ""), true) == 0;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a query string as name=value pairs joined by "&amp;"; only the values are
        /// encoded, names are used as they stand, and the pairs keep the object's property order.
        /// </summary>
        public static string ToUrlParameters(this JObject jObject)
        {
            List<string> list = new List<string>();
            foreach (var pair in jObject.Properties())
            {
                // JToken.ToString gives the raw text for string values; numbers and booleans come
                // out in their JSON text form.
                var value = WebHelper.Shares.UrlEncode(pair.Value.ToString());
                list.Add($"{pair.Name}={value}");
            }

            return string.Join("&", list);
        }

        /// <summary>
        /// Only JsonReaderException counts as "not JSON"; any other exception from the deserializer
        /// is not caught here and reaches the caller.
        /// </summary>
        public static bool IsJson(this string value)
        {
            try
            {
                JsonConvert.DeserializeObject(value);
                return true;
            }
            catch (JsonReaderException) { }
            return false;
        }

        /// <summary>
        /// A text that is not a JSON object (or null) gives null.
        /// </summary>
        public static JObject ToJObject(this string value)
        {
            try
            {
                // Any exception during parsing, including text that is valid JSON but not an
                // object, such as an array, ends in the null below.
                return JObject.Parse(value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Splits marked-up text into nodes: plain runs (empty Key) and tagged spans
        /// "&lt;key&gt;text&lt;/key&gt;" or "&lt;key=value flags&gt;text&lt;/key&gt;", where the
        /// flags bold, italic, thin and cursor set the node's flags. Location is the span's start in
        /// the plain text; an image_cell span (its text is the image index) counts as the one
        /// character its attachment takes. A "&lt;" that opens no closed span stays plain text.
        /// </summary>
        public static List<AttributeNode> ToAttributeItems(this string value)
        {
            var nodes = new List<AttributeNode>();
            if (string.IsNullOrEmpty(value))
            {
                return nodes;
            }

            // Groups: 1 is the tag key (a letter or underscore, then word characters or hyphens),
            // 2 is an optional "=value" up to whitespace or ">", 3 is the rest of the opening tag
            // (the flags), and 4 is the inner text. The closing tag must repeat the same key (\1),
            // and IgnoreCase lets </B> close <b>. Singleline lets a span cross newlines. The lazy
            // (.*?) stops at the first matching close, so a tag nested inside a different tag
            // stays as literal text in the outer node's value.
            var regex = new System.Text.RegularExpressions.Regex(@"<([A-Za-z_][\w\-]*)(?:=([^\s>]*))?([^>]*)>(.*?)</\1\s*>",
                System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // location is the offset in the final displayed text, while start is the offset in the
            // raw markup; they differ because tag characters are dropped and an image_cell counts
            // as 1.
            int location = 0;
            int start = 0;
            foreach (System.Text.RegularExpressions.Match match in regex.Matches(value))
            {
                // Text between the previous match and this one becomes a plain node with an empty
                // Key, e.g. "Hi " in "Hi <bold>you</bold>!" gets Location 0.
                if (match.Index > start)
                {
                    var text = value.Substring(start, match.Index - start);
                    nodes.Add(new AttributeNode(text) { Location = location, Index = nodes.Count });
                    location += text.Length;
                }

                // Index is set to the node's position in the list for both plain and tagged nodes,
                // so Index always equals the list position.
                var node = new AttributeNode(match.Groups[1].Value, match.Groups[2].Value, match.Groups[4].Value, nodes.Count)
                {
                    Location = location
                };
                // Flags are split on spaces and tabs; each one is matched with Compare (trimmed,
                // case-insensitive), and unknown words are ignored.
                foreach (var flag in match.Groups[3].Value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (flag.Compare(AttributeNode.Bold_Key)) { node.IsBold = true; }
                    else if (flag.Compare(AttributeNode.Italic_Key)) { node.IsItalic = true; }
                    else if (flag.Compare("thin")) { node.IsThin = true; }
                    else if (flag.Compare(AttributeNode.Cursor_Key)) { node.Cursor = true; }
                }
                nodes.Add(node);
                // Continuing the example, "you" starts at 3 and moves location to 6, where "!" is
                // placed. For "a<image_cell>0</image_cell>b", the image sits at 1 and "b" at 2,
                // because the image takes exactly one character once its attachment is inserted.
                location += node.Key.Compare(AttributeNode.Image_Cell_Key) ? 1 : node.Value.Length;
                start = match.Index + match.Length;
            }

            // Whatever follows the last match becomes a trailing plain node; text with no matches
            // at all yields a single plain node at Location 0.
            if (start < value.Length)
            {
                nodes.Add(new AttributeNode(value.Substring(start)) { Location = location, Index = nodes.Count });
            }

            return nodes;
        }

        /// <summary>
        /// The plain text of the nodes: every span's text except image_cell spans, whose
        /// attachment is inserted later.
        /// </summary>
        public static string ToValue(this List<AttributeNode> nodes)
        {
            var text = new System.Text.StringBuilder();
            foreach (var node in nodes)
            {
                // Leaving out the index text of an image_cell makes the string one character
                // shorter per image than the node locations assume; CreateAttributes adds that
                // character back by inserting the attachment at the node's Location.
                if (!node.Key.Compare(AttributeNode.Image_Cell_Key))
                {
                    text.Append(node.Value);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Removes every occurrence of key, not only the first.
        /// </summary>
        public static string Remove(this string value, string key)
        {
            return value.Replace(key, "");
        }

        /// <summary>
        /// Offsets every component by the given deltas, e.g. (10,10,100,50) with (-2,-2,4,4)
        /// becomes (8,8,104,54), and then passes the result through ToInt.
        /// </summary>
        public static CGRect Adjust(this CGRect rect, nfloat x, nfloat y, nfloat width, nfloat height)
        {
            return new CGRect(rect.X + x, rect.Y + y, rect.Width + width, rect.Height + height).ToInt();
        }

        /// <summary>
        /// Strictly taller only: a square rect is neither vertical nor horizontal here, although
        /// Direction reports a square as Vertical.
        /// </summary>
        public static bool IsVertical(this CGRect rect)
        {
            return rect.Height > rect.Width;
        }

        /// <summary>
        /// Swaps width and height and keeps the origin, e.g. (0,0,1920,1080) becomes
        /// (0,0,1080,1920); rects that are already tall or square come back unchanged.
        /// </summary>
        public static CGRect ToVertical(this CGRect rect)
        {
            if (rect.Width > rect.Height)
            {
                return new CGRect(rect.X, rect.Y, rect.Height, rect.Width);
            }
            return rect;
        }

        public static bool IsHorizontal(this CGRect rect)
        {
            return rect.Width > rect.Height;
        }

        /// <summary>
        /// Mirror of ToVertical: only a strictly taller rect is swapped.
        /// </summary>
        public static CGRect ToHorizontal(this CGRect rect)
        {
            if (rect.Height > rect.Width)
            {
                return new CGRect(rect.X, rect.Y, rect.Height, rect.Width);
            }
            return rect;
        }

        /// <summary>
        /// Drops paths whose file name begins with "." or "$"; only the file name is tested, so a
        /// path inside a dot-folder is kept.
        /// </summary>
        public static string[] Filter(this string[] values)
        {
            var result = values.Where(aa => !Path.GetFileName(aa).StartsWith(".", StringComparison.OrdinalIgnoreCase) && !Path.GetFileName(aa).StartsWith("$", StringComparison.OrdinalIgnoreCase));
            return result.ToArray();
        }

        /// <summary>
        /// The two screen-capture states that mean the device screen is off or not ready yet.
        /// </summary>
        public static bool ScreenIsntReady(this AirMirrorError error)
        {
            return error == AirMirrorError.ScreenCap_ScreenOff || error == AirMirrorError.ScreenCap_NotReady;
        }

        /// <summary>
        /// Covers the same two states as ScreenIsntReady, plus Unknow and ScreenCap_NoScreenFailed.
        /// </summary>
        public static bool CanbeIgnored(this AirMirrorError error)
        {
            return error == AirMirrorError.Unknow
                || error == AirMirrorError.ScreenCap_ScreenOff
                || error == AirMirrorError.ScreenCap_NotReady
                || error == AirMirrorError.ScreenCap_NoScreenFailed;
        }

        /// <summary>
        /// Returns null when the image cannot be loaded as a valid image. The cell keeps both a
        /// normal image and, when given, a hover image; topAdjust is passed to the cell as a point
        /// offset.
        /// </summary>
        public static NSTextAttachment ToImageAttachment(this string imageFile, string hoverImageFile, float topAdjust)
        {
            var image = new NSImage(ResourcesHelper.GetImageFile(imageFile));
            if (image != null && image.IsValid)
            {
                var cell = new NSTextAttachmentCellEx(new CGPoint(0, topAdjust))
                {
                    Image = image,
                };
                if (hoverImageFile.IsNotEmpty())
                {
                    cell.HoverImage = hoverImageFile.LocalImage();
                }

                cell.NormalImage = image;
                // Called with the image's own size as bounds; its return value is not used here.
                cell.CellSizeForBounds(new CGRect(CGPoint.Empty, image.Size));
                return new NSTextAttachment
                {
                    AttachmentCell = cell,
                };
            }
            return null;
        }

        /// <summary>
        /// Replaces the view's text with the markup's plain text and styles it by node. Fonts fall
        /// back from a node's own FontName and FontSize, to fontName and fontSize, to the view's
        /// font; an empty fontName or a fontSize of 0 or less means "use the view's font". Returns
        /// the nodes and also stores them on a TBTextViewDelegate if the view has one.
        /// </summary>
        public static List<AttributeNode> CreateAttributes(this NSTextView textView, string value, string[] imagePaths = null, string fontName = "", float fontSize = 0, float imageAttachmentAdjust = 0)
        {
            var nodes = value.ToAttributeItems();
            var font = textView.Font;
            string familyName = fontName.IsEmpty() ? font.FamilyName : fontName;
            nfloat pointSize = fontSize <= 0 ? font.PointSize : (nfloat)fontSize;
            var ts = textView.TextStorage;
            var fullRange = new NSRange(0, textView.Value.Length);
            // Strips the link, font, cursor, underline and color attributes that an earlier call
            // may have left on the current text before that text is replaced.
            if (textView.Value.Length > 0)
            {
                ts.RemoveAttribute(NSStringAttributeKey.Link, fullRange);
                ts.RemoveAttribute(NSStringAttributeKey.Font, fullRange);
                ts.RemoveAttribute(NSStringAttributeKey.Cursor, fullRange);
                ts.RemoveAttribute(NSStringAttributeKey.UnderlineStyle, fullRange);
                ts.RemoveAttribute(NSStringAttributeKey.ForegroundColor, fullRange);
            }

            textView.Value = nodes.ToValue();
            fullRange = new NSRange(0, textView.Value.Length);
            // The arrow cursor goes over all the text first; cursor and flag ranges handled later
            // override it only on their spans.
            ts.AddAttribute(NSStringAttributeKey.Cursor, NSCursor.ArrowCursor, fullRange);

            foreach (var node in nodes)
            {
                // Plain nodes keep the view's default styling; only tagged spans are processed.
                if (node.Key.IsEmpty())
                {
                    continue;
                }
                var tmpFontName = node.FontName.IsNotEmpty() ? node.FontName : familyName;
                var tmpFontSize = node.FontSize > 0 ? (nfloat)node.FontSize : pointSize;

                // Nodes are handled in list order, so by the time a node is styled, every earlier
                // image has already been inserted, and its Location already counts those images as
                // one character each.
                var textRange = new NSRange(node.Location, node.Value.Length);
                if (node.Key.Compare("bold"))
                {
                    ts.AddAttribute(NSStringAttributeKey.Font, ThemeFont.BoldFontOfSize(tmpFontName, tmpFontSize), textRange);
                }
                else if (node.Key.Compare("italic"))
                {
                    ts.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicFontOfSize(tmpFontName, tmpFontSize), textRange);
                }
                else if (node.Key.Compare("italicbold") || node.Key.Compare("bolditalic"))
                {
                    ts.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicBoldFontOfSize(tmpFontName, tmpFontSize), textRange);
                }
                else if (node.Key.Compare("image_cell") && imagePaths != null)
                {
                    int v = node.Value.ToInt32();
                    if (v < imagePaths.Length)
                    {
                        // An entry is "normal|hover"; with no "|", the first and last parts are
                        // the same file, so the hover image equals the normal one.
                        var tmps = imagePaths[v].Split("|");
                        // An explicit adjust of 0 means "use the view font's descender" as the
                        // attachment's vertical offset.
                        var aj = imageAttachmentAdjust == 0 ? (float)textView.Font.Descender : imageAttachmentAdjust;
                        NSTextAttachment attachment = ToImageAttachment(tmps[0], tmps[tmps.Length - 1], aj);
                        if (attachment != null)
                        {
                            var imageString = NSAttributedString.FromAttachment(attachment);
                            // Inserting one character at the node's Location restores the
                            // character ToValue left out, so later nodes line up, e.g. "a[img]b"
                            // with "b" at 2.
                            ts.Insert(imageString, node.Location);
                            node.AttachmentCell = attachment;
                        }
                    }
                }
                else if (node.Key.Compare("cursor"))
                {
                    // Cursor spans are colored (the node's color, or the theme link color) and
                    // show a pointing hand, but get no link attribute.
                    ts.AddAttribute(NSStringAttributeKey.ForegroundColor, node.TextColor ?? ThemeColor.LinkUrlColor, textRange);
                    ts.AddAttribute(NSStringAttributeKey.Cursor, NSCursor.PointingHandCursor, textRange);
                }
                else
                {
                    // Every other key lands here, including link, underline and any custom tag:
                    // the span's own text becomes the link value, and the span is underlined and
                    // optionally colored.
                    ts.AddAttribute(NSStringAttributeKey.Link, new NSString(node.Value), textRange);
                    if (node.TextColor != null)
                    {
                        ts.AddAttribute(NSStringAttributeKey.ForegroundColor, node.TextColor, textRange);
                    }
                    ts.AddAttribute(NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt16(1), textRange);
                }
                // Flag fonts are applied after the key's font, so they win: <link bold>x</link> is
                // both a link and bold, and <italic bold>x</italic> ends up bold italic. Thin uses
                // the system thin font and ignores the family name.
                if (node.IsBold && node.IsItalic)
                {
                    ts.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicBoldFontOfSize(tmpFontName, tmpFontSize), textRange);
                }
                else if (node.IsBold)
                {
                    ts.AddAttribute(NSStringAttributeKey.Font, ThemeFont.BoldFontOfSize(tmpFontName, tmpFontSize), textRange);
                }
                else if (node.IsItalic)
                {
                    ts.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicFontOfSize(tmpFontName, tmpFontSize), textRange);
                }
                else if (node.IsThin)
                {
                    ts.AddAttribute(NSStringAttributeKey.Font, ThemeFont.SystemFontOfSizeThin(tmpFontSize), textRange);
                }
            }

            // Saved here so that ClearAttributes(null) can later find the nodes to clear.
            if (textView.Delegate is TBTextViewDelegate tmp)
            {
                tmp.AttributeNodes = nodes;
            }

            return nodes;
        }

        /// <summary>
        /// Unlike the text-view version, this one builds a fresh attributed string and assigns it
        /// at the end. It sets a base font (textFont, or the family and size) and an optional base
        /// color over the whole text, handles link and underline as separate keys, gives other
        /// unknown keys no key-based styling, and does not store the nodes on any delegate.
        /// </summary>
        public static List<AttributeNode> CreateAttributes(this NSTextField textField, string value, string[] imagePaths = null, string fontName = "", float fontSize = 0, float imageAttachmentAdjust = 0,
            NSColor textColor = null, NSFont textFont = null, NSLineBreakMode lineBreakMode = NSLineBreakMode.ByWordWrapping, float lineSpacing = 6, NSTextAlignment textAlignment = NSTextAlignment.Left, float headIndent = 0)
        {
            var nodes = value.ToAttributeItems();
            var font = textField.Font;
            string familyName = fontName.IsEmpty() ? font.FamilyName : fontName;
            nfloat pointSize = fontSize <= 0 ? font.PointSize : (nfloat)fontSize;

            textField.StringValue = nodes.ToValue();
            // Copies the attributed value the field produced for the new plain string; all styling
            // below goes into this copy.
            var attributedText = new NSMutableAttributedString(textField.AttributedStringValue);
            var fullRange = new NSRange(0, attributedText.Length);
            if (textFont != null)
            {
                attributedText.AddAttribute(NSStringAttributeKey.Font, textFont, fullRange);
            }
            else
            {
                attributedText.AddAttribute(NSStringAttributeKey.Font, ThemeFont.FontOfSize(familyName, pointSize), fullRange);
            }

            if (textColor != null)
            {
                attributedText.AddAttribute(NSStringAttributeKey.ForegroundColor, textColor, fullRange);
            }

            foreach (var node in nodes)
            {
                if (node.Key.IsEmpty())
                {
                    continue;
                }
                var tmpFontName = node.FontName.IsNotEmpty() ? node.FontName : familyName;
                var tmpFontSize = node.FontSize > 0 ? (nfloat)node.FontSize : pointSize;

                var textRange = new NSRange(node.Location, node.Value.Length);
                if (node.Key.Compare("bold"))
                {
                    attributedText.AddAttribute(NSStringAttributeKey.Font, ThemeFont.BoldFontOfSize(tmpFontName, tmpFontSize), textRange);
                }
                else if (node.Key.Compare("italic"))
                {
                    attributedText.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicFontOfSize(tmpFontName, tmpFontSize), textRange);
                }
                else if (node.Key.Compare("italicbold") || node.Key.Compare("bolditalic"))
                {
                    attributedText.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicBoldFontOfSize(tmpFontName, tmpFontSize), textRange);
                }
                else if (node.Key.Compare("image_cell") && imagePaths != null)
                {
                    int v = node.Value.ToInt32();
                    if (v < imagePaths.Length)
                    {
                        var tmps = imagePaths[v].Split("|");
                        // Falls back to the field's own font descender, not to textFont, when no
                        // adjust is given.
                        var aj = imageAttachmentAdjust == 0 ? (float)textField.Font.Descender : imageAttachmentAdjust;
                        NSTextAttachment attachment = ToImageAttachment(tmps[0], tmps[tmps.Length - 1], aj);
                        if (attachment != null)
                        {
                            var imageString = NSAttributedString.FromAttachment(attachment);
                            attributedText.Insert(imageString, node.Location);
                            node.AttachmentCell = attachment;
                        }
                    }
                }
                else if (node.Key.Compare("cursor"))
                {
                    attributedText.AddAttribute(NSStringAttributeKey.ForegroundColor, node.TextColor ?? ThemeColor.LinkUrlColor, textRange);
                    attributedText.AddAttribute(NSStringAttributeKey.Cursor, NSCursor.PointingHandCursor, textRange);
                }
                else if (node.Key.Compare("link") || node.Key.Compare("underline"))
                {
                    if (node.Key.Compare("link"))
                    {
                        // A link key gets an empty link value, not the span's text as in the
                        // text-view version; underline gets the single underline style instead.
                        attributedText.AddAttribute(NSStringAttributeKey.Link, new NSString(""), textRange);
                    }
                    else
                    {
                        attributedText.AddAttribute(NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt16(1), textRange);
                    }

                    // A link or underline span takes the node's color first, then the call's
                    // textColor.
                    if (node.TextColor != null)
                    {
                        attributedText.AddAttribute(NSStringAttributeKey.ForegroundColor, node.TextColor, textRange);
                    }
                    else if (textColor != null)
                    {
                        attributedText.AddAttribute(NSStringAttributeKey.ForegroundColor, textColor, textRange);
                    }
                }
                if (node.IsBold && node.IsItalic)
                {
                    attributedText.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicBoldFontOfSize(tmpFontName, tmpFontSize), textRange);
                }
                else if (node.IsBold)
                {
                    attributedText.AddAttribute(NSStringAttributeKey.Font, ThemeFont.BoldFontOfSize(tmpFontName, tmpFontSize), textRange);
                }
                else if (node.IsItalic)
                {
                    attributedText.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicFontOfSize(tmpFontName, tmpFontSize), textRange);
                }
                else if (node.IsThin)
                {
                    attributedText.AddAttribute(NSStringAttributeKey.Font, ThemeFont.SystemFontOfSizeThin(tmpFontSize), textRange);
                }

                // The cursor flag works for any key here, so <link cursor>x</link> shows a
                // pointing hand.
                if (node.Cursor)
                {
                    attributedText.AddAttribute(NSStringAttributeKey.Cursor, NSCursor.PointingHandCursor, textRange);
                }
            }

            // The paragraph style is applied last, over the full length after the image
            // insertions, so attachments share the same line spacing, alignment and indent.
            NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle
            {
                LineBreakMode = lineBreakMode,
                LineSpacing = (nfloat)lineSpacing,
                Alignment = textAlignment,
                HeadIndent = (nfloat)headIndent
            };

            attributedText.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, new NSRange(0, attributedText.Length));

            textField.AttributedStringValue = attributedText;

            return nodes;
        }

        /// <summary>
        /// Removes the attributes that CreateAttributes added for each node and then empties the
        /// view's text. A null list falls back to the nodes stored on the view's
        /// TBTextViewDelegate; if there are none, the method returns without touching the view.
        /// </summary>
        public static void ClearAttributes(this NSTextView textView, List<AttributeNode> nodes)
        {
            if (nodes == null)
            {
                if (textView.Delegate is TBTextViewDelegate tmp)
                {
                    nodes = tmp.AttributeNodes;
                }
            }

            if (nodes == null)
            {
                return;
            }

            foreach (var node in nodes)
            {
                if (node.Key.Compare("bold") || node.Key.Compare("italic") || node.Key.Compare("italicbold") || node.Key.Compare("bolditalic"))
                {
                    textView.TextStorage.RemoveAttribute(NSStringAttributeKey.Font, new NSRange(node.Location, node.Value.Length));
                }
                else if (node.Key.Compare("image_cell"))
                {
                    // An image occupies exactly one character at its Location, so only that
                    // character's attachment is removed.
                    textView.TextStorage.RemoveAttribute(NSStringAttributeKey.Attachment, new NSRange(node.Location, 1));
                }
                else
                {
                    // Every key other than the font and image keys is treated as a link or cursor
                    // span here.
                    textView.TextStorage.RemoveAttribute(NSStringAttributeKey.Link, new NSRange(node.Location, node.Value.Length));
                    textView.TextStorage.RemoveAttribute(NSStringAttributeKey.Cursor, new NSRange(node.Location, node.Value.Length));
                }
            }
            textView.Value = "";
        }

        /// <summary>
        /// With removeOldItem, any existing child whose Id matches the new item's (via Compare) is
        /// removed first, so adding again replaces it instead of duplicating it. Parent is always
        /// re-pointed to the new parent.
        /// </summary>
        public static void AddChild(this BusinessItem parent, BusinessItem item, bool removeOldItem = false)
        {
            if (removeOldItem)
            {
                parent.Children.RemoveAll(aa => aa.Id.Compare(item.Id));
            }

            parent.Children.Add(item);
            item.Parent = parent;

            if (item.ItemType == BusinessItemTypeEnum.Device)
            {
                if (item.Device != null)
                {
                    // A device item takes the parent's Name, or the parent's GroupName if Name is
                    // null, as its device's group name; an empty result leaves the device's group
                    // name as it was.
                    string groupName = parent.Name ?? parent.GroupName;
                    if (groupName.IsNotEmpty())
                    {
                        item.Device.GroupName = groupName;
                    }
                }
            }
        }

        /// <summary>
        /// 设置组的勾选状态
        /// </summary>
        public static void SetCheckState(this BusinessItem item, bool state, bool onlyBack = false)
        {
            // Nothing propagates downward from here. Checking a device never touches its parents,
            // but unchecking it unchecks each ancestor in turn, because the parent call passes
            // onlyBack = true and groups keep climbing. Example: unchecking a device in group A
            // under group B unchecks A and then B.
            item.IsChecked = state;
            if (item.ItemType == BusinessItemTypeEnum.Groups)
            {
                if (onlyBack)
                {
                    item.Parent?.SetCheckState(state, onlyBack);
                }
            }
            else if (item.ItemType == BusinessItemTypeEnum.Device)
            {
                if (!state)
                {
                    item.Parent?.SetCheckState(state, true);
                }
            }
        }

        /// <summary>
        /// Clears IsChecked on this item and on every item in its subtree, depth-first.
        /// </summary>
        public static void ResetCheckState(this BusinessItem item)
        {
            item.IsChecked = false;
            if (item.Children != null && item.Children.Count > 0)
            {
                foreach (var aa in item.Children)
                {
                    aa.ResetCheckState();
                }
            }
        }

        /// <summary>
        /// Shallow copy for building a new tree node: Children and Parent are not copied, while
        /// Device and ViewController are the same references as in the source item.
        /// </summary>
        public static BusinessItem Clone(this BusinessItem item)
        {
            return new BusinessItem
            {
                Id = item.Id,
                Name = item.Name,
                ParentId = item.ParentId,
                GroupName = item.GroupName,
                Image = item.Image,
                IsDefault = item.IsDefault,
                IsChecked = item.IsChecked,
                ItemType = item.ItemType,
                Level = item.Level,
                IsExpand = item.IsExpand,

                Device = item.Device,
                Index = item.Index,
                ViewController = item.ViewController,
                DeployCode = item.DeployCode,
                UnattendedDeployCode = item.UnattendedDeployCode
            };
        }

        /// <summary>
        /// Adds the top-level groups under rootNode and then, through loadChildGroups, their
        /// descendants. A null group list only logs a warning.
        /// </summary>
        public static void LoadUserGrounps(this BusinessItem rootNode, List<BusinessItem> groups, BusinessOutlineViewDataSource dataSource, bool isFreeUser = false)
        {
            if (groups == null)
            {
                Log.Warning("LoadUserGrounps groups is null");
                return;
            }
            List<BusinessItem> mainNodes;

            if (!isFreeUser)
            {
                // For paying users the top level is every group whose ParentId is exactly "0";
                // this is an ordinal match, unlike the Compare used for child lookups.
                mainNodes = groups.FindAll(a => a.ParentId == "0");
            }
            else
            {
                mainNodes = groups.FindAll(aa => aa.IsDefault);
            }

            int count = 0;
            foreach (var item in mainNodes)
            {
                // Cloning the node already in the data source keeps view state such as IsExpand
                // and IsChecked across reloads; the fields from the fresh group data are written
                // over it below.
                var gpItem = dataSource.FindItemByIdentifier(item.Id)?.Clone() ?? item.Clone();
                if (gpItem.IsDefault)
                {
                    gpItem.Name = "default_group".LocalBString();
                }
                else
                {
                    gpItem.Name = item.Name;
                }
                // Index is the group's position among its siblings, starting at 0 in the order of
                // the groups list.
                gpItem.Index = count;
                gpItem.DeployCode = item.DeployCode;
                gpItem.UnattendedDeployCode = item.UnattendedDeployCode;
                gpItem.GroupName = item.GroupName;
                gpItem.Level = 1;
                rootNode.AddChild(gpItem);
                loadChildGroups(gpItem, groups, dataSource);
                count++;
            }
        }

        /// <summary>
        /// Depth-first: each group whose ParentId matches parentNode.Id (via Compare) is added,
        /// then its own children are loaded before the next sibling. Level is the parent's Level
        /// plus 1, so top-level groups at 1 give their children 2.
        /// </summary>
        static void loadChildGroups(BusinessItem parentNode, List<BusinessItem> grounps, BusinessOutlineViewDataSource dataSource)
        {
            var cgs = grounps.FindAll(aa => aa.ParentId.Compare(parentNode.Id));
            int count = 0;
            foreach (var cg in cgs)
            {
                var gpItem = dataSource.FindItemByIdentifier(cg.Id)?.Clone() ?? cg.Clone();
                gpItem.Index = count;
                gpItem.GroupName = cg.GroupName;
                gpItem.Name = cg.Name;
                gpItem.DeployCode = cg.DeployCode;
                gpItem.UnattendedDeployCode = cg.UnattendedDeployCode;
                gpItem.Level = parentNode.Level + 1;

                parentNode.AddChild(gpItem);
                loadChildGroups(gpItem, grounps, dataSource);
                count++;
            }
        }

        /// <summary>
        /// Devices are attached only to groups that at least one device references and that
        /// FindChild can locate anywhere under rootnode, so LoadUserGrounps must have run first.
        /// </summary>
        public static void LoadUserDevices(this BusinessItem rootnode, BusinessOutlineViewDataSource dataSource, List<BusinessItem> usergroups, List<AirDevice> userDevices, bool isBiz)
        {
            if (usergroups == null)
            {
                Log.Warning("LoadUserDevices usergroups is null");
                return;
            }
            foreach (var gpItem in usergroups.FindAll(aa => userDevices.Any(bb => bb.GroupID.Compare(aa.Id))))
            {
                var bizGroup = rootnode.FindChild(gpItem.Id);
                if (bizGroup == null)
                {
                    continue;
                }
                List<AirDevice> userDeviceList;
                if (isBiz)
                {
                    // Business mode keeps alive Android devices; the other mode keeps alive
                    // devices that support normal or unattended remote support. Both modes sort by
                    // the device's Index.
                    userDeviceList = userDevices.Where(aa => aa.GroupID.Compare(gpItem.Id) && aa.DeviceType == AirDeviceType.Android && aa.IsAlive).
                    OrderBy(aa => aa.Index).ToList();
                }
                else
                {
                    userDeviceList = userDevices.Where(aa => aa.GroupID.Compare(gpItem.Id) &&
                        (aa.IsNormalRS || aa.IsUnattendedRS) && aa.IsAlive
                    ).OrderBy(aa => aa.Index).ToList();
                }

                foreach (var device in userDeviceList)
                {
                    // Reuses the device's existing BusinessItem when it has one, so repeated loads
                    // can move the same item object between groups.
                    var deviceItem = getBusinessItemForDevice(device);
                    deviceItem.Device.GroupName = bizGroup.GroupName;
                    deviceItem.Device.GroupFullName = bizGroup.GroupName;
                    bizGroup.AddChild(deviceItem);
                }
            }
        }

        /// <summary>
        /// Builds a new group node named with the localized default name, or GroupName, or Name, in
        /// that order. IsExpand is copied from the item the data source already holds for that
        /// group id, if it holds one.
        /// </summary>
        static BusinessItem getBusinessItemForGroup(BusinessOutlineViewDataSource dataSource, BusinessItem group, int index)
        {
            var name = group.IsDefault ? "default_group".LocalBString() : (group.GroupName ?? group.Name);
            var item = dataSource.FindItemByGroup(group.Id);
            return new BusinessItem
            {
                Id = group.Id,
                Name = name,
                ItemType = BusinessItemTypeEnum.Groups,
                GroupName = name,
                Index = index,
                IsExpand = item != null && item.IsExpand
            };
        }

        /// <summary>
        /// Lookup order: the data source's item for the device, then the device's own BusinessItem,
        /// and only if both are null a new Device item keyed by DeviceID.
        /// </summary>
        static BusinessItem getBusinessItemForDevice(BusinessOutlineViewDataSource dataSource, AirDevice device)
        {
            var businessItem = dataSource.FindItemByDevice(device) ?? device.BusinessItem;
            if (businessItem == null)
            {
                businessItem = new BusinessItem(device)
                {
                    Id = device.DeviceID,
                    Device = device,
                    ItemType = BusinessItemTypeEnum.Device
                };
            }
            else
            {
                businessItem.Device = device;
            }
            return businessItem;
        }

        static BusinessItem getBusinessItemForDevice(List<BusinessItem> items, AirDevice device)
        {
            // Same as the overload above, but it searches a list by Device equality instead of
            // asking the data source.
            var businessItem = items.Find(aa => aa.Device.Equals(device)) ?? device.BusinessItem;
            if (businessItem == null)
            {
                businessItem = new BusinessItem(device)
                {
                    Id = device.DeviceID,
                    Device = device,
                    ItemType = BusinessItemTypeEnum.Device
                };
            }
            else
            {
                businessItem.Device = device;
            }
            return businessItem;
        }

        /// <summary>
        /// Without a lookup source, only the device's own BusinessItem is reused.
        /// </summary>
        static BusinessItem getBusinessItemForDevice(AirDevice device)
        {
            var businessItem = device.BusinessItem;
            if (businessItem == null)
            {
                businessItem = new BusinessItem(device)
                {
                    Id = device.DeviceID,
                    Device = device,
                    ItemType = BusinessItemTypeEnum.Device
                };
            }
            else
            {
                businessItem.Device = device;
            }
            return businessItem;
        }

        /// <summary>
        /// Removes, at every depth, each group that ends up with no children; non-group children
        /// are never removed. Walking backwards keeps removals from shifting the indices still to
        /// be visited.
        /// </summary>
        public static void RemoveEmptyGrounp(this BusinessItem item)
        {
            try
            {
                for (int i = item.Children.Count - 1; i >= 0; i--)
                {
                    var node = item.Children[i];
                    if (node.ItemType == BusinessItemTypeEnum.Groups)
                    {
                        // Pruning the child first means a group that holds only empty groups
                        // becomes empty and is removed too, e.g. A containing only an empty B
                        // loses B, and then A itself is removed.
                        node.RemoveEmptyGrounp();
                        if (node.Children.Count == 0)
                        {
                            item.Children.Remove(node);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the pruning part way through and is only logged.
                Log.Warning(ex, "RemoveEmptyGrounp");
            }

        }

        /// <summary>
        /// 寻找下级节点中的对应id的节点
        /// </summary>
        public static BusinessItem FindChild(this BusinessItem item, string id)
        {
            BusinessItem rr = null;
            try
            {
                // Depth-first in child order: each child is tested before its own subtree, and the
                // first match found is returned. The item itself is never compared with id.
                foreach (var node in item.Children)
                {
                    if (node.Id.Compare(id))
                    {
                        rr = node;
                    }
                    else if (node.Children != null && node.Children.Count > 0)
                    {
                        rr = node.FindChild(id);
                    }

                    if (rr != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and not rethrown; the method then returns whatever was
                // found before it, which may be null.
                Log.Warning(ex, "FindChild");
            }

            return rr;
        }

        public static int ChildDevicesCount(this BusinessItem item)
        {
            // Counts direct device children and then adds the devices inside each child group, at
            // any depth; other item types are neither counted nor descended into.
            var result = item.Children.FindAll(aa => aa.ItemType == BusinessItemTypeEnum.Device).Count;
            foreach (var node in item.Children)
            {
                if (node.ItemType == BusinessItemTypeEnum.Groups)
                {
                    result += node.ChildDevicesCount();
                }
            }
            return result;
        }

        public static int ChildOnlineDevicesCount(this BusinessItem item)
        {
            // Same walk as ChildDevicesCount, counting only devices whose IsUIOnline is true.
            var result = item.Children.FindAll(aa => aa.ItemType == BusinessItemTypeEnum.Device && aa.Device.IsUIOnline()).Count;
            foreach (var node in item.Children)
            {
                if (node.ItemType == BusinessItemTypeEnum.Groups)
                {
                    result += node.ChildOnlineDevicesCount();
                }
            }
            return result;
        }

        /// <summary>
        /// Gives the alert the remote-support title when its message text is empty, and always
        /// replaces its icon.
        /// </summary>
        public static void ToRSStyle(this AirAlert alert)
        {
            if (alert.Alert.MessageText.IsEmpty())
            {
                alert.Alert.MessageText = ResourceStringKey.Remote_Support_Title;
            }

            alert.Icon = ResourcesHelper.RemoteSupportIcon.LocalImage();
        }

        public static void ToRSStyle(this AlertController alert, bool replaceIcon = true)
        {
            if (alert.Title.IsEmpty())
            {
                alert.Title = ResourceStringKey.Remote_Support_Title;
            }

            // With replaceIcon false, an existing icon is kept and the remote-support icon is only
            // filled in when the alert has no icon.
            if (replaceIcon || alert.Icon == null)
            {
                alert.Icon = ResourcesHelper.RemoteSupportIcon.LocalImage();
            }
        }

        /// <summary>
        /// Rotates only from landscape to portrait: 1920x1080 with true gives 1080x1920. With
        /// false, or with a rect that is already tall or square, the size comes back unchanged.
        /// </summary>
        public static CGSize TurnTo(this CGRect rect, bool isVeritical)
        {
            if (isVeritical && rect.Width > rect.Height)
            {
                return new CGSize(rect.Height, rect.Width);
            }
            return rect.Size;
        }

        /// <summary>
        /// Strictly taller only, so a square size is not vertical here.
        /// </summary>
        public static bool IsVeritical(this CGSize size)
        {
            return size.Height > size.Width;
        }
    }
}
