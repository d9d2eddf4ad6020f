/*
 * Builds a scrollable calendar page from a JSON request string: a weekday header row, then
 * thirteen month blocks, starting with the current month, each laid out as a seven-column grid of
 * day labels. Every labelled day gets a tap handler. On tap, the handler looks up an earlier page
 * on the navigation stack by the request's Request.Page name. It gives that page a Common.Response
 * carrying the chosen date and the request's Request.Object, then pops this picker.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class DalnoviaDatePicker : ContentPage
    {
        public DalnoviaDatePicker(string RequestString)
        {
            Title = "日期选择";
            // Parsed once here and captured by every tap handler below, which read Request.Page
            // and Request.Object from it.
            JObject RequestJson = (JObject)JsonConvert.DeserializeObject(RequestString);
            StackLayout content = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(5, 5, 5, 5),
                BackgroundColor = Color.FromHex("#FFFFFF")
            };
            Grid headGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 20,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions = { new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) } }
            };
            // Columns 0 and 6 are coloured green to line up with the green weekend columns in the
            // day grids below.
            for (int i = 0; i <= 6; i++)
            {
                var day = new Label()
                {
                    Text = Common.DataTime.ToWeek(i.ToString()),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = i == 0 || i == 6 ? Color.FromHex("#33CC00") : Color.FromHex("#666666"),
                };
                headGrid.Children.Add(day, i, 0);
            }
            content.Children.Add(headGrid);
            StackLayout monthLayout = new StackLayout();
            int months = 12;
            DateTime today = DateTime.Now;
            DateTime monthDate = today;
            int cellCount = 0;
            int firstDayOfWeek = 0;
            DateTime lastDate = Convert.ToDateTime(today.ToString("yyyy-MM-01")).AddMonths(1).AddDays(-1);
            int lastDay = lastDate.Day;
            StackLayout layout = new StackLayout();
            Grid dayGrid = new Grid();
            // Runs for i = 0 through 12 inclusive, so thirteen months are shown.
            for (int i = 0; i <= months; i++)
            {
                layout = new StackLayout() 
                { 
                    Children = 
                    { 
                        new Label()
                        { 
                            Text = today.AddMonths(i).ToString("yyyy年MM月"), HorizontalTextAlignment = TextAlignment.Center }
                    }
                };
                monthLayout.Children.Add(layout);
                monthDate = today.AddMonths(i);
                // Truncates to the first day of the month by formatting and reparsing the date.
                monthDate = Convert.ToDateTime(monthDate.ToString("yyyy-MM-01"));
                lastDate = monthDate.AddMonths(1).AddDays(-1);
                lastDay = lastDate.Day;
                // DayOfWeek counts from Sunday = 0, so this is also the number of blank leading
                // cells. For example, a month starting on Wednesday has 3 blanks, and with 31 days
                // gives cellCount 34, filling rows 0 to 4.
                firstDayOfWeek = Convert.ToInt16(monthDate.DayOfWeek);
                cellCount = lastDay + firstDayOfWeek;
                dayGrid = new Grid()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                for (int k = 0; k < cellCount; k++)
                {
                    // Blank cells still get a ClassId, which falls in the previous month, but the
                    // check further down gives them no tap handler.
                    var dayLabel = new Label()
                    {
                        Text = k < firstDayOfWeek ? "" : monthDate.AddDays(k - firstDayOfWeek).ToString("dd"),
                        ClassId = monthDate.AddDays(k - firstDayOfWeek).ToString("yyyy-MM-dd"),
                        HorizontalTextAlignment = TextAlignment.Center,
                        HeightRequest = 35,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = monthDate.AddDays(k - firstDayOfWeek) < DateTime.Today ? Color.FromHex("#CCCCCC") : ((k % 7 == 0 || k % 7 == 6) ? Color.FromHex("#33CC00") : Color.FromHex("#666666")),
                    };
                    if (k >= firstDayOfWeek)
                    {
                        var tapped = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                        tapped.Tapped += async (s, e) =>
                        {
                            Page Page = new Page();
                            string RequestPage = Common.Json.GetText(RequestJson["Request"]["Page"]).ToUpper();
                            // If the name matches none of the cases, Page keeps the freshly
                            // created placeholder. If a matched type is absent from the stack,
                            // FirstOrDefault yields null and the assignment is skipped.
                            switch (RequestPage)
                            {
                                case "FLIGHT":
                                    Page = Navigation.NavigationStack.FirstOrDefault(p => p is Flight);
                                    break;
                                case "HOTEL":
                                    Page = Navigation.NavigationStack.FirstOrDefault(p => p is Hotel);
                                    break;
                                case "TRAIN":
                                    Page = Navigation.NavigationStack.FirstOrDefault(p => p is Train);
                                    break;
                            }
                            if(Page != null)
                            {
                                // The Value string is assembled by concatenation into
                                // {"Response":{"Value":"yyyy-MM-dd","Object":...}}, so the target
                                // page receives the date in the same format as ClassId.
                                Page.BindingContext = new Common.Response() {Value = "{\"Response\":{\"Value\":\"" + dayLabel.ClassId + "\",\"Object\":\"" + Common.Json.GetText(RequestJson["Request"]["Object"]) + "\"}}" };

                            }
                            // Pops back whether or not a target page was found.
                            await Navigation.PopAsync();
                        };
                        dayLabel.GestureRecognizers.Add(tapped);
                    }
                    // k % 7 gives the weekday column and k / 7 the week row within this month's
                    // grid.
                    dayGrid.Children.Add(dayLabel, k % 7, k / 7);
                }
                monthLayout.Children.Add(dayGrid);
            }
            content.Children.Add(monthLayout);
            // Wrapped in a ScrollView because thirteen month grids stacked together generally
            // exceed the screen height.
            Content = new ScrollView() { Content = content };
        }
    }
}
