/*
 * Draws and measures single strings through attribute dictionaries built by CreateTextAttribute.
 * DrawText and MeasureText both fall back to a 13-point system font when no font is given, and
 * both dispose their NSString and dictionary once they are used.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik {
	public class GuiHelper {
		
		public static void DrawText(string strText, NSColor textColor, NSFont textFont, CGRect rectText, NSTextAlignment align = NSTextAlignment.Center, NSLineBreakMode mode = NSLineBreakMode.Clipping, bool isFontBold = false, bool isFontUnderLine = false, NSMutableParagraphStyle dictStyle = null) {
			// Null or empty text returns before any attributes are built.
			if (string.IsNullOrEmpty(strText)) {
				return;
			}
			if (textColor == null) {
				textColor = ThemeColor.Black;
			}
			if (textFont == null) {
				textFont = ThemeFont.SystemFontOfSize(13);
			}
			NSMutableDictionary dictAttribute = CreateTextAttribute(textFont, textColor, align, mode, isFontBold, isFontUnderLine, dictStyle);
			NSString strDraw = new NSString(strText);
			strDraw.DrawInRect(rectText.ToInt(), dictAttribute);

			dictAttribute.Dispose();
			strDraw.Dispose();
		}
		
		
		public static CGSize MeasureText(string strText, NSFont textFont) {
			CGSize textSize = CGSize.Empty;

			// Null text is measured as an empty string instead of returning early with
			// CGSize.Empty.
			if (strText is null) {
				strText = string.Empty;
			}
			if (textFont == null) {
				textFont = ThemeFont.SystemFontOfSize(13);
			}

			NSString strMeasure = new NSString(strText);
			// Measurement always uses left alignment, clipping and no bold or underline, so any of
			// those options passed to DrawText are not reflected in the measured size.
			NSMutableDictionary dictAttribute = CreateTextAttribute(textFont, ThemeColor.Black);
			textSize = strMeasure.StringSize(dictAttribute);
			
			dictAttribute.Dispose();
			strMeasure.Dispose();

			return textSize;
		}



		public static NSMutableDictionary CreateTextAttribute(NSFont font, NSColor color, NSTextAlignment align = NSTextAlignment.Left, NSLineBreakMode mode = NSLineBreakMode.Clipping, bool isFontBold= false, bool isFontUnderLine=false, NSMutableParagraphStyle dictStyle = null){
			// A paragraph style that is passed in is changed in place: its alignment and line
			// break mode are overwritten, and this also affects anything else holding that object.
			if (dictStyle == null) {
				dictStyle = new NSMutableParagraphStyle();
			}
			dictStyle.Alignment = align;
			dictStyle.LineBreakMode = mode; //换行模式
			if (font == null) {
				font = ThemeFont.SystemFontOfSize(13);
			}

			NSMutableDictionary dictAttribute = new NSMutableDictionary();
			dictAttribute.SetValueForKey(font, NSStringAttributeKey.Font);
			dictAttribute.SetValueForKey(color, NSStringAttributeKey.ForegroundColor);
			dictAttribute.SetValueForKey(dictStyle, NSStringAttributeKey.ParagraphStyle);
			// Bold is simulated with a stroke width of -1 (stroke and fill) rather than by switching
			// to a bold font face.
			if (isFontBold) {
				dictAttribute.SetValueForKey(new NSNumber(-1), NSStringAttributeKey.StrokeWidth);
			}
			if (isFontUnderLine) {
				// Underline style 1 is a single line.
				dictAttribute.SetValueForKey(new NSNumber(1), NSStringAttributeKey.UnderlineStyle);
			}

			return dictAttribute;
		}
	}
}
