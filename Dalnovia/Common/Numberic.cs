/*
 * Lenient number parsing. IsNumberic tests text with double.Parse, and the conversions return the
 * caller's default instead of throwing when text fails either that test or the stricter conversion
 * after it. AddPrice uses ConvertToDecimal to apply a flat or percentage markup.
 */
using System;

namespace Dalnovia.Common
{
    /// <summary>
    /// Numberic
    /// </summary>
    public static class Numberic
    {
        /// <summary>
        /// Is Numberic
        /// </summary>
        /// <param name="myNumber"></param>
        /// <returns></returns>
        public static bool IsNumberic(string myNumber)
        {
            bool result;
            try
            {
                // double.Parse uses the current culture and accepts thousands separators and
                // exponents. So "1,000" and "1e3" pass here, even though Convert.ToInt32 or
                // Convert.ToDecimal may still reject them.
                double.Parse(myNumber);
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Convert To Int
        /// </summary>
        /// <param name="myNumber"></param>
        /// <param name="myDefault"></param>
        /// <returns></returns>
        public static int ConvertToInt32(this string myNumber, int myDefault)
        {
            try
            {
                // Passing the test is not enough. "2.5" passes IsNumberic, but Convert.ToInt32
                // rejects it and the catch returns myDefault; a null input also lands in the
                // catch.
                return IsNumberic(myNumber.Trim()) ? Convert.ToInt32(myNumber) : myDefault;
            }
            catch
            {
                return myDefault;
            }
        }

        /// <summary>
        /// To Decimal
        /// </summary>
        /// <param name="myNumber"></param>
        /// <param name="myDefault"></param>
        /// <returns></returns>
        public static decimal ConvertToDecimal(string myNumber, decimal myDefault)
        {
            try
            {
                return IsNumberic(myNumber.Trim()) ? Convert.ToDecimal(myNumber) : myDefault;
            }
            catch
            {
                return myDefault;
            }
        }

        /// <summary>
        /// Add Price
        /// </summary>
        /// <param name="Price"></param>
        /// <param name="AddPrice"></param>
        /// <returns></returns>
        public static string AddPrice(this string Price, string AddPrice, string isXS)
        {
            var NewPrice = Price;
            // An empty or null markup returns Price untouched and unformatted.
            if (!String.IsNullOrEmpty(AddPrice))
            {
                if (AddPrice.Contains("%"))
                {
                    // A "%" markup scales by that percentage. Price "200" with AddPrice "10%"
                    // gives 200 + 200 × 10 / 100 = 220, and isXS "0.00" turns it into "220.00". An
                    // unparseable Price counts as 0.
                    NewPrice = (ConvertToDecimal(NewPrice, 0) + (ConvertToDecimal(NewPrice, 0) * (ConvertToDecimal(AddPrice.Replace("%", ""), 0) / 100))).ToString(isXS);
                }
                else
                {
                    NewPrice = (ConvertToDecimal(NewPrice, 0) + ConvertToDecimal(AddPrice, 0)).ToString(isXS);
                }
            }
            return NewPrice;
        }

    }
}
