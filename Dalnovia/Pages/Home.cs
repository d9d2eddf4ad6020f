/*
 * Builds a signed-in home screen from three synchronous HTTP posts made in the constructor. The
 * posts run in a fixed order: the client record comes first, because its short name, client code
 * and assigned service contact feed the later trip and message requests and the service section.
 * Each response is parsed into a JObject, and its "result" node drives one section of a vertical
 * layout. The sections are a header image, a four-button shortcut grid, a trip list, unread
 * messages and a service-contact card. Tapping a trip, a message or a shortcut pushes another
 * page. Message taps go through RemindJump, which marks the message read before navigating.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Dalnovia.Common;
using static Dalnovia.Initialization;
using Dalnovia.Pages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class Home : ContentPage
    {
        /// <summary>
        /// All network and layout work happens here, so each call blocks until the page is built. A
        /// failed or malformed response surfaces as an exception from this constructor rather than
        /// as a partially drawn page.
        /// </summary>
        public Home()
        {
            // Runs before any UserPreferences read below. The ClientCode, ClientClientCode and
            // ContactName values used in every request come from preferences that a signed-in
            // session is expected to hold.
            Common.Login.CheckLogin();

            // Hides the navigation bar only for this page. Pages pushed from here keep their own
            // setting.
            NavigationPage.SetHasNavigationBar(this, false);

            Title = "月划算";
            BackgroundColor = Color.FromHex("#F2F2F2");
            BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.otherbg.png");


            StackLayout content = new StackLayout();

            //{   头部初始化
            StringBuilder ParJson = new StringBuilder();
            // The body starts with "=" followed by a hand-built JSON object. Channel and Password
            // identify the caller, and Condition carries the client code to look up. Values here
            // are concatenated without escaping, so they must not contain quotes.
            ParJson.Append("={").Append("\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\",").Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",").Append("\"Condition\":{").Append("\"ClientCode\":\"" + UserPreferences.Get("ClientClientCode") + "\"").Append("}").Append("}");
            // Http.Post returns the raw response text, which is parsed next. Its
            // result.ClientShortName, result.ClientCode and result.ClientKeFu fields are read
            // further down, so this call must stay first.
            string ResultJson = Http.Post(ApiConfig.DalnoviaApiUrl + "Client/ClientInfo", ParJson.ToString());
            JObject Client = (JObject)JsonConvert.DeserializeObject(ResultJson);

            // Full-width header image stretched with Aspect.Fill, so its aspect ratio follows the
            // screen width.
            content.Children.Add(new StackLayout{HorizontalOptions = LayoutOptions.Fill, Padding = new Thickness(0, 0, 0, 0), Margin=new Thickness(0, 0, 0, 0), Children = { new Image {HorizontalOptions = LayoutOptions.Fill, Aspect = Aspect.Fill, Source = ImageSource.FromResource("Dalnovia.Resource.maintop.png")} } });
            //}   头部结束

            //{   功能区开始
            StackLayout FunStack = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand};
            // Shortcut grid with a single row. Each of the four cells holds an image button
            // stacked above its caption.
            Grid FunGrid = new Grid { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.StartAndExpand, Padding = new Thickness(5, 5, 5, 5) };
            // All four columns have an equal 2.5 star weight, so each takes 2.5/10, a quarter of
            // the grid width.
            FunGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            FunGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            FunGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            FunGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });

            ImageButton FlightButton = new ImageButton { BackgroundColor = Color.FromHex("#FF4040"), CornerRadius = 5, HeightRequest = 70, WidthRequest = 40, Source = ImageSource.FromResource("Dalnovia.Resource.flight.png") };
            // The loading dialog stays up until PushAsync finishes, then the using block disposes
            // it. Awaiting the 100 ms delay first returns control to the UI loop so the dialog can
            // draw before the next page is constructed. The other three buttons repeat this
            // pattern with their own page.
            FlightButton.Clicked += async (s, e) => { using (UserDialogs.Instance.Loading("请稍后，数据加载中...")){ await Task.Delay(100); await Navigation.PushAsync(new Flight()); } };
            StackLayout FunStackOne = new StackLayout{ Orientation = StackOrientation.Vertical, Children = {
                FlightButton,
                new Label{Text = "机票", FontAttributes = FontAttributes.Bold, FontSize =  16, TextColor = Color.FromHex("#333333"), HorizontalOptions = LayoutOptions.Center}
            }};
            // Children.Add(view, column, row) places the cell at column 0, row 0. The next three
            // go to columns 1, 2 and 3.
            FunGrid.Children.Add(FunStackOne, 0, 0);
            ImageButton HotelButton = new ImageButton { BackgroundColor = Color.FromHex("#FF571A"), CornerRadius = 5, HeightRequest = 70, WidthRequest = 40, Source = ImageSource.FromResource("Dalnovia.Resource.hotel.png") };
            HotelButton.Clicked += async (s, e) => { using (UserDialogs.Instance.Loading("请稍后，数据加载中...")){ await Task.Delay(100); await Navigation.PushAsync(new Hotel()); } };
            StackLayout FunStackTwo = new StackLayout{ Children = {
                HotelButton,
                new Label{Text = "酒店", FontAttributes = FontAttributes.Bold, FontSize =  16, TextColor = Color.FromHex("#333333"), HorizontalOptions = LayoutOptions.Center}
            }};
            FunGrid.Children.Add(FunStackTwo, 1, 0);
            ImageButton TrainButton = new ImageButton { BackgroundColor = Color.FromHex("#FFC300"), CornerRadius = 5, HeightRequest = 70, WidthRequest = 40, Source = ImageSource.FromResource("Dalnovia.Resource.train.png") };
            TrainButton.Clicked += async (s, e) => { using (UserDialogs.Instance.Loading("请稍后，数据加载中...")){ await Task.Delay(100); await Navigation.PushAsync(new Train()); } };
            StackLayout FunStackThree = new StackLayout{ Children = {
                TrainButton,
                new Label{Text = "火车票", FontAttributes = FontAttributes.Bold, FontSize =  16, TextColor = Color.FromHex("#333333"), HorizontalOptions = LayoutOptions.Center}
            }};
            FunGrid.Children.Add(FunStackThree, 2, 0);
            ImageButton VisaButton = new ImageButton { BackgroundColor = Color.FromHex("#0080DF"), CornerRadius = 5, HeightRequest = 70, WidthRequest = 40, Source = ImageSource.FromResource("Dalnovia.Resource.visa.png") };
            VisaButton.Clicked += async (s, e) => { using (UserDialogs.Instance.Loading("请稍后，数据加载中...")){ await Task.Delay(100); await Navigation.PushAsync(new Visa()); } };
            StackLayout FunStackFour = new StackLayout{ Children = {
                VisaButton,
                new Label{Text = "签证", FontAttributes = FontAttributes.Bold, FontSize =  16, TextColor = Color.FromHex("#333333"), HorizontalOptions = LayoutOptions.Center}
            }};
            FunGrid.Children.Add(FunStackFour, 3, 0);
            FunStack.Children.Add(FunGrid); 

            // The grid is wrapped in a borderless, shadowless Frame with a white border and 3-unit
            // margin and padding.
            content.Children.Add(new Frame { HasShadow = false, CornerRadius = 2F, Margin = new Thickness(3, 3, 3, 3), Padding = new Thickness(3, 3, 3, 3), BorderColor = Color.FromHex("#FFFFFF"), Opacity=50, Content = FunStack } );
            //}   功能区结束

            //{   行程安排开始
            StackLayout JourKuang = new StackLayout { Padding = new Thickness(5, 5, 5, 5), BackgroundColor = Color.FromHex("#FFFFFF"), Margin = new Thickness(0, 0, 0, 0), Children = {
                new StackLayout{BackgroundColor = Color.FromHex("#EEEEEE"), Padding = new Thickness(0, 0, 0, 0.5), Children = {
                    new StackLayout{HorizontalOptions = LayoutOptions.Fill, BackgroundColor = Color.FromHex("#FFFFFF"), Padding = new Thickness(0, 3, 0, 2), Children = {
                        new Label { HeightRequest = 30, TextColor = Color.FromHex("#333"), FontAttributes = FontAttributes.Bold, FontSize = 16, Text = "我的行程"}
                    }}
                } }
            }};
            // The same builder is reused for each request, so it must be cleared before appending
            // the next body.
            ParJson.Clear();
            // Asks for page 1 with 10 orders per page, statuses "0,1,2", and trips dated from
            // today to today plus 70 days. For example, if run on 1 March the window ends on 10
            // May. ClientName goes through JsonConvert.ToString, which adds its own quotes and
            // escapes, so no quotes are appended around it. The 99 values are sent as-is for
            // TicketStatus, Type and Tmc.
            ParJson.Append("={").Append("\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\",").Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",").Append("\"Condition\":{").Append("\"PageNumber\":10,").Append("\"Page\":1, ").Append("\"OrderNo\":\"\", ").Append("\"Statuss\":\"0,1,2\",").Append("\"ClientName\":" + JsonConvert.ToString(Json.GetText(Client["result"]["ClientShortName"])) + ", ").Append("\"GuestName\":\"\", ").Append("\"StartDate\":\"\", ").Append("\"EndDate\":\"\", ").Append("\"TripStartDate\":\"" + DateTime.Now.ToString("yyyy-MM-dd") + "\", ").Append("\"TripEndDate\":\"" + DateTime.Now.AddDays(70).ToString("yyyy-MM-dd") + "\",").Append("\"TicketStatus\":99, ").Append("\"Type\":99,").Append("\"Tmc\":99").Append("}").Append("}");
            // Posted to Flight/OrderList, so only the orders that endpoint returns are listed, one
            // label per trip.
            ResultJson = Http.Post(ApiConfig.DalnoviaApiUrl + "Flight/OrderList", ParJson.ToString());
            JObject OrderList = (JObject)JsonConvert.DeserializeObject(ResultJson);
            StackLayout PlanLayout = new StackLayout();
            // Total is read as text and converted with a fallback argument of 0. Only a positive
            // count enters the loop; otherwise one placeholder label is shown instead.
            if(Numberic.ConvertToInt32(Json.GetText(OrderList["result"]["Total"]), 0) > 0){
                // Orders are nested: each order holds a Trips array. An order with three trips
                // produces three labels.
                foreach(JObject Order in OrderList["result"]["Orders"]){
                    foreach(JObject Trip in Order["Trips"]){
                        // Each label joins start date, flight number, start city with time, and
                        // end city with time into one line.
                        Label FlightLabel = new Label{ TextColor = Color.FromHex("#888888"), FontSize =  14, HeightRequest = 30, VerticalTextAlignment = TextAlignment.Center, Text = Json.GetText(Trip["StartDate"]) + "  " + Json.GetText(Trip["AirNo"]) + "  " + Json.GetText(Trip["StartCity"]) + Json.GetText(Trip["StartTime"]) + " - " + Json.GetText(Trip["EndCity"]) + Json.GetText(Trip["EndTime"])};
                        var FlightLabelTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                        // The foreach variable is scoped per iteration, so each closure keeps its
                        // own Order. Every trip of the same order opens that order's detail page,
                        // keyed by OrderCode wrapped in a Request object.
                        FlightLabelTap.Tapped += async (s, e) => { await Navigation.PushAsync(new FlightOrderInfo("{\"Request\":{\"OrderCode\":\"" + Json.GetText(Order["OrderCode"]) + "\"}}")); };
                        FlightLabel.GestureRecognizers.Add(FlightLabelTap);
                        PlanLayout.Children.Add(FlightLabel);
                    }
                }
            }else{
                // Shown when Total is zero, missing or not numeric.
                Label NullOrder = new Label{ TextColor = Color.FromHex("#888888"), FontSize =  14, HeightRequest = 30, VerticalTextAlignment = TextAlignment.Center, Text = "暂无行程安排！"};
                PlanLayout.Children.Add(NullOrder);
            }
            JourKuang.Children.Add(PlanLayout);
            // Padding of 2 on the left only lets the Frame's green background show as a thin strip
            // beside the white content.
            content.Children.Add(new Frame { HasShadow = false, CornerRadius = 2F, Margin = new Thickness(3, 3, 3, 3), Padding = new Thickness(2, 0, 0, 0), BackgroundColor = Color.FromHex("#009933"), Opacity=50, Content = JourKuang } );
            //}   行程安排结束

            //{   我的消息开始
            StackLayout MesKuang = new StackLayout { Padding = new Thickness(5, 5, 5, 5), BackgroundColor = Color.FromHex("#FFFFFF"), Margin = new Thickness(0, 0, 0, 0), Children = {
                new StackLayout{BackgroundColor = Color.FromHex("#EEEEEE"), Padding = new Thickness(0, 0, 0, 0), Children = {
                    new StackLayout { BackgroundColor = Color.FromHex("#FFFFFF"), Padding = new Thickness(0, 3, 0, 0), Children = {
                        new Label { HeightRequest = 25, TextColor = Color.FromHex("#333"), FontAttributes = FontAttributes.Bold, FontSize = 16, Text = "我的消息"}
                    } }
                } }
            }};
            ParJson.Clear();
            // Requests page 1 of 10 reminders with status "0" for the client code returned by the
            // first call. ContactName falls back to an empty string when the preference is null,
            // then JsonConvert.ToString quotes and escapes it.
            ParJson.Append("={").Append("\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\",").Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",").Append("\"Condition\":{").Append("\"PageNumber\":10,").Append("\"Page\":1, ").Append("\"ClientCode\":\"" + Json.GetText(Client["result"]["ClientCode"]) + "\", ").Append("\"ContactName\":" + JsonConvert.ToString(UserPreferences.Get("ContactName") ?? "") + ", ").Append("\"Status\":\"0\"").Append("}").Append("}");
            ResultJson = Http.Post(ApiConfig.DalnoviaApiUrl + "Client/ContactRemindList", ParJson.ToString());
            JObject Remind = (JObject)JsonConvert.DeserializeObject(ResultJson);
            // Same positive-total test as the trip list; otherwise one placeholder row is added.
            if(Numberic.ConvertToInt32(Json.GetText(Remind["result"]["Total"]), 0) > 0){
                foreach(JObject Item in Remind["result"]["Reminds"]){
                    // The gray outer layout with 0.5 top padding lets a hairline of gray show
                    // above each white row, separating the messages.
                    StackLayout MesStack = new StackLayout { HorizontalOptions = LayoutOptions.Fill, BackgroundColor = Color.FromHex("#EEEEEE"), Padding = new Thickness(0, 0.5, 0, 0), Children = {
                        new StackLayout { HorizontalOptions = LayoutOptions.Fill, BackgroundColor = Color.FromHex("#FFFFFF"), Padding = new Thickness(0, 3, 0, 0), Children = {
                            new Label { HorizontalOptions = LayoutOptions.Fill, FontSize = 14, VerticalTextAlignment = TextAlignment.Start, TextColor = Color.FromHex("#0080DF"), Text = Json.GetText(Item["RemindTitle"]) + " »"}
                        } }
                    } };
                    var MesStackTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                    // Captures this item's reminder code, order type and order code for
                    // RemindJump. The async lambda awaits it, so the dialog and navigation run on
                    // tap.
                    MesStackTap.Tapped += async (s, e) => { await RemindJump(Json.GetText(Item["RemindCode"]), Json.GetText(Item["RemindOrderType"]), Json.GetText(Item["RemindOrderCode"])); };
                    MesStack.GestureRecognizers.Add(MesStackTap);
                    MesKuang.Children.Add(MesStack);
                }
            }else{
                // Placeholder row using the same gray-hairline framing as a real message row.
                StackLayout MesStackNull = new StackLayout { HorizontalOptions = LayoutOptions.Fill, BackgroundColor = Color.FromHex("#EEEEEE"), Padding = new Thickness(0, 0.5, 0, 0), Children = {
                    new Label { TextColor = Color.FromHex("#888888"), BackgroundColor = Color.FromHex("#FFFFFF"), FontSize = 14, HeightRequest = 30, VerticalTextAlignment = TextAlignment.Center, Text = "暂无消息！"}
                }};
                MesKuang.Children.Add(MesStackNull);
            }
            // Blue left strip, from the same 2-unit left padding trick used for the trip list.
            content.Children.Add(new Frame { HasShadow = false, CornerRadius = 2F, Margin = new Thickness(3, 3, 3, 3), Padding = new Thickness(2, 0, 0, 0), BackgroundColor = Color.FromHex("#0080DF"), Content = MesKuang } );
            //}   我的消息结束

            //{   我的客服开始
            StackLayout KeKuang = new StackLayout { Padding = new Thickness(5, 5, 5, 5), BackgroundColor = Color.FromHex("#FFFFFF"), Margin = new Thickness(0, 0, 0, 0), Children = {
                new StackLayout{BackgroundColor = Color.FromHex("#EEEEEE"), Padding = new Thickness(0, 0, 0, 0.5), Children = {
                    new StackLayout{HorizontalOptions = LayoutOptions.Fill, BackgroundColor = Color.FromHex("#FFFFFF"), Padding = new Thickness(0, 3, 0, 2), Children = {
                        new Label { HeightRequest = 30, TextColor = Color.FromHex("#333"), FontAttributes = FontAttributes.Bold, FontSize = 16, Text = "我的客服"}
                    }}
                } }
            }};
            StackLayout KeKuangSon = new StackLayout();
            // An empty Name means no contact is assigned, and the section shows a single notice
            // instead of the card.
            if(Json.GetText(Client["result"]["ClientKeFu"]["Name"]) != ""){
                // Label plus tappable value. Tapping the value hands the same Mobile text to
                // PhoneDialer.Open.
                StackLayout KeSonOne = new StackLayout{Orientation = StackOrientation.Horizontal, Children = {
                    new Label{ TextColor = Color.FromHex("#888888"), FontSize =  14, HeightRequest = 30, HorizontalOptions = LayoutOptions.Start, VerticalTextAlignment = TextAlignment.Center, Text = "手机号码："},
                    new Label{ TextColor = Color.FromHex("#FF571A"), FontSize =  14, FontAttributes = FontAttributes.Bold, HeightRequest = 30, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalTextAlignment = TextAlignment.Center, Text = Json.GetText(Client["result"]["ClientKeFu"]["Mobile"]),GestureRecognizers = { new TapGestureRecognizer { Command = new Command(()=> {Xamarin.Essentials.PhoneDialer.Open(Json.GetText(Client["result"]["ClientKeFu"]["Mobile"]));} ), NumberOfTapsRequired = 1 } }}
                }};
                StackLayout KeSonTwo = new StackLayout{Orientation = StackOrientation.Horizontal, Children = {
                    new Label{ TextColor = Color.FromHex("#888888"), FontSize =  14, HeightRequest = 30, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Start, Text = "办公电话："},
                    new Label{ TextColor = Color.FromHex("#FF571A"), FontSize =  14, FontAttributes = FontAttributes.Bold, HeightRequest = 30, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.StartAndExpand, Text = Json.GetText(Client["result"]["ClientKeFu"]["Tel"]),GestureRecognizers = { new TapGestureRecognizer { Command = new Command(()=> {Xamarin.Essentials.PhoneDialer.Open(Json.GetText(Client["result"]["ClientKeFu"]["Tel"]));} ), NumberOfTapsRequired = 1 } }}
                }};
                // Card order: contact name, mobile row, office-phone row, then a working-hours
                // line built from WorkStartDays, WorkStartTime and WorkEndTime.
                StackLayout KeSonThree = new StackLayout { Children = {
                    new Label { TextColor = Color.FromHex("#666666"), FontSize =  16, HeightRequest = 30, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, Text = Json.GetText(Client["result"]["ClientKeFu"]["Name"]) },
                    KeSonOne, KeSonTwo, new Label{ TextColor = Color.FromHex("#888888"), FontSize = 14, HeightRequest = 30, VerticalTextAlignment = TextAlignment.Center,
                        Text = "工作时间：" + Json.GetText(Client["result"]["ClientKeFu"]["WorkStartDays"]) + " " + Json.GetText(Client["result"]["ClientKeFu"]["WorkStartTime"]) + " - " + Json.GetText(Client["result"]["ClientKeFu"]["WorkEndTime"])}
                }};
                // Replaces the empty layout created above rather than adding to it, so only the
                // card is attached below.
                KeKuangSon = KeSonThree;
            }else{
                // Added to the still-empty KeKuangSon, so the else branch attaches a layout with
                // one child.
                Label KeNull = new Label{ TextColor = Color.FromHex("#888888"), FontSize =  14, HeightRequest = 30, VerticalTextAlignment = TextAlignment.Center, Text = "暂未分配专属客服！"};
                KeKuangSon.Children.Add(KeNull);
            }
            KeKuang.Children.Add(KeKuangSon);
            content.Children.Add(new Frame { HasShadow = false, CornerRadius = 2F, Margin = new Thickness(3, 3, 3, 3), Padding = new Thickness(2, 0, 0, 0), BackgroundColor = Color.FromHex("#FF571A"), Opacity=50, Content = KeKuang } );
            //}   我的客服结束

            Content = new ScrollView{ Content = content};
        }

        /// <summary>
        /// Marks one reminder read, then opens the matching order page. The status post to
        /// ContactUpdateRemindStatus sends Status "1" and its response is not read. Navigation
        /// depends only on RemindOrderType, compared case-insensitively: "flightorder",
        /// "hotelorder" or "trainorder" open the flight, hotel or train order page with
        /// RemindOrderCode. Any other type still marks the reminder read but pushes no page.
        /// </summary>
        private async Task RemindJump(string RemindCode, string RemindOrderType, string RemindOrderCode)
        {
            using (UserDialogs.Instance.Loading("请稍后，数据加载中...")){
                // Yields for 100 ms so the loading dialog can appear before the blocking status
                // post.
                await Task.Delay(100);

                StringBuilder ParJson = new StringBuilder();
                // RemindCode is inserted unescaped between quotes.
                ParJson.Append("={").Append("\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\",").Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",").Append("\"Condition\":{").Append("\"RemindCode\":\"" + RemindCode + "\", ").Append("\"Status\":\"1\"").Append("}").Append("}");
                Http.Post(ApiConfig.DalnoviaApiUrl + "Client/ContactUpdateRemindStatus", ParJson.ToString());
        
                // Lowercasing first means "FlightOrder" and "FLIGHTORDER" both match the first
                // case.
                switch (RemindOrderType.ToLower()){
                    case "flightorder": await Navigation.PushAsync(new FlightOrderInfo("{\"Request\":{\"OrderCode\":\"" + RemindOrderCode+ "\"}}")); break;
                    case "hotelorder": await Navigation.PushAsync(new HotelOrderInfo("{\"Request\":{\"OrderCode\":\"" + RemindOrderCode + "\"}}")); break;
                    case "trainorder": await Navigation.PushAsync(new TrainOrderInfo("{\"Request\":{\"OrderCode\":\"" + RemindOrderCode + "\"}}")); break;
                }
            }
        }

        /// <summary>
        /// Event-handler form of the flight shortcut: the same loading dialog, 100 ms delay and
        /// push of a new Flight page as the button lambda in the constructor.
        /// </summary>
        private async void OpenFlight(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("请稍后，数据加载中...")){
                await Task.Delay(100);
                await Navigation.PushAsync(new Flight());
            }
        }

        /// <summary>
        /// Same as OpenFlight but pushes a Hotel page.
        /// </summary>
        private async void OpenHotel(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("请稍后，数据加载中...")){
                await Task.Delay(100);
                await Navigation.PushAsync(new Hotel());
            }
        }

        /// <summary>
        /// Same as OpenFlight but pushes a Train page.
        /// </summary>
        private async void OpenTrain(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("请稍后，数据加载中...")){
                await Task.Delay(100);
                await Navigation.PushAsync(new Train());
            }
        }

        /// <summary>
        /// Same as OpenFlight but pushes a Visa page.
        /// </summary>
        private async void OpenVisa(object sender, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("请稍后，数据加载中...")){
                await Task.Delay(100);
                await Navigation.PushAsync(new Visa());
            }
        }
    }
}
