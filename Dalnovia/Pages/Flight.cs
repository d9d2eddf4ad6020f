/*
 * Builds a flight search form entirely in code. The form has a domestic/international toggle, a
 * one-way/round-trip toggle, departure and arrival city labels, departure and return date labels,
 * a search button and a link to a booking notice page. Tapping a city or date label pushes a
 * picker page with a JSON request whose Object field names that label. When this page appears
 * again, the Appearing handler reads a JSON response from BindingContext and writes its Value into
 * the label that Object names. Two captured locals, CountryType and TripType, hold the toggle
 * choices. The search button reads them with the four label texts to build a JSON request, then
 * opens either the domestic or the international result page.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dalnovia.Common;
namespace Dalnovia.Pages
{
    /// <summary>
    /// Page with no XAML file: the whole visual tree is built in the constructor, and all state
    /// lives in locals captured by the event handlers.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class Flight : ContentPage
    {
        /// <summary>
        /// Builds the layout top to bottom into one white StackLayout, then wraps it in a Frame and
        /// a ScrollView. Most handlers are attached as each control is created. The trip toggles
        /// and the search button are wired after Content is set, because they use locals declared
        /// later.
        /// </summary>
        public Flight()
        {
             // Runs before any control is created, so the login check happens each time this page
             // is constructed.
             Common.Login.CheckLogin();
            Title = "机票";
            this.BackgroundColor = Color.FromHex("#F2F2F2");          
             // The image is loaded from an embedded resource, so the name must match the
             // assembly's resource path exactly or no image is shown.
             this.BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.flightbg.png");
            // Root container that collects every section in order; its white background sits on
            // top of the page background image.
            StackLayout stackLayout = new StackLayout
            {
                BackgroundColor = Color.FromHex("#FFFFFF"),
            };


            // Two equal star columns, so each tab takes half the width on any screen size.
            Grid nationMenu = new Grid
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0,0,0,0),
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Star)},
                }
            };

            // Starts in the selected colour because CountryType starts at 0, which means domestic.
            Button domesticButton = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "国内",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#FF4040")
            };

            // The outer layout's bottom padding of 1 leaves a one-unit strip of its own background
            // showing under the white inner layout, and that strip acts as the tab underline. The
            // toggle handlers mark the selected tab by changing this outer BackgroundColor.
            StackLayout domesticStackLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 1),
                BackgroundColor = Color.FromHex("#FF4040"),
                Children =
                {
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        Padding = new Thickness(0, 0, 0, 0),
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Children =
                        {
                            domesticButton
                        }
                    },
                },
            };
            // Column 0, row 0 of the two-column country grid; the international tab goes in column
            // 1.
            nationMenu.Children.Add(domesticStackLayout, 0, 0);

            // Starts in the unselected grey to match the domestic default.
            Button internationalButton = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "国际",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#333333")
            };

            StackLayout internationalStackLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 1),
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Children =
                {
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        Padding = new Thickness(0, 0, 0, 0),
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Children =
                        {
                            internationalButton
                        }
                    }
                },
            };
            nationMenu.Children.Add(internationalStackLayout, 1, 0);
            stackLayout.Children.Add(nationMenu);

            // Captured by both country handlers and the search handler, so the search reads
            // whatever the last tap set: 0 for domestic, 1 for international.
            byte CountryType = 0;
            // Each handler sets the state and swaps both text colour and underline colour on both
            // tabs, so exactly one tab looks selected at a time; the international handler below
            // mirrors this one.
            domesticButton.Clicked += (object s, EventArgs e) =>
                {
                    CountryType = 0;
                    domesticButton.TextColor = Color.FromHex("#FF4040");
                    internationalButton.TextColor = Color.FromHex("#333333");
                    domesticStackLayout.BackgroundColor = Color.FromHex("#FF4040");
                    internationalStackLayout.BackgroundColor = Color.FromHex("#EEEEEE");
                };

            internationalButton.Clicked += (object s, EventArgs e) =>
            {
                CountryType = 1;
                domesticButton.TextColor = Color.FromHex("#333333");
                internationalButton.TextColor = Color.FromHex("#FF4040");
                domesticStackLayout.BackgroundColor = Color.FromHex("#EEEEEE");
                internationalStackLayout.BackgroundColor = Color.FromHex("#FF4040");
            };

            // Same two-column tab pattern as the country menu, in blue, for one way versus round
            // trip.
            Grid tripMenu = new Grid
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,

                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(1,GridUnitType.Star)},
                }
            };

            // Shown as selected because TripType starts at 0, meaning one way.
            Button singleButton = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "单程",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#3399CC")
            };

            StackLayout singleStackLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 1),
                BackgroundColor = Color.FromHex("#3399CC"),
                Children =
                {
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        Padding = new Thickness(0, 0, 0, 0),
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Children =
                        {
                            singleButton
                        }
                    }
                },
            };

            // Left column of the trip menu; the round-trip tab goes in column 1.
            tripMenu.Children.Add(singleStackLayout, 0, 0);

            Button doubleButton = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "往返",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#333333")
            };

            StackLayout doubleStackLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 1),
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Children =
                {
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        Padding = new Thickness(0, 0, 0, 0),
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Children =
                        {
                            doubleButton
                        }
                    }
                },
            };
            tripMenu.Children.Add(doubleStackLayout, 1, 0);

            stackLayout.Children.Add(tripMenu);

            // Star widths 4:2:4 give each city column 40% of the width and the arrow image 20%.
            Grid Searchmenu = new Grid
            {

                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Padding = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(4,GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(2,GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(4,GridUnitType.Star)},
                }
            };

            // The label text is both what is shown and what is sent, so this default departure
            // city is used if the user never opens the picker.
            Label StartCity = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "上海虹桥",
                TextColor = Color.FromHex("#333333"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
            };


			TapGestureRecognizer StartCityclickRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			StartCityclickRecognizer.Tapped += async (object s, EventArgs e) =>
			{
				// The loading dialog is disposed when the using block ends, after PushAsync
				// completes. The 100 ms delay yields to the UI thread so the dialog can render
				// before the picker page is constructed.
				using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
				{
					await System.Threading.Tasks.Task.Delay(100);
                    // The request carries the current text as Value and StartCity as Object, and
                    // the Appearing handler uses that Object to route the picked value back.
                    // Country is the literal 0 here, independent of CountryType.
                    await Navigation.PushAsync(new DalnoviaCityPicker("{\"Request\":{\"Value\":\"" + StartCity.Text + "\",\"Country\":\"0\",\"Object\":\"StartCity\",\"Page\":\"Flight\"}}"));

            }
			};

			StartCity.GestureRecognizers.Add(StartCityclickRecognizer);

            StackLayout startcityStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new Label{
                        HorizontalOptions = LayoutOptions.Fill,
                        Text = "出发城市",
                        TextColor = Color.FromHex("#AAAAAA"),
                        HorizontalTextAlignment = TextAlignment.Center,
                    },
                    StartCity
                 },
            };
            // Left column of the 4:2:4 city grid.
            Searchmenu.Children.Add(startcityStackLayout, 0, 0);
            // Middle column holds only the direction image between the two cities.
            StackLayout toLabelStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new Image{
                        HorizontalOptions = LayoutOptions.Fill,
                        Source=ImageSource.FromResource("Dalnovia.Resource.flight1.png"),
                        HeightRequest=20,
                        Margin = new Thickness(10, 20, 10, 10),
                    },
                 },
            };
            Searchmenu.Children.Add(toLabelStackLayout, 1, 0);
            // Same pattern as the departure city; its picker request uses Object EndCity, which
            // routes the result into this label.
            Label EndCity = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "北京首都",
                TextColor = Color.FromHex("#333333"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
            };

			TapGestureRecognizer EndCityclickRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			EndCityclickRecognizer.Tapped += async (object s, EventArgs e) =>
			{
				using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
				{
					await System.Threading.Tasks.Task.Delay(100);
                    await Navigation.PushAsync(new DalnoviaCityPicker("{\"Request\":{\"Value\":\"" + EndCity.Text + "\",\"Country\":\"0\",\"Object\":\"EndCity\",\"Page\":\"Flight\"}}"));
                }
			};
			EndCity.GestureRecognizers.Add(EndCityclickRecognizer);

            StackLayout endcityStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new Label{
                        HorizontalOptions = LayoutOptions.Fill,
                        Text = "到达城市",
                        TextColor = Color.FromHex("#AAAAAA"),
                        HorizontalTextAlignment = TextAlignment.Center,
                    },
                    EndCity
                 },
            };
            Searchmenu.Children.Add(endcityStackLayout, 2, 0);

            // The grey background showing through the 0.5 bottom padding draws a thin divider
            // under the city row, and the bottom margin of 3 separates it from the date row.
            StackLayout citymenuStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Margin = new Thickness(0, 0, 0, 3),
                Children =
                {
                    Searchmenu
                },
            };
            stackLayout.Children.Add(citymenuStackLayout);

            // Same 4:2:4 split as the city row; the middle column stays empty, so the dates line
            // up under the cities.
            Grid Datemenu = new Grid
            {

                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Padding = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength(4,GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(2,GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(4,GridUnitType.Star)},
                }
            };

            // Defaults to tomorrow, formatted yyyy-MM-dd; this text is sent unchanged as StartDate
            // in the search request.
            Label StartDate = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"),
                TextColor = Color.FromHex("#333333"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
            };

            TapGestureRecognizer StartDateclickRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			StartDateclickRecognizer.Tapped += async (object s, EventArgs e) =>
			{
				using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
				{
					await System.Threading.Tasks.Task.Delay(100);
                    // The current label text is passed as Value. Object "StartDate" routes the
                    // result back in the Appearing handler.
                    await Navigation.PushAsync(new DalnoviaDatePicker("{\"Request\":{\"Value\":\"" + StartDate.Text + "\",\"Object\":\"StartDate\",\"Page\":\"Flight\"}}"));
                }
			};
			StartDate.GestureRecognizers.Add(StartDateclickRecognizer);

            StackLayout startdateStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new Label{
                        HorizontalOptions = LayoutOptions.Fill,
                        Text = "出发日期",
                        TextColor = Color.FromHex("#AAAAAA"),
                        HorizontalTextAlignment = TextAlignment.Center,
                    },
                    StartDate
                 },
            };
            Datemenu.Children.Add(startdateStackLayout, 0, 0);

            // Defaults to the day after tomorrow, one day after the default departure date.
            Label EndDate = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = DateTime.Now.AddDays(2).ToString("yyyy-MM-dd"),
                TextColor = Color.FromHex("#333333"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
            };
            // Opens the date picker directly, without the loading dialog, with Object EndDate so
            // the result comes back to this label.
            TapGestureRecognizer EndDateclickRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			EndDateclickRecognizer.Tapped += async (object s, EventArgs e) =>
			{
                    await Navigation.PushAsync(new DalnoviaDatePicker("{\"Request\":{\"Value\":\"" + EndDate.Text + "\",\"Object\":\"EndDate\",\"Page\":\"Flight\"}}"));
			};
			EndDate.GestureRecognizers.Add(EndDateclickRecognizer);

            // Hidden at start to match the one-way default, and only the trip handlers change
            // IsVisible. EndDate keeps its text while hidden and is still included in every search
            // request.
            StackLayout enddateStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                IsVisible=false,
                Children =
                {
                    new Label{
                        HorizontalOptions = LayoutOptions.Fill,
                        Text = "返回日期",
                        TextColor = Color.FromHex("#AAAAAA"),
                        HorizontalTextAlignment = TextAlignment.Center,
                    },
                    EndDate
                 },
            };
            Datemenu.Children.Add(enddateStackLayout, 2, 0);

            StackLayout datemenuStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 3),
                Children =
                {
                    Datemenu
                },
            };
            stackLayout.Children.Add(datemenuStackLayout);

            // Uses the same red as the selected country tab.
            Button ticketsearch = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "机票查询",
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex("#FF4040"),
                Margin = new Thickness(5, 5, 5, 0),
                TextColor = Color.FromHex("#FFFFFF")
            };

            stackLayout.Children.Add(ticketsearch);
            // Tapping this link opens FlightNotice with the same loading-dialog pattern as the
            // pickers.
            Label ticketnotice = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 14,
                TextColor = Color.FromHex("0080DF"),
                Margin = new Thickness(0, 5, 0, 0),
                Text = "机票预订须知 »  ",
            };

			TapGestureRecognizer ticketnoticeclickRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			ticketnoticeclickRecognizer.Tapped += async (object s, EventArgs e) =>
			{
				using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
				{
					await System.Threading.Tasks.Task.Delay(100);
                    await Navigation.PushAsync(new FlightNotice());
                }
            };

			ticketnotice.GestureRecognizers.Add(ticketnoticeclickRecognizer);
            stackLayout.Children.Add(ticketnotice);
            // Adds a 3-unit margin and padding around the whole form, with slightly rounded
            // corners and no shadow.
            Frame stackLayoutFrame = new Frame
            {
                HasShadow = false,
                Margin = new Thickness(3, 3, 3, 3),
                Padding = new Thickness(3,3,3,3),
                CornerRadius=2,
                Content = stackLayout,
            };
            // Lets the form scroll when it is taller than the screen.
            Content = new ScrollView
            {
                Content = stackLayoutFrame
            };

            // Captured by the trip handlers and the search handler: 0 means one way, 1 means round
            // trip.
            byte TripType = 0;
            // Besides swapping colours, the one-way handler hides the return date column and the
            // round-trip handler shows it.
            singleButton.Clicked += (object s, EventArgs e) =>
                {
                    TripType = 0;
                    singleButton.TextColor = Color.FromHex("#3399CC");
                    doubleButton.TextColor = Color.FromHex("#333333");
                    singleStackLayout.BackgroundColor = Color.FromHex("#3399CC");
                    doubleStackLayout.BackgroundColor = Color.FromHex("#EEEEEE");
                    enddateStackLayout.IsVisible = false;
                };

            doubleButton.Clicked += (object s, EventArgs e) =>
                {
                    TripType = 1;
                    singleButton.TextColor = Color.FromHex("#333333");
                    doubleButton.TextColor = Color.FromHex("#3399CC");
                    singleStackLayout.BackgroundColor = Color.FromHex("#EEEEEE");
                    doubleStackLayout.BackgroundColor = Color.FromHex("#3399CC");
                    enddateStackLayout.IsVisible = true;
                };

            // Builds the request from the state at tap time. With the default labels and round
            // trip selected, the byte TripType converts to the text 1, so the string starts
            // {"TripType":"1","Departure":"上海虹桥","Arrival":"北京首都" and ends with both date texts.
            // The same request goes to either result page; only the page type differs.
            ticketsearch.Clicked += async (object s, EventArgs e) =>
             {
                 using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true))
                 {
                     await System.Threading.Tasks.Task.Delay(100);
                     string Request = "{\"TripType\":\"" + TripType + "\",\"Departure\":\"" + StartCity.Text + "\",\"Arrival\":\"" + EndCity.Text + "\",\"StartDate\":\"" + StartDate.Text + "\",\"EndDate\":\"" + EndDate.Text + "\"}";
                     // CountryType 0 opens FlightDomestic. Any other value opens
                     // FlightInternational, and the handlers only ever set 1.
                     if (CountryType == 0)


                         await Navigation.PushAsync(new FlightDomestic(Request));

                     else

                         await Navigation.PushAsync(new FlightInternational(Request));
                 }
             };

            // Appearing fires each time this page becomes visible, including when a pushed picker
            // page is popped, so picker results are applied here. Only a BindingContext of type
            // Response is handled; anything else leaves the labels unchanged.
            this.Appearing += (object sender, EventArgs args) => {
                if (this.BindingContext is Dalnovia.Common.Response responseResult)
                {
                    // Value must be a JSON object with a Response property. If Response is
                    // missing, Root["Response"] is null and the next indexer throws.
                    JObject Root = (JObject)JsonConvert.DeserializeObject(responseResult.Value);
                    // An empty Object text skips the update.
                    if (!string.IsNullOrEmpty(Json.GetText(Root["Response"]["Object"])))
                    {
                        // ToUpper makes the match case-insensitive, so startCity and STARTCITY
                        // both hit the first case. Nothing here clears BindingContext, so the same
                        // response is applied again on each later appearance.
                        switch (Json.GetText(Root["Response"]["Object"]).ToUpper())
                        {
                            case "STARTCITY":
                                //出发地
                                StartCity.Text = Json.GetText(Root["Response"]["Value"]);
                                break;
                            case "ENDCITY":
                                //目的地
                                EndCity.Text = Json.GetText(Root["Response"]["Value"]);
                                break;
                            case "STARTDATE":
                                //出发日期
                                StartDate.Text = Json.GetText(Root["Response"]["Value"]);
                                break;
                            case "ENDDATE":
                                //返回日期
                                EndDate.Text = Json.GetText(Root["Response"]["Value"]);
                                break;
                            // Object names other than the four label names are ignored.
                            default:
                                break;
                        }

                    }
                }
            };
				
		}     
	}
}
