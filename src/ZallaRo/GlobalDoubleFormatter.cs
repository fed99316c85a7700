/*
 * Turns doubles into short display strings with magnitude suffixes, and rounds values to five
 * significant digits so that comparisons ignore tiny differences. DisplayFormat picks a suffix by
 * threshold, DisplayFormatWithSuffix scales the number by a power of 1000 and formats it, and
 * CleanNumber strips trailing zeros from that result.
 */
using System;
using Godot;

namespace ZallaRo
{
    public partial class GlobalDoubleFormatter : Node
    {
        public static string DisplayFormat(double number)
        {
            string formattedNumber;

            // Thresholds are checked from largest down, so the first match wins. Values below 1e4,
            // including negatives, take the plain two-decimal branch and keep their zeros, so 5
            // gives "5.00".
            if (number >= 1e24)
            {
                formattedNumber = DisplayFormatWithSuffix(number, "Y", "F3");
            }
            else if (number >= 1e21)
            {
                formattedNumber = DisplayFormatWithSuffix(number, "Z", "F3");
            }
            else if (number >= 1e18)
            {
                formattedNumber = DisplayFormatWithSuffix(number, "E", "F3");
            }
            else if (number >= 1e15)
            {
                formattedNumber = DisplayFormatWithSuffix(number, "P", "F3");
            }
            else if (number >= 1e12)
            {
                formattedNumber = DisplayFormatWithSuffix(number, "T", "F3");
            }
            else if (number >= 1e9)
            {
                formattedNumber = DisplayFormatWithSuffix(number, "B", "F3");
            }
            else if (number >= 1e6)
            {
                formattedNumber = DisplayFormatWithSuffix(number, "M", "F3");
            }
            else if (number >= 1e4)
            {
                formattedNumber = DisplayFormatWithSuffix(number, "K", "F2");
            }
            else
            {
                formattedNumber = number.ToString("F2");
            }

            return formattedNumber;
        }

        public static double ValueFormat(double number)
        {
            // Rounds to five significant digits through scientific notation, so 123456.789 becomes
            // "1.2346E5" and parses back as 123460.
            return double.Parse(number.ToString("0.0000E0"));
        }

        public static bool IsNumberGreaterOrEqual(double number, double numberToCheck)
        {
            double formattedNumber = ValueFormat(number);
            double formattedNumberToCheck = ValueFormat(numberToCheck);
            
            // Both sides are rounded first, so 99999.99 and 100000 both become 100000 and the
            // result is true.
            return formattedNumber >= formattedNumberToCheck;
        } 

        private static string DisplayFormatWithSuffix(double number, string suffix, string format)
        {
            // Log10 divided by 3 and floored picks the power of 1000. For 1234567 that is 6.09 / 3
            // = 2.03, floored to 2, so the number is divided by 1e6 to give 1.234567, which
            // formats as "1.235" and ends as "1.235M".
            double scaledNumber = number / Math.Pow(10, Math.Floor(Math.Log10(number) / 3) * 3);

            string formattedNumber = scaledNumber.ToString(format);

            formattedNumber = CleanNumber(formattedNumber);

            formattedNumber += suffix;

            return formattedNumber;
        }

        // Remove trailing zeros and decimal point if necessary
        private static string CleanNumber(string number)
        {
            // Zeros are trimmed first and then a lone point, so "12.00" becomes "12" and "1.500"
            // becomes "1.5".
            return number.TrimEnd('0').TrimEnd('.');
        }
    }
}
