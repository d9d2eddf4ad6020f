// Part of the booking-server stand-in: the partner search API. Each action <area>/<Action> is the public
// method <area>_<Action>(JObject request) of this partial class; request is the RequestJson the app sends.
// "1" is success here; any other code comes with a message the app shows.
using Newtonsoft.Json.Linq;

namespace DalnoviaApi
{
    public partial class PartnerApi
    {
        readonly Store store;

        public PartnerApi(Store store)
        {
            this.store = store;
        }

        public static JObject Ok(JToken result, string message = "成功") =>
            new JObject { ["code"] = "1", ["message"] = message, ["result"] = result };

        public static JObject Fail(string message) =>
            new JObject { ["code"] = "0", ["message"] = message, ["result"] = null };
    }
}
