// Stand-in for macOS (Foundation): XML property lists as macOS writes and reads them
// (dict/array/string/integer/real/true/false/date/data), NSPropertyListSerialization and
// NSJsonSerialization's writer.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Foundation
{
    public enum NSPropertyListFormat : ulong
    {
        OpenStep = 1,
        Xml = 100,
        Binary = 200,
    }

    internal static class PropertyList
    {
        const string Header = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
            + "<!DOCTYPE plist PUBLIC \"-//Apple//DTD PLIST 1.0//EN\" \"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">\n"
            + "<plist version=\"1.0\">\n";

        // ---- writing ----

        /// <summary>The XML property list of the object; null when it holds a value that is not a
        /// property-list type (or a dictionary key that is not a string).</summary>
        public static NSData ToXml(NSObject root)
        {
            var sb = new StringBuilder(Header);
            if (!Write(sb, root, 0)) return null;
            sb.Append("</plist>\n");
            return NSData.FromArray(new UTF8Encoding(false).GetBytes(sb.ToString()));
        }

        static bool Write(StringBuilder sb, NSObject o, int depth)
        {
            string ind = new string('\t', depth);
            switch (o)
            {
                case NSString s:
                    sb.Append(ind).Append("<string>").Append(Escape(s.ToString())).Append("</string>\n");
                    return true;
                case NSNumber n:
                    if (n.kind == NSNumber.Kind.Bool) sb.Append(ind).Append(n.BoolValue ? "<true/>\n" : "<false/>\n");
                    else if (n.kind == NSNumber.Kind.Real) sb.Append(ind).Append("<real>").Append(Real(n.DoubleValue)).Append("</real>\n");
                    else sb.Append(ind).Append("<integer>").Append(n.StringValue).Append("</integer>\n");
                    return true;
                case NSDate d:
                    sb.Append(ind).Append("<date>").Append(d.ToUtcDateTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)).Append("</date>\n");
                    return true;
                case NSData data:
                    sb.Append(ind).Append("<data>\n");
                    string b64 = Convert.ToBase64String(data.Bytes_);
                    for (int i = 0; i < b64.Length; i += 68)
                        sb.Append(ind).Append(b64, i, Math.Min(68, b64.Length - i)).Append('\n');
                    sb.Append(ind).Append("</data>\n");
                    return true;
                case NSArray a:
                    if (a.items.Count == 0) { sb.Append(ind).Append("<array/>\n"); return true; }
                    sb.Append(ind).Append("<array>\n");
                    foreach (var item in a.items) if (!Write(sb, item, depth + 1)) return false;
                    sb.Append(ind).Append("</array>\n");
                    return true;
                case NSDictionary dict:
                    if (dict.order.Count == 0) { sb.Append(ind).Append("<dict/>\n"); return true; }
                    sb.Append(ind).Append("<dict>\n");
                    // macOS writes the keys sorted.
                    foreach (var k in dict.order.OrderBy(k => k.ToString(), StringComparer.Ordinal))
                    {
                        if (!(k is NSString)) return false;
                        sb.Append(ind).Append("\t<key>").Append(Escape(k.ToString())).Append("</key>\n");
                        if (!Write(sb, dict.map[k], depth + 1)) return false;
                    }
                    sb.Append(ind).Append("</dict>\n");
                    return true;
                default:
                    return false;
            }
        }

        static string Escape(string s) => s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");

        static string Real(double d)
        {
            if (double.IsPositiveInfinity(d)) return "+infinity";
            if (double.IsNegativeInfinity(d)) return "-infinity";
            if (double.IsNaN(d)) return "nan";
            return d.ToString("R", CultureInfo.InvariantCulture);
        }

        // ---- reading ----

        /// <summary>The property list in the file (XML); null when missing or unreadable.</summary>
        public static NSObject ReadFile(string path, bool mutable)
        {
            try
            {
                if (path == null || !File.Exists(path)) return null;
                return Read(File.ReadAllBytes(path), mutable);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return null; }
        }

        public static NSObject Read(byte[] bytes, bool mutable)
        {
            try
            {
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, IgnoreComments = true };
                using (var r = XmlReader.Create(new MemoryStream(bytes), settings))
                {
                    var doc = new XmlDocument { XmlResolver = null };
                    doc.Load(r);
                    var plist = doc.DocumentElement;
                    if (plist == null || plist.Name != "plist") return null;
                    var first = plist.ChildNodes.OfType<XmlElement>().FirstOrDefault();
                    return first == null ? null : Value(first, mutable);
                }
            }
            catch (Exception e) when (e is XmlException || e is FormatException || e is OverflowException) { return null; }
        }

        static NSObject Value(XmlElement e, bool mutable)
        {
            switch (e.Name)
            {
                case "string": return new NSString(e.InnerText);
                case "integer":
                    string t = e.InnerText.Trim();
                    if (long.TryParse(t, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l)) return new NSNumber(l);
                    if (t.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) return new NSNumber(Convert.ToInt64(t.Substring(2), 16));
                    return new NSNumber(ulong.Parse(t, CultureInfo.InvariantCulture));
                case "real":
                    string rt = e.InnerText.Trim().ToLowerInvariant();
                    if (rt == "+infinity" || rt == "infinity" || rt == "inf") return new NSNumber(double.PositiveInfinity);
                    if (rt == "-infinity" || rt == "-inf") return new NSNumber(double.NegativeInfinity);
                    if (rt == "nan") return new NSNumber(double.NaN);
                    return new NSNumber(double.Parse(rt, NumberStyles.Float, CultureInfo.InvariantCulture));
                case "true": return new NSNumber(true);
                case "false": return new NSNumber(false);
                case "date":
                    return NSDate.FromUtcDateTime(DateTime.Parse(e.InnerText.Trim(), CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal));
                case "data":
                    return NSData.FromArray(Convert.FromBase64String(new string(e.InnerText.Where(c => !char.IsWhiteSpace(c)).ToArray())));
                case "array":
                    return new NSArray(e.ChildNodes.OfType<XmlElement>().Select(c => Value(c, mutable)).ToList());
                case "dict":
                    var d = mutable ? new NSMutableDictionary() : new NSDictionary();
                    NSString key = null;
                    foreach (var c in e.ChildNodes.OfType<XmlElement>())
                    {
                        if (c.Name == "key") key = new NSString(c.InnerText);
                        else if (key != null) { d.Put(key, Value(c, mutable)); key = null; }
                    }
                    return d;
                default:
                    throw new FormatException("Unknown property list element <" + e.Name + ">.");
            }
        }
    }

    [Register("NSPropertyListSerialization", true)]
    public class NSPropertyListSerialization : NSObject
    {
        /// <summary>Only the XML format is written here; others give an error.</summary>
        public static NSData DataWithPropertyList(NSObject plist, NSPropertyListFormat format, out NSError error)
        {
            var data = format == NSPropertyListFormat.Xml ? PropertyList.ToXml(plist) : null;
            error = data == null ? NSError.Make(NSError.CocoaErrorDomain, NSError.PropertyListWriteInvalidError, "Property list invalid for format") : null;
            return data;
        }
    }

    [Flags]
    public enum NSJsonWritingOptions : ulong
    {
        PrettyPrinted = 1,
        SortedKeys = 2,
        FragmentsAllowed = 4,
        WithoutEscapingSlashes = 8,
    }

    [Register("NSJSONSerialization", true)]
    public class NSJsonSerialization : NSObject
    {
        /// <summary>dataWithJSONObject: — an NSDictionary or NSArray of strings, numbers, NSNull and
        /// nested collections; anything else is an invalid argument, as on macOS.</summary>
        public static NSData Serialize(NSObject obj, NSJsonWritingOptions opt, out NSError error)
        {
            error = null;
            if (!(obj is NSDictionary || obj is NSArray) && (opt & NSJsonWritingOptions.FragmentsAllowed) == 0)
                throw new ObjCRuntime.ObjCException(new NSException("NSInvalidArgumentException", "Invalid top-level type in JSON write", null));
            var sb = new StringBuilder();
            Json(sb, obj, opt, 0);
            return NSData.FromArray(new UTF8Encoding(false).GetBytes(sb.ToString()));
        }

        static void Json(StringBuilder sb, NSObject o, NSJsonWritingOptions opt, int depth)
        {
            bool pretty = (opt & NSJsonWritingOptions.PrettyPrinted) != 0;
            string nl = pretty ? "\n" : "", ind = pretty ? new string(' ', 2 * (depth + 1)) : "", end = pretty ? new string(' ', 2 * depth) : "";
            switch (o)
            {
                case NSString s: Str(sb, s.ToString(), opt); break;
                case NSNumber n:
                    if (n.kind == NSNumber.Kind.Bool) sb.Append(n.BoolValue ? "true" : "false");
                    else if (n.kind == NSNumber.Kind.Real && (double.IsNaN(n.DoubleValue) || double.IsInfinity(n.DoubleValue)))
                        throw new ObjCRuntime.ObjCException(new NSException("NSInvalidArgumentException", "Invalid number value (NaN or infinity) in JSON write", null));
                    else sb.Append(n.StringValue);
                    break;
                case NSNull _: sb.Append("null"); break;
                case NSArray a:
                    if (a.items.Count == 0) { sb.Append("[]"); break; }
                    sb.Append('[').Append(nl);
                    for (int i = 0; i < a.items.Count; i++)
                    {
                        sb.Append(ind);
                        Json(sb, a.items[i], opt, depth + 1);
                        sb.Append(i + 1 < a.items.Count ? "," : "").Append(nl);
                    }
                    sb.Append(end).Append(']');
                    break;
                case NSDictionary d:
                    if (d.order.Count == 0) { sb.Append("{}"); break; }
                    sb.Append('{').Append(nl);
                    var keys = (opt & NSJsonWritingOptions.SortedKeys) != 0 ? d.order.OrderBy(k => k.ToString(), StringComparer.Ordinal).ToList() : d.order;
                    for (int i = 0; i < keys.Count; i++)
                    {
                        if (!(keys[i] is NSString))
                            throw new ObjCRuntime.ObjCException(new NSException("NSInvalidArgumentException", "Invalid (non-string) key in JSON dictionary", null));
                        sb.Append(ind);
                        Str(sb, keys[i].ToString(), opt);
                        sb.Append(pretty ? " : " : ":");
                        Json(sb, d.map[keys[i]], opt, depth + 1);
                        sb.Append(i + 1 < keys.Count ? "," : "").Append(nl);
                    }
                    sb.Append(end).Append('}');
                    break;
                default:
                    throw new ObjCRuntime.ObjCException(new NSException("NSInvalidArgumentException", "Invalid type in JSON write (" + o?.GetType().Name + ")", null));
            }
        }

        static void Str(StringBuilder sb, string s, NSJsonWritingOptions opt)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '/': sb.Append((opt & NSJsonWritingOptions.WithoutEscapingSlashes) != 0 ? "/" : "\\/"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
