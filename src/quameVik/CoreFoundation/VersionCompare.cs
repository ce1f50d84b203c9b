/*
 * Decides which of two version strings is newer and returns that string unchanged, or an empty
 * string when either is empty, when both are equal ignoring case and outer whitespace, or when no
 * difference is found. Each string is lowercased and cut by the nested tokenizer into runs of
 * digits, lowercase letters or other characters, and each run is tagged with its kind.
 * CompareVersion then walks both token lists side by side, comparing only positions whose kinds
 * match. When the shared part runs out and one list is longer, the extra tokens decide, using the
 * alpha, beta, rc and release markers.
 */
using System;
using System.Collections.Generic;

namespace quameVik.CoreFoundation
{
    public class VersionCompare
    {
        /// <summary>
        /// The result is ver1 or ver2 exactly as passed, with original case and spacing, or
        /// string.Empty, so callers can compare it to their own inputs.
        /// </summary>
        public static string CompareVersion(string ver1, string ver2)
        {
            if (string.IsNullOrEmpty(ver1) || string.IsNullOrEmpty(ver2))
            {
                return string.Empty;
            }
            //如果两个版本相同，可以直接返回ver1或ver2,这样的案例较少些，参考意义不大
            if (ver1.Trim().ToLower() == ver2.Trim().ToLower()) return string.Empty;

            //将版本分别根据"."、"-"、"Alpha"和数字分割，如果2.0.1Alpha是"2"、"."、"0"、"."、"1"、"Alpha"
            ver1Sort verSort1 = new ver1Sort();
            // Each tokenizer keeps its own read position, so the two strings need separate
            // instances, and Init must run before Sort.
            verSort1.Init(ver1);
            ver1Sort verSort2 = new ver1Sort();
            verSort2.Init(ver2);
            //将分割版本得出的字符串数组转化为数字，存入整数数组
            string[] vers1 = null;
            string[] vers2 = null;
            ver1Sort.Spl_Value[] spls1 = null;
            ver1Sort.Spl_Value[] spls2 = null;
            try
            {
                verSort1.Sort(ref vers1, ref spls1);
                verSort2.Sort(ref vers2, ref spls2);
            }
            catch { }

            //通过循环值判断版本大小
            int len = 0;
            // len is the shorter token count; only positions present in both lists are compared
            // pair by pair, and the leftover tokens are handled at the last shared index below.
            if (vers1.Length > vers2.Length)
            {
                len = vers2.Length;
            }
            else
            {
                len = vers1.Length;
            }
            for (int i = 0; i <= len - 1; i++)
            {
                // Tokens of different kinds at one position are not compared, and neither are two
                // symbol tokens such as "." against "-", because the switch has no Symbol case;
                // the loop just moves on.
                if (spls1[i] == spls2[i])
                {
                    switch (spls1[i])
                    {
                        case ver1Sort.Spl_Value.Number:
                            //如果是数字直接比较大小
                            if (vers1[i].Length < int.MaxValue.ToString().Length && vers2[i].Length < int.MaxValue.ToString().Length)
                            {
                                if (int.Parse(vers1[i]) > int.Parse(vers2[i]))
                                {
                                    return ver1;
                                }
                                else if (int.Parse(vers1[i]) < int.Parse(vers2[i]))
                                {
                                    return ver2;
                                }
                            }
                            else
                            {
                                if (long.Parse(vers1[i]) > long.Parse(vers2[i]))
                                {
                                    return ver1;
                                }
                                else if (long.Parse(vers1[i]) < long.Parse(vers2[i]))
                                {
                                    return ver2;
                                }
                            }
                            break;
                        case ver1Sort.Spl_Value.String:
                            //如果某个字符值字符个数为1，判断字符的Ascii码，数越大，版本越大
                            if (vers1[i].Length == 1 && vers2[i].Length == 1)
                            {
                                if (vers1[i].ToCharArray()[0] > vers2[i].ToCharArray()[0])
                                {
                                    return ver1;
                                }
                                else if (vers1[i].ToCharArray()[0] < vers2[i].ToCharArray()[0])
                                {
                                    return ver2;
                                }
                            }
                            else
                            {
                                //如果某个字符串值字符个数大于1，创建数组strFlags，存入alpha、beta、rc和release，分别判断程序当前字符在strFlags中的位置，位置越靠后版本越高
                                string[] strFlags = new string[] { "alpha", "beta", "rc", "release" };
                                int ver1Flags = -1;
                                int ver2Flags = -1;
                                for (int i2 = 0; i2 <= strFlags.Length - 1; i2++)
                                {
                                    if (vers1[i].Contains(strFlags[i2]))
                                    {
                                        ver1Flags = i2;
                                    }
                                    if (vers2[i].Contains(strFlags[i2]))
                                    {
                                        ver2Flags = i2;
                                    }
                                }
                                if (ver1Flags > ver2Flags)
                                {
                                    return ver1;
                                }
                                else if (ver1Flags < ver2Flags)
                                {
                                    return ver2;
                                }
                            }
                            break;

                    }
                }
                //循环到最后一个版本，如果字符串个数不同，使用数组元素比较长的那个版本号
                //如果两个版本Release和GM和string个数不同，比较高
                if (i == len - 1 && vers1.Length != vers2.Length)
                {
                    ver1Sort.Spl_Value[] spls = null;
                    string[] vers = null;

                    string verMin = null;
                    string verMax = null;

                    ///找到数组具有最大元素的数组
                    if (spls1.Length > spls2.Length)
                    {
                        spls = spls1;
                        vers = vers1;
                        verMin = ver1;
                        verMax = ver2;
                    }
                    else
                    {
                        spls = spls2;
                        vers = vers2;
                        verMin = ver2;
                        verMax = ver1;
                    }

                    //判断当前值前面判断的值相等，但当前值字符数不相等,字符多的版本大。例如：一个版本是1.0.1，另一个版本1.0.1GM或1.0.1Release
                    for (int i2 = len; i2 <= spls.Length - 1; i2++)
                    {
                        if (spls[i2] == ver1Sort.Spl_Value.String)
                        {
                            if (vers[i2].Contains("beta") || vers[i2].Contains("alpha"))
                            {
                                return verMax;
                            }
                            else if (vers[i2].Contains("rc") || vers[i2].Contains("release"))
                            {
                                return verMin;
                            }
                        }
                    }
                    return verMin;
                }

            }

            // Reached when both lists have the same length and every position matched or was
            // skipped, for example "1.0" against "1-0".
            return string.Empty;
        }


        /// <summary>
        /// Tokenizer that splits one version string into maximal runs of one character kind, so
        /// "2.0.1alpha" becomes "2", ".", "0", ".", "1", "alpha", while consecutive symbols such as
        /// ".." stay a single run.
        /// </summary>
        private class ver1Sort
        {
            private char[] myarr;
            private int pointer;
            private int max;
            internal void Init(string a)
            {
                if (string.IsNullOrEmpty(a)) return;
                // Lowercasing lets GetNext classify uppercase letters as letters, and trimming
                // keeps outer spaces from becoming symbol tokens.
                myarr = a.Trim().ToLower().ToCharArray();//将版本字符串全部转化为小写字符
                pointer = 0;//分割处理指针
                max = myarr.Length;//版本字符串长度
            }

            /// <summary>
            /// Reads one character at a time. While the kind stays the same, the character joins
            /// the current run. When the kind changes, the just-appended character is cut off, the
            /// finished run is stored with its kind, and the cut character starts the new run.
            /// </summary>
            internal void Sort(ref string[] vers, ref Spl_Value[] spl)
            {
                string str = string.Empty;//getNext函数获得的字符串
                Spl_Value splv = (Spl_Value)0;//getNext函数获得的字符串代表的符号类型
                Spl_Value curr = (Spl_Value)0;//当前字符串对应的符号类型

                List<string> vers2 = new List<string>();
                List<Spl_Value> spl2 = new List<Spl_Value>();
                //循环分割程序
                while (GetNext(ref str, ref splv))
                {
                    //判断符号类型是否为Start(地0枚举值，向量指针的初始状态)或与当前符号类型相等，如果为真，str值不变
                    if ((int)curr == 0 || splv == curr)
                    {
                        // curr starts as 0, which is no named kind, so the first character only
                        // opens a run.
                        curr = splv;
                    }
                    //最后一个字符在判断程序判断之后是r，ret=“r”，curr保存倒数第3个字符的类型值。2.0.1Alpha，curr保存的是Number值，最后一个v的类型值是String，不相等，判断程序
                    else
                    {
                        //取最后一个字符
                        string lastStr = str.Substring(str.Length - 1, 1);
                        //删除倒数第一个字符，str值为2.0.
                        str = str.Substring(0, str.Length - 1);
                        vers2.Add(str);
                        spl2.Add(curr);
                        //判断程序
                        curr = splv;
                        str = lastStr;

                    }
                }

                // The loop never stores the final run, so it is added here; str is empty only when
                // the input had no characters.
                if (str != string.Empty)
                {
                    vers2.Add(str);
                    spl2.Add(curr);
                }

                vers = vers2.ToArray();
                spl = spl2.ToArray();
            }



            private bool GetNext(ref string str, ref Spl_Value spl)
            {
                bool ret = false;
                // Nostringnum remains only when the input is exhausted, and there the false return
                // makes Sort ignore the kind.
                spl = Spl_Value.Nostringnum;
                if (pointer < max)
                {
                    // Classification is by character code: 48–57 are the digits 0–9 and 97–122 the
                    // letters a–z, and anything else, including spaces and non-ASCII letters,
                    // counts as a symbol.
                    int c = myarr[pointer];
                    if (c > 47 && c < 58)  //整数
                    {
                        spl = Spl_Value.Number;
                    }
                    else if (c > 96 && c < 123)   //小字字母字符(String)
                    {
                        spl = Spl_Value.String;
                    }
                    else     //符号
                    {
                        spl = Spl_Value.Symbol;
                    }
                    // The character is appended to the caller's run instead of being returned
                    // alone, which is why Sort must trim it off again when the kind changes.
                    str += this.myarr[pointer].ToString();
                    this.pointer++;
                    ret = true;
                }
                return ret;
            }






            public enum Spl_Value
            {
                Number = 1,
                String = 2,
                Symbol = 3,
                Nostringnum = 4
            }
        }

    }
}
