/*
 * Builds a results page for an international hotel search from a JSON request string: it signs and
 * sends the search, then turns the reply into one framed card per hotel with a priced booking row
 * for each rate. Each booking button passes a JSON order to HotelOrderBook. The previous and next
 * buttons rebuild this same page for another page number and then remove the current one. All work
 * runs in the constructor, and any exception along the way replaces the content with a single
 * no-data label.
 */
using Acr.UserDialogs;
using Dalnovia.Common;
using static Dalnovia.Initialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class HotelInternational : ContentPage
    {
        public HotelInternational(string RequestString)
        {
            // This runs before any request is sent or any layout is built.
            Common.Login.CheckLogin();
            StackLayout Content = new StackLayout();
            try
            {
                string ApiUrl = ApiConfig.ApiUrl + "hotel/";
                BackgroundColor = Color.FromHex("#F2F2F2");
                BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.hotelbg.png");

                // RequestString must be a JSON object with HotelCity, StartDate, EndDate,
                // HotelKey, Page, RoomNumber, AdultNumber and ChildrenNumber. If it is not, the
                // cast or a later lookup throws and the catch block below runs.
                JObject RequestJson = (JObject)JsonConvert.DeserializeObject(RequestString);
                Title = RequestJson["HotelCity"].GetText();
                // The search body is built by string concatenation. Only HotelKey is escaped,
                // through JsonConvert.ToString, which adds quotes. Page is inserted bare as a JSON
                // number, so a non-numeric Page yields invalid JSON. The same HotelJson text is
                // signed and embedded below, so the two always match.
                string HotelJson = "{\"City\":\"" + RequestJson["HotelCity"].GetText() + "\",\"CheckIn\":\"" + RequestJson["StartDate"].GetText() + "\",\"CheckOut\":\"" + RequestJson["EndDate"].GetText() + "\",\"Keyword\":" + JsonConvert.ToString(RequestJson["HotelKey"].GetText()) + ",\"Page\":" + RequestJson["Page"].GetText() + "}";
                // The signature is the MD5 of the search JSON followed by ApiConfig.HotelPassword,
                // lower-cased both before and after hashing. Changing any character of HotelJson,
                // including spacing or key order, changes the signature.
                string HotelSign = HotelJson + ApiConfig.HotelPassword;
                HotelSign = HotelSign.ToLower();
                HotelSign = HotelSign.MD5().ToLower();
                // The whole envelope (channel, sign and the hotel object) is escaped with
                // Uri.EscapeDataString so it can travel as a single RequestJson query value.
                string Parameters = "InternationalHotelSearch?RequestJson=" + Uri.EscapeDataString("{\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\", \"Sign\":\"" + HotelSign + "\", \"Hotel\":" + HotelJson + "}");
                string ResultHtml = Http.Get(ApiUrl + Parameters);
                JObject ResultJson = (JObject)JsonConvert.DeserializeObject(ResultHtml);

                StackLayout HotelResult = new StackLayout();

                // This is a template of the incoming request with a literal {Page} placeholder.
                // The paging buttons substitute a new number into it, so a follow-up page keeps
                // the city, dates, keyword and guest counts.
                string Request = "{\"HotelCity\":\"" + RequestJson["HotelCity"].GetText() + "\",\"StartDate\":\"" + RequestJson["StartDate"].GetText() + "\",\"EndDate\":\"" + RequestJson["EndDate"].GetText() + "\",\"HotelKey\":" + JsonConvert.ToString(RequestJson["HotelKey"].GetText()) + ",\"Page\":{Page},\"RoomNumber\":\"" + RequestJson["RoomNumber"].GetText() + "\",\"AdultNumber\":\"" + RequestJson["AdultNumber"].GetText() + "\",\"ChildrenNumber\":\"" + RequestJson["ChildrenNumber"].GetText() + "\"}";
                // Page is captured by both paging handlers, which change it when clicked.
                int Page = RequestJson["Page"].GetText().ConvertToInt32(1);
                int TotalPage = 1;
                // Any code other than "1" counts as failure, and the server's message is shown in
                // brackets after the no-data text.
                if (ResultJson["code"].GetText() != "1")
                {
                    Label HotelPrompt = new Label { Text = "对不起！暂无数据[" + ResultJson["message"].GetText() + "]" };
                    HotelResult.Children.Add(HotelPrompt);
                }
                else
                {
                    #region 获取客户结算信息
                    // Client settings are fetched only on success, because their HotelAddPrice
                    // value adjusts every displayed price. The body starts with "=" before the
                    // JSON object.
                    StringBuilder ClientInfoJson = new StringBuilder();
                    ClientInfoJson
                        .Append("={")
                        .Append("\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\",")
                        .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")
                        .Append("\"Condition\":{")
                        .Append("\"ClientCode\":\"" + UserPreferences.Get("ClientClientCode") + "\"")
                        .Append("}")
                        .Append("}");
                    string ClientInfoHtml = Http.Post(ApiConfig.DalnoviaApiUrl + "Client/ClientInfo", ClientInfoJson.ToString());
                    JObject ClientInfoResultJson = (JObject)JsonConvert.DeserializeObject(ClientInfoHtml);
                    #endregion

                    // TotalPage is the upper bound used to clamp the next button and to disable
                    // it.
                    TotalPage = ResultJson["result"]["total"].GetText().ConvertToInt32(1);
                    foreach (JObject Item in ResultJson["result"]["hotels"])
                    {
                        StackLayout cell = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            Padding = new Thickness(3, 3, 0, 3),
                            BackgroundColor = Color.FromHex("#FFFFFF")
                        };
                        // Star widths split each card's header 2:8 between the photo and the name
                        // and address column.
                        Grid CellHotelInfo = new Grid
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            Margin = new Thickness(5, 0, 5, 0),
                            RowSpacing = 0,
                            ColumnSpacing = 0,
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) }
                            }
                        };
                        Image CellHotelImage = new Image
                        {
                            Source = Item["photo"].GetText()
                        };
                        CellHotelInfo.Children.Add(CellHotelImage, 0, 0);
                        StackLayout CellHotelName = new StackLayout
                        {
                            Padding = new Thickness(5, 0, 0, 0)
                        };
                        Label HotelName = new Label
                        {
                            Text = Item["name_cn"].GetText(),
                            FontSize = 16,
                            FontAttributes = FontAttributes.Bold
                        };
                        CellHotelName.Children.Add(HotelName);
                        Label HotelAddress = new Label
                        {
                            Text = Item["address_cn"].GetText(),
                            TextColor = Color.FromHex("#999999"),
                            FontSize = 9
                        };
                        CellHotelName.Children.Add(HotelAddress);
                        CellHotelInfo.Children.Add(CellHotelName, 1, 0);
                        cell.Children.Add(CellHotelInfo);

                        // Room rows use a 5:3:2 split: room name, average price and the booking
                        // button.
                        Grid CellHotelRoom = new Grid
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            Margin = new Thickness(5, 0, 5, 0),
                            RowSpacing = 2,
                            ColumnSpacing = 0,
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }
                            }
                        };
                        // RowNumber advances only when a rate is actually shown, so skipped rates
                        // leave no empty grid rows.
                        int RowNumber = 0;
                        foreach (JObject Room in Item["rooms"])
                        {
                            foreach (JObject RoomRates in Room["rates"])
                            {
                                // Declared inside the rate loop, so each booking button's closure
                                // keeps its own price.
                                decimal RoomPrice = 0.0M;
                                int PriceCount = 0;
                                foreach (JObject RoomPriceItem in RoomRates["prices"])
                                {
                                    // Each entry of the rate's prices is passed through AddPrice
                                    // with the client's HotelAddPrice and the format F0, then
                                    // summed. This throws if the client lookup returned no result.
                                    RoomPrice += Convert.ToDecimal(RoomPriceItem["price"].GetText().AddPrice(ClientInfoResultJson["result"]["HotelAddPrice"].GetText(), "F0"));
                                    ++PriceCount;
                                }
                                // Rates whose prices sum to zero, including rates with an empty
                                // prices array, get no row and no button.
                                if (RoomPrice > 0)
                                {
                                    // The shown price is the mean of the entries. For example,
                                    // entries 300 and 320 sum to 620, and 620 / 2 = 310.
                                    RoomPrice = PriceCount > 1 ? RoomPrice / PriceCount : RoomPrice;
                                    Label RoomName = new Label
                                    {
                                        FontSize = 12,
                                        VerticalTextAlignment = TextAlignment.Center,
                                        Text = Room["name_cn"].GetText()
                                    };
                                    CellHotelRoom.Children.Add(RoomName, 0, RowNumber);
                                    Label RoomAveragePrice = new Label
                                    {
                                        FontSize = 12,
                                        VerticalTextAlignment = TextAlignment.Center,
                                        TextColor = Color.FromHex("#FF6600"),
                                        Text = "日均价:¥" + RoomPrice.ToString()
                                    };
                                    CellHotelRoom.Children.Add(RoomAveragePrice, 1, RowNumber);
                                    Button OrderButton = new Button
                                    {
                                        Text = "预订",
                                        FontSize = 12,
                                        HeightRequest = 20,
                                        WidthRequest = 50,
                                        BackgroundColor = Color.FromHex("#FF571A"),
                                        TextColor = Color.FromHex("#FFFFFF"),
                                        Padding = new Thickness(2, 2, 2, 2)
                                    };
                                    // Item, Room and RoomPrice are fresh variables on each loop
                                    // pass, so every button books the hotel, room and price on its
                                    // own row.
                                    OrderButton.Clicked += async (s, e) =>
                                    {
                                        StringBuilder Order = new StringBuilder();
                                        // Hotel and room text are escaped with
                                        // JsonConvert.ToString. The dates and room count are
                                        // copied from the request without escaping.
                                        Order
                                            .Append("{")
                                            .Append("\"hotelname\":" + JsonConvert.ToString(Item["name_cn"].GetText()) + ",")
                                            .Append("\"hoteltel\":" + JsonConvert.ToString(Item["tel"].GetText()) + ",")
                                            .Append("\"hotelcity\":" + JsonConvert.ToString(Item["city"].GetText()) + ",")
                                            .Append("\"hoteladdress\":" + JsonConvert.ToString(Item["address_cn"].GetText()) + ",")
                                            .Append("\"roomname\":" + JsonConvert.ToString(Room["name_cn"].GetText()) + ",")
                                            .Append("\"number\":\"" + RequestJson["RoomNumber"].GetText() + "\",")
                                            .Append("\"startdate\":\"" + RequestJson["StartDate"].GetText() + "\",")
                                            .Append("\"enddate\":\"" + RequestJson["EndDate"].GetText() + "\",")
                                            .Append("\"price\":\"" + RoomPrice.ToString() + "\",")
                                            .Append("\"paytype\":\"转帐预付\"")
                                            .Append("}");
                                        // The order string is the only data handed to the booking
                                        // page.
                                        await Navigation.PushAsync(new Pages.HotelOrderBook(Order.ToString()));
                                    };
                                    CellHotelRoom.Children.Add(OrderButton, 2, RowNumber);
                                    ++RowNumber;
                                }
                            }
                        }
                        cell.Children.Add(CellHotelRoom);

                        // The frame's orange background, with 2 units of left padding around the
                        // white cell, shows as a thin accent strip down the card's left edge.
                        Frame cellFrame = new Frame
                        {
                            Margin = new Thickness(3, 3, 3, 0),
                            Padding = new Thickness(2, 0, 0, 0),
                            CornerRadius = 2.0f,
                            BackgroundColor = Color.FromHex("#FF571A"),
                            HasShadow = false,
                            Content = cell
                        };
                        HotelResult.Children.Add(cellFrame);
                    }
                    // Two equal star columns hold the previous and next buttons at the end of the
                    // list.
                    Grid NavigationButton = new Grid
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        Margin = new Thickness(3, 3, 3, 3),
                        RowSpacing = 1,
                        ColumnSpacing = 0,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        }
                    };
                    Button PrevButton = new Button
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        Text = "上一页",
                        BackgroundColor = Color.FromHex("#FF571A"),
                        TextColor = Color.FromHex("#FFFFFF"),
                        Margin = new Thickness(2, 2, 2, 2),
                        Padding = new Thickness(0, 0, 0, 0),
                        FontSize = 14,
                        HeightRequest = 35,
                        CornerRadius = 4
                    };
                    PrevButton.Clicked += async (s, e) =>
                    {
                        // The loading dialog stays up until the new page has been pushed and this
                        // one removed, then disposing it closes it.
                        using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
                        {
                            // The value is clamped to at least 1. For example, Page 1 becomes 0
                            // and is then clamped back to 1, which reloads page 1.
                            Page--;
                            Page = Page < 1 ? 1 : Page;
                            // Pushing the new page and then removing this one keeps a single
                            // results page on the navigation stack, so back returns past the
                            // search results.
                            await Navigation.PushAsync(new Pages.HotelInternational(Request.Replace("{Page}", Page.ToString())));
                            Navigation.RemovePage(this);
                        }
                    };
                    NavigationButton.Children.Add(PrevButton, 0, 0);
                    Button NextButton = new Button
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        Text = "下一页",
                        BackgroundColor = Color.FromHex("#FF571A"),
                        TextColor = Color.FromHex("#FFFFFF"),
                        Margin = new Thickness(2, 2, 2, 2),
                        Padding = new Thickness(0, 0, 0, 0),
                        FontSize = 14,
                        HeightRequest = 35,
                        CornerRadius = 4
                    };
                    NextButton.Clicked += async (s, e) =>
                    {
                        using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
                        {
                            // The value is clamped to TotalPage. For example, with Page 3 and
                            // TotalPage 3, it becomes 4 and is clamped back to 3.
                            Page++;
                            Page = Page >= TotalPage ? TotalPage : Page;
                            await Navigation.PushAsync(new Pages.HotelInternational(Request.Replace("{Page}", Page.ToString())));
                            Navigation.RemovePage(this);
                        }
                    };
                    NavigationButton.Children.Add(NextButton, 1, 0);
                    HotelResult.Children.Add(NavigationButton);

                    // At the bounds the buttons are disabled and greyed, so the clamping in the
                    // handlers only matters if the page value is already out of range.
                    if (Page <= 1)
                    {
                        PrevButton.IsEnabled = false;
                        PrevButton.BackgroundColor = Color.FromHex("#999999");
                    }
                    if (Page >= TotalPage)
                    {
                        NextButton.IsEnabled = false;
                        NextButton.BackgroundColor = Color.FromHex("#999999");
                    }
                }
                // Both the failure label and the success list reach the page through this one
                // container.
                Content.Children.Add(HotelResult);
            }
            catch
            {
                // Any exception thrown in the try block, from parsing, a missing key or a failed
                // HTTP call, ends up here. The error detail is discarded and a fixed no-data label
                // is shown instead.
                StackLayout HotelResult = new StackLayout();
                HotelResult.Children.Add(new Label { Text = "对不起！暂无数据!" });
                Content = HotelResult;
            }

            // The bottom padding keeps the last card or the paging buttons from touching the
            // screen edge when scrolled to the end.
            ScrollView scrollView = new ScrollView
            {
                Padding = new Thickness(0, 0, 0, 5),
                Content = Content
            };
            base.Content = scrollView;
        }
    }
}
