/*
 * Shows the domestic train timetable between two stations for one date, with seat prices, and lets
 * the user book a seat or change the date and filters. All the work happens in the constructor. It
 * reads the search from a JSON request string and fetches the timetable unless one is passed in.
 * It then fetches client data for the price markup and builds one card per train that passes the
 * type and time filters. A filter or date change does not redraw in place: it pushes a fresh
 * instance built from a new request string and removes the current page. Filter changes pass on
 * the timetable JSON already loaded, while date changes pass an empty string so the new date is
 * fetched.
 */
using Acr.UserDialogs;
using Dalnovia.Common;
using static Dalnovia.Initialization;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    /// <summary>
    /// The page is built entirely in code in the constructor below; no InitializeComponent call is
    /// made.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class TrainDomestic : ContentPage
    {
        /// <summary>
        /// RequestString must be a JSON object with StartDate, StartCity, EndCity, TrainType and
        /// TrainTime; TrainType and TrainTime are comma lists, and an empty list means no filter.
        /// JsonString is a timetable response already fetched for the same date and stations, or an
        /// empty string to fetch one.
        /// </summary>
        public TrainDomestic(string RequestString, string JsonString)
        {
            // The filter checkboxes are declared here and assigned inside the layout initializers
            // further down, so the handlers and SearchStart can read them once the tree exists.
            CheckBox typeGCCheckBox;
            CheckBox typeDCheckBox;
            CheckBox typeCheckBox;

            CheckBox sixCheckBox;
            CheckBox twelveCheckBox;
            CheckBox eighteenCheckBox;
            CheckBox twentyFourCheckBox;

            // Assigned inline in the toolbar initializer; their click handlers are attached after
            // the layout is built.
            Button prevButton;
            Button nextButton;

            Common.Login.CheckLogin();

            // top stacks the toolbar, the filters and the scrolling list; mids collects one frame
            // per train or a single message label; row is replaced for each train.
            StackLayout top = new StackLayout();
            StackLayout mids = new StackLayout();
            StackLayout row = new StackLayout();

            BackgroundColor = Color.FromHex("#F2F2F2");
            // Stays false until a checkbox handler sets it, so SearchStart does nothing before
            // then; the initial IsChecked values are set before any handler is attached.
            bool SearchStatus = false;
            // These values are captured by SearchStart and the button handlers, which rebuild the
            // next request from them.
            string StartDate = "", StartCity = "", EndCity = "", TrainType = "", TrainTime = "", JsonData = "";
            this.BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.trainbg.png");

            // Any exception while parsing, fetching or building the list is caught below and shown
            // as one message in place of the list; the toolbar and filters are still built
            // afterwards.
            try
            {
                var RequestJson = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(RequestString);
                var ApiUrl = ApiConfig.ApiUrl + "train/";

                // Json.GetText reads each field as text; the rest of the page compares these
                // values with "" to mean unset.
                StartDate = Json.GetText(RequestJson["StartDate"]);
                StartCity = Json.GetText(RequestJson["StartCity"]);
                EndCity = Json.GetText(RequestJson["EndCity"]);
                TrainType = Json.GetText(RequestJson["TrainType"]);
                TrainTime = Json.GetText(RequestJson["TrainTime"]);
                // Kept in JsonData so the filter handlers can hand the same timetable to the next
                // page instance.
                JsonData = JsonString;

                Title = StartCity + "-" + EndCity;
                // An empty JsonString means no timetable was handed in, as on first open or after
                // a date change, so one is requested here.
                if (JsonData == "")
                {
                    // The sign is the lower-cased MD5 hex of the parameters in alphabetical key
                    // order, joined as name=value pairs with &, followed by the key; the whole
                    // string is lower-cased before hashing. Changing the order, the names or the
                    // casing changes the sign that is sent.
                    var Sign = Encryption.MD5(("ArrivalStation=" + EndCity + "&Channel=" + UserPreferences.Get("ClientCode") + "&Date=" + StartDate + "&DepartureStation=" + StartCity + "&key=" + ApiConfig.TrainPassword).ToLower()).ToLower();
                    // The request JSON goes straight into the query string as RequestJson and
                    // carries the same Channel, stations and date that went into the sign.
                    var TrainJosn = "StationToStation?RequestJson={\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\", \"Sign\":\"" + Sign + "\", \"DepartureStation\":\"" + StartCity + "\",\"ArrivalStation\":\"" + EndCity + "\",\"Date\":\"" + StartDate + "\"}";

                    JsonData = Http.Get(ApiUrl + TrainJosn);
                }
                var JosnObject = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(JsonData);

                // Only a code of "1" counts as success; any other code shows the server's message
                // in place of the list.
                if (Json.GetText(JosnObject["code"]) != "1")
                {
                    var text = new Label { Text = "对不起！暂无数据[" + Json.GetText(JosnObject["message"]) + "]" };
                    mids.Children.Add(text);
                }
                else
                {
                    // Client info is fetched once per page, only on success, and its
                    // result.TrainAddPrice is applied to every ticket price below.
                    var ApiUrl2 = ApiConfig.DalnoviaApiUrl;
                    var sb = new StringBuilder();
                    // The body is "=" followed by a JSON object with Channel, Password and a
                    // Condition that names the client code from preferences.
                    sb.Append("={")
                        .Append("\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\",")
                        .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")
                        .Append("\"Condition\":{")
                        .Append("\"ClientCode\":\"" + UserPreferences.Get("ClientClientCode") + "\"")
                        .Append("}")
                        .Append("}");
                    var ClientString = Http.Post(ApiUrl2 + "Client/ClientInfo", sb.ToString());
                    var Client = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(ClientString);

                    // These holders are replaced with new layouts for each train; the empty ones
                    // made here are never added to the page.
                    var divFromTime = new StackLayout();
                    var divTrainNo = new StackLayout();
                    var divToTime = new StackLayout();
                    var divTrainStations = new StackLayout();
                    var divSpanTime = new StackLayout();
                    var divToStations = new StackLayout();

                    string TrainNo = "";
                    string FromTime = "";
                    // Each train in result.trains becomes one card unless the type or time filter
                    // drops it.
                    foreach (JObject Item in JosnObject["result"]["trains"])
                    {
                        TrainNo = Json.GetText(Item["trainno"]);
                        FromTime = Json.GetText(Item["fromtime"]);
                        // A train passes when the first letter of its number appears in TrainType,
                        // or TrainType is empty, and, when TrainTime is set, DataTime.IsExistence
                        // accepts its departure time. Example: TrainType "G,C" keeps "G1234",
                        // since "G" is contained, and drops "K56".
                        if ((TrainType.Contains(TrainNo.Substring(0, 1)) || TrainType == "") && (TrainTime == "" || DataTime.IsExistence(TrainTime, FromTime)))
                        {
                            // White background inside the yellow frame below; the frame's 2-unit
                            // left padding leaves a yellow strip at the card's left edge.
                            row = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                Padding = new Thickness(3, 3, 0, 3),
                                BackgroundColor = Color.FromHex("#FFFFFF")
                            };

                            // Three columns with star widths 3.5:3:3.5. Row 0 holds departure
                            // time, train number and arrival time; row 1 holds from station, run
                            // time and to station.
                            Grid grid1 = new Grid
                            {
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Margin = new Thickness(5, 0, 5, 0),
                                RowSpacing = 0,
                                ColumnSpacing = 0
                            };
                            //设置宽度
                            grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.5, GridUnitType.Star) });
                            grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                            grid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3.5, GridUnitType.Star) });

                            divFromTime = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                Children =
                                {
                                    new Label {
                                        HorizontalOptions =LayoutOptions.Fill,
                                        Text=Json.GetText(Item["fromtime"]),
                                        VerticalTextAlignment=TextAlignment.Center,
                                        FontSize=16,
                                        FontAttributes=FontAttributes.Bold
                                    }
                                }
                            };
                            // Grid.Children.Add takes column then row, so this is column 0 of row
                            // 0.
                            grid1.Children.Add(divFromTime, 0, 0);

                            divTrainNo = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                Children =
                                {
                                    new Label {
                                        HorizontalOptions =LayoutOptions.Fill,
                                        Text=TrainNo,
                                        FontSize=16,
                                        VerticalTextAlignment =TextAlignment.Center,
                                        FontAttributes=FontAttributes.Bold,
                                        TextColor=Color.FromHex("#0080C0")
                                    }
                                }
                            };
                            grid1.Children.Add(divTrainNo, 1, 0);

                            divToTime = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                Children =
                                {
                                    new Label {
                                        HorizontalOptions =LayoutOptions.Fill,
                                        Text=Json.GetText(Item["totime"]),
                                        VerticalTextAlignment =TextAlignment.Center,
                                        FontSize=16,
                                        FontAttributes=FontAttributes.Bold
                                    }
                                }
                            };
                            grid1.Children.Add(divToTime, 2, 0);

                            divTrainStations = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                Children = {
                                    new Label {
                                        Text=Json.GetText(Item["fromstation"]),
                                        FontSize=14
                                    }
                                }
                            };
                            // Placing a child at row 1 creates the second row implicitly; no
                            // RowDefinitions are added.
                            grid1.Children.Add(divTrainStations, 0, 1);

                            divSpanTime = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                Children =
                                {
                                    new Label {
                                        Text=Json.GetText(Item["runtimespan"]),
                                        VerticalTextAlignment=TextAlignment.Center,
                                        FontSize=10
                                    }
                                }
                            };
                            grid1.Children.Add(divSpanTime, 1, 1);

                            divToStations = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                Children =
                                {
                                    new Label {
                                        Text=Json.GetText(Item["tostation"]),
                                        VerticalTextAlignment=TextAlignment.Center,
                                        FontSize=14
                                    }
                                }
                            };
                            grid1.Children.Add(divToStations, 2, 1);

                            // One row per ticket class, in four equal columns: seat name, price
                            // with markup, seats left and the book button.
                            Grid grid2 = new Grid
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                RowSpacing = 2,
                                ColumnSpacing = 0
                            };
                            //设置宽度
                            grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
                            grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
                            grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
                            grid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });

                            // rows is the next free grid2 row and goes up once per ticket, so a
                            // train with three seat classes fills rows 0 to 2.
                            var rows = 0;
                            var divSeatName = new StackLayout();
                            var divPrice = new StackLayout();
                            var divSeats = new StackLayout();
                            var divBook = new StackLayout();
                            foreach (JObject Ticket in Item["tickets"])
                            {
                                divSeatName = new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.End,
                                    HeightRequest = 20,
                                    Children =
                                        {
                                            new Label {
                                                HorizontalOptions=LayoutOptions.Fill,
                                                VerticalTextAlignment=TextAlignment.Center,
                                                Text=Json.GetText(Ticket["seatname"]),
                                                FontSize=12
                                            }
                                        }
                                };

                                divPrice = new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.End,
                                    HeightRequest = 20,
                                    Children = {
                                           new Label {
                                                // The shown price is Numberic.AddPrice of the ticket
                                                // price and the client's TrainAddPrice, formatted
                                                // with "F0". The booking payload below computes the
                                                // same value, so the page and the order carry the
                                                // same price.
                                                HorizontalOptions=LayoutOptions.Fill,
                                                VerticalTextAlignment=TextAlignment.Center,
                                                TextColor = Color.FromHex("#FF6600"),
                                                Text="¥"+Numberic.AddPrice(Json.GetText(Ticket["price"]), Json.GetText(Client["result"]["TrainAddPrice"]),"F0"),
                                                FontSize =12
                                            }
                                        }
                                };

                                divSeats = new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.End,
                                    HeightRequest = 20,
                                    Children = {
                                            new Label {
                                                // Shows the ticket's seats value as text between the
                                                // two characters, with no number parsing.
                                                HorizontalOptions=LayoutOptions.Fill,
                                                VerticalTextAlignment=TextAlignment.Center,
                                                Text="余"+Json.GetText(Ticket["seats"])+"张",
                                                FontSize=12
                                            }
                                        }
                                };

                                // The button is greyed and disabled only when the seats text is
                                // exactly "0"; any other text, including an empty one, leaves it
                                // enabled.
                                Button putOrder = new Button
                                {
                                    Text = "预订",
                                    FontSize = 12,
                                    HeightRequest = 20,
                                    WidthRequest = 40,
                                    BackgroundColor = Json.GetText(Ticket["seats"]) == "0" ? Color.FromHex("#CCCCCC") : Color.FromHex("#FFC300"),
                                    TextColor = Color.FromHex("#FFFFFF"),
                                    IsEnabled = Json.GetText(Ticket["seats"]) == "0" ? false : true,
                                    Padding = new Thickness(2, 2, 2, 2)
                                };
                                // Item and Ticket are foreach iteration variables, and C# gives
                                // each iteration its own copy, so each button's closure books its
                                // own train and seat class.
                                putOrder.Clicked += async (s, e) =>
                                {
                                    var sb = new StringBuilder();
                                    // Payload for TrainOrderBook: the date from the original
                                    // request, the train's number, stations and times, the
                                    // marked-up price and the seat name, all as strings.
                                    sb.Append("{")
                                        .Append("\"date\":\"" + Json.GetText(RequestJson["StartDate"]) + "\",")
                                        .Append("\"trainno\":\"" + Json.GetText(Item["trainno"]) + "\",")
                                        .Append("\"fromstation\":\"" + Json.GetText(Item["fromstation"]) + "\",")
                                        .Append("\"fromtime\":\"" + Json.GetText(Item["fromtime"]) + "\",")
                                        .Append("\"tostation\":\"" + Json.GetText(Item["tostation"]) + "\",")
                                        .Append("\"totime\":\"" + Json.GetText(Item["totime"]) + "\",")
                                        .Append("\"price\":\"" + Numberic.AddPrice(Json.GetText(Ticket["price"]), Json.GetText(Client["result"]["TrainAddPrice"]), "F0") + "\",")
                                        .Append("\"seatname\":\"" + Json.GetText(Ticket["seatname"]) + "\"")
                                        .Append("}");
                                    // Unlike the filter and date changes, booking pushes without
                                    // removing this page, so going back returns to the results.
                                    await Navigation.PushAsync(new TrainOrderBook(sb.ToString()));
                                };
                                divBook = new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.Center,
                                    HeightRequest = 20,
                                    Children = {
                                            putOrder
                                        }
                                };

                                // The four cells of one ticket share the same grid2 row.
                                grid2.Children.Add(divSeatName, 0, rows);
                                grid2.Children.Add(divPrice, 1, rows);
                                grid2.Children.Add(divSeats, 2, rows);
                                grid2.Children.Add(divBook, 3, rows);
                                rows++;
                            }

                            // Card content: the times grid above and the ticket grid below.
                            row.Children.Add(grid1);
                            row.Children.Add(grid2);

                            Frame frame = new Frame
                            {
                                Margin = new Thickness(3, 3, 3, 0),
                                Padding = new Thickness(2, 0, 0, 0),
                                BackgroundColor = Color.FromHex("#FFC300"),
                                CornerRadius = 3,
                                HasShadow = false,
                                Content = row
                            };

                            // Only trains that pass the filter add a frame; if none pass, mids
                            // stays empty and no message is shown.
                            mids.Children.Add(frame);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Same wording as the failed-code message, with the exception message in the
                // brackets.
                Label text = new Label { Text = "对不起！暂无数据[" + x.Message + "]" };
                mids.Children.Add(text);
            }

            // Only the list scrolls; the toolbar and the filters stay above it.
            ScrollView scrollView = new ScrollView
            {
                Padding = new Thickness(0, 0, 0, 5),
                Content = mids
            };

            // Toolbar: previous day, the date with its weekday, next day. prevButton is disabled
            // when the day before StartDate is earlier than today: for today, yesterday is
            // earlier, so it is disabled; for tomorrow, the previous day equals today, so it stays
            // enabled. nextButton has no limit. The weekday is passed to DataTime.ToWeek as the
            // DayOfWeek number, Sunday 0 to Saturday 6.
            var toolBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(5, 5, 5, 5),
                Children = {
                    (prevButton = new Button{
                        HorizontalOptions = LayoutOptions.Start, Text="前一天", BackgroundColor=Color.FromHex("#FFFFFF"),TextColor=Color.FromHex("#0099CC"),Padding=new Thickness(0,0,0,0),FontSize=14,HeightRequest=30,IsEnabled=(Convert.ToDateTime(StartDate).AddDays(-1)<DateTime.Now.Date?false:true)}),
                    new Label{HorizontalOptions=LayoutOptions.CenterAndExpand,VerticalTextAlignment = TextAlignment.Center,Text=StartDate+"(周"+DataTime.ToWeek(((int)Convert.ToDateTime(StartDate).DayOfWeek).ToString())+")",FontSize=16,FontAttributes=FontAttributes.Bold },
                    (nextButton = new Button{
                        HorizontalOptions = LayoutOptions.End, Text="后一天", BackgroundColor=Color.FromHex("#FFFFFF"),TextColor=Color.FromHex("#0099CC"),Padding=new Thickness(0,0,0,0),FontSize=14,HeightRequest=30})
                }
            };

            // Two rows of checkboxes whose starting states are read back from the request. A box
            // is checked when TrainType or TrainTime contains one of its letters or values, or
            // when that string is empty, so an unfiltered search shows every box checked.
            var search = new StackLayout
            {
                Padding = new Thickness(5, 5, 5, 5),
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Children = {
                    new StackLayout{
                        // The first box covers G and C, the second D, and the third every other
                        // letter it lists; the same letter sets are written back by SearchStart.
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Margin = new Thickness(0,0,0,0),
                        Children={
                                (typeGCCheckBox=new CheckBox{IsChecked=(TrainType.Contains("G") || TrainType.Contains("C")||string.IsNullOrEmpty(TrainType)?true:false),HorizontalOptions=LayoutOptions.Start,Color=Color.FromHex("#FFC300"),Margin=new Thickness(0,0,0,0),WidthRequest=30,HeightRequest=30}),
                                new Label {HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = 12,Margin=new Thickness(0, 0, 0, 0), Text = "G/C-高铁" },
                                (typeDCheckBox=new CheckBox{IsChecked=(TrainType.Contains("D")||string.IsNullOrEmpty(TrainType)?true:false),HorizontalOptions=LayoutOptions.Start,Color=Color.FromHex("#FFC300"),Margin=new Thickness(0,0,0,0),WidthRequest=30,HeightRequest=30}),
                                new Label {HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = 12,Margin=new Thickness(0, 0, 0, 0), Text = "D-动车" },
                                (typeCheckBox=new CheckBox{IsChecked=(TrainType.Contains("Z")||TrainType.Contains("T")||TrainType.Contains("K")||TrainType.Contains("Y")||TrainType.Contains("S")||TrainType.Contains("L")||TrainType.Contains("A")||TrainType.Contains("W")||TrainType.Contains("Q")||TrainType.Contains("H")||TrainType.Contains("V")||TrainType.Contains("B")||TrainType.Contains("U")||string.IsNullOrEmpty(TrainType)?true:false),HorizontalOptions=LayoutOptions.Start,Color=Color.FromHex("#FFC300"),Margin=new Thickness(0,0,0,0),WidthRequest=30,HeightRequest=30}),
                                new Label {HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = 12,Margin=new Thickness(0, 0, 0, 0), Text = "普通列车" }

                        }
                    },
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Margin=new Thickness(0,0.5,0,0),
                        Padding=new Thickness(0,0,0,0),
                        Children={
                                (sixCheckBox=new CheckBox{IsChecked=(TrainTime.Contains("6")||string.IsNullOrEmpty(TrainTime)?true:false),HorizontalOptions=LayoutOptions.Start,Color=Color.FromHex("#FFC300"),Margin=new Thickness(0,0,0,0),WidthRequest=30,HeightRequest=30}),
                                new Label {HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = 12,Margin=new Thickness(0, 0, 0, 0), Text = "0-6点     " },
                                (twelveCheckBox=new CheckBox{IsChecked=(TrainTime.Contains("12")||string.IsNullOrEmpty(TrainTime)?true:false),HorizontalOptions=LayoutOptions.Start,Color=Color.FromHex("#FFC300"),Margin=new Thickness(0,0,0,0),WidthRequest=30,HeightRequest=30}),
                                new Label {HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = 12,Margin=new Thickness(0, 0, 0, 0), Text = "6-12点 " },
                                (eighteenCheckBox=new CheckBox{IsChecked=(TrainTime.Contains("18")||string.IsNullOrEmpty(TrainTime)?true:false),HorizontalOptions=LayoutOptions.Start,Color=Color.FromHex("#FFC300"),Margin=new Thickness(0,0,0,0),WidthRequest=30,HeightRequest=30}),
                                new Label {HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = 12,Margin=new Thickness(0, 0, 0, 0), Text = "12-18点" },
                                (twentyFourCheckBox=new CheckBox{IsChecked=(TrainTime.Contains("24")||string.IsNullOrEmpty(TrainTime)?true:false),HorizontalOptions=LayoutOptions.Start,Color=Color.FromHex("#FFC300"),Margin=new Thickness(0,0,0,0),WidthRequest=30,HeightRequest=30}),
                                new Label {HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = 12,Margin=new Thickness(0, 0, 0, 0), Text = "18-24点"       }
                        }
                    }
                }
            };

            // Rebuilds the TrainType and TrainTime lists from all seven boxes and replaces this
            // page with a new instance for the same date and stations. It passes JsonData, so the
            // timetable is filtered again without a new request.
            async Task SearchStart()
            {
                if (SearchStatus)
                {
                    // The loading dialog stays up while the new page's constructor runs and is
                    // dismissed when the using block is disposed.
                    using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
                    {
                        // The short delay yields before the new constructor's work starts, which
                        // gives the loading dialog a chance to appear.
                        await Task.Delay(100);
                        // Example: with G/C and D checked, "G,C" plus "D," gives "G,CD,", trimmed
                        // to "G,CD". Both the train filter and the box states test single letters
                        // with Contains, so the joined letters still match G, C and D.
                        var trainType = typeGCCheckBox.IsChecked ? "G,C" : "";
                        trainType += typeDCheckBox.IsChecked ? "D," : "";
                        trainType += typeCheckBox.IsChecked ? "Z,T,K,Y,S,L,A,W,Q,H,V,B,U," : "";
                        // TrimEnd drops the trailing comma. If no type box is checked the result
                        // is empty, which the next page treats as no filter: it shows all types
                        // with every type box checked.
                        trainType = trainType.TrimEnd(',');
                        // One value per box, 6, 12, 18 and 24. Example: 6-12 and 12-18 checked
                        // gives "12,18," and then "12,18" after trimming.
                        var trainTime = sixCheckBox.IsChecked ? "6," : "";
                        trainTime += twelveCheckBox.IsChecked ? "12," : "";
                        trainTime += eighteenCheckBox.IsChecked ? "18," : "";
                        trainTime += twentyFourCheckBox.IsChecked ? "24," : "";
                        trainTime = trainTime.TrimEnd(',');
                        // The request JSON is rebuilt by concatenation from the captured date and
                        // stations plus the new lists.
                        await Navigation.PushAsync(new TrainDomestic("{\"StartDate\":\"" + StartDate + "\",\"StartCity\":\"" + StartCity + "\",\"EndCity\":\"" + EndCity + "\",\"TrainType\":\"" + trainType + "\",\"TrainTime\":\"" + trainTime + "\"}", JsonData));
                        // Removing this page after the push leaves only the new instance in the
                        // stack, so going back skips the older result.
                        Navigation.RemovePage(this);
                    }
                }
            }

            // Every checkbox handler sets SearchStatus and calls SearchStart, so each single
            // toggle rebuilds the page.
            typeGCCheckBox.CheckedChanged += async (s, e) =>
            {
                SearchStatus = true;
                await SearchStart();
            };
            typeDCheckBox.CheckedChanged += async (s, e) =>
            {
                SearchStatus = true;
                await SearchStart();
            };
            typeCheckBox.CheckedChanged += async (s, e) =>
            {
                SearchStatus = true;
                await SearchStart();
            };
            sixCheckBox.CheckedChanged += async (s, e) =>
            {
                SearchStatus = true;
                await SearchStart();
            };
            twelveCheckBox.CheckedChanged += async (s, e) =>
            {
                SearchStatus = true;
                await SearchStart();
            };
            eighteenCheckBox.CheckedChanged += async (s, e) =>
            {
                SearchStatus = true;
                await SearchStart();
            };
            twentyFourCheckBox.CheckedChanged += async (s, e) =>
            {
                SearchStatus = true;
                await SearchStart();
            };

            // The date buttons move StartDate by one day and format it as yyyy-MM-dd. They clear
            // both filters and pass an empty timetable, so the new date is fetched with every box
            // checked.
            prevButton.Clicked += async (s, e) =>
            {
                using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
                {
                    await Task.Delay(100);
                    await Navigation.PushAsync(new TrainDomestic("{\"StartDate\":\"" + Convert.ToDateTime(StartDate).AddDays(-1).ToString("yyyy-MM-dd") + "\",\"StartCity\":\"" + StartCity + "\",\"EndCity\":\"" + EndCity + "\",\"TrainType\":\"\",\"TrainTime\":\"\"}", ""));
                    // As in SearchStart, the current page is removed so only the new date's page
                    // remains in the stack.
                    Navigation.RemovePage(this);
                }
            };
            // Same as prevButton but one day forward.
            nextButton.Clicked += async (s, e) =>
            {
                using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
                {
                    await Task.Delay(100);
                    await Navigation.PushAsync(new TrainDomestic("{\"StartDate\":\"" + Convert.ToDateTime(StartDate).AddDays(1).ToString("yyyy-MM-dd") + "\",\"StartCity\":\"" + StartCity + "\",\"EndCity\":\"" + EndCity + "\",\"TrainType\":\"\",\"TrainTime\":\"\"}", ""));
                    Navigation.RemovePage(this);
                }
            };

            // The order added here is the order on screen: toolbar, filters, list.
            top.Children.Add(toolBar);
            top.Children.Add(search);
            top.Children.Add(scrollView);

            Content = top;
        }
    }
}
