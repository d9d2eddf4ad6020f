// Part of the booking-server stand-in: the partner's hotel searches (hotel/DomesticHotelSearch,
// hotel/DomesticHotelInfo, hotel/InternationalHotelSearch) on the seed's "hotels". A search keeps the
// hotels of the asked city on its side (the city's country: "0" domestic, "1" international) whose name,
// district or address holds the keyword; every rate is priced for each night of the stay, at its
// weekend price on Friday and Saturday nights.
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
        const int HotelPageSize = 4;

        /// <summary>
        /// One page of domestic hotels; result.total is the page count, each hotel has the hotelid
        /// that hotel/DomesticHotelInfo takes.
        /// </summary>
        public JObject hotel_DomesticHotelSearch(JObject request) =>
            SearchHotels(request, "0", (h, nights) => new JObject
            {
                ["hotelid"] = h["hotelid"], ["name"] = h["name"], ["address"] = h["address"], ["photo"] = h["photo"]
            });

        /// <summary>
        /// One page of international hotels with their rooms and nightly prices; result.total is the page count.
        /// </summary>
        public JObject hotel_InternationalHotelSearch(JObject request) =>
            SearchHotels(request, "1", (h, nights) => new JObject
            {
                ["name_cn"] = h["name"], ["address_cn"] = h["address"], ["photo"] = h["photo"], ["tel"] = h["tel"], ["city"] = h["city"],
                ["rooms"] = new JArray(h["rooms"].Select(r => new JObject { ["name_cn"] = r["name"], ["rates"] = Rates(r, nights) }))
            });

        /// <summary>
        /// A domestic hotel with its rooms and their rates priced for the stay.
        /// </summary>
        public JObject hotel_DomesticHotelInfo(JObject request)
        {
            var query = (JObject)request["Hotel"] ?? new JObject();
            var nights = Nights(query, out string error);
            if (error != null)
                return Fail(error);
            var hotel = store.Items("hotels").FirstOrDefault(h => Text(h["hotelid"]) == Text(query["HotelID"]) && HotelCountry(h) == "0");
            if (hotel == null)
                return Fail("酒店不存在：" + Text(query["HotelID"]));
            var info = (JObject)hotel.DeepClone();
            info["cityname"] = hotel["city"];
            info["rooms"] = new JArray(hotel["rooms"].Select(r =>
            {
                var room = (JObject)r.DeepClone();
                room["rates"] = Rates(r, nights);
                return room;
            }));
            return Ok(new JObject { ["hotelinfo"] = new JArray(info) });
        }

        JObject SearchHotels(JObject request, string country, Func<JObject, List<DateTime>, JObject> shape)
        {
            var query = (JObject)request["Hotel"] ?? new JObject();
            string city = Text(query["City"]), keyword = Text(query["Keyword"]).Trim();
            if (city == "")
                return Fail("请选择城市");
            var nights = Nights(query, out string error);
            if (error != null)
                return Fail(error);
            var found = store.Items("hotels").Where(h => Text(h["city"]) == city && HotelCountry(h) == country &&
                (Text(h["name"]) + " " + Text(h["districtname"]) + " " + Text(h["address"])).Contains(keyword, StringComparison.OrdinalIgnoreCase)).ToList();
            if (found.Count == 0)
                return Fail("没有找到符合条件的酒店");
            int page = int.TryParse(Text(query["Page"]), out var p) && p > 0 ? p : 1;
            int totalPage = (found.Count + HotelPageSize - 1) / HotelPageSize;
            var hotels = found.Skip((page - 1) * HotelPageSize).Take(HotelPageSize).Select(h => shape(h, nights));
            return Ok(new JObject { ["total"] = totalPage, ["hotels"] = new JArray(hotels) });
        }

        // The nights of the stay, CheckIn up to the day before CheckOut.
        static List<DateTime> Nights(JObject query, out string error)
        {
            error = null;
            var nights = new List<DateTime>();
            if (!DateTime.TryParseExact(Text(query["CheckIn"]), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var checkIn) ||
                !DateTime.TryParseExact(Text(query["CheckOut"]), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var checkOut))
                error = "入住或离店日期有误";
            else if (checkIn < DateTime.Today)
                error = "入住日期不能早于今天";
            else if (checkOut <= checkIn)
                error = "离店日期必须晚于入住日期";
            else
                for (var day = checkIn; day < checkOut; day = day.AddDays(1))
                    nights.Add(day);
            return nights;
        }

        // Each rate of a room with one price per night: "weekend" on Friday and Saturday nights, else "price".
        static JArray Rates(JToken room, List<DateTime> nights) =>
            new JArray(room["rates"].Select(rate => new JObject
            {
                ["desc"] = rate["desc"],
                ["prices"] = new JArray(nights.Select(day => new JObject
                {
                    ["date"] = day.ToString("yyyy-MM-dd"),
                    ["price"] = day.DayOfWeek == DayOfWeek.Friday || day.DayOfWeek == DayOfWeek.Saturday ? rate["weekend"] : rate["price"]
                }))
            }));

        string HotelCountry(JObject hotel) =>
            Text(store.Items("cities").FirstOrDefault(c => Text(c["name"]) == Text(hotel["city"]))?["country"]);
    }
}
