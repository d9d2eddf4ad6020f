/*
 * Builds a hotel booking form entirely in code from a JSON request string carrying the hotel,
 * room, stay dates and nightly price, and submits it as an order to the Dalnovia API. The
 * constructor parses the request once, computes the per-room stay cost, and lays out four stacked
 * sections: a stay summary, room count and guest selection, the total, and a submit button. Three
 * closures share the constructor's locals. The Appearing handler fills GuestInfo and the guest
 * list, the room picker updates the total from Price, and the submit handler reads GuestInfo and
 * HotelInfo. Submitting posts three requests in a fixed order: client info, then contact info,
 * then the order, because the order body is assembled from the two earlier responses.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using System.Text;
using Dalnovia;
using Acr.UserDialogs;

namespace Dalnovia.Pages
{
    /// <summary>
    /// Booking page whose whole view and behaviour are built in the constructor. The only other
    /// member repeats the guest-picker navigation.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class HotelOrderBook : ContentPage
    {

        /// <summary>
        /// RequestString must be a JSON object. Fields read here and at submit are price,
        /// startdate, enddate, number, hotelname, roomname, hoteltel, hotelcity and hoteladdress.
        /// The same text is later spliced verbatim into the order JSON, so it must stay valid JSON.
        /// </summary>
        public HotelOrderBook(string RequestString)
        {
            //检查登录

            Common.Login.CheckLogin();

            //页面基础参数加载

            #region

            //背景

            this.BackgroundColor = Color.FromHex("#F2F2F2");
            this.BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.hotelbg.png");

            this.Title = "酒店订单";

            #endregion

            //页面开始加载

            #region

            string HotelInfo = RequestString;
            // Stays empty until the Appearing handler stores the picked guests' JSON array text
            // here. The submit handler refuses to post while it lacks a "name" key.
            string GuestInfo = "";

            // Cost of one room for the whole stay, used by the initial total and by the room
            // picker handler.
            decimal Price = default(decimal);

            JObject RequestJson = (JObject)JsonConvert.DeserializeObject(RequestString);

            // Nightly price times the day count that Common.DataTime.GetDateDays gives for
            // startdate and enddate. For example, a price of 300 over a two-night span gives Price
            // = 600.
            Price = Convert.ToDecimal(Common.Json.GetText(RequestJson["price"])) * Convert.ToDecimal(Common.DataTime.GetDateDays(Common.Json.GetText(RequestJson["startdate"]), Common.Json.GetText(RequestJson["enddate"]), "1"));

            // 加载已有数据

            int Number = Common.Numberic.ConvertToInt32(Common.Json.GetText(RequestJson["number"]), 1);

            // Vertical container for the four sections in display order: the stay summary, guest
            // details, total, and submit button. It is wrapped in a ScrollView at the end.
            StackLayout orderArea = new StackLayout();

            Frame hotelFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 2,
                Margin = new Thickness(3, 3, 3, 3),
                Padding = new Thickness(5, 5, 5, 5),
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(5, 5, 5, 5),
                    Children ={
                        new Label{ HorizontalOptions = LayoutOptions.Fill, FontSize=18,FontAttributes=FontAttributes.Bold,Text=Common.Json.GetText(RequestJson["hotelname"]),},
                        new Label{ HorizontalOptions = LayoutOptions.Fill, FontSize=16, Text=string.Concat(Common.Json.GetText(RequestJson["roomname"]),"  共 ",Common.DataTime.GetDateDays(Common.Json.GetText(RequestJson["startdate"]), Common.Json.GetText(RequestJson["enddate"]),"1")," 晚"),},
                        new Label{ HorizontalOptions = LayoutOptions.Fill, FontSize=14,TextColor=Color.FromHex("#999999"), Text=string.Concat("住店期间:",Common.Json.GetText(RequestJson["startdate"]), " 至 ", Common.Json.GetText(RequestJson["enddate"]), "  日均价:¥",Common.Json.GetText(RequestJson["price"])),},
                    }
                }
            };

            orderArea.Children.Add(hotelFrame);

            // Room count picker. Its item texts carry the "间" suffix, which both the picker
            // handler and the submit handler strip off to recover the number.
            DalnoviaPicker RoomNumber = new DalnoviaPicker
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#333333"),
                FontSize = 16,
                HeightRequest = 40,
                FontAttributes = FontAttributes.Bold
            };

            // Offers 1 to 10 rooms, so item index i-1 holds the text for i rooms.
            for (int i = 1; i <= 10; i++)
            {
                RoomNumber.Items.Add(string.Concat(i.ToString(), "间"));
            }

            // Preselects the item matching the request's number field. The index is Number minus 1
            // because items start at one room.
            RoomNumber.SelectedIndex = Number - 1;

            // The grey outer layout with 0.5 bottom padding around a white inner row shows as a
            // thin divider line under the row.
            StackLayout roomNumberLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Children ={
                    new StackLayout{
                        BackgroundColor=Color.FromHex("#FFFFFF"),
                        Orientation = StackOrientation.Horizontal,
                        Children={
                            new Label{ HorizontalOptions=LayoutOptions.Start, VerticalOptions=LayoutOptions.Center, Text="房间数：",TextColor=Color.FromHex("#AAAAAA"), HorizontalTextAlignment = TextAlignment.Center},
                            RoomNumber
                        }
                    }
                }
            };

            Label selectGuest = new Label { HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, Text = "选择入住人", FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = Color.FromHex("#FF571A") };

            // A single tap on the "选择入住人" label opens the guest picker.
            TapGestureRecognizer selectGuestTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };

            selectGuestTap.Tapped += async (s, e) =>
            {
                // The loading indicator stays up for the using block, so it is disposed once the
                // push has completed.
                using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
                {
                    // Waits 100 ms before pushing, which gives the indicator a chance to be drawn
                    // first.
                    await Task.Delay(100);
                    // The picker request carries page 1 and choice 1, plus a Request object whose
                    // Value is this page's ClassId, with Object "Guest" and Page "Hotel".
                    await Navigation.PushAsync(new DalnoviaGuestPicker("{\"page\":\"1\",\"choice\":\"1\",\"Request\":{\"Value\":\"" + this.ClassId + "\",\"Object\":\"Guest\",\"Page\":\"Hotel\"}}"));
                }

            };

            selectGuest.GestureRecognizers.Add(selectGuestTap);

            // Holds one row per selected guest. It is cleared and refilled by the Appearing
            // handler.
            StackLayout guestListStackLayout = new StackLayout();

            StackLayout guestArea = new StackLayout
            {
                Children ={
                    new StackLayout{
                        BackgroundColor=Color.FromHex("#EEEEEE"),
                        Padding=new Thickness(0,0,0,0.5),
                        Children={
                            new Label{ HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor=Color.FromHex("#FFFFFF"), FontSize=16,FontAttributes=FontAttributes.Bold, Text="入住信息"},
                        }
                    },
                    roomNumberLayout,
                    selectGuest,
                    guestListStackLayout
                }
            };

            Frame guestFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 2,
                Margin = new Thickness(3, 3, 3, 3),
                Padding = new Thickness(3, 3, 3, 3),
                Content = guestArea
            };

            // Guest section sits below the stay summary and above the total.
            orderArea.Children.Add(guestFrame);

            //总价显示

            Label priceLabel=new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#FF6600"),
                FontSize=16,

                Text=string.Concat("¥",(Price*Number).ToString()) 
            
            };


            // White horizontal row pairing the "总额：" caption with priceLabel.
            StackLayout priceLayuot = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor=Color.FromHex("#FFFFFF"),
                Padding =new Thickness(5,5,5,5),
                Orientation = StackOrientation.Horizontal,
                Children ={
                    new Label{ FontAttributes=FontAttributes.Bold, FontSize=18, TextColor=Color.FromHex("#666666"),Text="总额："},
                    priceLabel
                }
            };

            Frame totalCost = new Frame
            {
                HasShadow = false,
                CornerRadius = 2,
                Margin = new Thickness(3, 3, 3, 3),
                Padding = new Thickness(3, 3, 3, 3),
                Content = priceLayuot
            };

            orderArea.Children.Add(totalCost);


            //操作区域

            Button SubmitButton = new Button
            {
                Margin = new Thickness(3, 3, 3, 3),
                BackgroundColor = Color.FromHex("#FF571A"),
                TextColor = Color.FromHex("#FFFFFF"),
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                Text = "提交订单"
            };

            SubmitButton.Clicked += async (s, e) =>
            {
                // Guest presence is tested on the raw JSON text: any occurrence of "name" passes.
                if (GuestInfo.Contains("name") == false)
                {
                    await DisplayAlert("系统提醒", "请选择最少一个乘客信息", "确定");
                }
                else
                {
                    // Nests the original request as "hotel" and the picked guest array as "guest".
                    // Both are inserted as raw JSON text, then parsed back so fields can be read
                    // by path.
                    string OrderJson = string.Concat("{\"hotel\":", HotelInfo, ",\"guest\":", GuestInfo, "}");

                    JObject OrderNew = (JObject)JsonConvert.DeserializeObject(OrderJson);

                    string ApiUrl = Common.ApiConfig.DalnoviaApiUrl;

                    StringBuilder ParJson = new StringBuilder();

                    // Starts at 1 but is always overwritten below from the stay dates.
                    decimal Night = 1;//总晚数

                    string GuestList = "";

                    //基础数据加载

                    #region 

                    //总晚数

                    Night = Convert.ToDecimal( Common.DataTime.GetDateDays(Common.Json.GetText(OrderNew["hotel"]["startdate"]),Common.Json.GetText(OrderNew["hotel"]["enddate"]),"1"));

                    //房型单价

                    decimal singlePrice = Convert.ToDecimal(Common.Json.GetText(OrderNew["hotel"]["price"]));
                    // Reads the room count from the picker's current item rather than from the
                    // request, so a change made on this page is honoured. For example, "3间"
                    // becomes 3.
                    int RoomCount = Common.Numberic.ConvertToInt32(RoomNumber.SelectedItem.ToString().Replace("间", ""), 1);
                    // Example: 2 nights × 300 × 3 rooms = 1800. TotalFloor below is computed the
                    // same way, so TotalProfits is sent as 0.00.
                    decimal TotalSales = Night * singlePrice * RoomCount;
                    decimal TotalFloor = Night * singlePrice * RoomCount;

                    //入住宾客

                    foreach (JObject guest in OrderNew["guest"])
                    {
                        // Collects guest names with a trailing comma each, for example "A,B,". The
                        // TrimEnd below leaves "A,B", and an empty array leaves "".
                        GuestList = string.Concat(GuestList, Common.Json.GetText(guest["name"]), ",");
                    }
                    GuestList = GuestList.TrimEnd(',');


                    #endregion

                    //获取客户信息


                    #region

                    ParJson.Append("={").Append(string.Concat("\"Channel\":\"", Dalnovia.Initialization.UserPreferences.Get("ClientCode"), "\",")).Append(string.Concat("\"Password\":\"", Common.ApiConfig.DalnoviaPassword, "\",")).Append("\"Condition\":{").Append(string.Concat("\"ClientCode\":\"", Dalnovia.Initialization.UserPreferences.Get("ClientClientCode"), "\"")).Append("}").Append("}");

                    // Common.Http.Post returns the response text directly, and nothing is awaited
                    // here. The response's result object supplies the client fields for the order.
                    string ResultJson = Common.Http.Post(string.Concat(ApiUrl, "Client/ClientInfo"), ParJson.ToString());

                    JObject Client = (JObject)JsonConvert.DeserializeObject(ResultJson);



                    #endregion

                    //获取联系人信息

                    #region

                    ParJson.Clear();
                    // Same body shape as the client call, with ContactName from user preferences
                    // added to the condition.
                    ParJson.Append("={").Append(string.Concat("\"Channel\":\"", Dalnovia.Initialization.UserPreferences.Get("ClientCode"), "\",")).Append(string.Concat("\"Password\":\"", Common.ApiConfig.DalnoviaPassword, "\",")).Append("\"Condition\":{").Append(string.Concat("\"ClientCode\":\"", Dalnovia.Initialization.UserPreferences.Get("ClientClientCode"), "\",")).Append(string.Concat("\"ContactName\":\"", Dalnovia.Initialization.UserPreferences.Get("ContactName"), "\"")).Append("}").Append("}");

                    // The contact response's result object supplies the ClientContact, ClientTel,
                    // ClientFax, ClientMobile and ClientMail fields of the order.
                    ResultJson = Common.Http.Post(string.Concat(ApiUrl, "Client/ContactInfo"), ParJson.ToString());

                    JObject Contact = (JObject)JsonConvert.DeserializeObject(ResultJson);

                    #endregion

                    //订单提交

                    #region 

                    StringBuilder RequestOrderJson = new StringBuilder();

                    // Order body with Status 0. ClientSettle and ClientSource are inserted
                    // unquoted, so the API receives them as raw JSON values. Totals use F2
                    // formatting, and one Rooms entry carries the guest list, the room count and a
                    // single price span covering the whole stay. That span uses singlePrice for
                    // both Floor and Sales.
                    RequestOrderJson.Append("={").Append(string.Concat("\"Channel\":\"", Dalnovia.Initialization.UserPreferences.Get("ClientCode"), "\",")).Append(string.Concat("\"Password\":\"", Common.ApiConfig.DalnoviaPassword, "\",")).Append("\"OrderInfo\":{").Append("\"Source\":\"自动录入\",").Append("\"SourceItem\":\"差旅系统\",").Append("\"Status\":0, ").Append("\"ClientSettle\":" + Common.Json.GetText(Client["result"]["ClientSettle"]) + ",").Append(string.Concat("\"ClientCode\":\"", Common.Json.GetText(Client["result"]["ClientCode"]), "\",")).Append(string.Concat("\"ClientName\":\"", Common.Json.GetText(Client["result"]["ClientShortName"]), "\",")).Append(string.Concat("\"ClientContact\":\"", Common.Json.GetText(Contact["result"]["ContactName"]), "\", ")).Append(string.Concat("\"ClientTel\":\"", Common.Json.GetText(Contact["result"]["ContactTel"]), "\", ")).Append(string.Concat("\"ClientFax\":\"", Common.Json.GetText(Contact["result"]["ContactFax"]), "\", ")).Append(string.Concat("\"ClientMobile\":\"", Common.Json.GetText(Contact["result"]["ContactMobile"]), "\", ")).Append(string.Concat("\"ClientMail\":\"", Common.Json.GetText(Contact["result"]["ContactMail"]), "\", ")).Append("\"ClientSource\":" + Common.Json.GetText(Client["result"]["ClientSoure"]) + ",").Append(string.Concat("\"ClientSalesDepartment\":\"", Common.Json.GetText(Client["result"]["ClientSalesDepartment"]), "\",")).Append(string.Concat("\"ClientSalesName\":\"", Common.Json.GetText(Client["result"]["ClientSalesName"]), "\",")).Append(string.Concat("\"ClientBookDepartment\":\"", Common.Json.GetText(Client["result"]["ClientKeFu"]["Department"]), "\",")).Append(string.Concat("\"ClientBookName\":\"", Common.Json.GetText(Client["result"]["ClientKeFu"]["Name"]), "\",")).Append("\"AgentCode\":\"\", ").Append("\"AgentName\":\"\", ").Append("\"AgentContact\":\"\", ").Append("\"AgentSettle\":0, ").Append("\"TotalFloor\":" + TotalFloor.ToString("F2") + ", ").Append("\"TotalSales\":" + TotalSales.ToString("F2") + ", ").Append("\"TotalReward\":0, ").Append("\"TotalRebate\":0, ").Append("\"TotalProfits\":" + (TotalSales - TotalFloor).ToString("F2") + ", ").Append("\"Remark\":\"\", ").Append("\"ClientRemark\":\"\", ").Append(string.Concat("\"OpenName\":\"", Common.Json.GetText(Client["result"]["ClientKeFu"]["Name"]), "\",")).Append("\"Hotel\":{").Append("\"HotelRoomPayMent\":1, ").Append("\"HotelOtherPayMent\":0, ").Append("\"HotelGuarantee\":0, ").Append("\"HotelGuaranteeEndDate\":\"\", ").Append("\"HotelCode\":\"\", ").Append(string.Concat("\"HotelName\":\"", Common.Json.GetText(OrderNew["hotel"]["hotelname"]), "\", ")).Append("\"HotelStar\":\"0\", ").Append(string.Concat("\"HotelTel\":\"", Common.Json.GetText(OrderNew["hotel"]["hoteltel"]), "\", ")).Append("\"HotelFax\":\"\", ").Append("\"HotelCountry\":\"\", ").Append("\"HotelProvince\":\"\", ").Append(string.Concat("\"HotelCity\":\"", Common.Json.GetText(OrderNew["hotel"]["hotelcity"]), "\", ")).Append(string.Concat("\"HotelAddress\":\"", Common.Json.GetText(OrderNew["hotel"]["hoteladdress"]), "\", ")).Append("\"HotelEarlyTime\":\"14:00\", ").Append("\"HotelLateTime\":\"17:00\", ").Append("\"HotelRequire\":\"\", ").Append("\"Rooms\":[").Append("{").Append("\"RoomCode\":\"\", ").Append(string.Concat("\"RoomName\":\"", Common.Json.GetText(OrderNew["hotel"]["roomname"]), "\", ")).Append("\"BedType\":\"大床,双床\", ").Append("\"AddBed\":0, ").Append(string.Concat("\"CheckInPerson\":\"", GuestList, "\", ")).Append("\"CheckInPersonType\":\"中宾\", ").Append("\"Breakfast\":0, ").Append("\"Number\":" + RoomCount + ", ").Append(string.Concat("\"StartDate\":\"", Common.Json.GetText(OrderNew["hotel"]["startdate"]), "\", ")).Append(string.Concat("\"EndDate\":\"", Common.Json.GetText(OrderNew["hotel"]["enddate"]), "\", ")).Append("\"Prices\":[").Append("{").Append(string.Concat("\"StartDate\":\"", Common.Json.GetText(OrderNew["hotel"]["startdate"]), "\", ")).Append(string.Concat("\"EndDate\":\"", Common.Json.GetText(OrderNew["hotel"]["enddate"]), "\", ")).Append("\"Floor\":" + singlePrice + ", ").Append("\"Sales\":" + singlePrice + ", ").Append("\"Rebate\":0.00, ").Append("\"Reward\":0.00").Append("}").Append("]").Append("}").Append("]").Append("},").Append("\"Others\":[").Append("]").Append("}").Append("}");

                    ResultJson = Common.Http.Post(string.Concat(ApiUrl, "Hotel/OrderInsert"), RequestOrderJson.ToString());

                    JObject Result = (JObject)JsonConvert.DeserializeObject(ResultJson);

                    // The API message is shown whether or not the order succeeded.
                    await DisplayAlert("系统提醒", Common.Json.GetText(Result["message"]), "确定");

                    // A code of "0" counts as success. The order list is pushed first and this
                    // page is then removed, so going back skips the submitted form.
                    if (Common.Json.GetText(Result["code"]) == "0")
                    {
                        //转到订单列表
                        await Navigation.PushAsync(new HotelOrderList("{\"page\":\"1\"}"));
                        //销毁页面
                        Navigation.RemovePage(this);
                    }

                    #endregion

                }
            };


            orderArea.Children.Add(SubmitButton);

            // The ScrollView lets the form scroll when its sections are taller than the screen.
            Content = new ScrollView { Content=orderArea };

            #endregion

            //绑定信息


            this.Appearing += (object sender, EventArgs args) =>
            {
                // Each time the page appears, the guest selection is cleared before any returned
                // data is read. When no picker data is present, the submit check therefore fails.
                GuestInfo = "";

                // Runs only when BindingContext holds a Common.Response. Its Value is expected to
                // be JSON with a Response object holding Object and Value.
                if (this.BindingContext is Common.Response response)
                {

                    JObject returnData = (JObject)JsonConvert.DeserializeObject(response.Value);

                    // An empty or missing Response.Object leaves the guest list rows as they were.
                    if (string.IsNullOrEmpty(Common.Json.GetText(returnData["Response"]["Object"])) == false)
                    {

                        StackLayout guestLayout = new StackLayout();

                        // Clears the rows before adding new ones so a second selection replaces
                        // the first instead of appending.
                        guestListStackLayout.Children.Clear();
                        // Keeps the Value array as JSON text. The submit handler splices it into
                        // the order JSON as the "guest" field and iterates its entries for names.
                        GuestInfo = Common.Json.GetText(returnData["Response"]["Value"]);
                        // Each entry must be a JSON object, since the loop casts every element to
                        // JObject. Only its name field is displayed.
                        foreach (JObject guest in returnData["Response"]["Value"])
                        {


                            //每个元素
                            guestLayout = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                BackgroundColor = Color.FromHex("#EEEEEE"),
                                Padding = new Thickness(0, 0.5, 0, 0),
                                Children = {
                                    new StackLayout{
                                        HorizontalOptions = LayoutOptions.Fill,
                                        BackgroundColor=Color.FromHex("#FFFFFF"),
                                        Children={
                                            new Label{FontSize = 16,
                                            FontAttributes=FontAttributes.Bold,
                                            Text = Common.Json.GetText(guest["name"]) }
                                            
                                        }
                                    },
                                }
                            };

                            // Adds one grey-topped row per guest. The 0.5 top padding draws a
                            // divider above each name.
                            guestListStackLayout.Children.Add(guestLayout);

                        }
                    };
                };
            };


            // Keeps the total in step with the picker by recomputing it from Price, which already
            // covers all nights.
            RoomNumber.SelectedIndexChanged += (s, e) =>
            {
                // Strips the "间" suffix to get the count. For example, with Price 600 and "2间" the
                // label reads ¥1200.00.
                decimal RoomCount = Common.Numberic.ConvertToInt32(RoomNumber.SelectedItem.ToString().Replace("间", ""),1);
                priceLabel.Text = "¥" + (Price * RoomCount).ToString("F2");
            };       
        }

        /// <summary>
        /// Performs the same loading indicator, delay and guest-picker navigation as the tap
        /// handler built in the constructor, using the same request text built from this page's
        /// ClassId.
        /// </summary>
        private async void OnSelectGuestTapped(object s, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
            {
                await Task.Delay(100);
                await Navigation.PushAsync(new DalnoviaGuestPicker("{\"page\":\"1\",\"choice\":\"1\",\"Request\":{\"Value\":\"" + this.ClassId + "\",\"Object\":\"Guest\",\"Page\":\"Hotel\"}}"));
            }
        }
    }
}
