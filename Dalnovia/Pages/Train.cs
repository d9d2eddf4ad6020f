/*
 * Builds a train-ticket search form in code and passes the chosen values to other pages as
 * hand-built JSON strings. The constructor stacks rows for the departure and arrival cities, the
 * departure date, a high-speed-only filter and four departure-time checkboxes, all inside a white
 * stack within a Frame within a ScrollView. Tapping a city or date label opens a picker page with
 * a JSON request whose Object tag names the field. When this page appears again, its Appearing
 * handler reads a Response from BindingContext and writes the returned value into the matching
 * label. The search button gathers the labels and checkboxes into one JSON query and pushes the
 * results page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Dalnovia.Common;
using System.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class Train : ContentPage
    {
        public Train()
        {
            // Runs before any control is built, so it happens on every construction of this page.
            Dalnovia.Common.Login.CheckLogin();
            Title = "火车票";
            // #f2f2f2
            BackgroundColor = Color.FromHex("#F2F2F2");
            // The string must match the embedded resource's manifest name exactly, with folders
            // written as dot-separated segments.
            BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.trainbg.png");
            // Root container for every form row. It becomes the Frame's content near the end of
            // the constructor, and rows show top to bottom in the order they are added.
            StackLayout myStackLayout = new StackLayout
            {
                BackgroundColor = Color.FromHex("#FFFFFF"),
            };
            //第一行
            Grid tTypeGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star )},
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star )},
                        }
            };
            Button trainItemBtn = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "国内",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#FFC300"),
            };
            // A yellow stack with only a 1-unit bottom padding, wrapped around a white stack,
            // shows as a thin yellow underline beneath the tab button.
            StackLayout slTtypeGridWithBorder = new StackLayout
            {
                BackgroundColor = Color.FromHex("#FFC300"),
                Padding = new Thickness(0, 0, 0, 1),
                Children = {
                    new StackLayout{
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Padding = new Thickness(0, 0, 0, 0),
                        HorizontalOptions = LayoutOptions.Fill,
                        Children = {trainItemBtn}
                    }
                }
            };

            // Only column 0 of the two equal star columns is filled, so the second column stays
            // empty beside the single tab.
            tTypeGrid.Children.Add(slTtypeGridWithBorder, 0, 0);
            myStackLayout.Children.Add(tTypeGrid);
            //第二行：出发地到达地
            var RowTwoGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                RowSpacing = 0,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Padding = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star )},
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star )},
                            new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star )}
                        }
            };
            //出发城市
            Label StartCity = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "上海",
                TextColor = Color.FromHex("#333333"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
            };
            TapGestureRecognizer StartCitytap = new TapGestureRecognizer
            {
            };
            StartCity.GestureRecognizers.Add(StartCitytap);
            StartCitytap.NumberOfTapsRequired = 1;
            // The handler reads StartCity.Text at tap time, so the picker gets the city currently
            // shown, including one written back earlier by the Appearing handler.
            StartCitytap.Tapped += (async (object s, EventArgs e) =>
            {
                // The loading dialog stays up through the 100 ms delay and the push, and is
                // dismissed when the using block ends after PushAsync completes.
                using (UserDialogs.Instance.Loading("请稍后，数据加载中..."))
                {
                    await Task.Delay(100);
                    // The request is concatenated by hand: the current text goes in Value, Country
                    // is "0", Object "StartCity" names the field to fill and Page "Train" names
                    // this page. Object must match a case in the Appearing switch, compared
                    // upper-cased, or the returned value is not applied.
                    await Navigation.PushAsync(new DalnoviaCityPicker("{\"Request\":{\"Value\":\"" + StartCity.Text + "\",\"Country\":\"0\",\"Object\":\"StartCity\",\"Page\":\"Train\"}}"));
                }
            });

            StackLayout StartCityStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        Text = "出发城市",
                        TextColor = Color.FromHex("#AAAAAA"),
                        HorizontalTextAlignment = TextAlignment.Center,
                    },
                    StartCity

                }
            };

            // With star widths 4, 2 and 4, the start-city block gets 4/10 of the row width, the
            // icon 2/10 and the end-city block 4/10.
            RowTwoGrid.Children.Add(StartCityStackLayout, 0, 0);
            //图标
            StackLayout trainImageStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new Image
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        Source =ImageSource.FromResource("Dalnovia.Resource.train1.png"),
                        HeightRequest = 20,
                        Margin = new Thickness(10,20,10,10),
                    }
                }
            };
            // The icon sits in the narrow middle column between the two city blocks.
            RowTwoGrid.Children.Add(trainImageStackLayout, 1, 0);
            Label EndCity = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "北京",
                TextColor = Color.FromHex("#333333"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
            };
            TapGestureRecognizer EndCitytap = new TapGestureRecognizer
            {
            };
            EndCity.GestureRecognizers.Add(EndCitytap);
            EndCitytap.NumberOfTapsRequired = 1;
            EndCitytap.Tapped += (async (object s, EventArgs e) =>
            {
                using (UserDialogs.Instance.Loading("请稍后，数据加载中..."))
                {
                    await Task.Delay(100);
                    // Same pattern as the start-city tap, but Object "EndCity" routes the reply
                    // into EndCity through the Appearing switch.
                    await Navigation.PushAsync(new DalnoviaCityPicker("{\"Request\":{\"Value\":\"" + EndCity.Text + "\",\"Country\":\"0\",\"Object\":\"EndCity\",\"Page\":\"Train\"}}"));
                }
            });

            StackLayout Endstack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        Text = "到达城市",
                        TextColor = Color.FromHex("#AAAAAA"),
                        HorizontalTextAlignment = TextAlignment.Center,
                    },
                    EndCity

                }
            };

            RowTwoGrid.Children.Add(Endstack, 2, 0);
            // The light grey background shows through a 0.5 bottom padding and draws a thin
            // divider under the city row. The bottom margin of 3 spaces it from the date row.
            StackLayout slRowTwoGridWithBorder = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, 0, 0, 0.5),
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Margin = new Thickness(0, 0, 0, 3),
                Children = {
                        RowTwoGrid

                    }
            };
            myStackLayout.Children.Add(slRowTwoGridWithBorder);
            //第三行：出发日期
            var StartDateGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                RowSpacing = 0,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Padding = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star )},
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star )},
                            new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star )}
                        }
            };
            // Defaults to tomorrow on the device's local clock, formatted yyyy-MM-dd. This text is
            // passed unchanged to both the date picker request and the search query.
            Label StartDate = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"),
                TextColor = Color.FromHex("#333333"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
            };
            TapGestureRecognizer StartDateTap = new TapGestureRecognizer
            {
            };
            StartDate.GestureRecognizers.Add(StartDateTap);
            StartDateTap.NumberOfTapsRequired = 1;
            StartDateTap.Tapped += (async (object s, EventArgs e) =>
            {
                using (UserDialogs.Instance.Loading("请稍后，数据加载中..."))
                {
                    await Task.Delay(100);
                    // The date request has no Country field. Object "StartDate" routes the picked
                    // date back into StartDate.
                    await Navigation.PushAsync(new DalnoviaDatePicker("{\"Request\":{\"Value\":\"" + StartDate.Text + "\",\"Object\":\"StartDate\",\"Page\":\"Train\"}}"));
                }
            });
            StackLayout StartDateStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        Text = "出发日期",
                        TextColor = Color.FromHex("#AAAAAA"),
                        HorizontalTextAlignment = TextAlignment.Center,
                    },
                    StartDate

                }
            };

            StartDateGrid.Children.Add(StartDateStackLayout, 0, 0);
            // Starts unchecked. At search time, checked produces TrainType "G,C,D" and unchecked
            // produces an empty TrainType.
            CheckBox typeCheckBox = new CheckBox
            {
                IsChecked = false,
                HorizontalOptions = LayoutOptions.Start,
                Color = Color.FromHex("#FFC300"),
                WidthRequest = 30,
                HeightRequest = 30,
            };

            StackLayout stackLayout3 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                Children = {
                        typeCheckBox,
                        new Label{
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Fill,
                        VerticalTextAlignment = TextAlignment.Center,

                        FontSize = 12,
                        Text = "只看高铁/动车"
                    }
                    }
            };
            // The checkbox and its caption sit in column 2, the right 4/10 of the date row, and
            // the middle column is left empty.
            StartDateGrid.Children.Add(stackLayout3, 2, 0);
            StackLayout slStartDateGridWithBorder = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0.5),
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Margin = new Thickness(0, 0, 0, 3),
                Children = {
                        StartDateGrid

                    }
            };
            myStackLayout.Children.Add(slStartDateGridWithBorder);
            //第四行：时间段：时间段
            CheckBox sixCheckBox = new CheckBox
            {
                IsChecked = true,
                HorizontalOptions = LayoutOptions.Start,
                Color = Color.FromHex("#FFC300"),
                WidthRequest = 30,
                HeightRequest = 30,
            };
            CheckBox twelveCheckBox = new CheckBox
            {
                IsChecked = true,
                HorizontalOptions = LayoutOptions.Start,
                Color = Color.FromHex("#FFC300"),
                WidthRequest = 30,
                HeightRequest = 30,
            };
            CheckBox eighteenCheckBox = new CheckBox
            {
                IsChecked = true,
                HorizontalOptions = LayoutOptions.Start,
                Color = Color.FromHex("#FFC300"),
                WidthRequest = 30,
                HeightRequest = 30,
            };
            CheckBox twentyFourCheckBox = new CheckBox
            {
                IsChecked = true,
                HorizontalOptions = LayoutOptions.Start,
                Color = Color.FromHex("#FFC300"),
                WidthRequest = 30,
                HeightRequest = 30,
            };
            Grid TimeGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star )},
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star )},
                            new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star )}
                        }
            };
            StackLayout TimeGridStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    new Label
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        Text = "出发时间段",
                        TextColor = Color.FromHex("#AAAAAA"),
                        HorizontalTextAlignment = TextAlignment.Center,
                    }

                }
            };
            // Only the caption goes into this grid. The checkboxes are in the horizontal stack
            // that is added to the root after it.
            TimeGrid.Children.Add(TimeGridStackLayout, 0, 0);
            myStackLayout.Children.Add(TimeGrid);
            // Checkboxes and labels alternate, so each label sits just to the right of the box it
            // describes.
            StackLayout stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Children = {
                        sixCheckBox,
                        new Label{
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Fill,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = 12,
                        Text = "0-6点   "
                    },
                        twelveCheckBox,
                        new Label{
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Fill,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = 12,
                        Text = "6-12点"
                    },
                        eighteenCheckBox,
                        new Label{
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Fill,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = 12,
                        Text = "12-18点"
                    },
                        twentyFourCheckBox,
                        new Label{
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Fill,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = 12,
                        Text = "18-24点"
                    }
                    }
            };
            myStackLayout.Children.Add(stackLayout);
            //第五行：搜索
            var searchBtn = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "列车查询",
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex("#FFC300"),
                Margin = new Thickness(5, 5, 5, 0),
                TextColor = Color.FromHex("#FFFFFF"),
            };
            myStackLayout.Children.Add(searchBtn);
            var IntroLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 14,
                TextColor = Color.FromHex("0080DF"),
                Margin = new Thickness(0, 5, 0, 0),
                Text = "火车票预订须知 »  ",
            };
            TapGestureRecognizer IntroTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            // A named method is used here instead of a lambda. It follows the same
            // loading-then-push pattern as the other taps.
            IntroTap.Tapped += OnIntroLabelTapped;
            IntroLabel.GestureRecognizers.Add(IntroTap);
            myStackLayout.Children.Add(IntroLabel);
            //容器frame
            Frame frame = new Frame
            {
                HasShadow = false,
                CornerRadius = 2,
                Margin = new Thickness(3, 3, 3, 3),
                Padding = new Thickness(3, 3, 3, 3),
                Content = myStackLayout,
            };
            // The ScrollView lets the whole form scroll when it is taller than the screen.
            Content = new ScrollView
            {
                Content = frame
            };
            // This handler is attached after every control exists. It reads the labels and
            // checkboxes at click time, so the query reflects their state at that moment.
            searchBtn.Clicked += async (object s, EventArgs e) =>
            {
                using (UserDialogs.Instance.Loading("请稍后，数据加载中..."))
                {
                    string TrainType = typeCheckBox.IsChecked ? "G,C,D" : "";
                    // Each checked band appends its end hour plus a comma, and TrimEnd then
                    // removes the trailing comma. With only 6-12 and 18-24 checked, TrainTime goes
                    // "" → "12," → "12,24," → "12,24". All four checked gives "6,12,18,24", and
                    // none checked leaves it empty.
                    string TrainTime = sixCheckBox.IsChecked ? "6," : "";
                    TrainTime += twelveCheckBox.IsChecked ? "12," : "";
                    TrainTime += eighteenCheckBox.IsChecked ? "18," : "";
                    TrainTime += twentyFourCheckBox.IsChecked ? "24," : "";
                    TrainTime = TrainTime.TrimEnd(new char[] { ',' });
                    // The loading dialog is visible for at least this delay before navigation
                    // begins.
                    await Task.Delay(100);
                    // The query JSON is concatenated from the keys StartDate, StartCity, EndCity,
                    // TrainType and TrainTime, with values taken verbatim from the controls. The
                    // second argument passed to TrainDomestic is an empty string.
                    await Navigation.PushAsync(new TrainDomestic("{\"StartDate\":\"" + StartDate.Text + "\",\"StartCity\":\"" + StartCity.Text + "\",\"EndCity\":\"" + EndCity.Text + "\",\"TrainType\":\"" + TrainType + "\",\"TrainTime\":\"" + TrainTime + "\"}", ""));
                }

            };

            // Runs on every appearance, both the first showing and each return to this page.
            // Nothing here resets BindingContext, so a Response still present is applied again on
            // each later appearance.
            this.Appearing += (object sender, EventArgs args) =>
            {
                // The handler acts only when BindingContext is a Response whose Value is JSON
                // shaped like {"Response":{"Object":...,"Value":...}}. Any other binding context
                // leaves the form as it is.
                if (this.BindingContext is Response)
                {
                    // The cast to JObject holds when Value is a JSON object. The lines below then
                    // index Response.Object and Response.Value directly, so both keys are expected
                    // to be present.
                    JObject objResponse = (JObject)JsonConvert.DeserializeObject(((Response)(this.BindingContext)).Value);
                    // An empty Object string leaves all three fields unchanged.
                    if (!string.IsNullOrEmpty(objResponse["Response"]["Object"].ToString()))
                    {
                        // Upper-casing makes the match case-insensitive, so the "StartCity" tag
                        // sent in the picker request matches "STARTCITY". An Object that names no
                        // case falls through and nothing changes.
                        switch (objResponse["Response"]["Object"].ToString().ToUpper())
                        {
                            case "STARTCITY":
                                // The returned Value replaces the label text. The next tap or
                                // search then reads this new text.
                                StartCity.Text = objResponse["Response"]["Value"].ToString();
                                break;
                            case "ENDCITY":
                                EndCity.Text = objResponse["Response"]["Value"].ToString();
                                break;
                            case "STARTDATE":
                                StartDate.Text = objResponse["Response"]["Value"].ToString();
                                break;
                        }
                    }
                }
            };
        }
        /// <summary>
        /// async void matches the EventHandler signature that Tapped requires. The method shows the
        /// loading dialog, waits 100 ms and pushes the notice page, and the dialog closes once the
        /// push completes.
        /// </summary>
        async void OnIntroLabelTapped(object s, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("请稍后，数据加载中..."))
            {
                await Task.Delay(100);
                await Navigation.PushAsync(new TrainNotice());
            }
        }
    }
}
