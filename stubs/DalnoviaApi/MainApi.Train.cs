// Part of the booking-server stand-in: train orders. Train/OrderInsert keeps what the booking page sends,
// with each trip's StartName/EndName/TrainNo/BerthName/Date under the names the list and detail pages read
// (StartCity/EndCity/TripNo/Berth/StartDate), takes the seats from the day's schedule and starts the
// order's life cycle; Train/OrderList pages the client's train orders, newest first; Train/OrderInfo
// gives one order.
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using static DalnoviaApi.Store;

namespace DalnoviaApi
{
    public partial class MainApi
    {
        public JObject Train_OrderInsert(JObject body)
        {
            var info = (JObject)body["OrderInfo"] ?? new JObject();
            var order = (JObject)info.DeepClone();
            var trips = ((JArray)order["Trips"] ?? new JArray()).Cast<JObject>().ToList();
            var guests = ((JArray)order["Guests"] ?? new JArray()).Cast<JObject>().ToList();
            if (trips.Count == 0)
                return Fail("订单缺少车次");
            if (guests.Count == 0 || guests.Any(g => Text(g["Name"]) == ""))
                return Fail("请选择乘客");
            void Rename(JObject item, string sent, string read)
            {
                item[read] = item[sent];
                item.Remove(sent);
            }
            foreach (var trip in trips)
            {
                Rename(trip, "StartName", "StartCity");
                Rename(trip, "EndName", "EndCity");
                Rename(trip, "TrainNo", "TripNo");
                Rename(trip, "BerthName", "Berth");
                Rename(trip, "Date", "StartDate");
                var ticket = PartnerApi.FindTrain(store, Text(trip["TripNo"]), Text(trip["StartDate"]))?["tickets"]
                    .Cast<JObject>().FirstOrDefault(k => Text(k["seatname"]) == Text(trip["Berth"]));
                if (ticket == null)
                    return Fail(Text(trip["StartDate"]) + "没有" + Text(trip["TripNo"]) + "次列车的" + Text(trip["Berth"]));
                if (PartnerApi.SeatsLeft(ticket, Text(trip["StartDate"])) < guests.Count)
                    return Fail(Text(trip["TripNo"]) + "次" + Text(trip["Berth"]) + "余票不足");
            }
            // Only a bookable order takes its seats.
            foreach (var trip in trips)
            {
                var ticket = PartnerApi.FindTrain(store, Text(trip["TripNo"]), Text(trip["StartDate"]))["tickets"]
                    .Cast<JObject>().First(k => Text(k["seatname"]) == Text(trip["Berth"]));
                var sold = (JObject)(ticket["sold"] ?? (ticket["sold"] = new JObject()));
                sold[Text(trip["StartDate"])] = ((int?)sold[Text(trip["StartDate"])] ?? 0) + guests.Count;
            }
            // The pages show TotalSales as it comes: two decimals.
            if (decimal.TryParse(Text(info["TotalSales"]), NumberStyles.Number, CultureInfo.InvariantCulture, out var total))
                order["TotalSales"] = total.ToString("F2", CultureInfo.InvariantCulture);
            store.PlaceOrder("train", order, Text(info["ClientContact"]));
            return Ok(order.DeepClone(), "订单提交成功，订单号：" + Text(order["OrderCode"]));
        }

        public JObject Train_OrderList(JObject body)
        {
            var condition = (JObject)body["Condition"] ?? new JObject();
            var orders = store.Items("trainOrders").Where(o =>
                (Text(condition["ClientName"]) == "" || Text(o["ClientName"]) == Text(condition["ClientName"])) &&
                Text(o["OrderCode"]).Contains(Text(condition["OrderNo"])) &&
                Text(o["ContactName"]).Contains(Text(condition["ContactName"])) &&
                o["Guests"].Any(g => Text(g["Name"]).Contains(Text(condition["GuestName"]))));
            var page = Page(orders, condition);
            return Ok(new JObject { ["Total"] = page.Total, ["TotalPage"] = page.TotalPage, ["Orders"] = page.Items });
        }

        public JObject Train_OrderInfo(JObject body) => OrderInfo("train", body);
    }
}
