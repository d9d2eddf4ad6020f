/*
 * Builds a read-only flight order detail page and, depending on the order's state, adds buttons
 * that act on it. The constructor does all the work in sequence: it runs the login check, reads an
 * order code from the request JSON, posts a query to the Flight/OrderInfo endpoint and waits for
 * the reply string. From that reply it lays out three framed sections inside a scroll view: a
 * status and price header, one card per trip, and one card per guest. The status fields TmcSource,
 * TmcAuditStatus, TmcToOA, StatusName and TitcketStatus decide which action controls go into the
 * header's second row. Each action calls an Order helper, shows the outcome, and on success swaps
 * in a freshly loaded page for the same order.
 */
using System;
using System.Linq;
using System.Text;
using Dalnovia.Common;
using static Dalnovia.Initialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class FlightOrderInfo : ContentPage
    {
        /// <summary>
        /// RequestString must be a JSON object holding Request.OrderCode, for example
        /// {"Request":{"OrderCode":"X"}}, which is the same shape the action handlers below build
        /// when they reload the page.
        /// </summary>
        public FlightOrderInfo(string RequestString)
        {           
            {
                // The login check runs before any request.
                Common.Login.CheckLogin();

                // The background colour is set first and an embedded resource image is then
                // layered as the page background.
                this.BackgroundColor = Color.FromHex("#F2F2F2");

                this.BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.flightbg.png");

                this.Title = "机票订单";

                // The cast needs the top level to be a JSON object. If the Request key is missing,
                // Params["Request"] is null and indexing it for OrderCode throws before any
                // request is sent.
                var Params = (JObject)JsonConvert.DeserializeObject(RequestString);

                // The base URL is joined to "Flight/OrderInfo" by plain concatenation, so it has
                // to end with its own path separator.
                string InitUrl = ApiConfig.DalnoviaApiUrl;

                StringBuilder Json = new StringBuilder();

                string ResultJson = "";

                // The body is text that starts with "=" followed by an object. The object carries
                // Channel from the stored ClientCode preference, Password from ApiConfig, and a
                // Condition object wrapping the OrderCode read from the request.
                Json.Append("={")

                    .Append("\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\",")

                    .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")

                   .Append("\"Condition\":{")

                   .Append("\"OrderCode\":\"" + Dalnovia.Common.Json.GetText(Params["Request"]["OrderCode"]) + "\",")

                   .Append("}")

                    .Append("}");

                // Http.Post hands back the reply as a string, so the constructor waits here for
                // the round trip before it builds any view.
                ResultJson = Http.Post(InitUrl + "Flight/OrderInfo", Json.ToString());

                // Everything below indexes Order["result"], so a reply with no result object makes
                // the first lookup throw a NullReferenceException.
                var Order = (JObject)JsonConvert.DeserializeObject(ResultJson);

                StackLayout BigLayout = new StackLayout();

                StackLayout SmallLayout = new StackLayout();

                // Each element of Trips is cast to JObject, so a non-object entry throws. An empty
                // array leaves the trip section blank.
                foreach (JObject Trip in Order["result"]["Trips"])
                {
                    StackLayout Layout = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.Fill,

                        BackgroundColor = Color.FromHex("#FFFFFF"),

                        Padding = new Thickness(5, 5, 5, 5),

                        Children = {

                                new Label

                                {

                                    // The first line of a trip card is bold and reads "StartDate
                                    // AirNo". The grey second line reads "Berth  StartTime
                                    // StartCity - EndTime EndCity", so a berth Y leaving A at
                                    // 08:00 and reaching B at 10:30 shows "Y  08:00 A - 10:30 B".
                                    HorizontalOptions =LayoutOptions.Fill,

                                    FontSize =16,

                                    FontAttributes = FontAttributes.Bold,

                                    Text  =Dalnovia.Common.Json.GetText(Trip["StartDate"]) +"  "+ Dalnovia.Common.Json.GetText(Trip["AirNo"])

                                },

                                new Label

                                {

                                    HorizontalOptions =LayoutOptions.Fill,

                                    FontSize = 14,

                                    TextColor   = Color.FromHex("#666666"),

                                    Text =Dalnovia.Common.Json.GetText(Trip["Berth"]) +"  "+ Dalnovia.Common.Json.GetText(Trip["StartTime"])+" "+ Dalnovia.Common.Json.GetText(Trip["StartCity"])+" - "+Dalnovia.Common.Json.GetText(Trip["EndTime"])+" "+Dalnovia.Common.Json.GetText(Trip["EndCity"])

                                }

                        }

                    };

                    // Cards are added in the order of the Trips array.
                    SmallLayout.Children.Add(Layout);
                };

                StackLayout InfoLayout = new StackLayout();

                // Nameset gathers each guest's AuditStaff value into one comma-separated string.
                // The status text and the audit check further down both use it.
                string Nameset = "";

                // Each guest gets a card with the bold Name and a grey "CardType:CardNo" line.
                // Guest cards are listed in the order of the Guests array.
                foreach (JObject Guest in Order["result"]["Guests"])
                {
                    StackLayout Layout = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.Fill,

                        BackgroundColor = Color.FromHex("#FFFFFF"),

                        Padding = new Thickness(5, 5, 5, 5),

                        Children = {

                                new Label{

                                    FontSize =16,

                                    FontAttributes=FontAttributes.Bold,

                                    HorizontalOptions =LayoutOptions.Fill,

                                    Text  =Dalnovia.Common.Json.GetText(Guest["Name"])

                                },

                                new Label{

                                    FontSize =14,

                                    HorizontalOptions =LayoutOptions.Fill,

                                    TextColor   = Color.FromHex("#666666"),

                                    Text=Dalnovia.Common.Json.GetText(Guest["CardType"])+":"+Dalnovia.Common.Json.GetText(Guest["CardNo"])

                                }

                        }

                    };

                    InfoLayout.Children.Add(Layout);

                    // A comma is appended after every guest, even when AuditStaff is empty. Two
                    // guests with AuditStaff "A" and "B" give "A,B,".
                    Nameset = Nameset + Dalnovia.Common.Json.GetText(Guest["AuditStaff"]) + ",";
                };

                // TrimEnd strips every trailing comma, not just one. "A,B," becomes "A,B", and a
                // second guest with an empty AuditStaff turns "A,," into "A".
                Nameset = Nameset.TrimEnd(',');

                // The header grid has two equal columns. Row 0 holds the status text on the left
                // and the price on the right. Any action controls are placed at column 1, row 1,
                // and the grid creates that row when they are added.
                var OrderGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.Fill,

                    Margin = new Thickness(3, 3, 3, 3),

                    RowSpacing = 1,

                    ColumnSpacing = 0,

                    ColumnDefinitions = {

                              new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},

                              new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},

                        },

                    Children = {

                             { new Label
                            {
                                  // The status text comes from Order.OrderStatus, which is given
                                  // the three Tmc fields, the joined audit staff names, StatusName
                                  // and the type "flight".
                                  HorizontalOptions =LayoutOptions.Start,

                                  BackgroundColor   = Color.FromHex("#FFFFFF"),

                                  TextColor   = Color.FromHex("#FF4040"),

                                  FontSize = 16,

                                  Text =Dalnovia.Common.Order.OrderStatus(Dalnovia.Common.Json.GetText(Order["result"]["TmcSource"]),Dalnovia.Common.Json.GetText(Order["result"]["TmcAuditStatus"]),Dalnovia.Common.Json.GetText(Order["result"]["TmcToOA"]),Nameset,Dalnovia.Common.Json.GetText(Order["result"]["StatusName"]),"flight")

                             }, 0, 0 },

                             { new Label
                            {
                                  // The price is shown as "¥" followed by TotalSales exactly as
                                  // the reply returns it.
                                  HorizontalOptions =LayoutOptions.End,

                                  BackgroundColor   = Color.FromHex("#FFFFFF"),

                                  TextColor   = Color.FromHex("#FF6600"),

                                  FontSize  = 16,

                                  Text = "¥"+ Dalnovia.Common.Json.GetText(Order["result"]["TotalSales"])}, 1, 0 },

                      }
                };


                // The four blocks below rule each other out, so at most one set of controls lands
                // in cell (1,1). The first two need different StatusName values and both need
                // TmcToOA "1", the third needs TmcToOA "0", and the fourth needs TmcAuditStatus
                // "0" where the others need "1". This block offers the ticketing notice for a
                // confirmed order that has already been sent on.
                if (Dalnovia.Common.Json.GetText(Order["result"]["TmcSource"]) == "1" &&
                    Dalnovia.Common.Json.GetText(Order["result"]["TmcAuditStatus"]) == "1" &&
                    Dalnovia.Common.Json.GetText(Order["result"]["TmcToOA"]) == "1" &&
                    Dalnovia.Common.Json.GetText(Order["result"]["StatusName"]) == "确认") {

                    // The column widths are in the ratio 2:3:5, and the button sits in the widest,
                    // last column.
                    var Options = new Grid
                    {
                        HorizontalOptions = LayoutOptions.Fill,

                        Margin = new Thickness(3, 3, 3, 3),

                        RowSpacing = 1,

                        ColumnSpacing = 0,

                        ColumnDefinitions = {

                                  new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star)},

                                  new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star)},

                                  new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star)},

                            }
                    };

                    var ConfirmButton = new Button
                    {
                        HorizontalOptions = LayoutOptions.End,

                        Text = "通知出票",

                        HeightRequest = 25,

                        FontSize = 12,

                        Margin = new Thickness(0, 0, 5, 0),

                        Padding = new Thickness(5, 0, 5, 0),

                        BackgroundColor = Color.FromHex("#339933"),

                        TextColor = Color.FromHex("#FFFFFF")
                    };

                    // Every action handler follows the same pattern: call the order service, show
                    // a message, and on success push a freshly loaded copy of this page, then remove this one.
                    // Removing this page after the push leaves a single copy of the order on the
                    // back stack, and the new copy shows the updated state.
                    ConfirmButton.Clicked += async (s, e) => {

                        // The order code is taken from the reply's result.OrderCode rather than
                        // from the request parameters, and it is spliced directly into the JSON
                        // payload with AuditStatus "1".
                        bool Status = Dalnovia.Common.Order.OrderConfirm("{\"OrderType\":\"flight\",\"OrderCode\":\"" + Dalnovia.Common.Json.GetText(Order["result"]["OrderCode"]) + "\",\"AuditStatus\":\"1\"}");

                        await DisplayAlert("提示", Status ? "出票通知已发送成功" : "出票通知发送失败", "确认");
                        if (!Status) return;

                        // The new page's constructor runs its own login check and fetch, so the
                        // order is loaded again before the push starts.
                        await Navigation.PushAsync(new FlightOrderInfo("{\"Request\":{\"OrderCode\":\"" + Dalnovia.Common.Json.GetText(Order["result"]["OrderCode"]) + "\"}}"));

                        Navigation.RemovePage(this);
                    };

                    Options.Children.Add(ConfirmButton, 2, 0);

                    OrderGrid.Children.Add(Options, 1, 1);

                };

                // The refund notice is offered only for an issued order whose TitcketStatus field,
                // spelled that way in the reply, is anything other than "1". This button goes into
                // cell (1,1) on its own, without the inner grid the other cases use.
                if (Dalnovia.Common.Json.GetText(Order["result"]["TmcSource"]) == "1" &&
                    Dalnovia.Common.Json.GetText(Order["result"]["TmcAuditStatus"]) == "1" &&
                    Dalnovia.Common.Json.GetText(Order["result"]["TmcToOA"]) == "1" &&
                    Dalnovia.Common.Json.GetText(Order["result"]["StatusName"]) == "已开票" &&
                    Dalnovia.Common.Json.GetText(Order["result"]["TitcketStatus"]) != "1"){

                    var Options = new Button
                    {
                        HorizontalOptions = LayoutOptions.End,

                        Text = "通知退票",

                        HeightRequest = 25,

                        FontSize = 12,

                        Margin = new Thickness(0, 0, 5, 0),

                        Padding = new Thickness(5, 0, 5, 0),

                        BackgroundColor = Color.FromHex("#339933"),

                        TextColor = Color.FromHex("#FFFFFF")

                    };

                    Options.Clicked += async (s, e) => {

                        // OrderRefund receives the same payload shape as the confirm call,
                        // including AuditStatus "1".
                        bool Status = Dalnovia.Common.Order.OrderRefund("{\"OrderType\":\"flight\",\"OrderCode\":\"" + Dalnovia.Common.Json.GetText(Order["result"]["OrderCode"]) + "\",\"AuditStatus\":\"1\"}");

                        await DisplayAlert("提示", Status ? "退票通知已发送成功" : "退票通知发送失败", "确认");
                        if (!Status) return;

                        await Navigation.PushAsync(new FlightOrderInfo("{\"Request\":{\"OrderCode\":\"" + Dalnovia.Common.Json.GetText(Order["result"]["OrderCode"]) + "\"}}"));

                        Navigation.RemovePage(this);

                    };

                    OrderGrid.Children.Add(Options, 1, 1);
                }

                // This case applies when the order is audited but TmcToOA is "0", and StatusName
                // is not checked. It offers Send and Cancel side by side.
                if (Dalnovia.Common.Json.GetText(Order["result"]["TmcSource"]) == "1" &&
                    Dalnovia.Common.Json.GetText(Order["result"]["TmcAuditStatus"]) == "1" &&
                    Dalnovia.Common.Json.GetText(Order["result"]["TmcToOA"]) == "0")
                {
                    // The columns are in the ratio 4:3:3. The empty first column pushes both
                    // buttons into the right part of the cell.
                    var Options = new Grid
                    {
                        HorizontalOptions = LayoutOptions.Fill,

                        Margin = new Thickness(3, 3, 3, 3),

                        RowSpacing = 1,

                        ColumnSpacing = 0,

                        ColumnDefinitions = {

                                  new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star)},

                                  new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star)},

                                  new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star)},

                            }
                    };

                    var SendButton = new Button
                    {
                        HorizontalOptions = LayoutOptions.End,

                        Text = "发送",

                        HeightRequest = 25,

                        FontSize = 12,

                        Margin = new Thickness(0, 0, 5, 0),

                        Padding = new Thickness(5, 0, 5, 0),

                        BackgroundColor = Color.FromHex("#339933"),

                        TextColor = Color.FromHex("#FFFFFF")
                    };

                    SendButton.Clicked += async (s, e) => {

                        // OrderSend is given AuditStatus "1".
                        bool Status = Dalnovia.Common.Order.OrderSend("{\"OrderType\":\"flight\",\"OrderCode\":\"" + Dalnovia.Common.Json.GetText(Order["result"]["OrderCode"]) + "\",\"AuditStatus\":\"1\"}");

                        await DisplayAlert("提示", Status ? "订单已发送成功" : "订单发送失败", "确认");
                        if (!Status) return;

                        await Navigation.PushAsync(new FlightOrderInfo("{\"Request\":{\"OrderCode\":\"" + Dalnovia.Common.Json.GetText(Order["result"]["OrderCode"]) + "\"}}"));

                        Navigation.RemovePage(this);
                    };

                    Options.Children.Add(SendButton, 1, 0);

                    var CancelButton = new Button
                    {
                        HorizontalOptions = LayoutOptions.Fill,

                        Text = "取消",

                        HeightRequest = 25,

                        FontSize = 12,

                        Margin = new Thickness(0, 0, 5, 0),

                        Padding = new Thickness(5, 0, 5, 0),

                        BackgroundColor = Color.FromHex("#CC3333"),

                        TextColor = Color.FromHex("#FFFFFF")
                    };

                    CancelButton.Clicked += async (s, e) => {

                        // Cancel differs from Send in both the helper it calls and its payload,
                        // which carries AuditStatus "0".
                        bool Status = Dalnovia.Common.Order.OrderCancel("{\"OrderType\":\"flight\",\"OrderCode\":\"" + Dalnovia.Common.Json.GetText(Order["result"]["OrderCode"]) + "\",\"AuditStatus\":\"0\"}");

                        await DisplayAlert("提示", Status ? "取消通知已发送！" : "取消通知发送失败！", "确认");
                        if (!Status) return;

                        await Navigation.PushAsync(new FlightOrderInfo("{\"Request\":{\"OrderCode\":\"" + Dalnovia.Common.Json.GetText(Order["result"]["OrderCode"]) + "\"}}"));

                        Navigation.RemovePage(this);
                    };

                    Options.Children.Add(CancelButton, 2, 0);

                    OrderGrid.Children.Add(Options, 1, 1);
                };

                // Pass and Reject appear only while the order is unaudited and the stored
                // ContactName is one of the names in Nameset. Wrapping both sides in commas makes
                // the match whole-name only: with Nameset "AB,C" and ContactName "B", the text
                // ",AB,C," does not contain ",B,", so no buttons are added.
                if (Dalnovia.Common.Json.GetText(Order["result"]["TmcSource"]) == "1" &&
                    Dalnovia.Common.Json.GetText(Order["result"]["TmcAuditStatus"]) == "0" &&
                    ("," + Nameset+",").Contains("," + UserPreferences.Get("ContactName") + ","))
                {
                    // The grid uses the same 4:3:3 layout as the Send/Cancel case, with Pass in
                    // column 1 and Reject in column 2.
                    var Options = new Grid
                    {
                        HorizontalOptions = LayoutOptions.Fill,

                        Margin = new Thickness(3, 3, 3, 3),

                        RowSpacing = 1,

                        ColumnSpacing = 0,

                        ColumnDefinitions = {

                                  new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star)},

                                  new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star)},

                                  new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star)},

                            }
                    };

                    // Pass fills its column, unlike the end-aligned buttons above, and uses
                    // tighter side padding of 3.
                    var PassButton = new Button
                    {
                        HorizontalOptions = LayoutOptions.Fill,

                        Text = "通过",

                        HeightRequest = 25,

                        FontSize = 12,

                        Margin = new Thickness(0, 0, 5, 0),

                        Padding = new Thickness(3, 0, 3, 0),

                        BackgroundColor = Color.FromHex("#339933"),

                        TextColor = Color.FromHex("#FFFFFF")
                    };

                    // Pass and Reject call the same audit method. Pass sends AuditStatus "1" and
                    // Reject sends "9".
                    PassButton.Clicked += async (s, e) => {

                        bool Status = Dalnovia.Common.Order.OrderAudit("{\"OrderType\":\"flight\",\"OrderCode\":\"" + Dalnovia.Common.Json.GetText(Order["result"]["OrderCode"]) + "\",\"AuditStatus\":\"1\"}");

                        await DisplayAlert("提示", Status ? "操作成功" : "操作失败", "确认");
                        if (!Status) return;

                        await Navigation.PushAsync(new FlightOrderInfo("{\"Request\":{\"OrderCode\":\"" + Dalnovia.Common.Json.GetText(Order["result"]["OrderCode"]) + "\"}}"));

                        Navigation.RemovePage(this);
                    };

                    Options.Children.Add(PassButton, 1, 0);

                    // Reject has zero padding so its label fits the narrow column.
                    var RejectButton = new Button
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

                    RejectButton.Clicked += async (s, e) => {

                        bool Status = Dalnovia.Common.Order.OrderAudit("{\"OrderType\":\"flight\",\"OrderCode\":\"" + Dalnovia.Common.Json.GetText(Order["result"]["OrderCode"]) + "\",\"AuditStatus\":\"9\"}");

                        await DisplayAlert("提示", Status ? "操作成功" : "操作失败", "确认");
                        if (!Status) return;

                        await Navigation.PushAsync(new FlightOrderInfo("{\"Request\":{\"OrderCode\":\"" + Dalnovia.Common.Json.GetText(Order["result"]["OrderCode"]) + "\"}}"));

                        Navigation.RemovePage(this);
                    };

                    Options.Children.Add(RejectButton, 2, 0);

                    OrderGrid.Children.Add(Options, 1, 1);
                };

                // The three frames share the same flat styling. This one wraps the header grid, so
                // it also shows whichever action controls were added.
                var BigFrame = new Frame { HasShadow=false, CornerRadius = 2, Margin = new Thickness(3, 3, 3, 3), Padding = new Thickness(3, 3, 3, 3), Content = OrderGrid };

                var SmallFrame = new Frame { HasShadow = false, CornerRadius = 2, Margin = new Thickness(3, 3, 3, 3), Padding = new Thickness(3, 3, 3, 3), Content = SmallLayout };

                var InfoFrame = new Frame { HasShadow = false, CornerRadius = 2, Margin = new Thickness(3, 3, 3, 3), Padding = new Thickness(3, 3, 3, 3), Content = InfoLayout };

                // Sections stack from top to bottom in this order: header, trips, guests.
                var TitleLayout = new StackLayout
                {
                    Children = { BigFrame, SmallFrame, InfoFrame }
                };

                BigLayout.Children.Add(TitleLayout);

                // The ScrollView lets long trip or guest lists scroll. BigLayout holds only the
                // one section stack.
                this.Content = new ScrollView()
                {
                    Content = BigLayout
                };
            }
        }
    }
}
