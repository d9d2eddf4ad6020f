/*
 * Calls the main API's flight endpoints and reads their replies. Two calls fetch the city and
 * airline lists, signed with the stored ClientCode and the flight password. The lookup methods
 * scan those reply strings to turn codes into names and back, and return the input unchanged when
 * nothing matches. The remaining methods map API codes to Chinese display labels and return an
 * empty string for unknown codes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dalnovia.Common
{
    /// <summary>
    /// Flight
    /// </summary>
    public class Flight
    {
        /// <summary>
        /// Get City List
        /// </summary>
        /// <param name="Country"></param>
        /// <returns></returns>
        public static string GetCityList(string Country)
        {
            // The body starts with "=", so in the form-urlencoded request it is a single field
            // with an empty name whose value is the JSON. ClientCode is the value Login.Signin
            // stored.
            string postJson = "={\"Channel\":\"" + Initialization.UserPreferences.Get("ClientCode") + "\",\"Password\":\"" + ApiConfig.FlightPassword + "\",\"Condition\":{\"Country\":\"" + Country + "\",\"CityCode\":\"\",\"CityName\":\"\"}}";
            return Http.Post(ApiConfig.DalnoviaApiUrl + "Flight/CityList", postJson);
        }

        /// <summary>
        /// Get Air Line List
        /// </summary>
        /// <param name="Country"></param>
        /// <returns></returns>
        public static string GetAirLineList(string Country)
        {
            // Same body as the city list, sent to the airline endpoint.
            string postJson = "={\"Channel\":\"" + Initialization.UserPreferences.Get("ClientCode") + "\",\"Password\":\"" + ApiConfig.FlightPassword + "\",\"Condition\":{\"Country\":\"" + Country + "\",\"CityCode\":\"\",\"CityName\":\"\"}}";
            return Http.Post(ApiConfig.DalnoviaApiUrl + "Flight/AirLineList", postJson);
        }

        /// <summary>
        /// Get City Name
        /// </summary>
        /// <param name="CityCode"></param>
        /// <param name="CityDate"></param>
        /// <returns></returns>
        public static string GetCityName(string CityCode, string CityDate)
        {
            string CityName = CityCode;
            // Works on the raw reply text, not on parsed JSON. It expects the quoted code to be
            // followed by a "name" key before the "acronym" key.
            if (CityDate.Contains("\"" + CityCode + "\""))
            {
                // Trace for "code":"SHA","name":"Shanghai","acronym":"SH": the text after "SHA" is
                // cut before "acronym", and the part after "name" is :"Shanghai",. The
                // replacements below strip that to Shanghai. If "name" is not in that stretch,
                // this throws IndexOutOfRangeException.
                CityName = Regex.Split(CityDate, "\"" + Regex.Escape(CityCode) + "\"", RegexOptions.IgnoreCase)[1];
                CityName = Regex.Split(CityName, "\"acronym\"", RegexOptions.IgnoreCase)[0];
                CityName = Regex.Split(CityName, "\"name\"", RegexOptions.IgnoreCase)[1];
                CityName = CityName.Replace(":", "");
                CityName = CityName.Replace("\"\"", "");
                CityName = CityName.Replace("\"", "");
                CityName = CityName.Replace(",", "");
                CityName = CityName.Replace("\r\n", "");
                CityName = CityName.Replace("\n", "");
                CityName = CityName.Replace("\r", "");
                // Spaces are removed too, so a multi-word name comes back joined.
                CityName = CityName.Replace(" ", "");
            }
            return CityName;
        }


        /// <summary>
        /// Get City Code
        /// </summary>
        /// <param name="CityName"></param>
        /// <param name="CityDate"></param>
        /// <returns></returns>
        public static string GetCityCode(string CityName, string CityDate)
        {
            string CityCode = CityName;
            // Expects result.citys to be an array of objects. The input is upper-cased but each
            // stored name is compared as is, so only a name equal to its own upper-case form can
            // match.
            JObject obj = (JObject)JsonConvert.DeserializeObject(CityDate);
            foreach (JToken val in obj["result"]["citys"])
            {
                JObject item = (JObject)val;
                if (CityName.ToUpper() == item["name"].ToString())
                {
                    CityCode = item["code"].ToString();
                    break;
                }
            }
            return CityCode;
        }

        /// <summary>
        /// Get Air Line Name
        /// </summary>
        /// <param name="AirLineCode"></param>
        /// <param name="AirLineDate"></param>
        /// <returns></returns>
        public static string GetAirLineName(string AirLineCode, string AirLineDate)
        {
            string AirLineName = AirLineCode;
            JObject obj = (JObject)JsonConvert.DeserializeObject(AirLineDate);
            foreach (JToken val in obj["result"]["airlines"])
            {
                JObject item = (JObject)val;
                // Same scan over result.airlines, matching on code and returning shortname; the
                // first match wins.
                if (AirLineCode.ToUpper() == item["code"].ToString())
                {
                    AirLineName = item["shortname"].ToString();
                    break;
                }
            }
            return AirLineName;
        }

        /// <summary>
        /// Get Air Line Names
        /// </summary>
        /// <param name="AirLineCode"></param>
        /// <param name="AirLineDate"></param>
        /// <returns></returns>
        public static string GetAirLineNames(string AirLineCode, string AirLineDate)
        {
            string AirLineNames = AirLineCode;
            // AirLineCode is a '/'-separated list whose segments start with a two-letter carrier
            // code; a segment shorter than two characters throws.
            var code = AirLineCode.Split('/');
            JObject obj = (JObject)JsonConvert.DeserializeObject(AirLineDate);
            foreach (JToken val in obj["result"]["airlines"])
            {
                JObject item = (JObject)val;
                foreach (var n in code)
                {
                    if (n.Substring(0, 2).ToUpper() == item["code"].ToString())
                    {
                        // Replace rewrites every occurrence of those two letters across the whole
                        // string. With MU mapped to "Eastern", "MU12/MU34" becomes "Eastern
                        // MU12/Eastern MU34" in one pass, and break then moves on to the next
                        // airline record.
                        AirLineNames = AirLineNames.Replace(n.Substring(0, 2), item["shortname"].ToString() + " " + n.Substring(0, 2));
                        break;
                    }
                }

            }
            return AirLineNames;
        }

        /// <summary>
        /// Get Pruduct Type
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetPruductType(string val)
        {
            string CaseStr = "";
            switch (val)
            {
                case "1":
                    CaseStr = "商旅优选";
                    break;
                case "2":
                    CaseStr = "特惠";
                    break;
                default:
                    CaseStr = "";
                    break;
            }
            return CaseStr;
        }

        /// <summary>
        /// Get Voucher
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetVoucher(string val)
        {
            string CaseStr = "";
            switch (val)
            {
                case "0":
                    CaseStr = "行程单";
                    break;
                case "1":
                    CaseStr = "电子凭证";
                    break;
                case "2":
                    CaseStr = "不提供报销凭证";
                    break;
                case "3":
                    CaseStr = "境外电子凭证";
                    break;
                case "4":
                    CaseStr = "机场自取行程单";
                    break;
                default:
                    CaseStr = "";
                    break;
            }
            return CaseStr;
        }

        /// <summary>
        /// Get Trip Name
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetTripName(string Type, string val)
        {
            string CaseStr = "";
            switch (Type)
            {
                case "RT":
                    // For type "RT", "1" gets one label and any other value gets the other. For
                    // "MS", val is embedded in the label, so "2" gives "第2段".
                    CaseStr = val == "1" ? "去程" : "回程";
                    break;
                case "MS":
                    CaseStr = "第" + val + "段";
                    break;
                default:
                    CaseStr = "";
                    break;
            }
            return CaseStr;
        }

        /// <summary>
        /// Convert City
        /// </summary>
        /// <param name="CityName"></param>
        /// <param name="CityType"></param>
        /// <returns></returns>
        public static string ConvertCity(string CityName, string CityType)
        {
            string NewCityName = CityName;
            // The type is compared case-insensitively. For any type other than flight, the two
            // airport-qualified names collapse to the plain city name, while flight keeps them. A
            // null CityType throws.
            if (CityType.ToUpper() != "FLIGHT")
            {
                switch (NewCityName)
                {
                    case "上海虹桥":
                        NewCityName = "上海";
                        break;
                    case "北京首都":
                        NewCityName = "北京";
                        break;
                }
            }
            return NewCityName;
        }
    }
}
