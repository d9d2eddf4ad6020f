/*
 * Signs a contact in against the main API and keeps the returned identifiers in user preferences.
 * Signin writes them, IsLogin checks three of them, and CheckLogin sends the app to the login page
 * when any is empty. Flight requests read the stored ClientCode, so they rely on an earlier
 * successful Signin.
 */
using Dalnovia.Pages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Dalnovia.Common
{
    /// <summary>
    /// Login
    /// </summary>
    public class Login
    {
        /// <summary>
        /// Login
        /// </summary>
        /// <param name="TmsCode"></param>
        /// <param name="TmcUser"></param>
        /// <param name="TmcPass"></param>
        public static string Signin(string TmsCode, string TmcUser, string TmcPass)
        {
            // JsonConvert.ToString quotes and escapes each value, and null becomes an empty
            // string, so quotes or backslashes in a password stay inside the JSON string.
            string postJson = "={\"Condition\":{\"TmsCode\":" + JsonConvert.ToString(TmsCode ?? "") + ",\"TmcUser\":" + JsonConvert.ToString(TmcUser ?? "") + ",\"TmcPass\":" + JsonConvert.ToString(TmcPass ?? "") + "}}";
            string val = Http.Post(ApiConfig.DalnoviaApiUrl + "Client/ContactLogin", postJson);
            // A reply that is not a JSON object falls back to an empty object, whose code reads as
            // "" and so counts as failure.
            JObject obj = JsonConvert.DeserializeObject(val) as JObject ?? new JObject();
            if (obj["code"].GetText() == "0")
            {
                // Each of these result fields must exist. A missing one throws
                // NullReferenceException after the earlier fields have already been saved.
                Initialization.UserPreferences.Set("ClientCode", obj["result"]["ClientCode"].ToString());
                Initialization.UserPreferences.Set("ClientClientCode", obj["result"]["ClientClientCode"].ToString());
                Initialization.UserPreferences.Set("ClientTmsCode", obj["result"]["ClientTmsCode"].ToString());
                Initialization.UserPreferences.Set("ClientName", obj["result"]["ClientName"].ToString());//公司名称
                Initialization.UserPreferences.Set("ClientShortName", obj["result"]["ClientShortName"].ToString());//公司名称简称
                Initialization.UserPreferences.Set("ContactCode", obj["result"]["ContactCode"].ToString());
                Initialization.UserPreferences.Set("ContactName", obj["result"]["ContactName"].ToString());//用户姓名
                Initialization.UserPreferences.Set("ContactUser", obj["result"]["ContactUser"].ToString());//用户名
            }
            return val;
        }

        /// <summary>
        /// Is Login
        /// </summary>
        public static bool IsLogin()
        {
            var ClientCode = Initialization.UserPreferences.Get("ClientCode");
            var ClientTmsCode = Initialization.UserPreferences.Get("ClientTmsCode");
            var ContactCode = Initialization.UserPreferences.Get("ContactCode");
            if (!string.IsNullOrEmpty(ClientCode) && !string.IsNullOrEmpty(ClientTmsCode) && !string.IsNullOrEmpty(ContactCode))
            {
                // User is authenticated
                return true;
            }
            // User isn't authenticated
            return false;
        }


        /// <summary>
        /// Check login. If not page login.
        /// </summary>
        public static void CheckLogin()
        {
            if (!IsLogin())
                Application.Current.MainPage = new NavigationPage(new Dalnovia.Pages.Login());
        }
    }
}
