// Part of the booking-server stand-in: the main API's flight actions. Flight/CityList and
// Flight/AirLineList serve the seed lists; Flight/OrderInsert stores a booking under the names the
// order pages read back; Flight/OrderList and Flight/OrderInfo serve the company's flight orders.
using System.Linq;
using Newtonsoft.Json.Linq;
using static DalnoviaApi.Store;

namespace DalnoviaApi
{
    public partial class MainApi
    {
        /// <summary>
        /// Country "0" domestic, "1" international, "" all. Each city is written code, name, acronym,
        /// hot in that order: the app reads the name out of the raw text between the code and "acronym".
        /// </summary>
        public JObject Flight_CityList(JObject body)
        {
            string country = Text(body["Condition"]?["Country"]);
            var citys = store.Items("cities").Where(c => country == "" || Text(c["country"]) == country)
                .Select(c => new JObject { ["code"] = c["code"], ["name"] = c["name"], ["acronym"] = c["acronym"], ["hot"] = c["hot"] });
            return Ok(new JObject { ["citys"] = new JArray(citys) });
        }

        public JObject Flight_AirLineList(JObject body) =>
            Ok(new JObject { ["airlines"] = store.List("airlines").DeepClone() });

        /// <summary>
        /// Stores the booking. The app sends Trips[].Date/StartName/EndName/BerthName and reads back
        /// StartDate/StartCity/EndCity/Berth.
        /// </summary>
        public JObject Flight_OrderInsert(JObject body)
        {
            var info = (JObject)body["OrderInfo"];
            if (info == null || !(info["Trips"] is JArray trips) || trips.Count == 0)
                return Fail("订单没有航段");
            if (!(info["Guests"] is JArray guests) || guests.Count == 0 || guests.Any(g => Text(g["Name"]) == "" || Text(g["CardNo"]) == ""))
                return Fail("请填写乘客姓名和证件号码");
            var order = (JObject)info.DeepClone();
            order["Trips"] = new JArray(trips.Select(t => new JObject
            {
                ["StartCode"] = t["StartCode"], ["StartCity"] = t["StartName"], ["EndCode"] = t["EndCode"], ["EndCity"] = t["EndName"],
                ["AirNo"] = t["AirNo"], ["BerthCode"] = t["BerthCode"], ["Berth"] = t["BerthName"], ["StartDate"] = t["Date"],
                ["StartTime"] = t["StartTime"], ["EndTime"] = t["EndTime"], ["Price"] = t["Price"], ["Build"] = t["Build"], ["Fuel"] = t["Fuel"]
            }));
            order = store.PlaceOrder("flight", order, Text(info["ClientContact"]));
            string code = Text(order["OrderCode"]);
            return Ok(new JObject { ["OrderCode"] = code },
                Text(order["TmcAuditStatus"]) == "0" ? "订单" + code + "已提交，等待审批" : "订单" + code + "已提交成功");
        }

        /// <summary>
        /// The company's flight orders, newest first. The list page sends Status 99 (all); home's
        /// 我的行程 sends Statuss "0,1,2" with TripStartDate..TripEndDate (a trip on one of those days).
        /// </summary>
        public JObject Flight_OrderList(JObject body)
        {
            var condition = (JObject)body["Condition"] ?? new JObject();
            var names = new[] { Text(store.Client["ClientName"]), Text(store.Client["ClientShortName"]) };
            string clientName = Text(condition["ClientName"]);
            string status = Text(condition["Statuss"]) != "" ? Text(condition["Statuss"]) : Text(condition["Status"]);
            var statuses = status == "" || status == "99" ? null : status.Split(',').Select(s => s.Trim()).ToList();
            string from = Text(condition["TripStartDate"]), to = Text(condition["TripEndDate"]);
            var orders = store.Orders("flight").Cast<JObject>().Where(o =>
                (clientName == "" || Text(o["ClientName"]) == clientName || names.Contains(clientName) && names.Contains(Text(o["ClientName"]))) &&
                (statuses == null || statuses.Contains(OrderState(o))) &&
                (from == "" && to == "" || ((JArray)o["Trips"]).Any(t =>
                    (from == "" || string.CompareOrdinal(Text(t["StartDate"]), from) >= 0) && (to == "" || string.CompareOrdinal(Text(t["StartDate"]), to) <= 0))));
            var page = Page(orders, condition);
            return Ok(new JObject { ["Total"] = page.Total, ["TotalPage"] = page.TotalPage, ["Orders"] = page.Items });
        }

        public JObject Flight_OrderInfo(JObject body) => OrderInfo("flight", body);

        /// <summary>
        /// An order's status number from its life cycle: 0 waiting (approval or sending), 1 booked or
        /// confirmed, 2 ticketed, 3 cancelled or rejected.
        /// </summary>
        static string OrderState(JObject order)
        {
            if (Text(order["TmcAuditStatus"]) == "9" || Text(order["StatusName"]) == "已取消") return "3";
            if (Text(order["StatusName"]) == "已开票") return "2";
            return Text(order["TmcToOA"]) == "1" ? "1" : "0";
        }
    }
}
