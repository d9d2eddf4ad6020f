// Part of the booking-server stand-in: the partner's train search (train/StationToStation) on the seed's
// daily schedule "trains". A search keeps the trains between the asked cities (or stations) that run on
// the asked date (a train with "dates" runs only on those days), sorted by departure, with each seat
// class's price and the seats left that day (the seed's seats less what orders took).
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using static DalnoviaApi.Store;

namespace DalnoviaApi
{
    public partial class PartnerApi
    {
        public JObject train_StationToStation(JObject request)
        {
            string from = Text(request["DepartureStation"]), to = Text(request["ArrivalStation"]), date = Text(request["Date"]);
            if (!DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                return Fail("乘车日期有误：" + date);
            if (day < DateTime.Today)
                return Fail("只能查询今天及以后的车次");
            var trains = store.Items("trains")
                .Where(t => Stops(t, "from", from) && Stops(t, "to", to) && RunsOn(t, date))
                .OrderBy(t => Text(t["fromtime"]))
                .Select(t => new JObject
                {
                    ["trainno"] = t["trainno"], ["fromstation"] = t["fromstation"], ["tostation"] = t["tostation"],
                    ["fromtime"] = t["fromtime"], ["totime"] = t["totime"], ["runtimespan"] = RunTime(t),
                    ["tickets"] = new JArray(t["tickets"].Select(k => new JObject
                    {
                        ["seatname"] = k["seatname"], ["price"] = k["price"], ["seats"] = SeatsLeft((JObject)k, date)
                    }))
                }).ToList();
            if (trains.Count == 0)
                return Fail(from + "至" + to + "在" + date + "没有车次");
            return Ok(new JObject { ["trains"] = new JArray(trains) });
        }

        /// <summary>
        /// The train of the schedule with this number, if it runs on the date.
        /// </summary>
        public static JObject FindTrain(Store store, string trainNo, string date) =>
            store.Items("trains").FirstOrDefault(t => Text(t["trainno"]) == trainNo && RunsOn(t, date));

        /// <summary>
        /// The seats a seat class has left on a date: its seats less those sold ("sold" counts per date).
        /// </summary>
        public static int SeatsLeft(JObject ticket, string date) =>
            Math.Max(0, (int)ticket["seats"] - ((int?)ticket["sold"]?[date] ?? 0));

        // A city matches its trains' "from"/"to" city, a station name its station.
        static bool Stops(JObject train, string end, string place) =>
            place != "" && (Text(train[end]) == place || Text(train[end + "station"]) == place);

        static bool RunsOn(JObject train, string date) =>
            train["dates"] == null || train["dates"].Any(d => Text(d) == date);

        // "4小时28分" (or "29分"); an arrival earlier than the departure is on the next day.
        static string RunTime(JObject train)
        {
            var span = TimeSpan.Parse(Text(train["totime"])) - TimeSpan.Parse(Text(train["fromtime"]));
            if (span < TimeSpan.Zero) span += TimeSpan.FromDays(1);
            return (span.Hours > 0 ? span.Hours + "小时" : "") + span.Minutes + "分";
        }
    }
}
