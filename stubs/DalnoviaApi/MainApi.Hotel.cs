// Part of the booking-server stand-in: hotel orders. Hotel/OrderInsert keeps what the booking page sends,
// with the hotel's fields on the order and each room's Number/CheckInPerson under the names the list and
// detail pages read (Count/Person), and starts the order's life cycle; Hotel/OrderList pages the client's
// hotel orders, newest first; Hotel/OrderInfo gives one order.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using static DalnoviaApi.Store;

namespace DalnoviaApi
{
    public partial class MainApi
    {
        public JObject Hotel_OrderInsert(JObject body)
        {
            var info = (JObject)body["OrderInfo"] ?? new JObject();
            var hotel = (JObject)info["Hotel"] ?? new JObject();
            var rooms = ((JArray)hotel["Rooms"] ?? new JArray()).Cast<JObject>().ToList();
            if (Text(hotel["HotelName"]) == "" || rooms.Count == 0)
                return Fail("订单缺少酒店或房间");
            var order = (JObject)info.DeepClone();
            order.Remove("Hotel");
            foreach (var field in hotel.Properties().Where(f => f.Name != "Rooms"))
                order[field.Name] = field.Value.DeepClone();
            var guests = new JArray();
            var orderRooms = new JArray();
            foreach (var sent in rooms)
            {
                var room = (JObject)sent.DeepClone();
                string[] persons = Text(room["CheckInPerson"]).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (persons.Length == 0)
                    return Fail("请选择入住人");
                if (!int.TryParse(Text(room["Number"]), out int count) || count < 1)
                    return Fail("房间数有误");
                if (!DateTime.TryParseExact(Text(room["StartDate"]), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var start) ||
                    !DateTime.TryParseExact(Text(room["EndDate"]), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var end) || end <= start)
                    return Fail("入住或离店日期有误");
                room.Remove("Number");
                room.Remove("CheckInPerson");
                room["Count"] = count;
                room["Person"] = string.Join(",", persons);
                orderRooms.Add(room);
                foreach (string person in persons)
                    guests.Add(new JObject { ["Name"] = person });
            }
            order["Rooms"] = orderRooms;
            order["Guests"] = guests;
            order["TotalSales"] = Money(info["TotalSales"]);
            order["TotalFloor"] = Money(info["TotalFloor"]);
            store.PlaceOrder("hotel", order, Text(info["ClientContact"]));
            // Each room's approvers are those of its guests.
            foreach (JObject room in orderRooms)
                room["AuditStaff"] = string.Join(",", guests.Where(g => Text(room["Person"]).Split(',').Contains(Text(g["Name"])))
                    .SelectMany(g => Text(g["AuditStaff"]).Split(',', StringSplitOptions.RemoveEmptyEntries)).Distinct());
            return Ok(order.DeepClone(), "订单提交成功，订单号：" + Text(order["OrderCode"]));
        }

        public JObject Hotel_OrderList(JObject body)
        {
            var condition = (JObject)body["Condition"] ?? new JObject();
            string tmcAudit = Text(condition["TmcAudit"]);
            var orders = store.Items("hotelOrders").Where(o =>
                (Text(condition["ClientName"]) == "" || Text(o["ClientName"]) == Text(condition["ClientName"])) &&
                Text(o["OrderCode"]).Contains(Text(condition["OrderNo"])) &&
                Text(o["ContactName"]).Contains(Text(condition["ContactName"])) &&
                o["Rooms"].Any(r => Text(r["Person"]).Contains(Text(condition["Person"]))) &&
                (tmcAudit == "" || tmcAudit == "99" || Text(o["TmcAuditStatus"]) == tmcAudit));
            var page = Page(orders, condition);
            return Ok(new JObject { ["Total"] = page.Total, ["TotalPage"] = page.TotalPage, ["Orders"] = page.Items });
        }

        public JObject Hotel_OrderInfo(JObject body) => OrderInfo("hotel", body);

        // An amount as the pages show it, two decimals.
        static string Money(JToken amount)
        {
            try { return amount.Value<decimal>().ToString("F2", CultureInfo.InvariantCulture); }
            catch { return Text(amount); }
        }
    }
}
