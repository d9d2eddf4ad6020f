/*
 * Builds a flight search results page from a JSON request string holding Departure, Arrival,
 * StartDate, EndDate and TripType. The constructor composes a signed search query, sends it to the
 * flight API with an HTTP GET, then posts to the client info endpoint to read a FlightAddPrice
 * value that is applied to the displayed and booked fares. Each returned flight becomes a card
 * with a trip grid and a fare grid. While the card is built, a per-card order trips fragment is
 * accumulated, and each fare's booking button joins it with a prices fragment and opens
 * FlightOrderBook with the result. All requests and layout happen inside the constructor, so the
 * page is complete before it is shown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class FlightInternational : ContentPage
    {
        //国际航班
        public FlightInternational (String RequestString)
        {
            // Runs the login check before any request is built or sent.
            Common.Login.CheckLogin();
            BackgroundColor = Color.FromHex("#F2F2F2");
            this.BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.flightbg.png");

            // City and airline lists are loaded once with an empty filter and reused for every
            // code-to-name lookup on the page.
            var city = Common.Flight.GetCityList("");
            var AirLines = Common.Flight.GetAirLineList("");
            var url = Common.ApiConfig.ApiUrl + "flight/";
            // RequestString must be a JSON object, because the deserialized value is cast straight
            // to JObject.
            JObject jobj = (JObject)JsonConvert.DeserializeObject(RequestString);
            Title = Common.Json.GetText(jobj["Departure"]) + "-" + Common.Json.GetText(jobj["Arrival"]) + "(" + Common.Json.GetText(jobj["StartDate"]) + ")";

            // Class is "OW" only when TripType is "0" and "RT" for any other value, while segments
            // below are added only for "0" or "1", so any other TripType sends RT with an empty
            // segment list.
            string Segment = "{\"Type\":\"1\",\"Class\":\"" + (Common.Json.GetText(jobj["TripType"]) == "0" ? "OW" : "RT") + "\",\"Cabin\":\"ECONOMY\",\"Segment\":[";

            // TripType must be present here, because ToString is called directly on the token
            // rather than through Common.Json.GetText.
            if (jobj["TripType"].ToString() == "0")
            {
                // One-way adds a single segment from the departure city code to the arrival city
                // code on StartDate.
                Segment += "{\"Departure\":\"" + Common.Flight.GetCityCode(Common.Json.GetText(jobj["Departure"]), city) + "\",\"Arrival\":\"" + Common.Flight.GetCityCode(Common.Json.GetText(jobj["Arrival"]), city) + "\",\"Date\":\"" + Common.Json.GetText(jobj["StartDate"]) + "\"}";
            }

            if (jobj["TripType"].ToString() == "1")
            {
                // The first round-trip segment ends with a comma so the return segment can follow,
                // with the cities swapped and EndDate as its date.
                Segment += "{\"Departure\":\"" + Common.Flight.GetCityCode(Common.Json.GetText(jobj["Departure"]), city) + "\",\"Arrival\":\"" + Common.Flight.GetCityCode(Common.Json.GetText(jobj["Arrival"]), city) + "\",\"Date\":\"" + Common.Json.GetText(jobj["StartDate"]) + "\"},";
                Segment += "{\"Departure\":\"" + Common.Flight.GetCityCode(Common.Json.GetText(jobj["Arrival"]), city) + "\",\"Arrival\":\"" + Common.Flight.GetCityCode(Common.Json.GetText(jobj["Departure"]), city) + "\",\"Date\":\"" + Common.Json.GetText(jobj["EndDate"]) + "\"}";
            }
            Segment += "],\"Passenger\":[";
            // The search always asks for exactly one adult passenger ("ADT", Number 1).
            Segment += "{\"Type\":\"ADT\",\"Number\":1}";
            Segment += "]}";
            
            // The signature input is the exact Segment text followed by FlightPassword, lowercased
            // before hashing.
            string sign = Segment + Common.ApiConfig.FlightPassword;
            sign = sign.ToLower();

            sign = Common.Encryption.MD5(sign);


            // The digest is lowercased again, so its case does not depend on what
            // Common.Encryption.MD5 returns.
            sign = sign.ToLower();
            // The Flight value embeds the same Segment string that was hashed, so the two must
            // stay identical for the signature to cover the query.
            var paramString = "flightsearch?RequestJson={\"Channel\":\"" + Dalnovia.Initialization.UserPreferences.Get("ClientCode") + "\",\"Sign\":\"" + sign + "\",\"Flight\":" + Segment + "}";

            var GetResult = Common.Http.Get(url + paramString);

            // The response is read as an object with code, message and result.items.
            JObject jo = (JObject)JsonConvert.DeserializeObject(GetResult);
            StackLayout ss = new StackLayout { };
            StackLayout StackContent = new StackLayout { };
            // Any code other than "1" shows one apology label containing the API message and
            // builds no cards.
            if (jo["code"].ToString() != "1")
            {
                Label title = new Label { Text = "对不起！暂无数据[" + jo["message"] + "]" };
                StackContent.Children.Add(title);
            }
            else
            {
                StringBuilder Api = new StringBuilder();
                // The request body is the text "=" followed by a JSON object with Channel,
                // Password and Condition.ClientCode, where Condition.ClientCode is read from the
                // ClientClientCode preference.
                Api.Append("={").Append("\"Channel\":\"" + Dalnovia.Initialization.UserPreferences.Get("ClientCode") + "\",")
                .Append("\"Password\":\"" + Common.ApiConfig.FlightPassword + "\",")
                .Append("\"Condition\":{")
                .Append("\"ClientCode\":\"" + Dalnovia.Initialization.UserPreferences.Get("ClientClientCode") + "\"")
                .Append("}")
                .Append("}");
                string GetClient = Common.Http.Post(Common.ApiConfig.DalnoviaApiUrl + "Client/ClientInfo", Api.ToString());
                // Client["result"]["FlightAddPrice"] is read again for every displayed fare and
                // for every booking.
                JObject Client = (JObject)JsonConvert.DeserializeObject(GetClient);

                // Order and OrderPrice are shared by every card and button on the page; a click
                // clears and rebuilds both, so they only ever hold the data of the last clicked
                // fare.
                StringBuilder Order = new StringBuilder();
                StringBuilder OrderPrice = new StringBuilder();
                // The data is nested as items, then flights (one card each), then trips (display
                // rows), then details (legs written into the order).
                foreach (JObject flightitem in jo["result"]["items"])
                {
                    foreach (JObject FlightDetail in flightitem["flights"])
                    {
                        StringBuilder OrderTrip = new StringBuilder();
                        // TripCount counts detail legs across all trips of this card and sets how
                        // many price entries a booking emits.
                        int TripCount = 0;
                        // OrderTrip belongs to this card and is captured by each of its booking
                        // handlers; every leg appended later ends with a comma, and those trailing
                        // commas are removed when the order is assembled.
                        OrderTrip.Append("{")
                            .Append("\"type\":2,")
                            .Append("\"trips\":[");

                        StackLayout ContentItem = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            Padding = new Thickness(3, 0, 0, 0),
                            BackgroundColor = Color.FromHex("#FFFFFF")
                        };
                        Grid TripItem = new Grid
                        {
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            Padding = new Thickness(0, 0, 0, 0),
                            RowSpacing = 0,
                            ColumnSpacing = 0
                        };
                        // The three star columns in a 3.5 : 3 : 3.5 ratio hold the departure side,
                        // the middle details and the arrival side.
                        TripItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.5, GridUnitType.Star) });
                        TripItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                        TripItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.5, GridUnitType.Star) });
                        // TripRow advances by three for each trip (times, airports, airline info),
                        // so two trips use rows 0 to 5.
                        int TripRow = 0;
                        foreach (JObject flight in FlightDetail["trips"])
                        {

                            // Convert.ToDateTime throws on text it cannot parse; only hours and
                            // minutes are shown.
                            Label departuretime = new Label
                            {
                                HorizontalOptions = LayoutOptions.Fill,

                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                FontSize = 16,
                                FontAttributes = FontAttributes.Bold,
                                Text = Convert.ToDateTime(Common.Json.GetText(flight["departuretime"])).ToString("HH:mm")

                            };
                            TripItem.Children.Add(departuretime, 0, TripRow);

                            // Turns an "H:MM" duration into words, for example "2:30" becomes
                            // "2小时30分钟".
                            Label duration = new Label
                            {

                                HorizontalOptions = LayoutOptions.Fill,

                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                TextColor = Color.FromHex("#999999"),
                                FontSize = 10,
                                Text = Common.Json.GetText(flight["duration"]).Replace(":", "小时") + "分钟"

                            };
                            TripItem.Children.Add(duration, 1, TripRow);



                            Label arrivetime = new Label
                            {
                                HorizontalOptions = LayoutOptions.Fill,

                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                FontSize = 16,
                                FontAttributes = FontAttributes.Bold,
                                Text = Convert.ToDateTime(Common.Json.GetText(flight["arrivetime"])).ToString("HH:mm")

                            };
                            TripItem.Children.Add(arrivetime, 2, TripRow);



                            TripRow++;

                            Label departureairport = new Label
                            {
                                HorizontalOptions = LayoutOptions.Fill,

                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                TextColor = Color.FromHex("#999999"),
                                FontSize = 14,
                                Text = Common.Flight.GetCityName(Common.Json.GetText(flight["departureairport"]), city)

                            };
                            TripItem.Children.Add(departureairport, 0, TripRow);




                            // An empty transfercity shows "直飞"; otherwise "中转" followed by the
                            // transfer city.
                            Label transfercity = new Label
                            {

                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalTextAlignment = TextAlignment.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                TextColor = Color.FromHex("#999999"),
                                FontSize = 10,
                                Text = Common.Json.GetText(flight["transfercity"])!="" ? "中转"+ Common.Json.GetText(flight["transfercity"]) : "直飞"

                            };
                            TripItem.Children.Add(transfercity, 1, TripRow);



                            Label arrivalairport = new Label
                            {
                                HorizontalOptions = LayoutOptions.Fill,

                                HorizontalTextAlignment = TextAlignment.Center,
                                TextColor = Color.FromHex("#999999"),
                                FontSize = 14,
                                Text = Common.Flight.GetCityName(Common.Json.GetText(flight["arrivalairport"]), city)

                            };
                            TripItem.Children.Add(arrivalairport, 2, TripRow);

                            TripRow++;
                            // The airline line takes its own row and spans all three columns, so
                            // it is added first and then positioned with Grid.SetRow, SetColumn
                            // and SetColumnSpan.
                            Label flightinfo = new Label
                            {
                                HorizontalOptions = LayoutOptions.Fill,

                                TextColor = Color.FromHex("#999999"),
                                FontSize = 10,
                                Text = Common.Flight.GetAirLineNames(Common.Json.GetText(flight["flightno"]), AirLines)

                            };
                            TripItem.Children.Add(flightinfo);
                            Grid.SetRow(flightinfo, TripRow);
                            Grid.SetColumn(flightinfo, 0);
                            Grid.SetColumnSpan(flightinfo, 3);

                            TripRow++;


                            // Each detail leg adds one entry to the order trips and increments
                            // TripCount.
                            foreach (JObject trip in flight["details"])
                            {
                                TripCount++;
                                var detailduration = Common.Json.GetText(trip["duration"]);
                                string hh = "0"; string mi = "0";
                                int hour = 0; int minutess = 0;
                                // Parses text such as "2小时30分钟": hh is the part before 小时 ("2"),
                                // and mi is the part before 分钟 ("2小时30") until the next line keeps
                                // only what follows 小时 ("30"), giving 2 h 30 min.
                                if (detailduration.Contains("小时")) hh = Regex.Split(detailduration, "小时", RegexOptions.IgnoreCase)[0].Trim();
                                if (detailduration.Contains("分钟")) mi = Regex.Split(detailduration, "分钟", RegexOptions.IgnoreCase)[0].Trim();
                                if (mi.Contains("小时")) mi = Regex.Split(mi, "小时", RegexOptions.IgnoreCase)[1].Trim();
                                // A part that is missing or not numeric falls back to 0, so "45分钟"
                                // gives hour 0 and minutes 45.
                                hour = Convert.ToInt32(Common.Numberic.IsNumberic(hh) ? hh : "0");
                                minutess = Convert.ToInt32(Common.Numberic.IsNumberic(mi) ? mi : "0");

                                // The airline code is the first two characters of flightno, which
                                // therefore needs at least two characters; arrivaltime is computed
                                // as the departure time plus the parsed duration rather than read
                                // from the response.
                                OrderTrip.Append("{ ")
                                    .Append("\"date\":\"" + Convert.ToDateTime(Common.Json.GetText(trip["departuretime"])).ToString("yyyy-MM-dd") + "\",")
                                    .Append("\"airline\":\"" + Common.Flight.GetAirLineName(Common.Json.GetText(trip["flightno"]).Substring(0, 2), AirLines) + "\",")
                                    .Append("\"airlinecode\":\"" + Common.Json.GetText(trip["flightno"]).Substring(0, 2) + "\",")
                                    .Append("\"flightno\":\"" + Common.Json.GetText(trip["flightno"]) + "\",")
                                    .Append("\"departureairportcode\":\"" + Common.Json.GetText(trip["departureairport"]) + "\",")
                                    .Append("\"departureairportname\":\"" + Common.Flight.GetCityName(Common.Json.GetText(trip["departureairport"]), city) + "\",")
                                    .Append("\"departuretime\":\"" + Convert.ToDateTime(Common.Json.GetText(trip["departuretime"])).ToString("HH:mm") + "\",")
                                    .Append("\"arrivalairportcode\":\"" + Common.Json.GetText(trip["arriveairport"]) + "\",")
                                    .Append("\"arrivalairportname\":\"" + Common.Flight.GetCityName(Common.Json.GetText(trip["arriveairport"]), city) + "\",")
                                    .Append("\"arrivaltime\":\"" + Convert.ToDateTime(Common.Json.GetText(trip["departuretime"])).AddHours(hour).AddMinutes(minutess).ToString("HH:mm") + "\"")
                                    .Append("},");
                            }

                        }
                        // The comma after the trips array separates it from the prices fragment
                        // that a booking appends.
                        OrderTrip.Append("],");
                        ContentItem.Children.Add(TripItem);
                        Grid PriceItem = new Grid
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            Padding = new Thickness(0, 0, 0, 0),
                            RowSpacing = 2,
                            ColumnSpacing = 0
                        };
                        // The six columns hold product type, cabin, ticket price, tax,
                        // tax-inclusive price and the booking button.
                        PriceItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                        PriceItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        PriceItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                        PriceItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                        PriceItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                        PriceItem.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        // These labels are declared once and replaced for each fare row; each
                        // row's controls are added to the grid before the next replacement.
                        int PriceRow = 0; Label producttype = new Label(); Label cabin = new Label(); Label adultprice = new Label(); Label tax = new Label(); Label settlementpricewithtax = new Label();

                        // Each fare adds one row to the grid and gets its own booking handler.
                        foreach (JObject price in FlightDetail["prices"])
                        {
                            OrderPrice.Clear();
                            producttype = new Label
                            {
                                HorizontalOptions = LayoutOptions.Fill,

                                VerticalTextAlignment = TextAlignment.Center,
                                FontSize = 9,
                                Text = Common.Flight.GetPruductType(Common.Json.GetText(price["producttype"]))
                            };
                            PriceItem.Children.Add(producttype, 0, PriceRow);

                            // Only the first classinfo seat name is shown, so classinfo must hold
                            // at least one entry.
                            cabin = new Label
                            {

                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalTextAlignment = TextAlignment.Center,
                                FontSize = 10,
                                Text = Common.Json.GetText(price["classinfo"][0]["seatname"])

                            };
                            PriceItem.Children.Add(cabin, 1, PriceRow);

                            // The value Common.Numberic.AddPrice returns for the ticket price and
                            // FlightAddPrice is converted to decimal and shown with two decimals.
                            adultprice = new Label
                            {

                                HorizontalOptions = LayoutOptions.Fill,

                                VerticalTextAlignment = TextAlignment.Center,

                                FontSize = 10,
                                TextColor = Color.FromHex("#FF6600"),
                                Text = "票:¥" +Convert.ToDecimal(Common.Numberic.AddPrice(Common.Json.GetText(price["adultprice"]["ticketprice"]), Common.Json.GetText(Client["result"]["FlightAddPrice"]), "F0")).ToString("F2")
                            };
                            PriceItem.Children.Add(adultprice, 2, PriceRow);
                            // Tax is shown as the API returns it, with no FlightAddPrice applied.
                            tax = new Label
                            {

                                HorizontalOptions = LayoutOptions.Fill,

                                VerticalTextAlignment = TextAlignment.Center,

                                FontSize = 10,
                                TextColor = Color.FromHex("#FF6600"),
                                Text = "税:¥" + Common.Json.GetText(price["adultprice"]["tax"])
                            };
                            PriceItem.Children.Add(tax, 3, PriceRow);

                            settlementpricewithtax = new Label
                            {

                                HorizontalOptions = LayoutOptions.Fill,

                                VerticalTextAlignment = TextAlignment.Center,

                                FontSize = 10,
                                TextColor = Color.FromHex("#FF0000"),
                                Text = "含税:¥" + Convert.ToDecimal(Common.Numberic.AddPrice(Common.Json.GetText(price["adultprice"]["settlementpricewithtax"]), Common.Json.GetText(Client["result"]["FlightAddPrice"]), "F0")).ToString("F2")
                            };
                            PriceItem.Children.Add(settlementpricewithtax, 4, PriceRow);

                            Button ok = new Button
                            {
                                Text = "预订",
                                FontSize = 10,
                                HeightRequest = 20,
                                WidthRequest = 60,
                                BackgroundColor = Color.FromHex("#FF4040"),
                                TextColor = Color.FromHex("#FFFFFF"),
                                Padding = new Thickness(2, 2, 2, 2)
                            };
                            StackLayout stackokbutton = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.Center,
                                HeightRequest = 30,
                                Children =
                            {
                                ok
                            }
                            };
                            // The handler captures this fare's price object together with the
                            // card's TripCount and OrderTrip, which are complete by the time a
                            // user can tap the button.
                            ok.Clicked += async (s, e) =>
                            {
                                OrderPrice.Clear();
                                OrderPrice.Append("\"prices\":[");
                                // Emits TripCount - 1 placeholder entries with zero prices, so the
                                // total number of price entries equals TripCount; with TripCount 3
                                // there are two zero entries and then the priced one, and with
                                // TripCount 0 the loop is skipped but one entry is still written.
                                for (int i = 0; i < TripCount - 1; i++)
                                {
                                    OrderPrice.Append("{\"price\":\"0\",")
                                        .Append("\"settleprice\":\"0\",")
                                        .Append("\"airporttax\":\"0\",")
                                        .Append("\"fueltax\":\"0\",")
                                        .Append("\"seats\":[");
                                    // Every classinfo seat of the fare is listed in each
                                    // placeholder entry.
                                    foreach (JObject Seat in price["classinfo"])
                                    {
                                        OrderPrice.Append("{ ")
                                            .Append("\"seatmsg\":\"" + Common.Json.GetText(Seat["seatname"]) + "\",")
                                            .Append("\"seatcode\":\"" + Common.Json.GetText(Seat["seatcode"]) + "\"")
                                            .Append("},");
                                    }
                                    OrderPrice.Append("]},");
                                }

                                // The final entry holds the AddPrice result of
                                // settlementpricewithtax as price and the raw
                                // settlementpricewithtax as settleprice.
                                OrderPrice
                                    .Append("{\"price\":\"" + Common.Numberic.AddPrice(Common.Json.GetText(price["adultprice"]["settlementpricewithtax"]), Common.Json.GetText(Client["result"]["FlightAddPrice"]), "F0") + "\",")
                                    .Append("\"settleprice\":\"" + Common.Json.GetText(price["adultprice"]["settlementpricewithtax"]) + "\",")
                                    .Append("\"airporttax\":\"0\",")
                                    .Append("\"fueltax\":\"0\",")
                                    .Append("\"seats\":[");
                                foreach (JObject Seat in price["classinfo"])
                                {
                                    OrderPrice.Append("{ ")
                                        .Append("\"seatmsg\":\"" + Common.Json.GetText(Seat["seatname"]) + "\",")
                                        .Append("\"seatcode\":\"" + Common.Json.GetText(Seat["seatcode"]) + "\"")
                                        .Append("},");
                                }
                                // The first "]}" closes the last seats list and its entry; the
                                // second closes the prices array and the object opened with
                                // "type":2.
                                OrderPrice.Append("]}");
                                OrderPrice.Append("]}");

                                Order.Clear();
                                // Replace(",]", "]") removes the trailing commas the loops left
                                // before each closing bracket in both fragments.
                                Order.Append(OrderTrip.ToString().Replace(",]", "]") + OrderPrice.ToString().Replace(",]", "]"));

                                // The assembled order JSON text is the only data passed to
                                // FlightOrderBook.
                                await Navigation.PushAsync(new FlightOrderBook(Order.ToString()));


                            };
                            PriceItem.Children.Add(stackokbutton, 5, PriceRow);

                            PriceRow++;

                        }



                        ContentItem.Children.Add(PriceItem);

                        // The frame's red background with 2 units of left padding around the white
                        // content leaves a red strip along the card's left edge.
                        Frame frame = new Frame
                        {
                            Margin = new Thickness(3, 3, 3, 0),
                            Padding = new Thickness(2, 0, 0, 0),
                            BackgroundColor = Color.FromHex("#FF4040"),
                            CornerRadius = 3,
                            HasShadow = false,
                            Content = ContentItem
                        };



                        StackContent.Children.Add(frame);
                    }
                }
            }

            // The content is wrapped in a ScrollView because the number of cards and fare rows is
            // not bounded.
            ss.Children.Add(StackContent);
            ScrollView sv = new ScrollView
            {
                Padding = new Thickness(0, 0, 0, 5),
                Content = ss

            };
            
            // Content is set once, after the whole layout has been built.
            Content = sv;
        }
        
    }
}
