/*
 * Keeps a fixed in-memory table that maps store id strings to area codes and display descriptions,
 * and answers lookups between them. The static constructor builds the table once through InitTable
 * before any member is used. The id and area lookups then scan the same shared rows from first to
 * last and stop at the first case-insensitive match. A version string is also held in shared
 * state; it is passed as a format argument to each description, though none of the descriptions
 * here contain a placeholder to consume it. Descriptions are turned back into ids numerically
 * rather than by searching the table.
 */
#pragma warning disable
using System.Data;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// Every member is static, so all callers share one table and one version value; an instance of
    /// the class carries no state of its own.
    /// </summary>
    public class AppleInfoMapping
    {
        /// <summary>
        /// Holds three string columns: Info is the store id used as the lookup key, Area the region
        /// and language code, Description the display text. Neither Info nor Area is unique, so
        /// every lookup returns the earliest matching row in insertion order.
        /// </summary>
        private static System.Data.DataTable storeTable;

        /// <summary>
        /// Starts at the value set in the static constructor and changes only through the
        /// StoreVersion setter, which filters out empty and non-positive input.
        /// </summary>
        private static string storeVersion;

        /// <summary>
        /// Runs once, before the first access to any static member, so the table is filled before
        /// any lookup reads it. If InitTable threw here, the type would fail to initialise and
        /// every later use of the class would throw TypeInitializationException.
        /// </summary>
        static AppleInfoMapping()
        {
            storeTable = null;
            storeVersion = "10.3.2";
            // Must run after the null assignment above; InitTable replaces storeTable with a new
            // table rather than appending to an existing one, so calling it again would not
            // duplicate rows.
            InitTable();
        }

        /// <summary>
        /// Columns are added before any row because Rows.Add with an object array fills columns by
        /// position: element 0 goes to Info, 1 to Area and 2 to Description. Row order carries
        /// meaning, since the lookups break on the first match and an earlier row hides a later one
        /// with the same id or area.
        /// </summary>
        private static void InitTable()
        {
            storeTable = new System.Data.DataTable();
            storeTable.Columns.Add("Info", typeof(string));
            storeTable.Columns.Add("Area", typeof(string));
            storeTable.Columns.Add("Description", typeof(string));
            // This row's area and description equal DefaultArea and DefaultDescription, so
            // GetStoreIdByArea(DefaultArea) returns "118".
            storeTable.Rows.Add(new object[3]
            {
                "118",
                "HK_ZH/A",
                "香港,繁體,供應商SIM卡專用"
            });
            storeTable.Rows.Add(new object[3]
            {
                "119",
                "AU",
                "澳洲,英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "120",
                "AT_DE/A",
                "奧地利,德文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "121",
                "BE_FR/A",
                "比利時,法文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "122",
                "BE_NL/A",
                "比利時,荷蘭文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "123",
                "BR/A",
                "巴西,葡萄牙文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "124",
                "CA/A",
                "加拿大,英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "125",
                "CA_FR/A",
                "加拿大,法語"
            });
            storeTable.Rows.Add(new object[3]
            {
                "126",
                "CH_DE/A",
                "瑞士,德文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "127",
                "CH_FR/A",
                "瑞士,法文"
            });
            // Shares id "127" with the row above, so GetAreaByStoreId("127") returns "CH_FR/A".
            // This row can be reached only by area: GetStoreIdByArea("CH_IT/A") returns "127".
            storeTable.Rows.Add(new object[3]
            {
                "127",
                "CH_IT/A",
                "瑞士,法文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "129",
                "Info",
                "智利,西班牙文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "130",
                "CN_ZH/A",
                "中國,簡體,供應商SIM卡專用"
            });
            // Also carries id "130", so GetAreaByStoreId("130") stops at the "CN_ZH/A" row above.
            // Area "ZA/A" appears again later with id "218", and GetStoreIdByArea("ZA/A") returns
            // "130" because this row comes first.
            storeTable.Rows.Add(new object[3]
            {
                "130",
                "ZA/A",
                "南非,英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "131",
                "CO/A",
                "哥倫比亞,西班牙文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "132",
                "CZ/A",
                "捷克,捷克文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "133",
                "DE/A",
                "德國,德文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "134",
                "DK/A",
                "丹麥,丹麥文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "135",
                "ES/A",
                "西班牙,西班牙文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "136",
                "FI/A",
                "芬蘭,芬蘭文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "137",
                "FR/A",
                "法國,法文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "138",
                "GR/A",
                "希臘,希臘文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "139",
                "HK_EN/A",
                "香港,英文,供應商SIM卡專用"
            });
            storeTable.Rows.Add(new object[3]
            {
                "143",
                "ID_EN/A",
                "印尼,英文,供應商SIM卡專用"
            });
            storeTable.Rows.Add(new object[3]
            {
                "144",
                "IE/A",
                "愛爾蘭,英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "145",
                "IL_HE/A",
                "以色列, 希伯來文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "146",
                "IL_EN/A",
                "以色列,英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "147",
                "IN/A",
                "印度,英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "148",
                "IT/A",
                "義大利,義大利文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "149",
                "JP_JA/A",
                "日本,日文"
            });
            // Three rows in a row carry id "150". GetAreaByStoreId("150") returns "KR_KO/A".
            // Because the compare ignores case, GetStoreIdByArea("kr_en/b") still returns "150".
            storeTable.Rows.Add(new object[3]
            {
                "150",
                "KR_KO/A",
                "韓國,韓文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "150",
                "KR_EN/B",
                "韓國,英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "150",
                "KR_KO/B",
                "韓國,韓文"
            });
            // Both this row and the next use id "151", so an id lookup returns "LU_FR/A" and never
            // "LU_DE/A".
            storeTable.Rows.Add(new object[3]
            {
                "151",
                "LU_FR/A",
                "盧森堡,法文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "151",
                "LU_DE/A",
                "盧森堡,德文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "152",
                "MX/A",
                "墨西哥,西班牙文"
            });
            // Id "153" is shared with the next row; GetAreaByStoreId("153") yields "MY_MS/A".
            storeTable.Rows.Add(new object[3]
            {
                "153",
                "MY_MS/A",
                "馬來西亞,馬來文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "153",
                "MY_EN/A",
                "馬來西亞,英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "154",
                "NL_NL/A",
                "荷蘭,荷蘭文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "155",
                "NO/A",
                "挪威,挪威文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "156",
                "NZ/A",
                "紐西蘭,英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "157",
                "PH_EN/A",
                "菲律賓,英文,供應商SIM卡專用"
            });
            storeTable.Rows.Add(new object[3]
            {
                "158",
                "PL/A",
                "波蘭,波蘭文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "159",
                "PT/A",
                "葡萄牙,葡萄牙文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "160",
                "RO/A",
                "羅馬尼亞,羅馬尼亞文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "161",
                "RU/A",
                "俄羅斯,俄文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "162",
                "SA_AR/A",
                "沙烏地阿拉伯,阿拉伯文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "163",
                "SA_EN/A",
                "沙烏地阿拉伯,英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "164",
                "SE/A",
                "瑞典,瑞典文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "165",
                "SG_ZH/A",
                "新加坡,簡體,供應商SIM卡專用"
            });
            storeTable.Rows.Add(new object[3]
            {
                "166",
                "SG_EN/A",
                "新加坡,英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "167",
                "SK/A",
                "斯洛伐克,斯洛伐克文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "168",
                "TH/A",
                "泰國,泰文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "169",
                "TW/A",
                "台灣,繁體"
            });
            storeTable.Rows.Add(new object[3]
            {
                "170",
                "UK/A",
                "英國,英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "171",
                "US/A",
                "美國,英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "174",
                "AU/A",
                "澳洲（版本B）,英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "175",
                "HU/A",
                "匈牙利,匈牙利文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "176",
                "JP_JA/B",
                "日本（版本B），日文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "177",
                "US/B",
                "英文，美國/日本/南韓/臺灣"
            });
            storeTable.Rows.Add(new object[3]
            {
                "178",
                "CA_FR/B",
                "法文，加拿大"
            });
            storeTable.Rows.Add(new object[3]
            {
                "179",
                "CA/B",
                "英文，加拿大"
            });
            storeTable.Rows.Add(new object[3]
            {
                "180",
                "DE/B",
                "德文，德國"
            });
            storeTable.Rows.Add(new object[3]
            {
                "181",
                "NL/B",
                "荷蘭文，荷蘭"
            });
            storeTable.Rows.Add(new object[3]
            {
                "182",
                "INTL/B",
                "英文，新加坡/臺灣/香港/澳門/哥斯大黎加（部分供應商）"
            });
            storeTable.Rows.Add(new object[3]
            {
                "183",
                "GB/B",
                "英文，英國/以色列"
            });
            storeTable.Rows.Add(new object[3]
            {
                "184",
                "FR/B",
                "法文，法國/盧森堡"
            });
            storeTable.Rows.Add(new object[3]
            {
                "186",
                "MMA",
                "United States Apple Store (版本 A)法文 démonstration"
            });
            storeTable.Rows.Add(new object[3]
            {
                "187",
                "MM",
                "美國, 演示 Apple Store (版本 B)英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "188",
                "RS/B",
                "塞爾維亞文，塞爾維亞"
            });
            storeTable.Rows.Add(new object[3]
            {
                "189",
                "BE_NL/B",
                "荷蘭文，比利時"
            });
            storeTable.Rows.Add(new object[3]
            {
                "190",
                "CZ/B",
                "捷克文，捷克"
            });
            storeTable.Rows.Add(new object[3]
            {
                "191",
                "ES/B",
                "西班牙文，西班牙"
            });
            storeTable.Rows.Add(new object[3]
            {
                "192",
                "GR/B",
                "希臘文，希臘"
            });
            storeTable.Rows.Add(new object[3]
            {
                "193",
                "IT/B",
                "義大利文，義大利"
            });
            storeTable.Rows.Add(new object[3]
            {
                "194",
                "PT/B",
                "葡萄牙文，葡萄牙"
            });
            storeTable.Rows.Add(new object[3]
            {
                "195",
                "MX/B",
                "西班牙文，墨西哥"
            });
            storeTable.Rows.Add(new object[3]
            {
                "196",
                "LL",
                "英文，美國"
            });
            storeTable.Rows.Add(new object[3]
            {
                "197",
                "KSA/B",
                "阿拉伯語，沙烏地阿拉伯"
            });
            // From here the ids are not added in ascending order, for example 203 before 201.
            // Nothing sorts the table, so a row's position, not its id value, decides which row a
            // lookup meets first.
            storeTable.Rows.Add(new object[3]
            {
                "203",
                "KR_KO/C",
                "繁體中文，台灣"
            });
            storeTable.Rows.Add(new object[3]
            {
                "201",
                "PL/B",
                "波蘭文，波蘭"
            });
            storeTable.Rows.Add(new object[3]
            {
                "202",
                "CH/B",
                "法文，瑞士"
            });
            storeTable.Rows.Add(new object[3]
            {
                "212",
                "DK_DA/B",
                "丹麥文，丹麥"
            });
            storeTable.Rows.Add(new object[3]
            {
                "213",
                "NO_NB/B",
                "挪威文，挪威"
            });
            storeTable.Rows.Add(new object[3]
            {
                "206",
                "BR/B",
                "葡萄牙文，巴西"
            });
            storeTable.Rows.Add(new object[3]
            {
                "207",
                "SE/B",
                "瑞典文，瑞典"
            });
            storeTable.Rows.Add(new object[3]
            {
                "208",
                "FI/B",
                "芬蘭文，芬蘭"
            });
            storeTable.Rows.Add(new object[3]
            {
                "209",
                "SU_RU/B",
                "俄羅斯文，俄文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "210",
                "IN_HI/B",
                "英文，印度"
            });
            storeTable.Rows.Add(new object[3]
            {
                "211",
                "CA_FR/C",
                "法文，加拿大"
            });
            storeTable.Rows.Add(new object[3]
            {
                "215",
                "CO/B",
                "西班牙文，哥倫比亞"
            });
            storeTable.Rows.Add(new object[3]
            {
                "216",
                "ID/B",
                "印尼文，印尼"
            });
            storeTable.Rows.Add(new object[3]
            {
                "217",
                "CL/B",
                "西班牙文，智利"
            });
            // Area "ZA/A" already belongs to the earlier "130" row, so an area lookup for it
            // yields "130". GetAreaByStoreId("218") still finds this row, because its id is
            // unique.
            storeTable.Rows.Add(new object[3]
            {
                "218",
                "ZA/A",
                "英文，南非"
            });
            storeTable.Rows.Add(new object[3]
            {
                "219",
                "AR/A",
                "西班牙文，阿根廷"
            });
            storeTable.Rows.Add(new object[3]
            {
                "220",
                "AUCK",
                "奧克蘭自由工作者（中亞，美國）(版本 B)英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "224",
                "AUCK3",
                "奧克蘭自由工作者（中亞，美國）(版本 K)英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "240",
                "KS",
                "奧克蘭自由工作者（中亞，美國）(版本 H)英文"
            });
            // Ids in this stretch are also out of order (226 after 240, 222 after 259). A new row
            // only needs an id and area that no earlier row uses to be found by both lookups.
            storeTable.Rows.Add(new object[3]
            {
                "226",
                "MENA/B",
                "阿拉伯語，中東/北非"
            });
            storeTable.Rows.Add(new object[3]
            {
                "229",
                "RO/B",
                "羅馬尼亞文，羅馬尼亞"
            });
            storeTable.Rows.Add(new object[3]
            {
                "259",
                "LAB/A",
                "繁體中文，台灣實驗室"
            });
            storeTable.Rows.Add(new object[3]
            {
                "222",
                "APAC",
                "英文，中亞"
            });
            storeTable.Rows.Add(new object[3]
            {
                "260",
                "LAB/B",
                "英文，台灣實驗室"
            });
            storeTable.Rows.Add(new object[3]
            {
                "238",
                "OPAC",
                "北美洲營運（英文）"
            });
            storeTable.Rows.Add(new object[3]
            {
                "221",
                "AUCK2",
                "紐西蘭"
            });
            storeTable.Rows.Add(new object[3]
            {
                "242",
                "ZP/A",
                "澳門, 繁體中文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "243",
                "ZP/B",
                "澳門，英文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "256",
                "PT/BT",
                "葡萄牙文，葡萄牙"
            });
            storeTable.Rows.Add(new object[3]
            {
                "234",
                "MCOH",
                "Apple 試穿（巴西）葡萄牙"
            });
            storeTable.Rows.Add(new object[3]
            {
                "246",
                "CH_DE/B",
                "瑞士，德文"
            });
            storeTable.Rows.Add(new object[3]
            {
                "262",
                "LU_FR/B",
                "法文，盧森堡"
            });
            storeTable.Rows.Add(new object[3]
            {
                "244",
                "MC_FR/B",
                "法文， 摩納哥"
            });
            storeTable.Rows.Add(new object[3]
            {
                "250",
                "SF/B",
                "法文，瑞士"
            });
            storeTable.Rows.Add(new object[3]
            {
                "263",
                "BT_EN/B",
                "英文，不丹"
            });
            storeTable.Rows.Add(new object[3]
            {
                "254",
                "TU/B",
                "土耳其文，土耳其"
            });
            storeTable.Rows.Add(new object[3]
            {
                "506",
                "NP_EN/B",
                "英文，尼泊爾"
            });
            storeTable.Rows.Add(new object[3]
            {
                "503",
                "LK_EN/B",
                "英文，斯里蘭卡"
            });
            storeTable.Rows.Add(new object[3]
            {
                "504",
                "LB_EN/B",
                "英文，黎巴嫩"
            });
            storeTable.Rows.Add(new object[3]
            {
                "505",
                "QA_EN/B",
                "英文，卡達"
            });
            storeTable.Rows.Add(new object[3]
            {
                "507",
                "UA",
                "革拉吉納福利文，烏克蘭"
            });
            storeTable.Rows.Add(new object[3]
            {
                "508",
                "CY_EL/B",
                "希臘，賽普勒斯"
            });
            storeTable.Rows.Add(new object[3]
            {
                "509",
                "CY_TR/B",
                "土耳其文，賽普勒斯"
            });
            // Last row added. An entry appended after it is found by id or area only if no earlier
            // row already uses the same value.
            storeTable.Rows.Add(new object[3]
            {
                "800",
                "SB_EN/B",
                "英文，所羅門群島"
            });
        }

        /// <summary>
        /// The getter returns the shared value as stored. The setter never throws: it either
        /// replaces the value or leaves it unchanged.
        /// </summary>
        public static string StoreVersion
        {
            get
            {
                return storeVersion;
            }
            set
            {
                // Null, "" and any value whose Conversion.Val result is 0 or less are dropped
                // without an error, and the previous version stays in place. Callers cannot learn
                // from the property whether an assignment took effect except by reading it back.
                if (!string.IsNullOrEmpty(value) && Conversion.Val(value) > 0.0)
                {
                    storeVersion = value;
                }
            }
        }

        /// <summary>
        /// Matches the Area of the "118" row but is a fixed string, not read from the table, so
        /// changing that row would not change this value.
        /// </summary>
        public static string DefaultArea => "HK_ZH/A";

        /// <summary>
        /// The format string has no {0} placeholder, so storeVersion does not appear in the result
        /// and the text equals the "118" row's description.
        /// </summary>
        public static string DefaultDescription => string.Format("香港,繁體,供應商SIM卡專用", storeVersion);

        /// <summary>
        /// Scans rows in insertion order and returns the Description of the first row whose Info
        /// equals storeId, ignoring case. Null or empty input and an unknown id both give an empty
        /// string, so a caller cannot tell them apart from the result. For example, "127" returns
        /// the text of the first "127" row and never the second.
        /// </summary>
        public static string GetDescriptionByStoreId(string storeId)
        {
            if (string.IsNullOrEmpty(storeId))
            {
                return string.Empty;
            }
            string result = string.Empty;
            foreach (DataRow row in storeTable.Rows)
            {
                if (string.Compare(storeId, row["Info"].ToString(), ignoreCase: true) == 0)
                {
                    // The description is used as a composite format string with storeVersion as
                    // argument {0}. A literal brace added to any description would make
                    // string.Format read it as a format item and throw FormatException.
                    result = string.Format(row["Description"].ToString(), storeVersion);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Follows the same scan as GetDescriptionByStoreId but returns the Area column. "130"
        /// yields "CN_ZH/A"; an id missing from the table, or a null one, yields an empty string.
        /// </summary>
        public static string GetAreaByStoreId(string storeId)
        {
            if (string.IsNullOrEmpty(storeId))
            {
                return string.Empty;
            }
            string result = string.Empty;
            foreach (DataRow row in storeTable.Rows)
            {
                if (string.Compare(storeId, row["Info"].ToString(), ignoreCase: true) == 0)
                {
                    result = row["Area"].ToString();
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Chains two steps. The description is first reduced to a numeric string by
        /// GetStoreIdByDescription, and that string is then matched against Info. An area comes
        /// back only when the numeric string equals an Info value exactly. An empty description
        /// gives an empty id and therefore an empty area.
        /// </summary>
        public static string GetAreaByDescription(string description)
        {
            return GetAreaByStoreId(GetStoreIdByDescription(description));
        }

        /// <summary>
        /// Reverse lookup on the Area column. The first match wins and case is ignored, so "zp/a"
        /// returns "242". Empty input and an unknown area both return an empty string.
        /// </summary>
        public static string GetStoreIdByArea(string strArea)
        {
            if (string.IsNullOrEmpty(strArea))
            {
                return string.Empty;
            }
            string result = string.Empty;
            foreach (DataRow row in storeTable.Rows)
            {
                if (string.Compare(strArea, row["Area"].ToString(), ignoreCase: true) == 0)
                {
                    result = row["Info"].ToString();
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Does not read the table at all. The description passes through Conversion.Val, and the
        /// string form of that number is returned as the id. The result names a table row only when
        /// the description itself yields a number that matches an Info value.
        /// </summary>
        public static string GetStoreIdByDescription(string description)
        {
            if (string.IsNullOrEmpty(description))
            {
                return string.Empty;
            }
            // The number's own ToString output is what GetAreaByDescription later compares with
            // Info, so the result is useful only when that text is identical to a stored id such
            // as "130".
            return Conversion.Val(description).ToString();
        }
    }
}
