/*
 * Builds a hotel order list page entirely in code. The constructor reads a page number from its
 * JSON argument and makes two sequential posts: the first fetches the client record, and the
 * second uses that client's short name as a filter for the order list request. Each returned order
 * becomes a tappable card showing its rooms, status and total, and tapping a card opens
 * HotelOrderInfo for that order. Previous and next buttons build a new HotelOrderList for the
 * adjacent page and then remove the current one, so only one list page stays on the navigation
 * stack.
 */
using System;
using System.Text;
using Acr.UserDialogs;
using Dalnovia.Common;
using static Dalnovia.Initialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class HotelOrderList : ContentPage
    {
        /// <summary>
        /// RequestString must be a JSON object, for example {"page":"2"}. Its "page" value is
        /// converted with 1 passed as the fallback argument, and the pagination buttons build the
        /// same shape when they create the next instance.
        /// </summary>
        public HotelOrderList(string RequestString)
        {
            /** 验证是否已经登录 **/
            Common.Login.CheckLogin();
            /** 页面渲染 **/
            StackLayout BaseView = new StackLayout();
            StackLayout ordersView = new StackLayout();
            string clientInfo = "";
            string auditStaff = "";
            JObject json = (JObject) JsonConvert.DeserializeObject(RequestString);
            int Page = Numberic.ConvertToInt32(Json.GetText(json["page"]), 1);
            this.Title = "酒店订单";
            this.BackgroundColor = Color.FromHex("#F2F2F2");
            this.BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.hotelbg.png");
            string url = Common.ApiConfig.DalnoviaApiUrl;
            /** 获取客户信息 **/
            StringBuilder postData = new StringBuilder();
            postData.Append("={")
                .Append("\"Channel\":\"" + (UserPreferences.Get("ClientCode")) + "\",")
                .Append("\"Password\":\"" + Common.ApiConfig.DalnoviaPassword + "\",")
                .Append("\"Condition\":{")
                .Append("\"ClientCode\":\"" + UserPreferences.Get("ClientClientCode") + "\"")
                .Append("}")
                .Append("}");
            // The client lookup has to finish first, because its result.ClientShortName goes into
            // the order list condition below.
            clientInfo = Common.Http.Post(url + "Client/ClientInfo", postData.ToString());
            JObject clientLists = (JObject) JsonConvert.DeserializeObject(clientInfo);
            /** 获取待审核列表 **/
            postData.Clear();
            postData.Append("={")
                .Append("\"Channel\":\"" + (UserPreferences.Get("ClientCode")) + "\",")
                .Append("\"Password\":\"" + Common.ApiConfig.DalnoviaPassword + "\",")
                .Append("\"Condition\":{")
                .Append("\"PageNumber\":10,")
                .Append("\"Page\":" + Page + ", ")
                .Append("\"OrderNo\":\"\", ")
                .Append("\"Status\":99, ")
                .Append("\"ClientName\":\"" + Json.GetText(clientLists["result"]["ClientShortName"]) + "\", ")
                .Append("\"ContactName\":\"\", ")
                .Append("\"Person\":\"\", ")
                .Append("\"StartDate\":\"\", ")
                .Append("\"EndDate\":\"\", ")
                .Append("\"Tmc\":99,")
                .Append("\"TmcAudit\":\"99\"")
                .Append("}")
                .Append("}");
            // clientInfo is reused here to hold the order list response; the client response is no
            // longer needed once clientLists has been parsed.
            clientInfo = Common.Http.Post(url + "Hotel/OrderList", postData.ToString());
            JObject listsInfo = (JObject) JsonConvert.DeserializeObject(clientInfo);
            /** 前端页面 **/
            StackLayout orderView = new StackLayout();
            StackLayout roomView = new StackLayout();
            // TotalPage limits the next button, both in its click handler and in the disable check
            // further down.
            int TotalPage = Numberic.ConvertToInt32(Json.GetText(listsInfo["result"]["TotalPage"]), 1);
            // orderView and roomView are declared outside the loops, but each iteration assigns a
            // new layout, so no card shares children with another.
            foreach (JObject Order in listsInfo["result"]["Orders"])
            {
                // Reset for each order so that audit staff names from one order never leak into
                // the status text of the next.
                auditStaff = "";
                orderView = new StackLayout()
                {
                    BackgroundColor = Color.FromHex("#FFFFFF")
                };

                orderView.Padding = new Thickness(4, 3, 3, 3);


                orderView.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    /* 酒店名称 */
                    Text = Json.GetText(Order["HotelName"])
                });

                // Every room adds a labelled block under the hotel name and appends its AuditStaff
                // value followed by a comma.
                foreach (JObject room in Order["Rooms"])
                {
                    auditStaff += Json.GetText(room["AuditStaff"]) + ",";
                    roomView = new StackLayout();
                    roomView.HorizontalOptions = LayoutOptions.Fill;
                    roomView.Children.Add(new Label
                    {
                        FontSize = 12,
                        FontAttributes = FontAttributes.Bold,
                        Text = Json.GetText(room["Person"])
                    });
                    roomView.Children.Add(new Label
                    {
                        FontSize = 12,
                        /* 房间名称 */
                        /* 入住期间 */
                        Text = Json.GetText(room["RoomName"]) + "  入住期间:" +
                               Json.GetText(room["StartDate"]) + " - " +
                               Json.GetText(room["EndDate"])
                    });
                    orderView.Children.Add(roomView);
                }

                // TrimEnd removes every trailing comma, not just one. Rooms with staff "A" and "B"
                // give "A,B," which becomes "A,B"; if the last room has empty staff, "A,," also
                // becomes "A".
                auditStaff = auditStaff.TrimEnd(',');

                Grid line1View = new Grid();
                // The status label goes in column 0 and the amount label in column 1 of the same
                // row. Their Start and End options push them to opposite edges.
                line1View.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = 14,
                    TextColor = Color.FromHex("#FF571A"),
                    /* 订单状态 */
                    Text = Common.Order.OrderStatus(
                        Json.GetText(Order["TmcSource"]),
                        Json.GetText(Order["TmcAuditStatus"]),
                        Json.GetText(Order["TmcToOA"]),
                        auditStaff,
                        Json.GetText(Order["StatusName"]), "hotel")
                }, 0, 0);
                line1View.Children.Add(new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#FF6600"),
                    /* 总金额 */
                    Text = "¥" + Json.GetText(Order["TotalSales"])
                }, 1, 0);
                orderView.Children.Add(line1View);

                TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                // A foreach variable is a fresh variable in each iteration, so each card's handler
                // captures its own Order and opens that order's code.
                gestureRecognizer.Tapped += async (s, e) =>
                {
                    await Navigation.PushAsync(new HotelOrderInfo(
                        "{\"Request\":{\"OrderCode\":\"" + Json.GetText(Order["OrderCode"]) + "\"}}"));
                };
                orderView.GestureRecognizers.Add(gestureRecognizer);
                /** 卡 **/
                Frame cardView = new Frame
                {
                    Margin = new Thickness(3, 3, 3, 0),
                    Padding = new Thickness(2, 0, 0, 0),
                    CornerRadius = 4,
                    BackgroundColor = Color.FromHex("#FF571A"),
                    HasShadow = false,
                    Content = orderView
                };
                // Cards are added to ordersView, not BaseView, so the pagination grid appended
                // later sits after all cards in the same stack.
                ordersView.Children.Add(cardView);
            }

            // Two equal star columns split the width evenly between the previous and next buttons.
            Grid paginationView = new Grid()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(3, 3, 3, 3),
                RowSpacing = 1,
                ColumnSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                }
            };
            Button prePage = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "上一页",
                BackgroundColor = Color.FromHex("#FF571A"),
                TextColor = Color.FromHex("#FFFFFF"),
                Margin = new Thickness(2, 2, 2, 2),
                HeightRequest = 35,
                Padding = new Thickness(0, 0, 0, 0),
                FontSize = 14,
                CornerRadius = 4,
            };
            // Page is the constructor's local variable captured by the lambda, so the decrement
            // changes the shared value before the new request string is built.
            prePage.Clicked += async (s, e) =>
            {
                using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
                {
                    Page--;
                    // Clamped at 1. On page 1 the button is disabled below anyway, but a value of
                    // 0 would never be sent.
                    Page = Page < 1 ? 1 : Page;
                    await Navigation.PushAsync(new HotelOrderList("{\"page\":\"" + Page + "\"}"));
                    // The old page is removed only after the new one has been pushed, so the
                    // navigation stack is never empty between the two calls.
                    Navigation.RemovePage(this);
                }
            };
            paginationView.Children.Add(prePage, 0, 0);
            Button nextPage = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "下一页",
                BackgroundColor = Color.FromHex("#FF571A"),
                TextColor = Color.FromHex("#FFFFFF"),
                Margin = new Thickness(2, 2, 2, 2),
                HeightRequest = 35,
                Padding = new Thickness(0, 0, 0, 0),
                FontSize = 14,
                CornerRadius = 4,
            };
            nextPage.Clicked += async (s, e) =>
            {
                using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
                {
                    // Same pattern as the previous button. With Page 3 and TotalPage 3 the
                    // increment gives 4, which is clamped back to 3.
                    Page++;
                    Page = Page >= TotalPage ? TotalPage : Page;
                    await Navigation.PushAsync(new HotelOrderList("{\"page\":\"" + Page + "\"}"));
                    Navigation.RemovePage(this);
                }
            };
            paginationView.Children.Add(nextPage, 1, 0);
            // The pagination grid is the last child of ordersView, so it appears below all the
            // cards.
            ordersView.Children.Add(paginationView);

            BaseView.Children.Add(ordersView);
            // This check runs on the page number this instance was built with, because the click
            // handlers have not run yet. A value of 1 or less greys out and disables the previous
            // button.
            if (Page <= 1)
            {
                prePage.IsEnabled = false;
                prePage.BackgroundColor = Color.FromHex("#999999");
            }

            // Also covers an empty result where TotalPage equals the current page, so the next
            // button cannot request a page beyond the total.
            if (Page >= TotalPage)
            {
                nextPage.IsEnabled = false;
                nextPage.BackgroundColor = Color.FromHex("#999999");
            }

            // The braces only group the property assignments; the ScrollView is what lets a long
            // list of cards scroll.
            ScrollView ScrollContent = new ScrollView();
            {
                ScrollContent.Padding = new Thickness(0, 0, 0, 5);
                ScrollContent.Content = BaseView;
            }

            Content = ScrollContent;
        }
    }
}
