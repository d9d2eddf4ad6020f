/*
 * Builds a page of one-way domestic flight results for the route and date carried in a JSON
 * request string, doing all work in the constructor before any content is shown. It signs a flight
 * search with an MD5 of the search JSON plus a password, fetches the results, and on success also
 * fetches the client's record, whose FlightAddPrice markup is added to every displayed and booked
 * price. Each flight in every trip becomes a card showing times, airports, flight number and its
 * first seat's price. Tapping a card shows or hides a list of all its seats, each with a button
 * that builds an order JSON and opens FlightOrderBook.
 */
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Dalnovia.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Dalnovia.Initialization;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class FlightDomestic : ContentPage
    {
        /// <summary>
        /// RequestString is expected to be a JSON object with Departure, Arrival and StartDate;
        /// those three values feed the title, the signed search segment and the date of every order
        /// built below.
        /// </summary>
        public FlightDomestic(string RequestString)
        {
            // Login is checked before any data is fetched, so the search and client calls below
            // only run after it.
            Common.Login.CheckLogin();
            BackgroundColor = Color.FromHex("#F2F2F2");
            BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.flightbg.png");

            // City and airline lists are fetched once per page and passed as lookup text to every
            // GetCityName and GetAirLineName call, including those inside the booking click
            // handlers.
            string CityData = Common.Flight.GetCityList("0");
            string AirLineData = Common.Flight.GetAirLineList("");

            string ApiUrl = ApiConfig.ApiUrl + "flight/";

            JObject RequestJson = JsonConvert.DeserializeObject(RequestString) as JObject;
            // Title reads Departure-Arrival(StartDate); for example, Departure "CAN" and Arrival
            // "PEK" give a title starting "CAN-PEK(", then the date and a closing bracket.
            Title = Json.GetText(RequestJson["Departure"]) + "-" + Json.GetText(RequestJson["Arrival"]) + "(" + Json.GetText(RequestJson["StartDate"]) + ")";

            // Search body for one segment with fixed Type "0", Class "OW" and empty Cabin; only
            // the three segment values vary, inserted as raw text, so this exact string is both
            // what gets signed and what gets sent.
            string FlightString = "{\"Type\":\"0\",\"Class\":\"OW\",\"Cabin\":\"\",\"Segment\":[{\"Departure\":\"" + Json.GetText(RequestJson["Departure"]) + "\",\"Arrival\":\"" + Json.GetText(RequestJson["Arrival"]) + "\",\"Date\":\"" + Json.GetText(RequestJson["StartDate"]) + "\"}]}";
            // The signature is MD5 of the lowercased text of FlightString followed by the flight
            // password, lowercased again; it matches only if FlightString is embedded unchanged
            // below, so any edit to its field order or spacing changes the signature too.
            string SignText = FlightString + ApiConfig.FlightPassword;
            SignText = SignText.ToLower();
            SignText = Encryption.MD5(SignText).ToLower();
            // The Flight value is embedded as a nested JSON object rather than a quoted string,
            // keeping it identical to the signed text; Channel comes from the stored ClientCode
            // preference.
            string FlightUrl = "flightsearch?RequestJson={\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\",\"Sign\":\"" + SignText + "\",\"Flight\":" + FlightString + "}";
            // The whole request JSON travels in the query string of a single GET to the flight API
            // base plus "flightsearch".
            string FlightData = Http.Get(ApiUrl + FlightUrl);
            JObject FlightResult = JsonConvert.DeserializeObject(FlightData) as JObject;

            StackLayout All = new StackLayout();
            StackLayout FlightStackLayout = new StackLayout();
            // Any code other than "1" counts as no result: the server's message is placed inside
            // the brackets of the label, no cards are built, and the client lookup is skipped.
            if (FlightResult["code"].ToString() != "1")
            {
                Label NotExist = new Label
                {
                    Text = "对不起！暂无数据[" + Json.GetText(FlightResult["message"]) + "]"
                };
                FlightStackLayout.Children.Add(NotExist);
            }
            else
            {
                // Client info is fetched only when the search succeeded; the body is "=" followed
                // by a JSON object with the channel, password and the stored ClientClientCode as
                // the condition.
                StringBuilder ClientRequest = new StringBuilder();
                ClientRequest.Append("={")
                    .Append("\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\",")
                    .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")
                    .Append("\"Condition\":{")
                    .Append("\"ClientCode\":\"" + UserPreferences.Get("ClientClientCode") + "\"")
                    .Append("}")
                    .Append("}");
                string ClientData = Http.Post(ApiConfig.DalnoviaApiUrl + "Client/ClientInfo", ClientRequest.ToString());
                JObject Client = JsonConvert.DeserializeObject(ClientData) as JObject;

                // These controls are declared once and reassigned for each flight; every iteration
                // creates new instances, so earlier cards keep their own controls.
                StackLayout SegmentStackLayout;
                Label DepartureTimeLabel;
                Label ArrivalTimeLabel;
                Label PriceLabel;
                Label DepartureNameLabel;
                Label ArrivalNameLabel;
                Label SeatMsgLabel;
                Label FlightNoLabel;
                Label MoreSeatLabel;
                StackLayout BookStackLayout;
                StackLayout PriceStackLayout;
                StackLayout SeatMsgStackLayout;
                // Row index inside a flight's seat grid, one row per seat.
                int SeatRow;

                // Every flight in every trip's flights array becomes one card, appended in the
                // order the response lists them.
                foreach (JObject Trip in FlightResult["result"]["items"])
                {
                    Grid SegmentGrid;
                    StackLayout SeatStackLayout;
                    TapGestureRecognizer SeatTapGestureRecognizer;
                    Frame FramePrice;

                    foreach (JObject Item in Trip["flights"])
                    {
                        // 航班行程
                        SegmentStackLayout = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            Padding = new Thickness(5, 3, 3, 3),
                            BackgroundColor = Color.FromHex("#FFFFFF")
                        };
                        // Columns weighted 4:4:2 give 40%, 40% and 20% of the width; rows come
                        // into being from the row index passed to Children.Add: row 0 holds times
                        // and price, row 1 airports and seat message, row 2 flight number and the
                        // more-seats label.
                        SegmentGrid = new Grid
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            Padding = new Thickness(0, 0, 0, 0),
                            RowSpacing = 0,
                            ColumnSpacing = 0,
                            ColumnDefinitions = {
                            new ColumnDefinition{Width = new GridLength(4, GridUnitType.Star)},
                            new ColumnDefinition{Width = new GridLength(4, GridUnitType.Star)},
                            new ColumnDefinition{Width = new GridLength(2, GridUnitType.Star)}
                        }
                        };

                        // 航班时间
                        DepartureTimeLabel = new Label
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            FontSize = 18,
                            FontAttributes = FontAttributes.Bold,
                            Text = Json.GetText(Item["departuretime"]),
                            VerticalTextAlignment = TextAlignment.Center
                        };
                        SegmentGrid.Children.Add(DepartureTimeLabel, 0, 0);
                        ArrivalTimeLabel = new Label
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            FontSize = 18,
                            FontAttributes = FontAttributes.Bold,
                            Text = Json.GetText(Item["arrivaltime"]),
                            VerticalTextAlignment = TextAlignment.Center
                        };
                        SegmentGrid.Children.Add(ArrivalTimeLabel, 1, 0);

                        // 航班价格
                        PriceLabel = new Label
                        {
                            Text = "¥" + Numberic.AddPrice(Json.GetText(Item["seats"][0]["parprice"]), Json.GetText(Client["result"]["FlightAddPrice"]), "F0"),
                            HorizontalOptions = LayoutOptions.Fill,
                            FontSize = 14,
                            FontAttributes = FontAttributes.Bold,
                            VerticalTextAlignment = TextAlignment.End,
                            TextColor = Color.FromHex("#FF6600")
                        };
                        SegmentGrid.Children.Add(PriceLabel, 2, 0);

                        // 航班城市
                        DepartureNameLabel = new Label
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            Text = Common.Flight.GetCityName(Json.GetText(Item["departureairport"]), CityData),
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = 12,
                            TextColor = Color.FromHex("#999999")
                        };
                        SegmentGrid.Children.Add(DepartureNameLabel, 0, 1);
                        ArrivalNameLabel = new Label
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            Text = Common.Flight.GetCityName(Json.GetText(Item["arrivalairport"]), CityData),
                            VerticalTextAlignment = TextAlignment.Center,
                            FontSize = 12,
                            TextColor = Color.FromHex("#999999")
                        };
                        SegmentGrid.Children.Add(ArrivalNameLabel, 1, 1);
                        // Seat message of the same first seat whose price the card shows.
                        SeatMsgLabel = new Label
                        {
                            Text = Item["seats"][0]["seatmsg"].ToString(),
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalTextAlignment = TextAlignment.End,
                            FontSize = 12,
                            TextColor = Color.FromHex("#999999")
                        };
                        SegmentGrid.Children.Add(SeatMsgLabel, 2, 1);

                        // 航班号
                        FlightNoLabel = new Label
                        {
                            Text = Json.GetText(Item["flightno"]) + "(" + Json.GetText(Item["model"]) + ")",
                            HorizontalOptions = LayoutOptions.Start,
                            FontSize = 12,
                            TextColor = Color.FromHex("#999999")
                        };
                        SegmentGrid.Children.Add(FlightNoLabel, 0, 2);
                        // Created here but placed in the grid's bottom-right cell only after the
                        // seat list for this flight is built.
                        MoreSeatLabel = new Label
                        {
                            Text = "更多舱位 ︾",
                            HorizontalOptions = LayoutOptions.Fill,
                            VerticalTextAlignment = TextAlignment.End,
                            FontSize = 12,
                            TextColor = Color.FromHex("#FF4040")
                        };

                        // 仓位价格
                        Grid seatGrid = new Grid
                        {
                            IsVisible = false,
                            HorizontalOptions = LayoutOptions.Fill,
                            Padding = new Thickness(0, 0, 0, 0),
                            RowSpacing = 2,
                            ColumnSpacing = 0,
                            ColumnDefinitions = {
                            new ColumnDefinition{Width = new GridLength(4, GridUnitType.Star)},
                            new ColumnDefinition{Width = new GridLength(4, GridUnitType.Star)},
                            new ColumnDefinition{Width = new GridLength(2, GridUnitType.Star)}
                        }
                        };
                        // Reset for each flight so its seat list starts at row 0.
                        SeatRow = 0;
                        // One row per seat: marked-up price, seat message and a booking button, in
                        // the same 4:4:2 columns as the card so the columns line up.
                        foreach (JObject Seat in Item["seats"])
                        {
                            PriceStackLayout = new StackLayout();
                            PriceStackLayout.Children.Add(
                                new Label()
                                {
                                    FontSize = 12,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    Text = "¥" + Numberic.AddPrice(Json.GetText(Seat["parprice"]), Json.GetText(Client["result"]["FlightAddPrice"]), "F0"),
                                    TextColor = Color.FromHex("#FF6600")
                                }
                            );
                            seatGrid.Children.Add(PriceStackLayout, 0, SeatRow);

                            SeatMsgStackLayout = new StackLayout();
                            SeatMsgStackLayout.Children.Add(
                                new Label()
                                {
                                    FontSize = 12,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    Text = Json.GetText(Seat["seatmsg"]),
                                }
                            );
                            seatGrid.Children.Add(SeatMsgStackLayout, 1, SeatRow);

                            Button BookButton = new Button
                            {
                                Text = "预订",
                                FontSize = 12,
                                HeightRequest = 20,
                                WidthRequest = 60,
                                BackgroundColor = Color.FromHex("#FF4040"),
                                TextColor = Color.FromHex("#FFFFFF"),
                                Padding = new Thickness(2, 2, 2, 2)
                            };
                            // The handler captures this iteration's Item and Seat (foreach gives a
                            // fresh variable per pass), so each button books its own flight and
                            // seat; it also reuses RequestJson, CityData and AirLineData from the
                            // constructor.
                            BookButton.Clicked += async (s, e) =>
                            {
                                StringBuilder Order = new StringBuilder();
                                // Order holds one trip and one price entry with one seat; the
                                // airline code is the flight number's first two characters, so
                                // "CA1234" yields airlinecode "CA" and the name found for "CA" in
                                // the airline list. price is the marked-up figure, while
                                // settleprice is passed through from the seat unchanged.
                                Order.Append("{")
                                    .Append("\"type\":1,")
                                        .Append("\"trips\":[{")
                                            .Append("\"date\":\"" + Json.GetText(RequestJson["StartDate"]) + "\",")
                                            .Append("\"airline\":\"" + Common.Flight.GetAirLineName(Json.GetText(Item["flightno"]).Substring(0, 2), AirLineData) + "\",")
                                            .Append("\"airlinecode\":\"" + Json.GetText(Item["flightno"]).Substring(0, 2) + "\",")
                                            .Append("\"flightno\":\"" + Json.GetText(Item["flightno"]) + "\",")
                                            .Append("\"departureairportcode\":\"" + Json.GetText(Item["departureairport"]) + "\",")
                                            .Append("\"departureairportname\":\"" + Common.Flight.GetCityName(Json.GetText(Item["departureairport"]), CityData) + "\",")
                                            .Append("\"departuretime\":\"" + Json.GetText(Item["departuretime"]) + "\",")
                                            .Append("\"arrivalairportcode\":\"" + Json.GetText(Item["arrivalairport"]) + "\",")
                                            .Append("\"arrivalairportname\":\"" + Common.Flight.GetCityName(Json.GetText(Item["arrivalairport"]), CityData) + "\",")
                                            .Append("\"arrivaltime\":\"" + Json.GetText(Item["arrivaltime"]) + "\"")
                                        .Append("}],")
                                        .Append("\"prices\":[{")
                                            .Append("\"price\":\"" + Numberic.AddPrice(Json.GetText(Seat["parprice"]), Json.GetText(Client["result"]["FlightAddPrice"]), "F0") + "\",")
                                        .Append("\"settleprice\":\"" + Json.GetText(Seat["settleprice"]) + "\",")
                                        .Append("\"airporttax\":\"" + Json.GetText(Item["airporttax"]) + "\",")
                                        .Append("\"fueltax\":\"" + Json.GetText(Item["fueltax"]) + "\",")
                                        .Append("\"seats\":[{")
                                            .Append("\"seatmsg\":\"" + Json.GetText(Seat["seatmsg"]) + "\",")
                                            .Append("\"seatcode\":\"" + Json.GetText(Seat["seatcode"]) + "\"")
                                        .Append("}]")
                                    .Append("}]")
                                    .Append("}");

                                // Pushes the booking page on top, leaving this results page on the
                                // navigation stack beneath it.
                                await Navigation.PushAsync(new FlightOrderBook(Order.ToString()));
                            };
                            BookStackLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center };
                            BookStackLayout.Children.Add(BookButton);
                            seatGrid.Children.Add(BookStackLayout, 2, SeatRow);
                            SeatRow++;
                        }
                        // Wrapper for the seat grid, hidden at start like the grid itself.
                        SeatStackLayout = new StackLayout { IsVisible = false };
                        SeatStackLayout.Children.Add(seatGrid);
                        // SeatStackLayout is declared per trip and reassigned for each flight, so
                        // a lambda capturing it would see the last flight's layout; this
                        // per-flight local pins the handler to this card's own layout.
                        StackLayout berthStackLayout = SeatStackLayout;
                        SeatTapGestureRecognizer = new TapGestureRecognizer
                        {
                            NumberOfTapsRequired = 1
                        };
                        // Flips the seat list between shown and hidden on each single tap.
                        SeatTapGestureRecognizer.Tapped += (s, e) =>
                        {
                            if (berthStackLayout.IsVisible)
                            {
                                berthStackLayout.IsVisible = false;
                                seatGrid.IsVisible = false;
                            }
                            else
                            {
                                berthStackLayout.IsVisible = true;
                                seatGrid.IsVisible = true;
                            }
                        };
                        // The recognizer sits on the whole card, so a tap anywhere on it,
                        // including the more-seats label, toggles the seat list.
                        SegmentStackLayout.GestureRecognizers.Add(SeatTapGestureRecognizer);

                        SegmentGrid.Children.Add(MoreSeatLabel, 2, 2);
                        SegmentStackLayout.Children.Add(SegmentGrid);
                        SegmentStackLayout.Children.Add(seatGrid);
                        SegmentStackLayout.Children.Add(berthStackLayout);

                        // 行程搭载
                        FramePrice = new Frame
                        {
                            CornerRadius = 3,
                            Margin = new Thickness(3, 3, 3, 0),
                            HasShadow = false,
                            Padding = new Thickness(2, 0, 0, 0),
                            BackgroundColor = Color.FromHex("#FF4040"),
                            Content = SegmentStackLayout
                        };
                        FlightStackLayout.Children.Add(FramePrice);
                    }
                }
            }
            // Both outcomes end here: FlightStackLayout holds either the single no-data label or
            // every flight card.
            All.Children.Add(FlightStackLayout);

            // Wrapped in a ScrollView so a long result list can scroll, with 5 units of padding at
            // the bottom.
            ScrollView content = new ScrollView
            {
                Padding = new Thickness(0, 0, 0, 5),
                Content = All
            };

            // Set last, so the page takes the finished layout tree in one assignment.
            Content = content;
        }
    }
}
