using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dalnovia.Common
{
    /// <summary>
    /// Json
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// Get Text
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetText(this JToken obj)
        {
            return obj == null ? "" : obj.ToString();
        }
    }
}
