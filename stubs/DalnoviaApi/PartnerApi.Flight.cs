// Part of the booking-server stand-in: the partner flight search (flight/flightsearch). It answers
// from the daily schedules in seed.json ("flights"): Type "0" (domestic) finds one segment's flights
// by city names, each with its fares per cabin; Type "1" (international) finds priced itineraries by
// city codes, one way or return, with their trips, transfers and per-segment cabins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using static DalnoviaApi.Store;

namespace DalnoviaApi
{
    public partial class PartnerApi
    {
        public JObject flight_FlightSearch(JObject request)
        {
            var flight = request["Flight"] as JObject;
            var segments = flight?["Segment"] as JArray;
            if (segments == null || segments.Count == 0)
                return Fail("缺少航段");
            var routes = new List<(JObject From, JObject To, DateTime Date)>();
            foreach (var segment in segments)
            {
                var from = City(Text(segment["Departure"]));
                var to = City(Text(segment["Arrival"]));
                if (from == null || to == null)
                    return Fail("未知的城市：" + (from == null ? Text(segment["Departure"]) : Text(segment["Arrival"])));
                if (!DateTime.TryParseExact(Text(segment["Date"]), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                    return Fail("日期格式错误：" + Text(segment["Date"]));
                if (date < DateTime.Today)
                    return Fail("出发日期不能早于今天");
                if (routes.Count > 0 && date < routes[0].Date)
                    return Fail("返程日期不能早于去程日期");
                routes.Add((from, to, date));
            }
            var flights = Text(flight["Type"]) == "1" ? International(routes, flight) : Domestic(routes[0]);
            if (flights.Count == 0)
                return Fail("没有符合条件的航班");
            return Ok(new JObject { ["items"] = new JArray(new JObject { ["flights"] = flights }) });
        }

        /// <summary>
        /// A city by its code or by a name the text starts with ("上海虹桥" is 上海).
        /// </summary>
        JObject City(string text) =>
            store.Items("cities").FirstOrDefault(c => string.Equals(Text(c["code"]), text, StringComparison.OrdinalIgnoreCase)) ??
            store.Items("cities").FirstOrDefault(c => text != "" && text.StartsWith(Text(c["name"])));

        // The flights of the day on a route that have not left yet, earliest first; seats cheapest first.
        JArray Domestic((JObject From, JObject To, DateTime Date) route)
        {
            var result = new JArray();
            foreach (var schedule in Schedules("0", route.From, route.To))
            {
                var fares = ((JArray)schedule["fares"]).Cast<JObject>().ToList();
                foreach (JObject f in ((JArray)schedule["flights"]).Cast<JObject>().OrderBy(f => Text(f["dep"])))
                {
                    if (route.Date.Add(TimeSpan.Parse(Text(f["dep"]))) <= DateTime.Now)
                        continue;
                    var seats = fares.Where(s => Text(f["seats"]).Contains(Text(s["seatcode"])))
                        .OrderBy(s => decimal.Parse(Text(s["parprice"]), CultureInfo.InvariantCulture))
                        .Select(s => new JObject
                        {
                            ["seatcode"] = s["seatcode"], ["seatmsg"] = s["seatmsg"], ["parprice"] = s["parprice"],
                            // The agency settles at the fare less its 3% commission.
                            ["settleprice"] = Math.Round(decimal.Parse(Text(s["parprice"]), CultureInfo.InvariantCulture) * 0.97m).ToString(CultureInfo.InvariantCulture)
                        });
                    result.Add(new JObject
                    {
                        ["flightno"] = f["flightno"], ["model"] = f["model"],
                        ["departureairport"] = schedule["from"], ["arrivalairport"] = schedule["to"],
                        ["departuretime"] = f["dep"], ["arrivaltime"] = f["arr"],
                        ["airporttax"] = schedule["airporttax"], ["fueltax"] = schedule["fueltax"],
                        ["seats"] = new JArray(seats)
                    });
                }
            }
            return result;
        }

        // One card per itinerary (one way) or per outbound and return pair, each priced per product
        // and cabin that both directions offer.
        JArray International(List<(JObject From, JObject To, DateTime Date)> routes, JObject flight)
        {
            var result = new JArray();
            if (!(flight["Passenger"] is JArray passengers) || passengers.Sum(p => (int?)p["Number"] ?? 0) < 1)
                return result;
            var options = routes.Select(r => Schedules("1", r.From, r.To).Where(s => Departure(s, r.Date) > DateTime.Now)
                .Select(s => (Schedule: s, Date: r.Date)).ToList()).ToList();
            IEnumerable<List<(JObject Schedule, DateTime Date)>> cards = options[0].Select(o => new List<(JObject, DateTime)> { o });
            foreach (var more in options.Skip(1))
                cards = cards.SelectMany(c => more.Select(m => c.Concat(new[] { m }).ToList()));
            foreach (var card in cards.OrderBy(c => string.Join("|", c.Select(t => Departure(t.Schedule, t.Date).ToString("yyyy-MM-dd HH:mm")))))
            {
                var prices = new JArray();
                foreach (JObject fare in (JArray)card[0].Schedule["fares"])
                {
                    var matched = card.Select(t => ((JArray)t.Schedule["fares"]).Cast<JObject>().FirstOrDefault(f =>
                        Text(f["producttype"]) == Text(fare["producttype"]) && Text(f["seatname"]) == Text(fare["seatname"]))).ToList();
                    if (matched.Any(m => m == null))
                        continue;
                    decimal ticket = matched.Sum(m => decimal.Parse(Text(m["ticketprice"]), CultureInfo.InvariantCulture));
                    decimal tax = matched.Sum(m => decimal.Parse(Text(m["tax"]), CultureInfo.InvariantCulture));
                    prices.Add(new JObject
                    {
                        ["producttype"] = fare["producttype"],
                        // One cabin per flown segment, in segment order.
                        ["classinfo"] = new JArray(card.SelectMany((t, i) => ((JArray)t.Schedule["legs"]).Select(_ =>
                            new JObject { ["seatname"] = matched[i]["seatname"], ["seatcode"] = matched[i]["seatcode"] }))),
                        ["adultprice"] = new JObject
                        {
                            ["ticketprice"] = ticket.ToString(CultureInfo.InvariantCulture), ["tax"] = tax.ToString(CultureInfo.InvariantCulture),
                            ["settlementpricewithtax"] = (ticket + tax).ToString(CultureInfo.InvariantCulture)
                        }
                    });
                }
                if (prices.Count == 0)
                    continue;
                result.Add(new JObject
                {
                    ["trips"] = new JArray(card.Select(t => Trip(t.Schedule, t.Date))),
                    ["prices"] = new JArray(prices.OrderBy(p => decimal.Parse(Text(p["adultprice"]["settlementpricewithtax"]), CultureInfo.InvariantCulture)))
                });
            }
            return result;
        }

        IEnumerable<JObject> Schedules(string area, JObject from, JObject to) =>
            store.Items("flights").Where(s => Text(s["area"]) == area && Text(s["from"]) == Text(from["code"]) && Text(s["to"]) == Text(to["code"]));

        // A leg's local departure or arrival on a trip that starts on date ("depday"/"arrday" count days after it).
        static DateTime At(JToken leg, string time, string day, DateTime date) =>
            date.AddDays((int?)leg[day] ?? 0).Add(TimeSpan.Parse(Text(leg[time])));

        static DateTime Departure(JObject schedule, DateTime date) => At(schedule["legs"][0], "dep", "depday", date);

        static string Span(int minutes, bool words) => words
            ? (minutes / 60 > 0 ? minutes / 60 + "小时" : "") + (minutes % 60 > 0 ? minutes % 60 + "分钟" : "")
            : (minutes / 60).ToString("00") + ":" + (minutes % 60).ToString("00");

        // A trip: times are local, so its duration is the flying time plus the waits between legs.
        static JObject Trip(JObject schedule, DateTime date)
        {
            var legs = ((JArray)schedule["legs"]).ToList();
            int minutes = 0;
            for (int i = 0; i < legs.Count; i++)
                minutes += (int)legs[i]["minutes"] + (i == 0 ? 0 : (int)(At(legs[i], "dep", "depday", date) - At(legs[i - 1], "arr", "arrday", date)).TotalMinutes);
            return new JObject
            {
                ["departuretime"] = At(legs[0], "dep", "depday", date).ToString("yyyy-MM-dd HH:mm"),
                ["arrivetime"] = At(legs[^1], "arr", "arrday", date).ToString("yyyy-MM-dd HH:mm"),
                ["duration"] = Span(minutes, false),
                ["departureairport"] = schedule["from"], ["arrivalairport"] = schedule["to"],
                ["transfercity"] = schedule["transfer"] ?? "",
                ["flightno"] = string.Join("/", legs.Select(l => Text(l["flightno"]))),
                ["details"] = new JArray(legs.Select(l => new JObject
                {
                    ["duration"] = Span((int)l["minutes"], true),
                    ["departuretime"] = At(l, "dep", "depday", date).ToString("yyyy-MM-dd HH:mm"),
                    ["flightno"] = l["flightno"], ["departureairport"] = l["from"], ["arriveairport"] = l["to"]
                }))
            };
        }
    }
}
