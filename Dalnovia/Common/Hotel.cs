/*
 * Maps hotel API codes to Chinese display labels for payment type and star rating, matching
 * case-insensitively; a null code throws at ToLower.
 */
using System;

namespace Dalnovia.Common
{
    /// <summary>
    /// Hotel
    /// </summary>
    public class Hotel
    {
        /// <summary>
        /// Payment Type
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetPaymentType(string val)
        {
            string CaseStr;
            // Only "selfpay" gets the pay-at-front-desk label. "prepay" and any unrecognised
            // value, including empty, fall back to the prepaid-transfer label.
            switch (val.ToLower())
            {
                case "selfpay":
                    CaseStr = "前台现付";
                    break;
                case "prepay":
                    CaseStr = "转账预付";
                    break;
                default:
                    CaseStr = "转账预付";
                    break;
            }
            return CaseStr;
        }

        /// <summary>
        /// Star Rate
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetStarRate(string val)
        {
            string CaseStr;
            // Ratings "0" to "5" give that many stars plus a grade word, with "0" showing no
            // stars. Anything else returns an empty string, so nothing is shown.
            switch (val.ToLower())
            {
                case "0":
                    CaseStr = "客栈";
                    break;
                case "1":
                    CaseStr = "★ 客栈";
                    break;
                case "2":
                    CaseStr = "★★ 客栈";
                    break;
                case "3":
                    CaseStr = "★★★ 舒适";
                    break;
                case "4":
                    CaseStr = "★★★★ 高档";
                    break;
                case "5":
                    CaseStr = "★★★★★ 豪华";
                    break;
                default:
                    CaseStr = "";
                    break;
            }
            return CaseStr;
        }
    }
}
