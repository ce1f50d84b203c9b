/*
 * Maps device product strings and model codes to display names, icon file names, cached icon
 * paths, type names and image sizes. Every method is static and shares no state, so calls can come
 * in any order. The icon path goes GetDeviceImage, then GetIconPathByDevice, then
 * GetIconNameByDevice: DeviceIni is asked first, then a prefix table of color variants, and a
 * missing file is downloaded into the cache folder. Names come from FormatProduct, which fixes one
 * name and otherwise asks DeviceIni. Codes pass through GetDeviceType to GetDeviceTypeByCode,
 * because the plist step always returns empty.
 */
using System.IO;
using AppKit;
using CoreGraphics;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
    /// <summary>
    /// Holds static helpers only, with no fields. Each result depends on the arguments and on what
    /// DeviceIni, Common, Folder and WebUrl return.
    /// </summary>
    public class SummaryInfo
    {
        /// <summary>
        /// Gives the display name for callers that do not need a screen size.
        /// </summary>
        public static string FormatProduct(string strProduct)
        {
            // A throwaway size for the ref overload, so any size DeviceIni writes is dropped.
            var sizeScreen = CGSize.Empty;
            return FormatProduct(strProduct, ref sizeScreen);
        }

        /// <summary>
        /// Gives the display name and may also write a screen size into sizeScreen. Null or empty
        /// input returns an empty string and leaves sizeScreen as the caller passed it.
        /// </summary>
        public static string FormatProduct(string strProduct, ref CGSize sizeScreen)
        {
            var strName = string.Empty;
            if (!string.IsNullOrEmpty(strProduct))
            {
                // The match is exact and case-sensitive, so "ipad air" does not take this branch
                // and goes to DeviceIni instead.
                switch (strProduct)
                {
                    // Both spellings become the same name and get a fixed 768 by 1024 size without
                    // asking DeviceIni, so these two names never depend on its data.
                    case "iPad Air":
                    case "iPad Air 1":
                        strName = "iPad Air 1";
                        sizeScreen = new CGSize(768, 1024);
                        break;
                    default:
                        // All other names are looked up in DeviceIni, and whatever size it writes
                        // through the ref reaches the caller unchanged.
                        strName = DeviceIni.GetDeviceName(strProduct, ref sizeScreen);
                        break;
                }
            }
            return strName;
        }

        /// <summary>
        /// Returns the display name without any trailing detail in parentheses. The screen size is
        /// not returned.
        /// </summary>
        public static string FormatProductNoDetail(string strProduct)
        {
            var strName = FormatProduct(strProduct);
            // An empty name from FormatProduct is returned as it is, without being trimmed.
            if (!string.IsNullOrEmpty(strName))
            {
                strName = FormatProductTrimDetail(strName);
            }
            return strName;
        }

        /// <summary>
        /// Cuts a name just before its first " (" and returns null or empty input unchanged. For
        /// example, "Name (Detail)" becomes "Name", and "A (B) (C)" becomes "A".
        /// </summary>
        public static string FormatProductTrimDetail(string strProduct)
        {
            var strName = strProduct;
            if (!string.IsNullOrEmpty(strName))
            {
                // Only a space followed by an opening parenthesis counts, so "Name(Detail)" with
                // no space is kept whole.
                var nIndex = strName.IndexOf(" (");
                if (nIndex < 0)
                {
                    // With no marker, the substring covers the whole string, so the name is
                    // returned unchanged.
                    nIndex = strName.Length;
                }
                strName = strName.Substring(0, nIndex);
            }
            return strName;
        }

        /// <summary>
        /// Decides from a device name and screen size whether the screen is a fringe screen. The
        /// name must not be null, because the trimmed value is used with Contains.
        /// </summary>
        public static bool IsFringeScreen(string strDeviceType, CGSize sizeScreen)
        {
            var bIsFringeScreen = false;
            // Trimming first means detail text in parentheses cannot add digits to the version
            // check below.
            strDeviceType = FormatProductTrimDetail(strDeviceType); // 去掉多余部分
            var strIPhone = "iPhone";
            var strIPad = "iPad";
            // This test comes first: a name containing "iPhone X" with a height of at least 812 is
            // true at once. If the height is smaller, the name falls through to the general iPhone
            // rule.
            if (strDeviceType.Contains("iPhone X") && sizeScreen.Height >= 812)
            {
                bIsFringeScreen = true;
            }
            else if (strDeviceType.Contains(strIPhone))
            {
                // For other iPhone names, the result depends on the integer Common.GetInteger
                // takes from the trimmed name. A value of 3 or more gives true.
                var nVersion = Common.GetInteger(strDeviceType);
                if (nVersion >= 3)
                {
                    bIsFringeScreen = true;
                }
            }
            else if (strDeviceType.Contains(strIPad))
            {
                // iPad names use the same extraction but need 4 or more. Names that contain
                // neither "iPhone" nor "iPad" stay false.
                var nVersion = Common.GetInteger(strDeviceType);
                if (nVersion >= 4)
                {
                    bIsFringeScreen = true;
                }
            }
            return bIsFringeScreen;
        }

        public static string GetIconPathByDevice(string strProduct, PHBDeviceColorVariation iPhoneColor)
        {
            // Uses an empty color string, so only the product and the color variation drive the
            // lookup.
            return GetIconPathByDevice(strProduct, iPhoneColor, string.Empty);
        }

        /// <summary>
        /// Builds the cache path for a device icon. An empty path means no icon name could be
        /// found.
        /// </summary>
        public static string GetIconPathByDevice(string strProduct, PHBDeviceColorVariation iPhoneColor, string strColor)
        {
            var strIconName = GetIconNameByDevice(strProduct, iPhoneColor, strColor);
            // The path is built by string concatenation, so it names a "dat" folder inside
            // CacheFolder only if CacheFolder already ends with a separator.
            var strFolder = Folder.CacheFolder + @"dat" + Path.DirectorySeparatorChar;
            var strPath = string.Empty;
            // When there is no icon name, the result is the empty string rather than the bare
            // folder, so callers can test for empty.
            if (!string.IsNullOrEmpty(strIconName))
            {
                strPath = strFolder + strIconName;
            }
            return strPath;
        }

        public static string GetIconNameByDevice(string strProduct, PHBDeviceColorVariation iPhoneColor)
        {
            // Same as the full overload, with an empty color string.
            return GetIconNameByDevice(strProduct, iPhoneColor, string.Empty);
        }

        /// <summary>
        /// Picks an icon file name. The DeviceIni mapping is tried first, then a prefix table on
        /// the lowercased product together with the color variation. When a prefix matches but the
        /// color does not, the result stays what the first lookup gave, null or empty, and the
        /// final DeviceIni fallback is not tried.
        /// </summary>
        public static string GetIconNameByDevice(string strProduct, PHBDeviceColorVariation iPhoneColor, string strColor)
        {
            var strName = "";
            
            // Every prefix below is lowercase, so lowercasing lets "iPhone8Plus_x" match
            // "iphone8plus". A null product throws here.
            strProduct = strProduct.ToLower();
            // A non-empty name from the mapping wins over every hard-coded rule below.
            strName = DeviceIni.GetIconNameByDevice(strProduct, strColor);
            if(!string.IsNullOrEmpty(strName))
            {
                return strName;
            }
            // The order of the branches matters, because the first prefix that matches wins. For
            // example, "iphone_xsmax" must be tested before any shorter "iphone" prefix that would
            // also match.
            if (strProduct.StartsWith("iphone_xsmax"))
            {
                // The "_cn" and "_us" variants use one set of colors. All other xsmax products
                // fall to the Gold, Silver, PacificBlue and Graphite branches below.
                if (strProduct.StartsWith("iphone_xsmax_cn") || strProduct.StartsWith("iphone_xsmax_us"))
                {
                    if (iPhoneColor == PHBDeviceColorVariation.Black)
                    {
                        // For example, "iphone_xsmax_cn_a" with Black gives
                        // "iPhone_Xs_Max_Black.png". With Gold it gives nothing, because Gold is
                        // only checked for the other regions.
                        strName = "iPhone_Xs_Max_Black.png";
                    }
                    else if (iPhoneColor == PHBDeviceColorVariation.White)
                    {
                        strName = "iPhone_Xs_Max_Sliver.png";
                    }
                    else if (iPhoneColor == PHBDeviceColorVariation.Red)
                    {
                        strName = "iPhone_Xs_Max_Red.png";
                    }
                    else if (iPhoneColor == PHBDeviceColorVariation.Blue)
                    {
                        strName = "iPhone_Xs_Max_Blue.png";
                    }
                    else if (iPhoneColor == PHBDeviceColorVariation.Green)
                    {
                        strName = "iPhone_Xs_Max_Green.png";
                    }
                }
                else if (iPhoneColor == PHBDeviceColorVariation.Gold)
                {
                    strName = "iPhone_Xs_Max_Gold.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPhone_Xs_Max_Silver.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.PacificBlue)
                {
                    strName = "iPhone_Xs_Max_Blue.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.Graphite)
                {
                    strName = "iPhone_Xs_Max_Gray.png";
                }
            }
            else if (strProduct.StartsWith("iphonexs"))
            {
                // Only "iphonexs_cn" gets the Black, White, Red, Coral, Yellow and Blue images.
                // Other "iphonexs" products take SpaceGray, Silver, Gold or Green.
                if (strProduct.StartsWith("iphonexs_cn"))
                {
                    if (iPhoneColor == PHBDeviceColorVariation.Black)
                    {
                        strName = "iPhone_Xs_Black.png";
                    }
                    else if (iPhoneColor == PHBDeviceColorVariation.White)
                    {
                        strName = "iPhone_Xs_Sliver.png";
                    }
                    else if (iPhoneColor == PHBDeviceColorVariation.Red)
                    {
                        strName = "iPhone_Xs_Red.png";
                    }
                    else if (iPhoneColor == PHBDeviceColorVariation.Coral)
                    {
                        strName = "iPhone_Xs_Coral.png";
                    }
                    else if (iPhoneColor == PHBDeviceColorVariation.Yellow)
                    {
                        strName = "iPhone_Xs_Yellow.png";
                    }
                    else if (iPhoneColor == PHBDeviceColorVariation.Blue)
                    {
                        strName = "iPhone_Xs_Blue.png";
                    }
                }
                else if (iPhoneColor == PHBDeviceColorVariation.SpaceGray)
                {
                    strName = "iPhone_Xs_Gray.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPhone_Xs_Silver.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.Gold)
                {
                    strName = "iPhone_Xs_Gold.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.Green)
                {
                    strName = "iPhone_Xs_Green.png";
                }
            }
            else if (strProduct.StartsWith("iphonex_"))
            {
                // The "iphonex_" products have no regional split. Six colors map to images, and
                // any other color gives no name.
                if (iPhoneColor == PHBDeviceColorVariation.Black)
                {
                    strName = "iPhone_X_Black.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPhone_X_Silver.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.Red)
                {
                    strName = "iPhone_X_Red.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.Gold)
                {
                    strName = "iPhone_X_Gold.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.Blue)
                {
                    strName = "iPhone_X_Blue.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.Coral)
                {
                    strName = "iPhone_X_Coral.png";
                }
            }
            else if (strProduct.StartsWith("iphone8plus"))
            {
                // This branch is tested before the plain "iphone8" one, because "iphone8plus" also
                // starts with "iphone8".
                if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPhone_8_Plus_Silver.png";
                }
                else
                {
                    // SpaceGray, LightBlack and Black all share the gray image. Gold has its own
                    // image, and every other color leaves the name unset.
                    switch (iPhoneColor)
                    {
                        case PHBDeviceColorVariation.SpaceGray:
                        case PHBDeviceColorVariation.LightBlack:
                        case PHBDeviceColorVariation.Black:
                            strName = "iPhone_8_Plus_Gray.png";
                            break;
                        default:
                            if (iPhoneColor == PHBDeviceColorVariation.Gold)
                            {
                                strName = "iPhone_8_Plus_Gold.png";
                            }
                            break;
                    }
                }
            }
            else if (strProduct.StartsWith("iphone8") || strProduct.StartsWith("iphone9"))
            {
                // Products starting with "iphone8" or "iphone9" that are not "iphone8plus" use the
                // 8 images. For example, "iphone9_x" with Black gives "iPhone_8_Gray.png".
                if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPhone_8_Silver.png";
                }
                else
                {
                    switch (iPhoneColor)
                    {
                        case PHBDeviceColorVariation.SpaceGray:
                        case PHBDeviceColorVariation.LightBlack:
                        case PHBDeviceColorVariation.Black:
                            strName = "iPhone_8_Gray.png";
                            break;
                        default:
                            if (iPhoneColor == PHBDeviceColorVariation.Gold)
                            {
                                strName = "iPhone_8_Gold.png";
                            }
                            break;
                    }
                }
            }
            else if (strProduct.StartsWith("iphone7plus"))
            {
                // Tested before plain "iphone7" for the same reason, because "iphone7plus" starts
                // with "iphone7".
                if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPhone_7_Plus_Silver.png";
                }
                else
                {
                    switch (iPhoneColor)
                    {
                        case PHBDeviceColorVariation.SpaceGray:
                        case PHBDeviceColorVariation.LightBlack:
                        case PHBDeviceColorVariation.Black:
                            // Here the dark colors map to a Black image, not the Gray image used
                            // by the 8 and 6s branches.
                            strName = "iPhone_7_Plus_Black.png";
                            break;
                        default:
                            if (iPhoneColor == PHBDeviceColorVariation.Gold)
                            {
                                strName = "iPhone_7_Plus_Gold.png";
                            }
                            break;
                    }
                }
            }
            else if (strProduct.StartsWith("iphone7"))
            {
                if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPhone_7_Silver.png";
                }
                else
                {
                    switch (iPhoneColor)
                    {
                        case PHBDeviceColorVariation.SpaceGray:
                        case PHBDeviceColorVariation.LightBlack:
                        case PHBDeviceColorVariation.Black:
                            strName = "iPhone_7_Black.png";
                            break;
                        default:
                            if (iPhoneColor == PHBDeviceColorVariation.Gold)
                            {
                                strName = "iPhone_7_Gold.png";
                            }
                            break;
                    }
                }
            }
            else if (strProduct.StartsWith("iphone6splus"))
            {
                // Tested before "iphone6s", because "iphone6splus" also starts with it.
                if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPhone_6s_Plus_Silver.png";
                }
                else
                {
                    switch (iPhoneColor)
                    {
                        case PHBDeviceColorVariation.SpaceGray:
                        case PHBDeviceColorVariation.LightBlack:
                        case PHBDeviceColorVariation.Black:
                            strName = "iPhone_6s_Plus_Gray.png";
                            break;
                        default:
                            if (iPhoneColor == PHBDeviceColorVariation.Gold)
                            {
                                strName = "iPhone_6s_Plus_Gold.png";
                            }
                            break;
                    }
                }
            }
            else if (strProduct.StartsWith("iphone6s"))
            {
                // Silver, the three dark colors and Gold each have an image. Rose and Red are not
                // covered in this branch.
                if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPhone_6s_Silver.png";
                }
                else
                {
                    switch (iPhoneColor)
                    {
                        case PHBDeviceColorVariation.SpaceGray:
                        case PHBDeviceColorVariation.LightBlack:
                        case PHBDeviceColorVariation.Black:
                            strName = "iPhone_6s_Gray.png";
                            break;
                        default:
                            if (iPhoneColor == PHBDeviceColorVariation.Gold)
                            {
                                strName = "iPhone_6s_Gold.png";
                            }
                            break;
                    }
                }
            }
            else if (strProduct.StartsWith("iphone6plus") || strProduct.StartsWith("iphone7"))
            {
                // Unlike the branches above, this one also handles Rose and Red, mapping them to
                // the Rosegold and Red 6sPlus images.
                if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPhone_6sPlus_Silver.png";
                }
                else
                {
                    switch (iPhoneColor)
                    {
                        case PHBDeviceColorVariation.SpaceGray:
                        case PHBDeviceColorVariation.LightBlack:
                        case PHBDeviceColorVariation.Black:
                            strName = "iPhone_6sPlus_Gray.png";
                            break;
                        default:
                            if (iPhoneColor == PHBDeviceColorVariation.Gold)
                            {
                                strName = "iPhone_6sPlus_Gold.png";
                            }
                            else if (iPhoneColor == PHBDeviceColorVariation.Rose)
                            {
                                strName = "iPhone_6sPlus_Rosegold.png";
                            }
                            else if (iPhoneColor == PHBDeviceColorVariation.Red)
                            {
                                strName = "iPhone_6sPlus_Red.png";
                            }
                            break;
                    }
                }
            }
            else if (strProduct.StartsWith("iphone6") || strProduct.StartsWith("iphone7"))
            {
                // Plain "iphone6" products reuse the 6s image names, including Rose and Red.
                if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPhone_6s_Silver.png";
                }
                else
                {
                    switch (iPhoneColor)
                    {
                        case PHBDeviceColorVariation.SpaceGray:
                        case PHBDeviceColorVariation.LightBlack:
                        case PHBDeviceColorVariation.Black:
                            strName = "iPhone_6s_Gray.png";
                            break;
                        default:
                            if (iPhoneColor == PHBDeviceColorVariation.Gold)
                            {
                                strName = "iPhone_6s_Gold.png";
                            }
                            else if (iPhoneColor == PHBDeviceColorVariation.Rose)
                            {
                                strName = "iPhone_6s_Rosegold.png";
                            }
                            else if (iPhoneColor == PHBDeviceColorVariation.Red)
                            {
                                strName = "iPhone_6s_Red.png";
                            }
                            break;
                    }
                }
            }
            else if (strProduct.StartsWith("iphone5sgold_"))
            {
                // Any product with this prefix gets the gold image, whatever color is passed.
                strName = "iPhone_5s_Gold.png";
            }
            else if (strProduct.StartsWith("iphone5cyellow_"))
            {
                // For the three colored-back prefixes here and below, Black selects the
                // black-front image, and every other color, even an unlisted one, selects the
                // white-front image.
                if (iPhoneColor == PHBDeviceColorVariation.Black)
                {
                    strName = "iPhone_5c_Yellow_Black.png";
                }
                else
                {
                    strName = "iPhone_5c_Yellow_White.png";
                }
            }
            else if (strProduct.StartsWith("iphone5cblue_"))
            {
                if (iPhoneColor == PHBDeviceColorVariation.Black)
                {
                    strName = "iPhone_5c_Blue_Black.png";
                }
                else
                {
                    strName = "iPhone_5c_Blue_White.png";
                }
            }
            else if (strProduct.StartsWith("iphone5cpink_"))
            {
                if (iPhoneColor == PHBDeviceColorVariation.Black)
                {
                    strName = "iPhone_5c_Pink_Black.png";
                }
                else
                {
                    strName = "iPhone_5c_Pink_White.png";
                }
            }
            else if (strProduct.StartsWith("ipad_pro_4b") || strProduct.StartsWith("ipad_pro_4w"))
            {
                // Silver and SpaceGray have their own images. Every other color falls back to
                // Gold, so this branch always yields a name.
                if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPad_Pro_4_Silver.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.SpaceGray)
                {
                    strName = "iPad_Pro_4_SpaceGray.png";
                }
                else
                {
                    strName = "iPad_Pro_4_Gold.png";
                }
            }
            else if (strProduct.StartsWith("ipad_pro_8b"))
            {
                // Same as the 4b/4w branch, but Rose has its own image as well.
                if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPad_Pro_4_Silver.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.SpaceGray)
                {
                    strName = "iPad_Pro_4_SpaceGray.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.Rose)
                {
                    strName = "iPad_Pro_4_Rose.png";
                }
                else
                {
                    strName = "iPad_Pro_4_Gold.png";
                }
            }
            else if (strProduct.StartsWith("ipad_pro_8w") || strProduct.StartsWith("ipad_pro_6") || strProduct.StartsWith("ipad_pro_5") || strProduct.StartsWith("ipad_pro_7"))
            {
                // The 8w, 5, 6 and 7 Pro prefixes share the 2018 image set. Gold, Rose and Red are
                // checked separately, and other colors leave no name.
                if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPad_Pro_2018_Silver_2.png";
                }
                else
                {
                    switch (iPhoneColor)
                    {
                        case PHBDeviceColorVariation.SpaceGray:
                        case PHBDeviceColorVariation.LightBlack:
                        case PHBDeviceColorVariation.Black:
                            strName = "iPad_Pro_2018_Gray_3.png";
                            break;
                        default:
                            if (iPhoneColor == PHBDeviceColorVariation.Gold)
                            {
                                strName = "iPad_Pro_2018_Gold_1.png";
                            }
                            else if (iPhoneColor == PHBDeviceColorVariation.Rose)
                            {
                                strName = "iPad_Pro_2018_Rose_1.png";
                            }
                            else if (iPhoneColor == PHBDeviceColorVariation.Red)
                            {
                                strName = "iPad_Pro_2018_Red.png";
                            }
                            break;
                    }
                }
            }
            else if (strProduct.StartsWith("ipad_2018_") || strProduct.StartsWith("ipad_2018_f"))
            {
                // The second prefix is already covered by the first, so every "ipad_2018_" product
                // uses this color map.
                if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "ipad_2018_silver.png";
                }
                else
                {
                    switch (iPhoneColor)
                    {
                        case PHBDeviceColorVariation.SpaceGray:
                        case PHBDeviceColorVariation.LightBlack:
                        case PHBDeviceColorVariation.Black:
                            strName = "ipad_2018_gray.png";
                            break;
                        default:
                            if (iPhoneColor == PHBDeviceColorVariation.Gold)
                            {
                                strName = "ipad_2018_gold.png";
                            }
                            else if (iPhoneColor == PHBDeviceColorVariation.Red)
                            {
                                strName = "ipad_2018_Red.png";
                            }
                            break;
                    }
                }
            }
            else if (strProduct.StartsWith("ipadair4_"))
            {
                // One image for all colors.
                strName = "iPad_Air_4_2020.png";
            }
            else if (strProduct.StartsWith("ipad_air2_") || strProduct.StartsWith("ipad_mini4_"))
            {
                // Black gives the black image, and any other color gives the gold image.
                if (iPhoneColor == PHBDeviceColorVariation.Black)
                {
                    strName = "iPad_Air_2_Black.png";
                }
                else
                {
                    strName = "iPad_Air_2_Gold.png";
                }
            }
            else if (strProduct.StartsWith("ipad_air3_"))
            {
                if (iPhoneColor == PHBDeviceColorVariation.Black)
                {
                    strName = "iPad_Air_3_Black.png";
                }
                else
                {
                    // The gold image for this prefix has a different case pattern in its file name
                    // than the black one.
                    strName = "ipad_Air3_Gold.png";
                }
            }
            else if (strProduct.StartsWith("ipadmini7_"))
            {
                // Silver gives "iPad_Mini7.png". SpaceGray and every other color give the "_2"
                // image.
                if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPad_Mini7.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.SpaceGray)
                {
                    strName = "iPad_Mini7_2.png";
                }
                else
                {
                    strName = "iPad_Mini7_2.png";
                }
            }
            else if (strProduct.StartsWith("ipadmini5_"))
            {
                // This prefix reuses the same mini 7 images and the same color split.
                if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iPad_Mini7.png";
                }
                else if (iPhoneColor == PHBDeviceColorVariation.SpaceGray)
                {
                    strName = "iPad_Mini7_2.png";
                }
                else
                {
                    strName = "iPad_Mini7_2.png";
                }
            }
            else if (strProduct.StartsWith("iphone1cpink_") || strProduct.StartsWith("iphone5c_"))
            {
                // The product is split after its first six characters, so for "iphone5c_3" the
                // text "5c_3" goes to Common.GetDigit. The result is converted to an int that
                // picks the generation group below.
                var nVersion = System.Convert.ToInt32(Common.GetDigit(strProduct.Substring(6)));
                // Values up to 3 pick the 4 images, 4 to 6 pick the 5 images, and anything higher
                // picks the 5s images. Within each group, SpaceGray selects the dark image.
                if (nVersion <= 3)
                {
                    if (iPhoneColor == PHBDeviceColorVariation.SpaceGray)
                    {
                        strName = "iPhone_4.png";
                    }
                    else
                    {
                        strName = "iPhone_4_White.png";
                    }
                }else if (nVersion <= 6)
                {
                    if (iPhoneColor == PHBDeviceColorVariation.SpaceGray)
                    {
                        strName = "iPhone_5.png";
                    }
                    else
                    {
                        strName = "iPhone_5_white.png";
                    }
                }
                else
                {
                    // In the highest group, Gold has its own image, and every color other than
                    // SpaceGray or Gold gets the "Sliver" image.
                    if (iPhoneColor == PHBDeviceColorVariation.SpaceGray)
                    {
                        strName = "iPhone_5s.png";
                    }else if (iPhoneColor == PHBDeviceColorVariation.Gold)
                    {
                        strName = "iPhone_5s_Gold.png";
                    }
                    else
                    {
                        strName = "iPhone_5s_Sliver.png";
                    }
                }
            } else if (strProduct.StartsWith("iphone8_") || strProduct.StartsWith("iphone7_"))
            {
                // Uses the same split after six characters, but with different thresholds: up to 2
                // gives the 5s images, and 3 to 12 gives the 5s_2 images.
                var nVersion = System.Convert.ToInt32(Common.GetDigit(strProduct.Substring(6)));
                if (nVersion <= 2)
                {
                    if (iPhoneColor == PHBDeviceColorVariation.SpaceGray)
                    {
                        strName = "iPhone_5s.png";
                    }else if (iPhoneColor == PHBDeviceColorVariation.Gold)
                    {
                        strName = "iPhone_5s_Gold.png";
                    }
                    else
                    {
                        strName = "iPhone_5s_Sliver.png";
                    }
                }
                else if (nVersion <= 12)
                {
                    // A version above 12 matches neither group and leaves the name unset.
                    if (iPhoneColor == PHBDeviceColorVariation.SpaceGray)
                    {
                        strName = "iPhone_5s_2.png";
                    }
                    else if (iPhoneColor == PHBDeviceColorVariation.Gold)
                    {
                        strName = "iPhone_5s_2_Gold.png";
                    }
                    else
                    {
                        strName = "iPhone_5s_2_Sliver.png";
                    }
                }
            } else if (strProduct.StartsWith("iphonexr_"))
            {
                // The blue image is the default for every color. Only Silver changes it, while
                // SpaceGray sets the same blue name again.
                strName = "iphone_xr_blue.png";
                if (iPhoneColor == PHBDeviceColorVariation.SpaceGray)
                {
                    strName = "iphone_xr_blue.png";
                }else if (iPhoneColor == PHBDeviceColorVariation.Silver)
                {
                    strName = "iphone_xr_silver.png";
                }
            }
            else
            {
                // Products that match no prefix go back to the same DeviceIni lookup used at the
                // start.
                strName = DeviceIni.GetIconNameByDevice(strProduct, strColor);
            }
            
            return strName;
        }
        public static string GetDeviceImage(string strProduct, PHBDeviceColorVariation iPhoneColor)
        {
            // Uses an empty color string.
            return GetDeviceImage(strProduct, iPhoneColor, string.Empty);
        }

        // 获取 GarroVik 服务器上 ios设备的图标
        public static string GetDeviceImage(string strProduct, PHBDeviceColorVariation iPhoneColor, string strColor)
        {
            // Returns the local icon path and downloads the icon first if it is missing. The path
            // is returned even if the download fails or is skipped, so the file may not exist
            // afterwards.
            var strFullPath = GetIconPathByDevice(strProduct, iPhoneColor, strColor);
            // No icon name means there is no path and nothing to download.
            if (string.IsNullOrEmpty(strFullPath))
            {
                return string.Empty;
            }
            try
            {
                // The download is attempted only when the file is absent and Common reports the
                // network as available. An existing cached file is never refreshed here.
                if (!File.Exists(strFullPath) && Common.NetworkIsAvailable())
                {
                    // The target folder is created before the download, so the file can be written
                    // into it.
                    Folder.CheckFolder(Path.GetDirectoryName(strFullPath));
                    // The remote name is the local file name appended to the
                    // ResourceScreenShotDeviceOld base, with 30000 passed as the second argument.
                    Common.DownloadImage(WebUrl.ResourceScreenShotDeviceOld + Path.GetFileName(strFullPath), 30000, strFullPath);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from the folder check or the download is logged under
                // "GetDeviceImage" and swallowed, so the caller still receives the path.
                Common.LogException(ex.ToString(), "GetDeviceImage");
            }

            return strFullPath;
        }

        // 根据设备版本号 获取产品型号
        public static string GetDeviceType(string strCode)
        {
            // Resolves a type name from a code. Because GetDeviceTypeByPlist always returns empty,
            // the result always comes from GetDeviceTypeByCode on the unpadded code.
            var strTypeName = string.Empty;
            var strPaddedCode = strCode;
            // Prepends zeros until the code is at least 8 characters long, so "1234" becomes
            // "00001234", while a code of 8 or more characters stays as it is. A null code throws
            // here.
            for (; strPaddedCode.Length < 8; strPaddedCode = $"0{strPaddedCode}")
            {
            }

            // Only the plist lookup receives the padded code.
            strTypeName = GetDeviceTypeByPlist(strPaddedCode);
            if (string.IsNullOrEmpty(strTypeName))
            {
                // The fallback gets the original code, because the switch keys such as "iPhone7,2"
                // would not match a zero-padded form.
                strTypeName = GetDeviceTypeByCode(strCode);
            }
            
            return strTypeName;
        }

        /// <summary>
        /// Always returns an empty string, whatever code it is given.
        /// </summary>
        public static string GetDeviceTypeByPlist(string strCode)
        {
            // on mac gui assemble I not care the device type by plist.
            var strTypeName = string.Empty;
            return strTypeName;
        }

        /// <summary>
        /// Maps a model identifier, board name or part number to a type name by exact,
        /// case-sensitive match. Unknown codes give an empty string. The outputs mix naming styles,
        /// such as "iPhone6", "ipad_air1" and "iPhone 11", so callers must not assume one format.
        /// </summary>
        public static string GetDeviceTypeByCode(string strCode)
        {
            var strType = "";
            switch (strCode)
            {
                // Several aliases can share one result. For example, "iPhone7,2", "N41AP",
                // "iPhone7,1" and "N56AP" all give "iPhone6".
                case "iPhone7,2":
                case "N41AP":
                case "iPhone7,1":
                case "N56AP":
                    strType = "iPhone6";
                    break;
                case "iPhone7,3":
                    strType = "iPhone6Plus";
                    break;
                case "iPhone8,1":
                case "MKQ52CH/A":
                case "N71AP":
                    strType = "iPhone6s";
                    break;
                case "iPhone8,4":
                    strType = "iPhoneSE";
                    break;
                case "N93AP":
                case "iPhone8,2":
                    strType = "iPhone6sPlus";
                    break;
                case "iPhone9,1":
                case "MNCF2ZA":
                case "MNCG2CH/A":
                case "d101ap":
                    strType = "iPhone7";
                    break;
                // This group also yields "iPhone7", the same value as the group above.
                case "iPhone9,3":
                case "MPRQ2J/A":
                case "MPRT2J/A":
                case "MPRQ2":
                case "MPRT2":
                    strType = "iPhone7";
                    break;
                case "iPhone9,4":
                    strType = "iPhone7Plus";
                    break;
                case "N102AP":
                case "iPhone11,8":
                    strType = "iPhoneXR";
                    break;
                case "iPhone11,2":
                case "N105AP":
                    strType = "iPhoneXSBlack";
                    break;
                case "N104AP":
                case "iPhone11,6":
                    strType = "iPhoneXSMaxBlack";
                    break;
                // The result here joins the type name with the code itself.
                case "iPhone11,4":
                case "d121ap":
                    strType = "iPhoneXSiPhone11,4";
                    break;
                case "iPhone10,1":
                case "A1865":
                case "MQ4J2CH/A":
                case "D20AP":
                    strType = "iPhone8";
                    break;
                case "iPhone10,2":
                    strType = "iPhone8Plus";
                    break;
                case "iPhone10,3":
                case "iPhone10,6":
                case "N66AP":
                case "N65AP":
                    strType = "iPhoneX";
                    break;
                case "iPhone11,0":
                    strType = "iPhoneX";
                    break;
                case "N48AP":
                case "iPhone9,2":
                    strType = "iPhone7Plus";
                    break;
                case "iPad5,3":
                case "iPad5,4":
                    strType = "iPadAir2";
                    break;
                // The three results in this group contain spaces, unlike most other results.
                case "iPhone12,1":
                    strType = "iPhone 11";
                    break;
                case "iPhone12,3":
                    strType = "iPhone 11 Pro";
                    break;
                case "iPhone12,5":
                    strType = "iPhone 11 Pro Max";
                    break;
                case "iPad5,1":
                    strType = "ipad_mini4_all";
                    break;
                case "N78AP":
                case "PN0188952":
                case "iPad4,2":
                    strType = "ipad_air1";
                    break;
                case "N78aAP":
                    strType = "ipad_air1_1";
                    break;
                case "PN0191464":
                case "iPad4,5":
                    strType = "ipad_mini3_all";
                    break;
                case "MGH92HN/A":
                case "iPad11,4":
                    strType = "ipad_air3_all";
                    break;
                case "iPod9,1":
                    strType = "ipodTouch";
                    break;
                case "MNJP2CH/A":
                case "iPad6,12":
                case "iPad6,4":
                case "PD0250622":
                    strType = "ipad_pro_4b";
                    break;
                // Suffixes such as "D", "N", "(1)" and "ZE" make separate keys, so "iPad6,7D" maps
                // differently from "iPad6,7".
                case "iPad6,7D":
                    strType = "ipad_pro_2017_1";
                    break;
                case "iPad7,3D":
                    strType = "ipad_pro_2017_2";
                    break;
                case "PPD0300917":
                case "iPad6,3":
                    strType = "ipad_pro_4w";
                    break;
                case "PD0300358":
                case "iPad6,11":
                case "iPad6,12N":
                case "PD0300692":
                    strType = "ipad_pro_5";
                    break;
                case "iPad7,1":
                case "iPad7,2":
                case "iPad7,4":
                    strType = "ipad_pro_6";
                    break;
                case "iPad6,7":
                case "iPad6,8":
                    strType = "ipad_pro_7";
                    break;
                case "N81AP":
                case "iPad6,12N1":
                case "PN0175367":
                case "iPad5,1N":
                    strType = "ipad_mini4";
                    break;
                case "iPad6,3N":
                    strType = "ipad_pro_4w_1";
                    break;
                case "iPad11,1":
                case "iPad11,2":
                    strType = "ipad_mini5_all";
                    break;
                case "iPad5,3N":
                    strType = "ipad_air2_1";
                    break;
                case "apple8A164":
                    strType = "ipad_pro_7_1";
                    break;
                case "iPad11,6":
                case "iPad11,7":
                case "MYH42MM/A":
                    strType = "ipad_2018_all";
                    break;
                case "iPad8,9":
                case "iPad8,10":
                case "iPad8,11":
                case "iPad8,12":
                    strType = "iPad_pro_2018_all";
                    break;
                // These board names map to lowercase identifier-style results such as
                // "iphone12,1".
                case "N112AP":
                    strType = "iphone12,1";
                    break;
                case "N146AP":
                    strType = "iphone12,3";
                    break;
                case "N148AP":
                    strType = "iphone12,5";
                    break;
                case "iPad7,5":
                    strType = "iPad_6_Gen_Cellular";
                    break;
                case "iPad7,6":
                    strType = "iPad_6_Gen_WiFi";
                    break;
                case "iPad7,11":
                    strType = "iPad_7_Gen_WiFi";
                    break;
                case "iPad7,12":
                    strType = "iPad_7_Gen_Cellular";
                    break;
                case "iPad4,3":
                    strType = "ipad_air1_2_cellular";
                    break;
                case "iPad8,1":
                case "iPad8,2":
                case "iPad8,3":
                case "iPad8,4":
                    strType = "ipad_pro_2018_1";
                    break;
                case "iPad8,5":
                case "iPad8,6":
                case "iPad8,7":
                case "iPad8,8":
                    strType = "ipad_pro_2018_2";
                    break;
                case "iPad8,9(1)":
                case "iPad8,11(1)":
                    strType = "ipad_pro_4_WiFi";
                    break;
                case "iPad8,10(1)":
                case "iPad8,12(1)":
                    strType = "ipad_pro_4_Cellular";
                    break;
                case "iPad8,9(2)":
                case "iPad8,11(2)":
                    strType = "ipad_pro_4_WiFi_2";
                    break;
                case "iPad8,10(2)":
                case "iPad8,12(2)":
                    strType = "ipad_pro_4_Cellular_2";
                    break;
                case "iPad4,6":
                    strType = "ipad_mini_2_cellular";
                    break;
                case "iPad4,5(1)":
                case "iPad4,7(1)":
                    strType = "ipad_mini_3_WiFi";
                    break;
                case "iPad4,7(2)":
                    strType = "ipad_mini_3_WiFi_cellular";
                    break;
                case "iPad5,2":
                case "iPad5,3":
                    strType = "ipad_air_2";
                    break;
                case "iPad11,4N":
                    strType = "ipad_air_3_WiFi";
                    break;
                case "iPad6,4D":
                    strType = "ipad_pro_9_7_Wi-Fi";
                    break;
                case "iPad6,7D(AE)":
                    strType = "ipad_pro_12_9_Wi-Fi";
                    break;
                case "iPad7,6N":
                    strType = "ipad_pro_10_5_Wi-Fi";
                    break;
                case "iPad6,8ZE":
                    strType = "ipad_pro_12_9_Wi-Fi_2";
                    break;
                case "iPad11,2MS":
                case "iPad11,2P":
                    strType = "ipad_mini5_7_9_Wi-Fi";
                    break;
                case "iPhone12,8":
                    strType = "iphoneSE_12_8";
                    break;
                // Any code not listed falls through and keeps the empty string.
                default:
                    break;
            }

            return strType;
        }

        /// <summary>
        /// Gives a target size for a device image. A positive DeviceIni shell size rescales the
        /// image so that its shorter side equals that size. Otherwise a fixed size is chosen by
        /// product prefix, with the image's orientation kept. If nothing matches, the image's own
        /// size is returned.
        /// </summary>
        public static CGSize GetDeviceShellSize(string strProductType, NSImage imgSource)
        {
            CGSize screenSize = imgSource.Size;
            // Zero or a negative value means DeviceIni has no shell size for this product, and the
            // prefix rules below are used instead.
            int nShellSize = DeviceIni.GetDeviceSize(strProductType);
            if (nShellSize>0)
            {
                // Width greater than height counts as landscape. A square image takes the portrait
                // branch.
                if (screenSize.Width > screenSize.Height)
                {
                    // Keeps the aspect ratio with the height set to the shell size. For example, a
                    // 1000 by 500 image with a shell size of 400 becomes 800 by 400.
                    screenSize = new CGSize(screenSize.Width * nShellSize / screenSize.Height, nShellSize);
                }
                else
                {
                    // In portrait the width is fixed instead, so a 500 by 1000 image with a shell
                    // size of 400 becomes 400 by 800.
                    screenSize = new CGSize(nShellSize, screenSize.Height * nShellSize / screenSize.Width);
                }

                return screenSize;
            }
            else if (strProductType.StartsWith("iPhone_X") || // iPhone_XS
                     strProductType.StartsWith("iphone_xsmax") || // iPhone_XSMax
                     strProductType.StartsWith("iphone_xsmaxb") || // iPhone_XSMax 德国版
                     strProductType.StartsWith("iphonex_") || // iPhone_X
                     strProductType.StartsWith("iPhone_XR_J") || // iPhone_XR
                     strProductType.StartsWith("iphone12,"))
            {
                // These prefix tests are case-sensitive and tried in order, so a product matching
                // more than one prefix takes the first family's size. Only the orientation comes
                // from the image.
                if (screenSize.Width > screenSize.Height)
                {
                    screenSize = new CGSize(2208, 1242);
                }
                else
                {
                    screenSize = new CGSize(1242, 2208);
                }
            }
            else if (strProductType.StartsWith("iPhone_8_Plus") || // iPhone_8_Plus
                strProductType.StartsWith("iphone7_") ||
                strProductType.StartsWith("iphone8_") ||
                strProductType.StartsWith("iphone9") ||
                strProductType.StartsWith("iphone8plus") ||
                strProductType.StartsWith("iphone7plus")) // iPhone_7_Plus
            {
                // Each family below uses one fixed pair of sizes, and the image's orientation
                // chooses which side is the width.
                if (screenSize.Width > screenSize.Height)
                {
                    screenSize = new CGSize(1136, 640);
                }
                else
                {
                    screenSize = new CGSize(640, 1136);
                }
            }
            else if (strProductType.StartsWith("iphone6splustamo_") || // iPhone_6s_Plus_Tmo
                strProductType.StartsWith("iphone6splus_") ||
                strProductType.StartsWith("hone6splusver_") ||
                strProductType.StartsWith("iphone6plus_") ||
                strProductType.StartsWith("iPhone_SE") || // iPhone_SE
                strProductType.StartsWith("iPhone_6s_Plus") || // iPhone_6s_Plus
                strProductType.StartsWith("iphone6s_")) // iphone6s系列
            {
                // This group checks both underscore-separated lowercase prefixes and display-style
                // prefixes.
                if (screenSize.Width > screenSize.Height)
                {
                    screenSize = new CGSize(896, 414);
                }
                else
                {
                    screenSize = new CGSize(414, 896);
                }
            }
            else if (strProductType.StartsWith("ipad_pro_") || strProductType.StartsWith("ipad_2018"))
            {
                // Every "ipad_pro_" product and every "ipad_2018" product shares one fixed pair.
                if (screenSize.Width > screenSize.Height)
                {
                    screenSize = new CGSize(2048, 1536);
                }
                else
                {
                    screenSize = new CGSize(1536, 2048);
                }
            }
            else if (strProductType.StartsWith("iPhoneX11"))
            {
                // Checked last, so it applies only to names that matched none of the earlier
                // prefixes.
                if (screenSize.Width > screenSize.Height)
                {
                    screenSize = new CGSize(2388, 1668);
                }
                else
                {
                    screenSize = new CGSize(1668, 2388);
                }
            }
                // When no prefix matches, the image's own size is returned unchanged.
                return screenSize;
        }

        /// <summary>
        /// Gets the leading version number from a product type. For example, "iPhone10,3" becomes
        /// "10,3", then "10", which is passed to Common.GetInteger.
        /// </summary>
        public static int GetProductVersion(string strProductType)
        {
            // The replacements are case-sensitive and run in this order. "iPhone" is removed
            // before "iphone_", and "ipod" is matched only in lowercase. A null type throws here.
            strProductType = strProductType.Replace("iPhone", "").Replace("iPad", "").Replace("ipod", "").Replace("iphone_", "").Replace("ipad_", "");
            // Only the text before the first comma is kept, so the minor part of the identifier is
            // dropped.
            var strVersion = strProductType.Split(',')[0];
            return Common.GetInteger(strVersion);
        }

        /// <summary>
        /// Returns true only for names starting with "iPhone", in any letter case, whose version is
        /// at least 10 and whose image height is at least 1624.
        /// </summary>
        public static bool CheckIsLiuHaiScreen(string strProductType, CGSize imgSize)
        {
            var bIsLiuHai = false;
            // The case-insensitive prefix lets "iphone_..." names through, and GetProductVersion
            // strips that prefix as well.
            if (strProductType.StartsWith("iPhone", System.StringComparison.OrdinalIgnoreCase))
            {
                // Both conditions are needed. For example, "iPhone11,2" with an image height of
                // 2436 passes, but the same type with a height of 1334 does not.
                if (GetProductVersion(strProductType) >= 10 && imgSize.Height >= 1624)
                {
                    bIsLiuHai = true;
                }
            }
            return bIsLiuHai;
        }
    }
}
