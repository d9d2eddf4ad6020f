/*
 * Shows one train ticket order. The constructor reads an order code from a JSON request string,
 * posts it to the Train/OrderInfo endpoint, and builds the whole page from the "result" object of
 * the reply. Trips and guests each become a list of labelled rows. The guests' audit staff names
 * are joined into one string that feeds both the status label and the test for the approve and
 * reject buttons. Depending on the TmcSource, TmcAuditStatus, TmcToOA and StatusName fields, at
 * most one row of action buttons is added under the total price, and each button reloads the page
 * for the same order after a successful call.
 */
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dalnovia.Common;
using static Dalnovia.Initialization;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class TrainOrderInfo : ContentPage
    {
        /// <summary>
        /// RequestString must parse to a JSON object holding Request.OrderCode, as in
        /// {"Request":{"OrderCode":"..."}}; the button handlers below build exactly that shape when
        /// they reload the page.
        /// </summary>
        public TrainOrderInfo(string RequestString)
        {
            // The login check runs first, before any preference is read or any request is built.
            Common.Login.CheckLogin();
			BackgroundColor = Color.FromHex("#F2F2F2");
			BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.trainbg.png");
			Title = "火车票订单";

			JObject Request = (JObject)JsonConvert.DeserializeObject(RequestString);
            string url = ApiConfig.DalnoviaApiUrl;
            StringBuilder param = new StringBuilder();
			string ResultJson = "";
			// The body is assembled by hand rather than serialized. It starts with "=" followed by
			// an object carrying the channel code from UserPreferences, the API password from
			// ApiConfig and, under Condition, the order code taken from the request.
			param.Append("={");
			param.Append("\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\",");
			param.Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",");
            param.Append("\"Condition\":{");
            param.Append("\"OrderCode\":\"" + Json.GetText(Request["Request"]["OrderCode"]) + "\",");
            param.Append("}");
            param.Append("}");
            // Http.Post hands back the reply as a string before the constructor goes on, so the
            // whole layout below is built from this one response, and every field is read from its
            // "result" object.
            ResultJson = Http.Post(url + "Train/OrderInfo", param.ToString());
			JObject Order = (JObject)JsonConvert.DeserializeObject(ResultJson);

            //------------------------ 基本布局 ------------------------
            StackLayout PageStack = new StackLayout();
            //行程信息
            StackLayout TripStack = new StackLayout();
            foreach (var item in Order["result"]["Trips"])
            {
                JObject Trip = (JObject)item;
                StackLayout TripItem = new StackLayout() { Padding = new Thickness(5, 5, 5, 5) };
                // Each trip becomes a padded stack with the start date in bold over a grey line
                // joining train number, berth, departure time and city, then arrival time and
                // city.
                TripItem.Children.Add(new Label { FontSize = 18, FontAttributes = FontAttributes.Bold, Text = Json.GetText(Trip["StartDate"]) });
                TripItem.Children.Add(new Label { FontSize = 14, TextColor = Color.FromHex("#666666"), Text = Json.GetText(Trip["TripNo"]) + " " + Json.GetText(Trip["Berth"]) + "  " + Json.GetText(Trip["StartTime"]) + " " + Json.GetText(Trip["StartCity"]) + " - " + Json.GetText(Trip["EndTime"]) + " " + Json.GetText(Trip["EndCity"]) });

                TripStack.Children.Add(TripItem);
            }
            //客户信息
            StackLayout GuestStack = new StackLayout();
            string AuditStaff = "";
            foreach (var item in Order["result"]["Guests"])
            {
                JObject Guest = (JObject)item;
                StackLayout GuestItem = new StackLayout() { Padding = new Thickness(5, 5, 5, 5) };
                // Each guest row shows the name in bold over the card type and card number.
                GuestItem.Children.Add(new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, Text = Json.GetText(Guest["Name"]) });
                GuestItem.Children.Add(new Label { FontSize = 14, TextColor = Color.FromHex("#999999"), Text = Json.GetText(Guest["CardType"]) + ":" + Json.GetText(Guest["CardNo"]) });

                GuestStack.Children.Add(GuestItem);
                AuditStaff += Json.GetText(Guest["AuditStaff"]) + ",";
            }
            AuditStaff = AuditStaff.TrimEnd(',');
            //订单信息-顶部状态栏
            Grid OrderGrid1 = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(3, 3, 3, 3),
                RowSpacing = 1,
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)}
                }
            };
            // The status text comes from Common.Order.OrderStatus, given the three Tmc fields, the
            // joined audit staff, the status name and the order type "train".
            Label OrderGrid1Label1 = new Label { HorizontalOptions = LayoutOptions.Start, TextColor = Color.FromHex("#FF4040"), FontSize = 14, Text = Dalnovia.Common.Order.OrderStatus(Json.GetText(Order["result"]["TmcSource"]), Json.GetText(Order["result"]["TmcAuditStatus"]), Json.GetText(Order["result"]["TmcToOA"]), AuditStaff, Json.GetText(Order["result"]["StatusName"]),"train") };
            OrderGrid1.Children.Add(OrderGrid1Label1, 0, 0);
            // The total sits in the second column, and End alignment pushes it to the right edge.
            Label OrderGrid1Label2 = new Label { HorizontalOptions = LayoutOptions.End, TextColor = Color.FromHex("#FF6600"), FontSize = 16, Text = "¥" + Json.GetText(Order["result"]["TotalSales"]) };
            OrderGrid1.Children.Add(OrderGrid1Label2, 1, 0);
            //管理功能按钮-通知出票
            if (Json.GetText(Order["result"]["TmcSource"]) == "1" && Json.GetText(Order["result"]["TmcAuditStatus"]) == "1" && Json.GetText(Order["result"]["TmcToOA"]) == "1" && Json.GetText(Order["result"]["StatusName"]) == "确认")
            {
                // This row is shown only when TmcSource, TmcAuditStatus and TmcToOA are all "1"
                // and StatusName is "确认". The three button blocks test disjoint cases: TmcToOA "1"
                // here, TmcToOA "0" in the next block, and TmcAuditStatus "0" in the last. So at
                // most one of them fills cell (1,1). With columns 2:3:5, the single button sits in
                // the right half, aligned to its end.
                Grid OrderGrid1Grid1 = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(3, 3, 3, 3),
                    RowSpacing = 1,
                    ColumnSpacing = 0,
                    ColumnDefinitions =
                        {
                            new ColumnDefinition{Width = new GridLength(2,GridUnitType.Star)},
                            new ColumnDefinition{Width = new GridLength(3,GridUnitType.Star)},
                            new ColumnDefinition{Width = new GridLength(5,GridUnitType.Star)}
                        }
                };
                Button OrderGrid1Grid1Button1 = new Button
                {
                    HorizontalOptions = LayoutOptions.End,
                    Text = "通知出票",
                    HeightRequest = 25,
                    FontSize = 12,
                    Margin = new Thickness(0, 0, 5, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.FromHex("#339933"),
                    TextColor = Color.FromHex("#FFFFFF")
                };
                OrderGrid1Grid1Button1.Clicked += async (s, e) =>
                {
                    // The alert tells whether the call succeeded; only a success reloads the page.
                    bool Status = Dalnovia.Common.Order.OrderConfirm("{\"OrderType\":\"train\",\"OrderCode\":\"" + Json.GetText(Order["result"]["OrderCode"]) + "\",\"AuditStatus\":\"1\"}");
                    await DisplayAlert("提示", Status ? "出票通知已发送成功" : "出票通知发送失败", "确认");
                    if (!Status) return;
                    // Pushing the new page before removing this one replaces it in the navigation
                    // stack, so going back does not return to the stale copy.
                    await Navigation.PushAsync(new TrainOrderInfo("{\"Request\":{\"OrderCode\":\"" + Json.GetText(Order["result"]["OrderCode"]) + "\"}}"));
                    Navigation.RemovePage(this);
                };
                OrderGrid1Grid1.Children.Add(OrderGrid1Grid1Button1, 2, 0);
                // Adding the grid at row 1 gives OrderGrid1 a second row, placed under the total
                // price in column 1.
                OrderGrid1.Children.Add(OrderGrid1Grid1, 1, 1);
            }
            //管理功能按钮-发送订单
            if (Json.GetText(Order["result"]["TmcSource"]) == "1" && Json.GetText(Order["result"]["TmcAuditStatus"]) == "1" && Json.GetText(Order["result"]["TmcToOA"]) == "0")
            {
                // This row is shown when TmcSource and TmcAuditStatus are "1" but TmcToOA is "0".
                // Columns 4:3:3 leave the left 40% empty and put the send and cancel buttons side
                // by side on the right.
                Grid OrderGrid1Grid1 = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(3, 3, 3, 3),
                    RowSpacing = 1,
                    ColumnSpacing = 0,
                    ColumnDefinitions =
                        {
                            new ColumnDefinition{Width = new GridLength(4,GridUnitType.Star)},
                            new ColumnDefinition{Width = new GridLength(3,GridUnitType.Star)},
                            new ColumnDefinition{Width = new GridLength(3,GridUnitType.Star)}
                        }
                };
                //送出按钮
                Button OrderGrid1Grid1Button1 = new Button
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Text = "发送",
                    HeightRequest = 25,
                    FontSize = 12,
                    Margin = new Thickness(0, 0, 5, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.FromHex("#339933"),
                    TextColor = Color.FromHex("#FFFFFF")
                };
                OrderGrid1Grid1Button1.Clicked += async (s, e) =>
                {
                    // OrderSend receives the same payload shape as the other handlers, with
                    // AuditStatus "1".
                    bool Status = Dalnovia.Common.Order.OrderSend("{\"OrderType\":\"train\",\"OrderCode\":\"" + Json.GetText(Order["result"]["OrderCode"]) + "\",\"AuditStatus\":\"1\"}");
                    await DisplayAlert("提示", Status ? "订单已发送成功" : "订单发送失败", "确认");
                    if (!Status) return;
                    await Navigation.PushAsync(new TrainOrderInfo("{\"Request\":{\"OrderCode\":\"" + Json.GetText(Order["result"]["OrderCode"]) + "\"}}"));
                    Navigation.RemovePage(this);
                };
                OrderGrid1Grid1.Children.Add(OrderGrid1Grid1Button1, 1, 0);
                //取消按钮
                Button OrderGrid1Grid1Button2 = new Button
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Text = "取消",
                    HeightRequest = 25,
                    FontSize = 12,
                    Margin = new Thickness(0, 0, 5, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.FromHex("#CC3333"),
                    TextColor = Color.FromHex("#FFFFFF")
                };
                OrderGrid1Grid1Button2.Clicked += async (s, e) =>
                {
                    // Cancel passes AuditStatus "0" to OrderCancel; as with the other handlers,
                    // only a success reloads the page.
                    bool Status = Dalnovia.Common.Order.OrderCancel("{\"OrderType\":\"train\",\"OrderCode\":\"" + Json.GetText(Order["result"]["OrderCode"]) + "\",\"AuditStatus\":\"0\"}");
                    await DisplayAlert("提示", Status ? "取消通知已发送！" : "取消通知发送失败！", "确认");
                    if (!Status) return;
                    await Navigation.PushAsync(new TrainOrderInfo("{\"Request\":{\"OrderCode\":\"" + Json.GetText(Order["result"]["OrderCode"]) + "\"}}"));
                    Navigation.RemovePage(this);
                };
                OrderGrid1Grid1.Children.Add(OrderGrid1Grid1Button2, 2, 0);

                OrderGrid1.Children.Add(OrderGrid1Grid1, 1, 1);
            }
            //管理功能按钮-通过、拒绝
            if (Json.GetText(Order["result"]["TmcSource"]) == "1" && Json.GetText(Order["result"]["TmcAuditStatus"]) == "0" && ("," + AuditStaff + ",").Contains("," + UserPreferences.Get("ContactName") + ","))
            {
                // Approval buttons appear only for an order with TmcAuditStatus "0" when the
                // stored ContactName is one of the audit staff; TmcToOA is not checked here.
                // Wrapping both sides in commas matches whole names only. For example, ContactName
                // "Ann" is found in ",Ann,Bob," but not in ",Anna,Bob,", and an empty AuditStaff
                // gives ",," which matches only an empty ContactName.
                Grid OrderGrid1Grid1 = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Margin = new Thickness(3, 3, 3, 3),
                    RowSpacing = 1,
                    ColumnSpacing = 0,
                    ColumnDefinitions =
                        {
                            new ColumnDefinition{Width = new GridLength(4,GridUnitType.Star)},
                            new ColumnDefinition{Width = new GridLength(3,GridUnitType.Star)},
                            new ColumnDefinition{Width = new GridLength(3,GridUnitType.Star)}
                        }
                };
                //通过按钮
                Button OrderGrid1Grid1Button1 = new Button
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Text = "通过",
                    HeightRequest = 25,
                    FontSize = 12,
                    Margin = new Thickness(0, 0, 5, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.FromHex("#339933"),
                    TextColor = Color.FromHex("#FFFFFF")
                };
                OrderGrid1Grid1Button1.Clicked += async (s, e) =>
                {
                    // Approve and reject call the same method; AuditStatus "1" approves and "9"
                    // rejects.
                    bool Status = Dalnovia.Common.Order.OrderAudit("{\"OrderType\":\"train\",\"OrderCode\":\"" + Json.GetText(Order["result"]["OrderCode"]) + "\",\"AuditStatus\":\"1\"}");
                    await DisplayAlert("提示", Status ? "操作成功" : "操作失败", "确认");
                    if (!Status) return;
                    await Navigation.PushAsync(new TrainOrderInfo("{\"Request\":{\"OrderCode\":\"" + Json.GetText(Order["result"]["OrderCode"]) + "\"}}"));
                    Navigation.RemovePage(this);
                };
                OrderGrid1Grid1.Children.Add(OrderGrid1Grid1Button1, 1, 0);
                //拒绝按钮
                Button OrderGrid1Grid1Button2 = new Button
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Text = "拒绝",
                    HeightRequest = 25,
                    FontSize = 12,
                    Margin = new Thickness(0, 0, 5, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.FromHex("#CC3333"),
                    TextColor = Color.FromHex("#FFFFFF")
                };
                OrderGrid1Grid1Button2.Clicked += async (s, e) =>
                {
                    bool Status = Dalnovia.Common.Order.OrderAudit("{\"OrderType\":\"train\",\"OrderCode\":\"" + Json.GetText(Order["result"]["OrderCode"]) + "\",\"AuditStatus\":\"9\"}");
                    await DisplayAlert("提示", Status ? "操作成功" : "操作失败", "确认");
                    if (!Status) return;
                    await Navigation.PushAsync(new TrainOrderInfo("{\"Request\":{\"OrderCode\":\"" + Json.GetText(Order["result"]["OrderCode"]) + "\"}}"));
                    Navigation.RemovePage(this);
                };
                OrderGrid1Grid1.Children.Add(OrderGrid1Grid1Button2, 2, 0);

                OrderGrid1.Children.Add(OrderGrid1Grid1, 1, 1);
            }
            // The three frames share one style and are stacked in this order: status and price,
            // trips, then guests.
            Frame OrderFrame1 = new Frame { Margin = new Thickness(3, 3, 3, 3), Padding = new Thickness(3, 3, 3, 3), HasShadow = false, CornerRadius = 2, Content = OrderGrid1 };
            Frame TripFrame = new Frame { Margin = new Thickness(3, 3, 3, 3), Padding = new Thickness(3, 3, 3, 3), HasShadow = false, CornerRadius = 2, Content = TripStack };
            Frame GuestFrame = new Frame { Margin = new Thickness(3, 3, 3, 3), Padding = new Thickness(3, 3, 3, 3), HasShadow = false, CornerRadius = 2, Content = GuestStack };

            //组合
            StackLayout StackLayoutMain = new StackLayout
            {
                Children = {
                            OrderFrame1,
                            TripFrame,
                            GuestFrame
                        }
            };
            PageStack.Children.Add(StackLayoutMain);
            // The ScrollView lets the page scroll when the trips and guests are taller than the
            // screen.
            Content = new ScrollView { Content = PageStack };
            //------------------------ /基本布局 ------------------------           
        }
    }
}
