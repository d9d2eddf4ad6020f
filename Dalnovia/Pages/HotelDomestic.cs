/*
 * Shows one page of domestic hotel search results for the search described by a JSON request
 * string. The constructor signs a Hotel query, fetches it with a blocking GET, and builds one card
 * per returned hotel plus previous and next buttons. Tapping a card opens HotelDomesticInfo with
 * the hotel id and the search dates. Paging builds a new HotelDomestic from a request template
 * with the page number filled in, pushes it and removes the current page, so only one result page
 * stays on the navigation stack. Any exception inside the try leaves just a no-data label on the
 * page.
 */
using Acr.UserDialogs;
using Dalnovia.Common;
using static Dalnovia.Initialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class HotelDomestic : ContentPage
    {
        /// <summary>
        /// RequestString must be a JSON object with HotelCity, StartDate, EndDate, HotelKey, Page,
        /// RoomNumber, AdultNumber and ChildrenNumber, which is the shape the paging template below
        /// produces. Page is copied unquoted into HotelJson, so it must be a bare number there.
        /// </summary>
        public HotelDomestic(string RequestString)
        {
            // The login check runs before and outside the try, so anything it throws is not turned
            // into the no-data label.
            Common.Login.CheckLogin();
            // This local hides the page's Content property. It collects the result layout and is
            // wrapped in a ScrollView at the end, which is why the last line assigns base.Content.
            StackLayout Content = new StackLayout();
            try
            {
                string ApiUrl = ApiConfig.ApiUrl + "hotel/";
                BackgroundColor = Color.FromHex("#F2F2F2");
                BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.hotelbg.png");

                // A request that is not a JSON object fails this cast and lands in the catch.
                JObject RequestJson = (JObject)JsonConvert.DeserializeObject(RequestString);
                Title = RequestJson["HotelCity"].GetText();
                // Same Hotel object and sign as the international search; the signed text is sent
                // unchanged as "Hotel".
                string HotelJson = "{\"City\":\"" + RequestJson["HotelCity"].GetText() + "\",\"CheckIn\":\"" + RequestJson["StartDate"].GetText() + "\",\"CheckOut\":\"" + RequestJson["EndDate"].GetText() + "\",\"Keyword\":" + JsonConvert.ToString(RequestJson["HotelKey"].GetText()) + ",\"Page\":" + RequestJson["Page"].GetText() + "}";
                // The sign is the lower-case MD5 of the lower-cased text of HotelJson followed by
                // the hotel password, so HotelJson must not change between here and the request.
                string HotelSign = HotelJson + ApiConfig.HotelPassword;
                HotelSign = HotelSign.ToLower();
                HotelSign = HotelSign.MD5().ToLower();
                // Only the outer object is percent-escaped, because it travels as the RequestJson
                // query-string value. Channel comes from the stored ClientCode preference. The
                // keyword went through JsonConvert.ToString above, which adds quotes and escapes
                // it.
                string Parameters = "DomesticHotelSearch?RequestJson=" + Uri.EscapeDataString("{\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\", \"Sign\":\"" + HotelSign + "\", \"Hotel\":" + HotelJson + "}");
                // Http.Get blocks this constructor until the reply arrives, and the page is built
                // only after it.
                string ResultHtml = Http.Get(ApiUrl + Parameters);
                JObject ResultJson = (JObject)JsonConvert.DeserializeObject(ResultHtml);

                StackLayout HotelResult = new StackLayout();

                // The paging template keeps every field of the request, so RoomNumber still reaches
                // HotelDomesticInfo from any page.
                string Request = "{\"HotelCity\":\"" + RequestJson["HotelCity"].GetText() + "\",\"StartDate\":\"" + RequestJson["StartDate"].GetText() + "\",\"EndDate\":\"" + RequestJson["EndDate"].GetText() + "\",\"HotelKey\":" + JsonConvert.ToString(RequestJson["HotelKey"].GetText()) + ",\"Page\":{Page},\"RoomNumber\":\"" + RequestJson["RoomNumber"].GetText() + "\",\"AdultNumber\":\"" + RequestJson["AdultNumber"].GetText() + "\",\"ChildrenNumber\":\"" + RequestJson["ChildrenNumber"].GetText() + "\"}";
                // Page defaults to 1 when the request's Page is missing or not a number. TotalPage
                // stays 1 unless a successful reply sets it.
                int Page = RequestJson["Page"].GetText().ConvertToInt32(1);
                int TotalPage = 1;
                // Any code other than "1" shows the server's message in the no-data label and adds
                // no paging buttons.
                if (ResultJson["code"].GetText() != "1")
                {
                    Label HotelPrompt = new Label { Text = "对不起！暂无数据[" + ResultJson["message"].GetText() + "]" };
                    HotelResult.Children.Add(HotelPrompt);
                }
                else
                {
                    // result.total is read as the page count and falls back to 1.
                    TotalPage = ResultJson["result"]["total"].GetText().ConvertToInt32(1);
                    foreach (JObject Item in ResultJson["result"]["hotels"])
                    {
                        StackLayout cell = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            Padding = new Thickness(3, 3, 0, 3),
                            BackgroundColor = Color.FromHex("#FFFFFF")
                        };
                        // Two star columns in a 2:8 ratio give the photo a fifth of the card width
                        // and the name and address the rest.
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
                            Text = Item["name"].GetText(),
                            FontSize = 16,
                            FontAttributes = FontAttributes.Bold
                        };
                        CellHotelName.Children.Add(HotelName);
                        Label HotelAddress = new Label
                        {
                            Text = Item["address"].GetText(),
                            TextColor = Color.FromHex("#999999"),
                            FontSize = 9
                        };
                        CellHotelName.Children.Add(HotelAddress);
                        CellHotelInfo.Children.Add(CellHotelName, 1, 0);
                        cell.Children.Add(CellHotelInfo);

                        // Rooms and booking are on HotelDomesticInfo; a tap on the card opens it for
                        // this hotel with the dates and room count of the search.
                        TapGestureRecognizer HotelInfoGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                        // Each iteration captures its own Item, so every card opens its own hotel.
                        // The loading overlay stays up until PushAsync completes and the using
                        // block disposes it.
                        HotelInfoGestureRecognizer.Tapped += async (s, e) =>
                        {
                            using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
                            {
                                // Awaiting the short delay lets the UI loop run, so the overlay
                                // can show before the next page is constructed.
                                await Task.Delay(100);
                                // HotelDomesticInfo gets the hotel id with the check-in and
                                // check-out dates inside Hotel, and RoomNumber with the same dates
                                // at the top level.
                                string HotelInfo = "{\"Hotel\":{\"HotelID\":\"" + Item["hotelid"].GetText() + "\",\"CheckIn\":\"" + RequestJson["StartDate"].GetText() + "\",\"CheckOut\":\"" + RequestJson["EndDate"].GetText() + "\"},\"RoomNumber\":\"" + RequestJson["RoomNumber"].GetText() + "\",\"StartDate\":\"" + RequestJson["StartDate"].GetText() + "\",\"EndDate\":\"" + RequestJson["EndDate"].GetText() + "\"}";
                                await Navigation.PushAsync(new Pages.HotelDomesticInfo(HotelInfo));
                            }
                        };
                        cell.GestureRecognizers.Add(HotelInfoGestureRecognizer);

                        // The orange frame shows only through its 2-unit left padding, as a stripe
                        // beside the white card.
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
                    // Page is the captured local, so the decrement persists on this page. The
                    // clamp keeps it at least 1: on page 1, 1 - 1 = 0 becomes 1.
                    PrevButton.Clicked += async (s, e) =>
                    {
                        using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
                        {
                            await Task.Delay(100);
                            Page--;
                            Page = Page < 1 ? 1 : Page;
                            // The successor is pushed first and this page is removed after it, so
                            // the stack holds a single result page and Back skips the earlier
                            // ones.
                            await Navigation.PushAsync(new Pages.HotelDomestic(Request.Replace("{Page}", Page.ToString())));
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
                            await Task.Delay(100);
                            Page++;
                            // The clamp caps Page at TotalPage: on page 3 of 3, 3 + 1 = 4 becomes
                            // 3.
                            Page = Page >= TotalPage ? TotalPage : Page;
                            await Navigation.PushAsync(new Pages.HotelDomestic(Request.Replace("{Page}", Page.ToString())));
                            Navigation.RemovePage(this);
                        }
                    };
                    NavigationButton.Children.Add(NextButton, 1, 0);
                    HotelResult.Children.Add(NavigationButton);

                    // With TotalPage 1 both conditions hold, so a single page of results shows two
                    // disabled grey buttons.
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
                // Added after the if/else, so the no-data message of a failed search is shown too.
                Content.Children.Add(HotelResult);
            }
            catch
            {
                // The catch discards whatever the try had built and replaces the whole layout with
                // a plain no-data label. This happens for any exception from the request, the
                // parsing or the layout building.
                StackLayout HotelResult = new StackLayout();
                HotelResult.Children.Add(new Label { Text = "对不起！暂无数据!" });
                Content = HotelResult;
            }

            ScrollView scrollView = new ScrollView
            {
                Padding = new Thickness(0, 0, 0, 5),
                Content = Content
            };
            // base.Content is needed here because the local Content hides the page property.
            base.Content = scrollView;
        }
    }
}
