/*
 * Builds a hotel search form in code and passes the chosen criteria to a results page. Tapping the
 * city or a date label pushes a picker page with a JSON request whose "Object" names the field to
 * fill. When this page appears, the Appearing handler reads a JSON response from BindingContext
 * and writes its "Value" into the label whose name matches "Object". A local CountryType flag is
 * written by the two tab buttons and read by the search button, which picks the domestic or
 * international results page. Every navigation here runs inside a loading dialog.
 */
using System;
using System.Threading.Tasks;
using Dalnovia.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class Hotel : ContentPage
    {
        /// <summary>
        /// The whole control tree and every event handler are created here, so the local variables
        /// below serve as the page's state. The lambdas and local functions capture them, and they
        /// stay alive as long as the handlers do.
        /// </summary>
        public Hotel()
        {
            #region 控件创建

            // Runs before any control is built, so it runs again each time a new Hotel page is
            // constructed.
            Common.Login.CheckLogin();

            Title = "酒店";
            BackgroundColor = Color.FromHex("#F2F2F2");

            // Loaded from an embedded resource by its manifest name. Renaming the namespace or
            // moving the file changes that name and the image stops loading.
            BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.hotelbg.png");

            // Root container for every row of the form, added in display order: the tabs, then
            // city, dates, keyword with rooms, adults with children, the search button and the
            // notes link.
            StackLayout TotalStackLayout = new StackLayout()
            {
                BackgroundColor = Color.FromHex("#FFFFFF")
            };

            // Two equal star columns, so each tab takes half the row's width.
            Grid CountryGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
            };

            // Starts in the selected style, matching CountryType's initial value of 0. The Clicked
            // handlers near the end swap these colors between the two tab buttons.
            Button domesticButton = new Button()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "国内",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#FF571A")
            };

            // The outer layout's bottom padding of 1 lets a 1-unit strip of its own background
            // show beneath the white inner layout, which draws an underline. Selection changes
            // only the outer background, so the underline gets the accent color when the tab is
            // active and the grey color when it is not.
            StackLayout domesticStackLayout = new StackLayout()
            {
                Padding = new Thickness(0, 0, 0, 1),
                BackgroundColor = Color.FromHex("#FF571A"),
                Children = {
                        new StackLayout {
                            HorizontalOptions = LayoutOptions.Fill,
                            Padding = new Thickness(0, 0, 0, 0),
                            BackgroundColor = Color.FromHex("#FFFFFF"),
                            Children = {
                                domesticButton
                            }
                        }
                    }
            };

            // Column 0 of row 0 holds the first tab. The international tab goes in column 1 below.
            CountryGrid.Children.Add(domesticStackLayout, 0, 0);

            Button internationalButton = new Button()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "国际",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#333333")
            };

            // Same underline construction as the domestic tab. Its outer background starts in the
            // unselected grey.
            StackLayout internationalStackLayout = new StackLayout()
            {
                Padding = new Thickness(0, 0, 0, 1),
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Children = {
                        new StackLayout {
                            HorizontalOptions = LayoutOptions.Fill,
                            Padding = new Thickness(0, 0, 0, 0),
                            BackgroundColor = Color.FromHex("#FFFFFF"),
                            Children = {
                                internationalButton
                            }
                        }
                    }
            };

            CountryGrid.Children.Add(internationalStackLayout, 1, 0);

            TotalStackLayout.Children.Add(CountryGrid);

            // This grid declares two columns, but only column 0 receives a child, so the city
            // block fills half the row.
            Grid GeographyGridOne = new Grid()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Padding = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
            };

            #region 城市设定

            // The text is both what the user sees and the value sent in the search request and in
            // the city picker request. The Appearing handler overwrites it when a "HotelCity"
            // response arrives.
            Label HotelCity = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "上海",
                FontSize = 16,
                TextColor = Color.FromHex("#333333"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };

            var HotelCityGestureDetector = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            // A local async void function, because it is attached to a Tapped event. An exception
            // thrown after an await is not returned to any caller. The 100 ms delay runs while the
            // loading dialog is showing, and disposing the using block closes the dialog once
            // PushAsync finishes.
            async void EventHandlerHotelCity(object s, EventArgs e)
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("请稍后，数据加载中..."))
                {
                    await Task.Delay(100);
                    // The request is built by string concatenation. "Value" is the current city,
                    // "Country" is always "0" here whichever tab is selected, and "Object" is
                    // "HotelCity", which is the key the Appearing switch later matches after
                    // upper-casing.
                    await Navigation.PushAsync(new DalnoviaCityPicker(@"{""Request"":{""Value"":""" + HotelCity.Text + @""",""Country"":""" + "0" + @""",""Object"":""HotelCity"",""Page"":""Hotel""}}"));
                }
            }
            HotelCityGestureDetector.Tapped += EventHandlerHotelCity;
            HotelCity.GestureRecognizers.Add(HotelCityGestureDetector);

            StackLayout CityStackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children = {
                        new Label {
                            HorizontalOptions = LayoutOptions.Fill,
                            Text = "城市名称",
                            TextColor = Color.FromHex("#AAAAAA"),
                            HorizontalTextAlignment = TextAlignment.Center,
                        },
                        HotelCity
                    }
            };

            GeographyGridOne.Children.Add(CityStackLayout, 0, 0);

            #endregion

            // The grey wrapper with 0.5 bottom padding draws a thin separator line under the white
            // grid. The 3-unit bottom margin spaces it from the next row.
            StackLayout HotelCityStackLayout = new StackLayout()
            {
                BackgroundColor = Color.FromHex("#EEEEEE"),
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, 0, 0, 0.5),
                Margin = new Thickness(0, 0, 0, 3),
                Children = {
                    GeographyGridOne
                }
            };
            TotalStackLayout.Children.Add(HotelCityStackLayout);

            Grid GeographyGridTwo = new Grid()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Padding = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
            };

            #region 开始日期设定

            // Defaults to tomorrow as yyyy-MM-dd, using the device's local clock. The end date
            // defaults to the day after that, so the default stay is one night.
            Label StartDate = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"),
                TextColor = Color.FromHex("#333333"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16
            };

            var StartDateGestureDetector = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            // Same pattern as the city handler, but it pushes the date picker with "Object" set to
            // "StartDate". That value comes back upper-cased as "STARTDATE" in the Appearing
            // switch.
            async void EventHandlerStartDate(object s, EventArgs e)
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("请稍后，数据加载中..."))
                {
                    await Task.Delay(100);
                    // The current label text goes in as "Value", so the picker receives the
                    // currently shown date in the yyyy-MM-dd format used above.
                    await Navigation.PushAsync(new DalnoviaDatePicker(@"{""Request"":{""Value"":""" + StartDate.Text + @""",""Object"":""StartDate"",""Page"":""Hotel""}}"));
                }
            }
            StartDateGestureDetector.Tapped += EventHandlerStartDate;
            StartDate.GestureRecognizers.Add(StartDateGestureDetector);

            StackLayout StartDateStackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children = {
                        new Label {
                            HorizontalOptions = LayoutOptions.Fill,
                            Text = "入住日期",
                            TextColor = Color.FromHex("#AAAAAA"),
                            HorizontalTextAlignment = TextAlignment.Center,
                        },
                        StartDate
                    }
            };

            GeographyGridTwo.Children.Add(StartDateStackLayout, 0, 0);

            #endregion

            #region 结束日期设定

            // Day after tomorrow, so with no changes the request sends check-in as today plus 1
            // day and check-out as today plus 2 days. The two labels are set independently, and
            // nothing here compares them.
            Label EndDate = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = DateTime.Now.AddDays(2).ToString("yyyy-MM-dd"),
                TextColor = Color.FromHex("#333333"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16
            };

            var EndDateGestureDetector = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            async void EventHandlerEndDate(object s, EventArgs e)
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("请稍后，数据加载中..."))
                {
                    await Task.Delay(100);
                    // Identical to the start-date request except for "Object", which is "EndDate",
                    // so the response is routed to the EndDate label.
                    await Navigation.PushAsync(new DalnoviaDatePicker(@"{""Request"":{""Value"":""" + EndDate.Text + @""",""Object"":""EndDate"",""Page"":""Hotel""}}"));
                }
            }
            EndDateGestureDetector.Tapped += EventHandlerEndDate;
            EndDate.GestureRecognizers.Add(EndDateGestureDetector);

            StackLayout EndDateStackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children = {
                        new Label {
                            HorizontalOptions = LayoutOptions.Fill,
                            Text = "离店日期",
                            TextColor = Color.FromHex("#AAAAAA"),
                            HorizontalTextAlignment = TextAlignment.Center,
                        },
                        EndDate
                    }
            };

            GeographyGridTwo.Children.Add(EndDateStackLayout, 1, 0);

            #endregion

            StackLayout HotelDateStackLayout = new StackLayout()
            {
                BackgroundColor = Color.FromHex("#EEEEEE"),
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, 0, 0, 0.5),
                Margin = new Thickness(0, 0, 0, 3),
                Children = {
                    GeographyGridTwo
                }
            };
            TotalStackLayout.Children.Add(HotelDateStackLayout);

            Grid GeographyGridThree = new Grid()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Padding = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
            };

            #region 酒店关键字设定

            // Free text that can be left empty, and its Text may be null. The search handler turns
            // null into an empty string and escapes the value with JsonConvert.ToString before
            // putting it in the request.
            DalnoviaEntry HotelKey = new DalnoviaEntry()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Placeholder = "酒店关键字",
                PlaceholderColor = Color.FromHex("#CCCCCC"),
                TextColor = Color.FromHex("#333333"),
                FontSize = 16,
                HeightRequest = 40,
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };

            StackLayout HotelKeyStackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children = {
                        new Label {
                            HorizontalOptions = LayoutOptions.Center,
                            Text = "酒店名称",
                            TextColor = Color.FromHex("#AAAAAA"),
                            HorizontalTextAlignment = TextAlignment.Center,
                        },
                        HotelKey
                    }
            };

            GeographyGridThree.Children.Add(HotelKeyStackLayout, 0, 0);

            #endregion

            #region 房间数设定

            // Each item carries a suffix after the number. The search handler strips that suffix
            // to send only the digits.
            DalnoviaPicker RoomNumber = new DalnoviaPicker()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#333333"),
                FontSize = 16,
                HeightRequest = 40,
                FontAttributes = FontAttributes.Bold
            };
            // Fills the items 1 to 10, so index i stands for i + 1 rooms. Index 0 is one room.
            for (int RoomNumberCount = 1; RoomNumberCount <= 10; RoomNumberCount++)
            {
                RoomNumber.Items.Add(RoomNumberCount.ToString() + "间");
            }
            // Selecting index 0 up front means SelectedItem is not null when the search handler
            // calls ToString on it, even if the user never opens the picker.
            RoomNumber.SelectedIndex = 0;

            StackLayout RoomNumberStackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children = {
                        new Label {
                            HorizontalOptions = LayoutOptions.Center,
                            Text = "房间数",
                            TextColor = Color.FromHex("#AAAAAA"),
                            HorizontalTextAlignment = TextAlignment.Center,
                        },
                        RoomNumber
                    }
            };

            GeographyGridThree.Children.Add(RoomNumberStackLayout, 1, 0);

            #endregion

            StackLayout GeographyThreeStackLayout = new StackLayout()
            {
                BackgroundColor = Color.FromHex("#EEEEEE"),
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, 0, 0, 0.5),
                Margin = new Thickness(0, 0, 0, 3),
                Children = {
                    GeographyGridThree
                }
            };
            TotalStackLayout.Children.Add(GeographyThreeStackLayout);

            Grid GeographyGridFour = new Grid()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Padding = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
            };

            #region 成人数设定

            // Same style as the room picker. The adult picker is listed in the left column and the
            // children picker in the right column of the fourth row.
            DalnoviaPicker AdultNumber = new DalnoviaPicker()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#333333"),
                FontSize = 16,
                HeightRequest = 40,
                FontAttributes = FontAttributes.Bold
            };
            // Adults range from 1 to 36, so index 0 is 1 adult and the last index, 35, is 36
            // adults.
            for (int AdultNumberCount = 1; AdultNumberCount <= 36; AdultNumberCount++)
            {
                AdultNumber.Items.Add(AdultNumberCount.ToString() + "人");
            }
            AdultNumber.SelectedIndex = 0;

            StackLayout AdultNumberStackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children = {
                        new Label {
                            HorizontalOptions = LayoutOptions.Center,
                            Text = "成人数",
                            TextColor = Color.FromHex("#AAAAAA"),
                            HorizontalTextAlignment = TextAlignment.Center,
                        },
                        AdultNumber
                    }
            };

            GeographyGridFour.Children.Add(AdultNumberStackLayout, 0, 0);

            #endregion

            #region 儿童数设定

            // Unlike the adult picker, this list starts at zero, so a search can have no children.
            DalnoviaPicker ChildrenNumber = new DalnoviaPicker()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#333333"),
                FontSize = 16,
                HeightRequest = 40,
                FontAttributes = FontAttributes.Bold
            };
            // Children range from 0 to 9, ten items, and index i equals i children.
            for (int ChildrenNumberCount = 0; ChildrenNumberCount <= 9; ChildrenNumberCount++)
            {
                ChildrenNumber.Items.Add(ChildrenNumberCount.ToString() + "人");
            }
            ChildrenNumber.SelectedIndex = 0;

            StackLayout ChildrenNumberStackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children = {
                        new Label {
                            HorizontalOptions = LayoutOptions.Center,
                            Text = "儿童数",
                            TextColor = Color.FromHex("#AAAAAA"),
                            HorizontalTextAlignment = TextAlignment.Center,
                        },
                        ChildrenNumber
                    }
            };

            GeographyGridFour.Children.Add(ChildrenNumberStackLayout, 1, 0);

            #endregion

            // This wrapper has zero bottom padding, unlike the three rows above it, so no
            // separator line is drawn under this row.
            StackLayout GeographyFourStackLayout = new StackLayout()
            {
                BackgroundColor = Color.FromHex("#EEEEEE"),
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 3),
                Children = {
                    GeographyGridFour
                }
            };
            TotalStackLayout.Children.Add(GeographyFourStackLayout);

            // Its Clicked handler is attached further down, after all the input controls it reads
            // have been created.
            Button hotelSearchButton = new Button()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "酒店查询",
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex("#FF571A"),
                Margin = new Thickness(5, 5, 5, 0),
                TextColor = Color.FromHex("#FFFFFF")
            };

            TotalStackLayout.Children.Add(hotelSearchButton);

            // A tappable text link aligned to the right end of the row. It has no command and
            // relies only on the gesture recognizer attached below.
            Label NotesLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 14,
                TextColor = Color.FromHex("0080DF"),
                Margin = new Thickness(0, 5, 0, 0),
                Text = "酒店预订须知 »  "
            };
            var NotesLabelGestureDetector = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            #endregion

            #region 页面尺寸定义

            // Unlike the other tap handlers, this one is an instance method, because it reads no
            // local controls.
            NotesLabelGestureDetector.Tapped += OnNotesLabelTapped;
            NotesLabel.GestureRecognizers.Add(NotesLabelGestureDetector);
            TotalStackLayout.Children.Add(NotesLabel);

            // The Frame adds a small margin and padding around the whole form. Wrapping it in a
            // ScrollView lets the form scroll when it is taller than the screen.
            Frame FormFrame = new Frame()
            {
                HasShadow = false,
                CornerRadius = 2,
                Margin = new Thickness(3, 3, 3, 3),
                Padding = new Thickness(3, 3, 3, 3),
                Content = TotalStackLayout
            };

            Content = new ScrollView()
            {
                Content = FormFrame
            };

            #endregion

            #region 控件事件

            // Shared state: 0 selects the domestic results page and 1 selects the international
            // one. It is captured by both tab handlers and the search handler, so each new page
            // starts on domestic.
            byte CountryType = 0;
            // Updates the flag and the colors together, so the highlighted tab and the page chosen
            // at search time stay in agreement.
            domesticButton.Clicked += (s, e) =>
            {
                CountryType = 0;
                domesticButton.TextColor = Color.FromHex("#FF571A");
                internationalButton.TextColor = Color.FromHex("#333333");
                domesticStackLayout.BackgroundColor = Color.FromHex("#FF571A");
                internationalStackLayout.BackgroundColor = Color.FromHex("#EEEEEE");
            };
            // The mirror of the domestic handler. It sets the flag to 1 and moves the accent color
            // to this tab and its underline.
            internationalButton.Clicked += (s, e) =>
            {
                CountryType = 1;
                domesticButton.TextColor = Color.FromHex("#333333");
                internationalButton.TextColor = Color.FromHex("#FF571A");
                domesticStackLayout.BackgroundColor = Color.FromHex("#EEEEEE");
                internationalStackLayout.BackgroundColor = Color.FromHex("#FF571A");
            };

            // Reads the current values of every input when clicked, so changes made after the page
            // was built are picked up. The loading dialog stays open until the results page has
            // been pushed.
            hotelSearchButton.Clicked += async (s, e) =>
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("请稍后，数据加载中..."))
                {
                    await Task.Delay(100);
                    // The JSON is assembled by hand. "Page" is the unquoted number 1, while the
                    // room, adult and children counts are quoted strings with their suffixes
                    // removed. For example, with "3间" selected the room field becomes
                    // "RoomNumber":"3". HotelKey is the only field passed through
                    // JsonConvert.ToString, so an empty keyword becomes "" in quotes.
                    string Request =
                        @"{""HotelCity"":""" + HotelCity.Text +
                        @""",""StartDate"":""" + StartDate.Text +
                        @""",""EndDate"":""" + EndDate.Text +
                        @""",""HotelKey"":" + JsonConvert.ToString(HotelKey.Text ?? "") +
                        @",""Page"":" + "1" +
                        @",""RoomNumber"":""" + RoomNumber.SelectedItem.ToString().Replace("间", "") +
                        @""",""AdultNumber"":""" + AdultNumber.SelectedItem.ToString().Replace("人", "") +
                        @""",""ChildrenNumber"":""" + ChildrenNumber.SelectedItem.ToString().Replace("人", "") + @"""}";

                    // Both results pages receive the same request string. Only the page type
                    // depends on the tab last clicked.
                    if (CountryType == 0)
                        await Navigation.PushAsync(new HotelDomestic(Request));
                    else
                        await Navigation.PushAsync(new HotelInternational(Request));
                }
            };

            // Runs every time the page becomes visible again, including on return from a picker.
            // It applies any value delivered through BindingContext to the field that the response
            // names.
            Appearing += (object sender, EventArgs args) =>
            {
                // The pattern match skips all the work when BindingContext is null or of any other
                // type, such as on the first appearance before a picker has returned.
                if (BindingContext is Response _Response)
                {
                    // The cast to JObject expects Value to hold a JSON object, and the indexers
                    // below expect a "Response" object inside it.
                    var _Json = (JObject)JsonConvert.DeserializeObject(_Response.Value);
                    // An empty or missing Object name leaves every field unchanged.
                    if (!string.IsNullOrEmpty(Common.Json.GetText(_Json["Response"]["Object"])))
                    {
                        // Comparing in upper case makes the match ignore case, so "HotelCity",
                        // "StartDate" and "EndDate" from the requests above map to these cases.
                        // Any other name is ignored.
                        switch (Common.Json.GetText(_Json["Response"]["Object"]).ToUpper())
                        {
                            case "HOTELCITY":
                                HotelCity.Text = Common.Json.GetText(_Json["Response"]["Value"]);
                                break;
                            case "STARTDATE":
                                StartDate.Text = Common.Json.GetText(_Json["Response"]["Value"]);
                                break;
                            case "ENDDATE":
                                EndDate.Text = Common.Json.GetText(_Json["Response"]["Value"]);
                                break;
                        }
                    }
                }
            };

            #endregion
        }

        #region 公共方法区

        /// <summary>
        /// Opens the booking notice page from the notes link under the same loading dialog and 100
        /// ms delay as the other navigations. As an async void event handler, it returns nothing
        /// that a caller can await.
        /// </summary>
        private async void OnNotesLabelTapped(object s, EventArgs e)
        {
            using (Acr.UserDialogs.UserDialogs.Instance.Loading("请稍后，数据加载中..."))
            {
                await Task.Delay(100);
                await Navigation.PushAsync(new HotelNotice());
            }
        }

        #endregion
    }
}
