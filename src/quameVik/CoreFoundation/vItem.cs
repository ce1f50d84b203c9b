/*
 * Models one vCard property line: a name, a parameter string, a value and a set of label-type
 * flags, plus extra entries such as the address-book label kept in mDictExtend. Setup parses the
 * parameter string into the flags and the charset, decodes quoted-printable values, and reconciles
 * the flags with any label entry. ProcessLabelString and GetLabelString rebuild TYPE parameters
 * from the flags, while GetAbLabelString and ProcessXAbLabel keep the label entry in step with
 * them. The Type and Label setters rerun these steps, and ToString writes the line and its extra
 * entries under a shared itemN. group prefix taken from the owning card.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace quameVik.CoreFoundation
{
	/// --------------------------------------------------------------
	/// Summary for the vItem class
	/// --------------------------------------------------------------
	public class vItem
	{
		/// <summary>
		/// Card that supplies the group index in ToString; it must be set before serializing an
		/// item whose mDictExtend holds entries.
		/// </summary>
		protected vCard mOwner;
		protected String mName;
		protected String mParameters;
		protected String mValue;

		/// <summary>
		/// Label flags built up with | and tested with &amp;, so one item can carry several types
		/// at once, such as Home and Cell.
		/// </summary>
		protected vLabelType mType;
		/// <summary>
		/// Charset used only to decode quoted-printable values in Setup; an unusable CHARSET leaves
		/// Encoding.Default in place.
		/// </summary>
		protected Encoding mEncoding;
		/// <summary>
		/// When true the name is written with an X- prefix and GetLabelString generates no TYPE
		/// parameters.
		/// </summary>
		protected bool mIsCustom;

		/// <summary>
		/// Extra lines written after the property under the same itemN. group; holds the label
		/// under vItemKey.ABLabel and any service type.
		/// </summary>
		protected Dictionary<String, String> mDictExtend;

		internal vCard Owner
		{
			get
			{
				return mOwner;
			}
			set
			{
				mOwner = value;
			}
		}

		/// --------------------------------------------------------------
		/// <summary>
		///	Initializes a new instance of the vItem
		///    class.
		/// </summary>
		/// --------------------------------------------------------------
		internal vItem()
		{
			// This constructor leaves mDictExtend unset and mType at its default; Setup supplies
			// the dictionary.
			mName = String.Empty;
			mParameters = String.Empty;
			mValue = String.Empty;
			mEncoding = Encoding.Default;
		}

		internal vItem( String name, String value, vLabelType type, String strLabel )
			: this( name, value, type, strLabel, false )
		{
		}

		/// <summary>
		/// Path for items built in code: the label is seeded as a dictionary entry so Setup can
		/// reconcile it with the type, and the parameter string is then regenerated from the flags.
		/// </summary>
		internal vItem( String name, String value, vLabelType type, String strLabel, bool isCustom )
		{
			mName = String.Empty;
			mParameters = String.Empty;
			mValue = String.Empty;
			mEncoding = Encoding.Default;

			var dictExtend = new Dictionary<String, String>();
			if ( !String.IsNullOrEmpty( strLabel ) )
			{
				dictExtend[vItemKey.ABLabel] = strLabel;
			}
			// Set before Setup, so parsed flags are ORed onto this type, except that a recognized
			// label replaces it.
			mType = type;
			mIsCustom = isCustom;

			Setup( name, String.Empty, value, isCustom, dictExtend );

			// Runs after Setup because it reads the reconciled flags; with empty parameters the
			// result is just the generated TYPE list, and for Other on email, address or URL items
			// it writes the label entry instead.
			ProcessLabelString();
		}

		/// <summary>
		/// Path for parsed lines: the parameters are kept as given, with no ProcessLabelString
		/// pass.
		/// </summary>
		internal vItem( String name, String parameters, String value, bool isCustom, Dictionary<String, String> dictExtend )
		{
			mName = String.Empty;
			mParameters = String.Empty;
			mValue = String.Empty;
			mEncoding = Encoding.Default;

			Setup( name, parameters, value, isCustom, dictExtend );
		}
		/// <summary>
		/// The dictionary is stored by reference, so later label updates write into the caller's
		/// instance.
		/// </summary>
		internal void Setup( String name, String parameters, String value, bool isCustom, Dictionary<String, String> dictExtend )
		{
			mName = name;
			mParameters = parameters;
			mValue = value;
			mIsCustom = isCustom;
			mDictExtend = dictExtend;

			// Parameters are upper-cased before parsing, so keys, type tokens and charset names
			// are all upper case; e.g. "type=work;charset=utf-8" is read as TYPE=WORK and
			// CHARSET=UTF-8.
			String[] params_ = mParameters.ToUpper().Split( ';' );
			foreach ( String param in params_ )
			{
				// Splits at the first '=' only, so a value containing '=' stays whole; a token
				// with no '=' is a bare type such as CELL.
				String[] keyvalue = param.Split( new char[] { '=' }, 2 );
				if ( keyvalue.Length == 2 )
				{
					var k = keyvalue[0];
					// The X- prefix is dropped before lookup, so X-FOO is looked up as FOO.
					if ( k.StartsWith( "X-", StringComparison.OrdinalIgnoreCase ) )
					{
						k = k.Substring( 2 );
					}
					var key = vItemKey.ConvertToEnum( k );
					switch ( key )
					{
						case vItemKeyEnum.Type:
							// Flags accumulate: "TYPE=HOME;TYPE=CELL" sets both Home and Cell.
							mType |= GetLabelTypeByString( keyvalue[1] );
							break;
						case vItemKeyEnum.CharSet:
							// Encoding.GetEncoding throws on a charset name it does not know, and
							// Mono on a known one whose code page it cannot load; such a name
							// leaves the current encoding in place.
							try
							{
								mEncoding = Encoding.GetEncoding( keyvalue[1] );
							}
							catch ( ArgumentException )
							{
							}
							catch ( NotSupportedException )
							{
							}
							break;
						case vItemKeyEnum.ServiceType:
							// Stored under the upper-cased key without its X- prefix, so ToString
							// writes it back in that form.
							mDictExtend[k] = keyvalue[1];
							break;
					}
				}
				else
				{
					if ( !String.IsNullOrEmpty( keyvalue[0] ) )
					{
						// Empty tokens, as from a trailing ';' or an empty parameter string, are
						// skipped.
						mType |= GetLabelTypeByString( keyvalue[0] );
					}
				}
			}
			// Decoding uses mEncoding, so it must follow the loop that reads CHARSET; the ENCODING
			// parameter itself stays in mParameters.
			if ( !String.IsNullOrEmpty( mParameters ) && mParameters.ToUpper().Contains( "ENCODING=QUOTED-PRINTABLE" ) )
			{
				mValue = QuotedHepler.Decode( mValue, mEncoding );
			}

			if ( mDictExtend.ContainsKey( vItemKey.ABLabel ) )
			{
				// Strips the _$!< and >!$_ markers, e.g. "_$!<Home>!$_" becomes "Home", which maps
				// to Home; stripped names match only the unmarked cases of GetLabelTypeByString.
				var strExtenType = mDictExtend[vItemKey.ABLabel].Replace( "_$!<", "" ).Replace( ">!$_", "" );
				var strLabelType = GetLabelTypeByString( strExtenType );
				// A recognized label replaces all flags read from the parameters.
				if ( strLabelType != vLabelType.NotSpecified && mType != strLabelType )
				{
					mType = strLabelType;
				}
				// For a non-custom item whose label matches a known type, the flag alone carries
				// it, so the entry is dropped; custom items keep their label.
				if ( !mIsCustom && mType != vLabelType.Custom && mType != vLabelType.NotSpecified && strLabelType != vLabelType.NotSpecified )
				{
					mDictExtend.Remove( vItemKey.ABLabel );
				}
				mType |= strLabelType;
			}

			// Rewrites, derives or removes the label entry from the reconciled flags.
			ProcessXAbLabel( GetAbLabelString( false ) );
		}
		/// <summary>
		/// Case-insensitive map from one token to one flag; unknown text gives NotSpecified, and
		/// marked names such as _$!&lt;FATHER&gt;!$_ match only with their markers.
		/// </summary>
		private vLabelType GetLabelTypeByString( String strItemType )
		{
			var strType = vLabelType.NotSpecified;
			String text = strItemType.ToUpper();
			switch ( text )
			{
				case "WORK": strType = vLabelType.Work;			break;
				case "HOME": strType = vLabelType.Home;			break;
				case "OTHER": strType = vLabelType.Other;		break;
				case "ANNIVERSARY": strType = vLabelType.Anniversary;	break;
				case "PREF": strType = vLabelType.Pref;			break;
				case "DOM": strType = vLabelType.Domestic;		break;
				case "INTL": strType = vLabelType.International; break;
				case "POSTAL": strType = vLabelType.Postal;		break;
				case "PARCEL": strType = vLabelType.Parcel;		break;
				case "INTERNET": strType = vLabelType.Internet;	break;
				case "X400": strType = vLabelType.X400;			break;
				case "MSG": strType = vLabelType.Msg;			break;
				case "VOICE": strType = vLabelType.Voice;		break;
				case "FAX": strType = vLabelType.Fax;			break;
				case "CELL": strType = vLabelType.Cell;			break;
				case "VIDEO": strType = vLabelType.Video;		break;
				case "PAGER": strType = vLabelType.Pager;		break;
				case "BBS": strType = vLabelType.BBS;			break;
				case "MODEM": strType = vLabelType.Modem;		break;
				case "CAR": strType = vLabelType.Car;			break;
				case "ISDN": strType = vLabelType.ISDN;			break;
				case "PCS": strType = vLabelType.PCS;			break;
				case "CALLBACK": strType = vLabelType.CallbackTel; break;
				case "COMPANY-MAIN": strType = vLabelType.Company; break;
				case "PHONE--MAIN": strType = vLabelType.Main;	break;
				case "RADIO": strType = vLabelType.Radio;		break;
				case "TLX": strType = vLabelType.Telex;			break;
				case "TTY": strType = vLabelType.TtyTdd;		break;
				case "ASSISTANT": strType = vLabelType.Assistant; break;
				case "MMS": strType = vLabelType.MMS;			break;
				case "_$!<PARENT>!$_": strType = vLabelType.Parent; break;
				case "_$!<BROTHER>!$_": strType = vLabelType.Brother; break;
				case "_$!<SISTER>!$_": strType = vLabelType.Sister; break;
				case "_$!<MOTHER>!$_": strType = vLabelType.Mother; break;
				case "_$!<FATHER>!$_": strType = vLabelType.Father; break;
				case "_$!<CHILD>!$_": strType = vLabelType.Child; break;
				case "_$!<FRIEND>!$_": strType = vLabelType.Friend; break;
				case "_$!<SPOUSE>!$_": strType = vLabelType.Spouse; break;
				case "_$!<PARTNER>!$_": strType = vLabelType.Partner; break;
				case "_$!<MANAGER>!$_": strType = vLabelType.Manager; break;
			}
			return strType;
		}
		/// <summary>
		/// Returns the label without its markers, or empty when there is no label, when an item of
		/// exact type vIM has type Custom, or when removeSameType is set and the label equals the
		/// type name, e.g. "_$!&lt;Home&gt;!$_" with type Home.
		/// </summary>
		private String GetAbLabelString( bool removeSameType )
		{
			String strType = String.Empty;
			if ( mDictExtend.ContainsKey( vItemKey.ABLabel ) )
			{
				if ( this.GetType() != typeof( vIM ) || mType != vLabelType.Custom )
				{
					strType = mDictExtend[vItemKey.ABLabel].Replace( "_$!<", "" ).Replace( ">!$_", "" );
					if ( removeSameType && mType != vLabelType.Custom && strType == mType.ToString() )
					{
						strType = String.Empty;
					}
				}
			}
			return strType;
		}
		internal void ProcessXAbLabel( String strLabel )
		{
			// No type and no label leave the dictionary untouched, so an existing label stays.
			if ( mType == vLabelType.NotSpecified && strLabel.Length == 0 )
			{
				return;
			}
			if ( strLabel.Length == 0 )
			{
				// && binds tighter than ||: any vIM item, or a custom item whose type is not
				// Custom, gets a label built from the type name, e.g. Father gives
				// "_$!<Father>!$_".
				if ( mIsCustom && mType != vLabelType.Custom || this.GetType() == typeof( vIM ) )
				{
					mDictExtend[vItemKey.ABLabel] = string.Format( "_$!<{0}>!$_", mType.ToString() );
					return;
				}
			}
			if ( String.IsNullOrEmpty( strLabel ) )
			{
				// In the remaining empty-label case the type is carried by TYPE parameters, so any
				// label entry is removed.
				if ( mDictExtend.ContainsKey( vItemKey.ABLabel ) )
				{
					mDictExtend.Remove( vItemKey.ABLabel );
				}
			}
			else
			{
				mDictExtend[vItemKey.ABLabel] = strLabel;
			}
		}
		/// <summary>
		/// Appends "TYPE=NAME;" when every bit of mappingType is set in beginType; e.g. Home|Cell
		/// checked against Cell appends "TYPE=CELL;".
		/// </summary>
		private bool AppendType( vLabelType beginType, vLabelType mappingType, ref StringBuilder sbRet )
		{
			bool ret = ( beginType & mappingType ) == mappingType;
			if ( ret )
			{
				sbRet.Append( string.Format( "TYPE={0};", mappingType.ToString().ToUpper() ) );
			}
			return ret;
		}
		private void ProcessExtendItem( vLabelType itemType )
		{
			ProcessExtendItem( itemType, itemType.ToString() );
		}
		/// <summary>
		/// Overwrites any existing label with the marked name when all of the flag's bits are set.
		/// </summary>
		private void ProcessExtendItem( vLabelType itemType, String labelName )
		{
			if ( ( mType & itemType ) == itemType )
			{
				mDictExtend[vItemKey.ABLabel] = string.Format( "_$!<{0}>!$_", labelName );
			}
		}

		/// --------------------------------------------------------------
		/// <summary>
		/// 为 PARAMETERS类型字段映射正确的 vLabelType
		///	不支持的就不添加了
		/// </summary>
		/// --------------------------------------------------------------
		private String GetLabelString()
		{
			// Custom items carry their type in the label entry, not in TYPE parameters.
			if ( ( mType == vLabelType.Custom ) || mIsCustom )
			{
				return String.Empty;
			}
			StringBuilder sbRet = new StringBuilder();
			// Output order follows these lists, not parse order; e.g. a phone with Cell and Home
			// gives "TYPE=HOME;TYPE=CELL". Names outside these cases get no TYPE parameters.
			switch ( vItemName.ConvertToEnum( mName ) )
			{
				case vItemNameEnum.PhoneNumber:
					AppendType( mType, vLabelType.Home, ref sbRet );
					AppendType( mType, vLabelType.Work, ref sbRet );
					AppendType( mType, vLabelType.Other, ref sbRet );
					AppendType( mType, vLabelType.Msg, ref sbRet );
					AppendType( mType, vLabelType.Voice, ref sbRet );
					AppendType( mType, vLabelType.Fax, ref sbRet );
					AppendType( mType, vLabelType.Cell, ref sbRet );
					AppendType( mType, vLabelType.Video, ref sbRet );
					AppendType( mType, vLabelType.Pager, ref sbRet );
					AppendType( mType, vLabelType.BBS, ref sbRet );
					AppendType( mType, vLabelType.Modem, ref sbRet );
					AppendType( mType, vLabelType.Car, ref sbRet );
					AppendType( mType, vLabelType.ISDN, ref sbRet );
					AppendType( mType, vLabelType.PCS, ref sbRet );
					AppendType( mType, vLabelType.CallbackTel, ref sbRet );
					AppendType( mType, vLabelType.Company, ref sbRet );
					AppendType( mType, vLabelType.Main, ref sbRet );
					AppendType( mType, vLabelType.Radio, ref sbRet );
					AppendType( mType, vLabelType.Telex, ref sbRet );
					AppendType( mType, vLabelType.TtyTdd, ref sbRet );
					AppendType( mType, vLabelType.Assistant, ref sbRet );
					AppendType( mType, vLabelType.MMS, ref sbRet );
					break;
				case vItemNameEnum.Email:
					// Email always gets TYPE=INTERNET, whatever the flags.
					AppendType( vLabelType.Internet, vLabelType.Internet, ref sbRet );
					AppendType( mType, vLabelType.Pref, ref sbRet );
					AppendType( mType, vLabelType.Home, ref sbRet );
					AppendType( mType, vLabelType.Work, ref sbRet );
					// Other gets no TYPE parameter here and is written as the label entry instead.
					ProcessExtendItem( vLabelType.Other );
					break;
				case vItemNameEnum.Address:
					AppendType( mType, vLabelType.Home, ref sbRet );
					AppendType( mType, vLabelType.Work, ref sbRet );
					ProcessExtendItem( vLabelType.Other );
					break;
				case vItemNameEnum.Url:
					AppendType( mType, vLabelType.Pref, ref sbRet );
					AppendType( mType, vLabelType.Home, ref sbRet );
					AppendType( mType, vLabelType.Work, ref sbRet );
					ProcessExtendItem( vLabelType.Other );
					break;
				case vItemNameEnum.Related:
					// Related writes the whole flag value, by name, as a single TYPE parameter.
					AppendType( mType, mType, ref sbRet );
					break;
			}
			if ( sbRet.Length > 0 )
			{
				// Drops the trailing ';' left by the last AppendType.
				return sbRet.ToString( 0, sbRet.Length - 1 );
			}
			else
			{
				return String.Empty;
			}
		}

		public override string ToString()
		{
			if ( IsEmtpy )
			{
				return String.Empty;
			}
			StringBuilder sbRet = new StringBuilder();
			String itemIndex = String.Empty;
			// The group prefix is needed only when extra lines follow, tying them to this
			// property.
			if ( mDictExtend.Count > 0 )
			{
				// 为扩展属性分配唯一标识
				itemIndex = mOwner.CalcItemIndex();
				sbRet.Append( string.Format( "item{0}.", itemIndex ) );
			}
			String itemLabel = ( mIsCustom ? "X-" : String.Empty ) + mName;
			if ( mParameters.Length > 0 )
			{
				sbRet.Append( string.Format( "{0};{1}:{2}\r\n", itemLabel, mParameters, vCardHelper.Upgrade( mValue ) ) );
			}
			else
			{
				sbRet.Append( string.Format( "{0}:{1}\r\n", itemLabel, vCardHelper.Upgrade( mValue ) ) );
			}
			// Each extra entry reuses the property's index so that a reader can regroup them.
			foreach ( var pair in mDictExtend )
			{
				// ITEM1.X-ABLABEL:_$!<Father>!$_
				sbRet.Append( string.Format( "item{0}.{1}:{2}\r\n", itemIndex, pair.Key, pair.Value ) );
			}
			return sbRet.ToString();
		}

		/// <summary>
		/// Keeps only key=value parameters other than the label key and TYPE, then appends TYPE parameters
		/// derived from mType. Bare type tokens are dropped here and rebuilt from mType.
		/// </summary>
		private void ProcessLabelString()
		{
			StringBuilder sbNew = new StringBuilder();
			// Empty segments are ignored; a segment that splits into other than two parts, such as
			// "a=b=c", is also dropped.
			String[] params_ = mParameters.Split( new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries );
			foreach ( String param in params_ )
			{
				String[] keyvalue = param.Split( new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries );
				// Unlike in Setup, the X- prefix is not stripped before the TYPE check.
				if ( keyvalue.Length == 2 && keyvalue[0].ToUpper() != vItemKey.ABLabel && vItemKey.ConvertToEnum( keyvalue[0].ToUpper() ) != vItemKeyEnum.Type )
				{
					sbNew.Append( param + ";" );
				}
			}
			// Kept parameters come first and the generated TYPE parameters last.
			mParameters = sbNew.ToString() + GetLabelString();
		}

		public virtual bool IsEmtpy
		{
			get
			{
				// Empty only when name, parameters and value are all empty; ToString then writes
				// nothing, extra entries included.
				return String.IsNullOrEmpty( mName ) && String.IsNullOrEmpty( mParameters ) && String.IsNullOrEmpty( mValue );
			}
		}
		public bool IsCustom
		{
			get
			{
				return mIsCustom;
			}
			set
			{
				mIsCustom = value;
			}
		}
		/// --------------------------------------------------------------
		/// <summary>
		/// 字段名字,Read only
		/// </summary>
		/// --------------------------------------------------------------
		public virtual String Name
		{
			get
			{
				return mName;
			}
			internal set
			{
				mName = value;
			}
		}
		/// --------------------------------------------------------------
		/// <summary>
		/// 扩展属性
		/// </summary>
		/// --------------------------------------------------------------
		public virtual String Parameters
		{
			get
			{
				return mParameters;
			}
			// Stores the raw string without reparsing, so flags and encoding stay as they were.
			set
			{
				mParameters = value;
			}
		}

		/// --------------------------------------------------------------
		/// <summary>
		/// 保存一条记录
		/// </summary>
		/// --------------------------------------------------------------
		public virtual String Value
		{
			get
			{
				return mValue;
			}
			set
			{
				mValue = value;
			}
		}

		
		/// --------------------------------------------------------------
		/// <summary>
		/// Type 属性比较特殊，需要与扩展属性一起设置
		/// </summary>
		/// --------------------------------------------------------------
		public virtual vLabelType Type
		{
			get
			{
				return mType;
			}
			set
			{
				// Parameters are rebuilt before the label is reread, so a label that
				// GetLabelString writes for Other is then kept by ProcessXAbLabel.
				mType = value;
				ProcessLabelString();
				ProcessXAbLabel( GetAbLabelString( false ) );
			}
		}
		public String Label
		{
			get
			{
				// Empty when the label only repeats the type name.
				return GetAbLabelString( true );
			}
			set
			{
				// Any non-empty label makes the item Custom; null or empty clears the label or
				// rebuilds it from the type, as ProcessXAbLabel decides. TYPE parameters are not
				// regenerated here.
				if ( !String.IsNullOrEmpty( value ) )
				{
					mType = vLabelType.Custom;
				}
				ProcessXAbLabel( value ?? String.Empty );
			}
		}
	}
}
