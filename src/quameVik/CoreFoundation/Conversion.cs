/*
 * Reads the leading numeric part of a string and returns it as a number. Val walks the characters
 * left to right into a StringBuilder. It skips leading whitespace and accepts a sign, one decimal
 * point, a signed exponent, a "0x" or "&H" hex prefix, a leading currency symbol with comma
 * grouping, and a trailing percent sign. The first character that cannot continue the number ends
 * the scan. The collected text is then parsed either as hex into a long or as an invariant-culture
 * double, and ValInt and ValLong round that result.
 */
using quameVik.Android;
using System;
using System.Globalization;
using System.Text;
using GarroVik;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// string to int or long or double
    /// 
    /// </summary>
    public class Conversion
    {
        /// <summary>
        /// Returns 0 when nothing numeric can be read, as with "", all-whitespace input or "abc".
        /// InputStr must not be null, because its Length is read before the try block. Example: "
        /// $1,234.5 kg" yields 1234.5.
        /// </summary>
        public static double Val(string InputStr)
        {
            double Val = 0.0;
            StringBuilder builder = new StringBuilder();
            // startIdx is the index of the first non-whitespace character, or -1 until one is
            // seen; the sign, currency, "&H" and "0x" prefixes are accepted only at it or right
            // after it.
            int startIdx = -1;
            // decpoint holds the index of the first '.'; a second '.' ends the scan, and an
            // exponent is accepted only once decpoint is set.
            int decpoint = -1;
            // ishex selects the hex parse below, isexp stops a second exponent, isper requests
            // division by 100, and isym lets commas be skipped.
            bool ishex = false;
            bool isexp = false;
            bool isper = false;
            bool isym = false; //$符号
            int lastIdx = InputStr.Length - 1;
            for (int i = 0; i <= lastIdx; i++)
            {
                char ch = InputStr[i];

                // The full-width space also counts as whitespace; it is skipped before the number
                // but ends the scan after it, so "12 34" yields 12.
                if (((((((((ch == '\t') || (ch == '\n')) || (ch == '\r')) || (ch == ' ')) || (ch == '　'))
                ))))

                {
                    if (startIdx >= 0)
                    {
                        break;
                    }
                }
                else
                {
                    if (startIdx < 0)
                    {
                        startIdx = i;
                    }
                    if ((ch >= '0') && (ch <= '9'))
                    {
                        builder.Append(ch.ToString());
                    }
                    else
                    {
                        switch (ch)
                        {
                            // A leading '+' is dropped, since TryParse needs no plus; a '+'
                            // anywhere else ends the scan.
                            case '+':
                                if (startIdx != i)
                                {
                                    break;
                                }
                                continue;

                            case '-':
                                // A leading '-' is kept so the parsed value is negative; any later
                                // '-' ends the scan, so "1-2" yields 1.
                                if (startIdx == i)
                                {
                                    builder.Append(ch.ToString());
                                    continue;
                                }
                                break;

                            case '.':
                                if (decpoint >= 0)
                                {
                                    break;
                                }
                                decpoint = i;
                                builder.Append(ch.ToString());
                                continue;

                            case 'E':
                            case 'e':
                                if (ishex)
                                {
                                    builder.Append(ch.ToString().ToLower());
                                    continue;
                                }
                                // An exponent needs a decimal point before it and an explicit sign
                                // followed by a digit: "1.5e+3" yields 1500, but "1.5e3" and
                                // "1e+3" stop at the 'e' and yield 1.5 and 1.
                                if (((decpoint >= 0) & !isexp) && (((i + 2) < InputStr.Length) && ((InputStr[i + 1] == '+') || (InputStr[i + 1] == '-'))) && ((InputStr[i + 2] >= '0') && (InputStr[i + 2] <= '9')))
                                {
                                    isexp = true;
                                    if (InputStr[i + 1] == '+')
                                    {
                                        builder.Append("e+");
                                    }
                                    else
                                    {
                                        builder.Append("e-");
                                    }
                                    // Skips the sign already appended; the loop's own increment
                                    // then lands on the first exponent digit.
                                    i++;
                                    continue;
                                }
                                break;
                            case 'X':
                            case 'x':

                                // "0x" counts only right after a leading 0 and when the next
                                // character is a hex digit. The 0 is already in builder,
                                // so builder becomes "0x..." and Substring(2) later strips that
                                // prefix.
                                if (((i - 1) == startIdx) && ((((i - 1) >= 0) && ((i + 1) < InputStr.Length)) && ((InputStr[i - 1] == '0') && ((((InputStr[i + 1] >= '0') && (InputStr[i + 1] <= '9')) || ((InputStr[i + 1] >= 'a') && (InputStr[i + 1] <= 'f'))) || ((InputStr[i + 1] >= 'A') && (InputStr[i + 1] <= 'F'))))))
                                {
                                    ishex = true;
                                    builder.Append((ch.ToString()).ToLower());
                                    continue;
                                }
                                break;


                            case '$':
                            case '￥':
                                // The currency symbol is dropped and turns on comma skipping, so
                                // "$1,000" yields 1000 while "1,000" yields 1.
                                if (startIdx == i)
                                {
                                    isym = true;
                                    continue;
                                }
                                break;


                            case '%':
                                // '%' ends the scan wherever it appears, so any text after it is
                                // ignored; "50%" yields 0.5.
                                isper = true;
                                break;

                            case 'A':
                            case 'B':
                            case 'C':
                            case 'D':
                            case 'F':
                            case 'a':
                            case 'b':
                            case 'c':
                            case 'd':
                            case 'f':
                                // These letters, like 'e' above, count as digits only in hex mode,
                                // and they are lowercased.
                                if (!ishex)
                                {
                                    break;
                                }
                                builder.Append(ch.ToString().ToLower());
                                continue;

                            case ',':
                                if (isym)
                                {
                                    continue;
                                }
                                break;

                            case '&':
                                // "&H" must begin the number and be followed by a hex digit; it is
                                // written as "0x" so both hex forms share the Substring(2) step,
                                // and i++ skips the 'H'. "&H1F" yields 31.
                                if (((startIdx != i) || ((i + 2) >= InputStr.Length)) || (((InputStr[i + 1] != 'H') && (InputStr[i + 1] != 'h')) || (((InputStr[i + 2] < '0') || (InputStr[i + 2] > '9')) && ((InputStr[i + 2] < 'a') || (InputStr[i + 2] > 'f')) && ((InputStr[i + 2] < 'A') || (InputStr[i + 2] > 'F')))))
                                {
                                    break;
                                }
                                ishex = true;
                                builder.Append("0x");
                                i++;
                                continue;

                            default:
                                break;
                        }
                        // any character that cannot continue the number ends the scan
                        break;
                    }
                }
            }
            try
            {
                string str = builder.ToString();
                // Both hex prefixes must sit at startIdx, so a leading '-' never reaches hex text.
                // If the long parse fails, for example with more than 16 hex digits, Val stays 0.
                if (ishex)
                {
                    long hexValue;
                    if (long.TryParse(str.Substring(2), NumberStyles.HexNumber, null, out hexValue))
                    {
                        Val = hexValue;
                    }
                }
                else
                {
                    // On failure TryParse sets Val to 0. It parses with the invariant culture.
                    double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out Val);
                }
                // Percent applies to hex values too: "&H64%" gives 100, then 1.
                if (isper)
                {
                    Val /= 100;
                }
            }
            catch (Exception ex)
            {
                // The value returned is whatever Val held when the exception occurred.
                Utility.LogException(ex.ToString(), "Conversion.Val");
            }
            return Val;
        }
        public static int ValInt(string InputStr)
        {
            // Convert.ToInt32 rounds to the nearest integer with halves to even, so "2.5" gives 2
            // and "3.5" gives 4; a result outside the Int32 range throws OverflowException, which
            // is not caught here.
            return Convert.ToInt32(Val(InputStr));
        }


        public static long ValLong(string InputStr)
        {
            // Uses the same rounding to Int64; "&HFFFFFFFF" gives 4294967295, which fits here but
            // would overflow ValInt.
            return Convert.ToInt64(Val(InputStr));
        }
    }
}
