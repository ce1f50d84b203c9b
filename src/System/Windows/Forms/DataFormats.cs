using System;
using System.Windows.Forms;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Versioning;
using System.ComponentModel;

using System.Drawing;

using CoreGraphics;
using AppKit;
using Foundation;
namespace System.Windows.Forms {
	//
	// Summary:
	//     Specifies the data format names used by the DataObject
	//     class.
	public class DataFormats {
		/// <summary>Specifies the standard ANSI text format.</summary>
		/// <returns>A String in the standard ANSI text
		///     format.</returns>
		public const string Text = "Text";
		/// <summary>Specifies the standard Windows Unicode text format.</summary>
		/// <returns>A String in the Windows Unicode text format.</returns>
		public const string UnicodeText = "UnicodeText";
		/// <summary>Specifies the device-independent bitmap (DIB) format. Use this static field to retrieve
		///     or set data in this format instead of the static DataFormats.Bitmap
		///     field.</summary>
		/// <returns>A String representing the Windows DIB format.</returns>
		public const string Dib = "DeviceIndependentBitmap";
		/// <summary>Specifies a Windows bitmap format. Use this static field to retrieve or set a data in
		///     this format instead of the static DataFormats.Dib
		///     field.</summary>
		/// <returns>A String with the Windows bitmap format, which defines a bitmap as Bitmap.</returns>
		public const string Bitmap = "Bitmap";
		/// <summary>Specifies the Windows enhanced metafile format.</summary>
		/// <returns>A String with the Windows enhanced metafile format, which defines a Metafile.</returns>
		public const string EnhancedMetafile = "EnhancedMetafile";
		/// <summary>Specifies a Windows metafile format, which GDI+ does not directly use.</summary>
		/// <returns>A String with the Windows metafile format.</returns>
		public const string MetafilePict = "MetaFilePict";
		/// <summary>Specifies the Windows symbolic link format.</summary>
		/// <returns>A String with the Windows symbolic link format.</returns>
		public const string SymbolicLink = "SymbolicLink";
		/// <summary>Specifies the Windows Data Interchange Format (DIF).</summary>
		/// <returns>A String with the Windows DIF format.</returns>
		public const string Dif = "DataInterchangeFormat";
		/// <summary>Specifies the Tagged Image File Format (TIFF).</summary>
		/// <returns>A String with the TIFF format.</returns>
		public const string Tiff = "TaggedImageFileFormat";
		/// <summary>Specifies text consisting of lines terminated by carriage return and linefeed (CR-LF)
		///     characters that uses the original equipment manufacturer (OEM) character set.</summary>
		/// <returns>A String with the OEM text format.</returns>
		public const string OemText = "OEMText";
		/// <summary>Specifies a color palette that is associated with an object, enabling the object to
		///     be displayed in the correct color once it is embedded in an application. Use this static field
		///     to determine whether data retrieved using the IDataObject
		///     currently contains this data format or to set the data in this format.</summary>
		/// <returns>A String with the palette format.</returns>
		public const string Palette = "Palette";
		/// <summary>Specifies information that is in a Windows pen extensions format.</summary>
		/// <returns>A String with the pen data format.</returns>
		public const string PenData = "PenData";
		/// <summary>Specifies the resource interchange file format (RIFF) application-programming interface
		///     (API) format.</summary>
		/// <returns>A String with the RIFF format.</returns>
		public const string Riff = "RiffAudio";
		/// <summary>Specifies the wave audio format.</summary>
		/// <returns>A String with the wave audio format.</returns>
		public const string WaveAudio = "WaveAudio";
		/// <summary>Specifies the Windows file drop format, which windows Windows Forms does not directly
		///     use.</summary>
		/// <returns>A String with the Windows file format.</returns>
		public const string FileDrop = "FileDrop";
		/// <summary>Specifies the Locale format.</summary>
		/// <returns>A String with the Locale format.</returns>
		public const string Locale = "Locale";
		/// <summary>Specifies text in the HTML Clipboard format.</summary>
		/// <returns>A String that specifies text in the HTML Clipboard format.</returns>
		public const string Html = "HTML Format";
		/// <summary>Specifies text in the Rich Text Format (RTF).</summary>
		/// <returns>A String that specifies text in a RTF.</returns>
		public const string Rtf = "Rich Text Format";
		/// <summary>Specifies a comma-separated value (CSV) format, which is a common interchange format
		///     used by spreadsheets. This format is not used directly by Windows Forms.</summary>
		/// <returns>A String that specifies the CSV format.</returns>
		public const string CommaSeparatedValue = "Csv";
		/// <summary>Specifies the String class
		///     format.</summary>
		/// <returns>The type name of the String class.</returns>
		public const string StringFormat = "System.String";
		/// <summary>Specifies the .NET Framework ISerializable
		///     format. This static field has been deprecated; use the DataFormats.Serializable
		///     field instead.</summary>
		/// <returns>A String that specifies the .NET Framework ISerializable
		///     format.</returns>
		public const string Serializable = "PersistentObject";
	}
}
