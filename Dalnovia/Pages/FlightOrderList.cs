/*
 * Builds a paged list of flight orders for the logged-in client's company. The constructor reads a
 * page number from its JSON argument, posts a Client/ClientInfo request to get the company's short
 * name, then posts a Flight/OrderList request filtered by that name for the requested page. Each
 * returned order becomes a tappable card showing its travellers, trip legs, a status text from
 * Common.Order.OrderStatus and the total sale. The previous and next buttons push a new instance
 * of this page with an adjusted page number and then remove the current one, so paging replaces
 * the list page instead of stacking copies.
 */
using System;
using System.Threading.Tasks;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dalnovia.Common;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class FlightOrderList : ContentPage
    {
        /// <summary>
        /// RequestString must be a JSON object with a "page" field held as text; the paging buttons
        /// below send, for example, {"page":"3"}, which yields Page = 3.
        /// </summary>
        public FlightOrderList(string RequestString)
        {
            // The login check runs before the user preferences are read to build either request.
            Common.Login.CheckLogin();

            // The cast to JObject throws InvalidCastException if RequestString is a JSON array or
            // a bare value rather than an object.
            JObject Request = (JObject)JsonConvert.DeserializeObject(RequestString);
            int Page = Numberic.ConvertToInt32(Json.GetText(Request["page"]), 1);

            Title = "机票订单";
            BackgroundColor = Color.FromHex("#F2F2F2");
            BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.flightbg.png");

            // One builder is reused for both request bodies. Each body is "=" followed by JSON
            // text built by string concatenation.
            System.Text.StringBuilder RequestBuilder = new System.Text.StringBuilder();
            string DalnoviaApiUrl = ApiConfig.DalnoviaApiUrl;
            string Result = "";
            // AuditStaff is declared outside the order loop and reset for each order inside it.
            string AuditStaff = "";
            RequestBuilder.Append("={")
                .Append("\"Channel\":\"" + Dalnovia.Initialization.UserPreferences.Get("ClientCode") + "\",")
                .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")
                .Append("\"Condition\":{")
                .Append("\"ClientCode\":\"" + Dalnovia.Initialization.UserPreferences.Get("ClientClientCode") + "\"")
                .Append("}")
                .Append("}");
            // Http.Post is called synchronously inside the constructor, so the page is not built
            // until both responses have arrived.
            Result = Http.Post(DalnoviaApiUrl + "Client/ClientInfo", RequestBuilder.ToString());
            // Only result.ClientShortName from this response is used, as the ClientName filter of
            // the order request.
            JObject company = (JObject)JsonConvert.DeserializeObject(Result);

            // Without Clear, the order request would be appended to the ClientInfo body already in
            // the builder.
            RequestBuilder.Clear();
            // Only Page and ClientName vary between calls. Every other filter field is sent with
            // the fixed empty string or 99 shown.
            RequestBuilder.Append("={")
                .Append("\"Channel\":\"" + Dalnovia.Initialization.UserPreferences.Get("ClientCode") + "\",")
                .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")
                .Append("\"Condition\":{")
                .Append("\"PageNumber\":10,")
                .Append("\"Page\":" + Page.ToString() + ", ")
                .Append("\"OrderNo\":\"\", ")
                .Append("\"Status\":99, ")
                .Append("\"ClientName\":\"" + Json.GetText(company["result"]["ClientShortName"]) + "\", ")
                .Append("\"ContactName\":\"\", ")
                .Append("\"GuestName\":\"\", ")
                .Append("\"StartDate\":\"\", ")
                .Append("\"EndDate\":\"\", ")
                .Append("\"TripStartDate\":\"\", ")
                .Append("\"TripEndDate\":\"\",")
                .Append("\"TicketStatus\":99,")
                .Append("\"Type\":99,")
                .Append("\"Tmc\":99,")
                .Append("\"TmcAudit\":\"\"")
                .Append("}")
                .Append("}");
            Result = Http.Post(DalnoviaApiUrl + "Flight/OrderList", RequestBuilder.ToString());

            JObject OrderList = (JObject)JsonConvert.DeserializeObject(Result);

            StackLayout HeadLayout = new StackLayout();
            StackLayout OrdersCollectLayout = new StackLayout();
            System.Text.StringBuilder Guests = new System.Text.StringBuilder();

            // TotalPage is read from result.TotalPage with 1 as the second argument. It caps the
            // next button and decides whether that button is disabled.
            int TotalPage = Numberic.ConvertToInt32(Json.GetText(OrderList["result"]["TotalPage"]), 1);

            // Each element of result.Orders must be a JSON object, because the loop variable is
            // typed JObject.
            foreach (JObject Order in OrderList["result"]["Orders"])
            {
                // Both accumulators are reset here, so one order's names and audit staff do not
                // carry over into the next card.
                Guests.Clear();
                AuditStaff = "";
                StackLayout OrderLayout = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#FFFFFF"),
                    Padding = new Thickness(4, 3, 3, 3)
                };
                foreach (JObject Guest in Order["Guests"])
                {
                    // Guests named A and B build "A;B;", which becomes "A;B" once the label trims
                    // the trailing semicolon.
                    Guests.Append(Json.GetText(Guest["Name"]) + ";");
                    // Each traveller's AuditStaff value is collected comma-separated and the
                    // trailing comma is trimmed below; the joined string is passed to OrderStatus
                    // as its AuditStaff argument.
                    AuditStaff += Json.GetText(Guest["AuditStaff"]) + ",";
                }

                // For example "x,y," becomes "x,y". An order with no guests leaves AuditStaff as
                // an empty string.
                AuditStaff = AuditStaff.TrimEnd(',');

                Label LabelGuest = new Label
                {
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    Text = Guests.ToString().TrimEnd(';')
                };
                OrderLayout.Children.Add(LabelGuest);

                // Each trip adds one grey line: date, flight number, then start city directly
                // followed by start time, a dash, and end city directly followed by end time.
                foreach (JObject Trip in Order["Trips"])
                {
                    Label LabelTrip = new Label
                    {
                        TextColor = Color.FromHex("#888888"),
                        FontSize = 12,
                        Text = Json.GetText(Trip["StartDate"]) + "  " + Json.GetText(Trip["AirNo"]) + "  " + Json.GetText(Trip["StartCity"]) + Json.GetText(Trip["StartTime"]) + " - " + Json.GetText(Trip["EndCity"]) + Json.GetText(Trip["EndTime"])
                    };
                    OrderLayout.Children.Add(LabelTrip);
                }

                // The footer grid has no declared columns, so the status in column 0 and the total
                // in column 1 get auto-created columns.
                Grid footerLayout = new Grid();
                Label LabelStatus = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = 14,
                    TextColor = Color.FromHex("#FF4040"),
                    Text = Common.Order.OrderStatus(Json.GetText(Order["TmcSource"]), Json.GetText(Order["TmcAuditStatus"]), Json.GetText(Order["TmcToOA"]), AuditStaff, Json.GetText(Order["OrderStatusName"]), "flight")
                };
                footerLayout.Children.Add(LabelStatus, 0, 0);

                Label LabelTotal = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#FF6600"),
                    Text = "¥" + Json.GetText(Order["TotalSales"])
                };
                footerLayout.Children.Add(LabelTotal, 1, 0);

                OrderLayout.Children.Add(footerLayout);

                TapGestureRecognizer tapOrderInfoGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The handler captures the foreach variable Order. C# creates a fresh variable on
                // each iteration, so each card opens its own order.
                tapOrderInfoGestureRecognizer.Tapped += async (s, e) =>
                {
                    // The detail page receives a JSON string in the form
                    // {"Request":{"OrderCode":"…"}}.
                    await Navigation.PushAsync(new FlightOrderInfo("{\"Request\":{\"OrderCode\":\"" + Json.GetText(Order["OrderCode"]) + "\"}}"));
                };

                OrderLayout.GestureRecognizers.Add(tapOrderInfoGestureRecognizer);

                // The frame's red background shows only through its 2-unit left padding, which
                // draws a coloured strip beside the white order card.
                Frame boderFrame = new Frame
                {
                    BackgroundColor = Color.FromHex("#FF4040"),
                    CornerRadius = 4f,
                    HasShadow = false,
                    Margin = new Thickness(3, 3, 3, 0),
                    Padding = new Thickness(2, 0, 0, 0),
                    Content = OrderLayout
                };
                OrdersCollectLayout.Children.Add(boderFrame);
            }
            // The two star-sized columns split the width equally between the previous and next
            // buttons.
            Grid PageTurnLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(3, 3, 3, 3),
                RowSpacing = 1,
                ColumnSpacing = 0,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };

            Button LastButton = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "上一页",
                BackgroundColor = Color.FromHex("#FF4040"),
                TextColor = Color.FromHex("#FFFFFF"),
                Margin = new Thickness(2, 2, 2, 2),
                Padding = new Thickness(0, 0, 0, 0),
                FontSize = 14,
                HeightRequest = 35,
                CornerRadius = 4
            };
            LastButton.Clicked += async (s, e) =>
            {
                using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
                {
                    // The short delay gives the loading dialog a chance to appear before the new
                    // page's constructor blocks on its HTTP calls.
                    await Task.Delay(100);

                    // Page is the constructor's local variable captured by the handler. For
                    // example, 1 becomes 0 and is clamped back to 1, although the button is
                    // disabled on page 1 anyway.
                    Page--;
                    Page = Page < 1 ? 1 : Page;
                    // The new page is pushed before this one is removed, so going back skips
                    // earlier list pages.
                    await Navigation.PushAsync(new Pages.FlightOrderList("{\"page\":\"" + Page + "\"}"));
                    Navigation.RemovePage(this);
                }
            };


            PageTurnLayout.Children.Add(LastButton, 0, 0);

            Button NextButton = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "下一页",
                BackgroundColor = Color.FromHex("#FF4040"),
                TextColor = Color.FromHex("#FFFFFF"),
                HeightRequest = 35,
                Margin = new Thickness(2, 2, 2, 2),
                Padding = new Thickness(0, 0, 0, 0),
                FontSize = 14,
                CornerRadius = 4
            };
            NextButton.Clicked += async (s, e) =>
            {
                using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
                {
                    await Task.Delay(100);

                    Page++;
                    // With TotalPage = 5, Page 5 would become 6 and is clamped back to 5.
                    Page = Page >= TotalPage ? TotalPage : Page;
                    await Navigation.PushAsync(new Pages.FlightOrderList("{\"page\":\"" + Page + "\"}"));
                    Navigation.RemovePage(this);
                }
            };

            PageTurnLayout.Children.Add(NextButton, 1, 0);

            OrdersCollectLayout.Children.Add(PageTurnLayout);

            HeadLayout.Children.Add(OrdersCollectLayout);

            // The buttons are disabled only after their handlers are attached. A disabled button
            // raises no Clicked event.
            if (Page <= 1)
            {
                LastButton.IsEnabled = false;
                LastButton.BackgroundColor = Color.FromHex("#999999");
            }

            // When TotalPage is 1, both this check and the one above hold, so both buttons are
            // greyed out.
            if (Page >= TotalPage)
            {
                NextButton.IsEnabled = false;
                NextButton.BackgroundColor = Color.FromHex("#999999");
            }

            // The whole list, including the paging row, sits inside one ScrollView with 5 units of
            // bottom padding.
            ScrollView layout = new ScrollView
            {
                Padding = new Thickness(0, 0, 0, 5),
                Content = HeadLayout
            };

            Content = layout;
        }
    }
}
