/*
 * Builds a city selection page from a JSON request string. It parses the request, fetches the city
 * list for the requested country once, and lays out a search box, domestic and international tabs,
 * a letter strip and a three-column grid of the cities that match the current key. Typing filters
 * the same fetched list into a separate results panel, which replaces the tabs and grid until
 * Cancel is pressed. Switching tab or letter does not redraw in place: it pushes a fresh picker
 * with a rebuilt request and removes the current one. Picking a city writes a Response JSON into
 * the BindingContext of the matching Flight, Hotel or Train page in the navigation stack, then
 * pops back.
 */
using Acr.UserDialogs;
using Dalnovia.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    public class DalnoviaCityPicker : ContentPage
    {
        
        /// <summary>
        /// RequestString is expected to hold a Request object with Value, Country, Object, Page and
        /// Key. Value is never shown here; it is only copied into the request strings of reloaded
        /// pickers.
        /// </summary>
        public DalnoviaCityPicker(string RequestString)
        {
            JObject RequestJson = (JObject)JsonConvert.DeserializeObject(RequestString);
            // The list for the requested country is fetched synchronously, once per page instance.
            // The search handler and the grid below both read this same CityJson, which needs a
            // result.citys array of objects with name, code, acronym and hot fields.
            string CityString = Common.Flight.GetCityList(Json.GetText(RequestJson["Request"]["Country"]));
            JObject CityJson = (JObject)JsonConvert.DeserializeObject(CityString);            
            string CityKey = Json.GetText(RequestJson["Request"]["Key"]);
            // An empty key selects the hot list, and anything else is upper-cased so that it can
            // match the letter labels and the upper-cased acronyms. For example, "b" becomes "B".
            CityKey = CityKey == "" ? "热门" : CityKey.ToUpper();

            this.Title = "城市选择";

            
            // MainStackLayout stacks the search frame, the search results panel and
            // MainStackLayout2, which holds the tabs, the letter strip and the grid. The results
            // panel and MainStackLayout2 are shown alternately.
            StackLayout MainStackLayout = new StackLayout();

            StackLayout SearchCityStackLayout = new StackLayout();            
            SearchCityStackLayout.IsVisible = false;

            StackLayout MainStackLayout2 = new StackLayout();

            #region StackLayout MainStackLayout
            
            StackLayout SearchStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill
            };

            DalnoviaEntry SearchEntry = new DalnoviaEntry
            {
                Placeholder = "请输入城市关键字",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = 16,
                HeightRequest = 40,
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#DDDDDD"),
            };
            SearchStackLayout.Children.Add(SearchEntry);
            // The Cancel button starts hidden. It appears when the entry gains focus and is hidden
            // again only by its own click handler.
            Button CalButton = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 0, 0, 0),
                BorderWidth = 0,
                Padding = new Thickness(4, 0, 4, 0),
                FontSize = 14,
                HeightRequest = 40,
                IsVisible = false,
                Text = "取消",
                BackgroundColor = Color.Transparent
            };
            SearchStackLayout.Children.Add(CalButton);
            Frame SearchFrame = new Frame
            {
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0.5, 0.5, 0.5, 0.5),
                BackgroundColor = Color.FromHex("#DDDDDD"),
                CornerRadius = 0,
                HasShadow = false,
                Content = SearchStackLayout
            };
            MainStackLayout.Children.Add(SearchFrame);



            SearchEntry.Focused +=  (s, e) =>
            {
                CalButton.IsVisible = true;
            };

            // Every change of the search text rebuilds the results from scratch. The tabs and grid
            // are hidden even when the text becomes empty, in which case the panel is simply left
            // with no rows.
            SearchEntry.TextChanged += (s, e) =>
            {
                MainStackLayout2.IsVisible = false;
                SearchCityStackLayout.IsVisible = true;
                SearchCityStackLayout.Children.Clear();

                if (SearchEntry.Text != "")
                {
                    foreach (var a in CityJson["result"]["citys"])
                    {
                        JObject CityResult = (JObject)a;
                        // The match uses string.Contains, which is case-sensitive and ordinal,
                        // against either the city name or its code. Typing "北" lists every city
                        // whose name contains that character.
                        if (Json.GetText(CityResult["name"]).Contains(SearchEntry.Text) || Json.GetText(CityResult["code"]).Contains(SearchEntry.Text))
                        {
                            // Text carries two leading spaces for indentation, while ClassId keeps
                            // the bare converted name. ClassId is what gets returned to the
                            // calling page, so the padding never reaches it.
                            Label CityLabel = new Label
                            {
                                BackgroundColor = Color.White,
                                HorizontalOptions = LayoutOptions.Fill,
                                Text = "  " + Common.Flight.ConvertCity(Json.GetText(CityResult["name"]), Json.GetText(RequestJson["Request"]["Page"]).ToUpper()),
                                ClassId = Common.Flight.ConvertCity(Json.GetText(CityResult["name"]), Json.GetText(RequestJson["Request"]["Page"]).ToUpper())
                            };

                            Frame CityFrame = new Frame
                            {
                                Margin = new Thickness(3, 0, 0, 0),
                                Padding = new Thickness(0, 0, 0, 0.5),
                                BackgroundColor = Color.FromHex("#EEEEEE"),
                                CornerRadius = 1,
                                HasShadow = false,
                                HorizontalOptions = LayoutOptions.Fill,
                                Content = CityLabel
                            };

                            TapGestureRecognizer CityTapGestureRecognizer = new TapGestureRecognizer()
                            {
                                NumberOfTapsRequired = 1,
                            };

                            // Selecting a search result behaves exactly like selecting a city in
                            // the grid below: it hands the name back to the calling page and
                            // closes the picker.
                            CityTapGestureRecognizer.Tapped += async (ss, ee) =>
                            {                                

                                //前一頁
                                Page Page = new Page();
                                // Request.Page decides which page type receives the result. For
                                // any other value, the fresh Page created above is kept, so the
                                // result is set on a page outside the stack and the picker still
                                // pops.
                                switch (Json.GetText(RequestJson["Request"]["Page"]).ToUpper())
                                {
                                    case "FLIGHT":
                                        // FirstOrDefault walks the stack from its root, so the
                                        // lowest Flight page in the stack is the one chosen.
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
                                    // The result is a JSON string holding the chosen name and the
                                    // unchanged Request.Object, which lets the receiving page tell
                                    // which of its fields asked for a city.
                                    Page.BindingContext = new Response
                                    {
                                        Value = "{\"Response\":{\"Value\":\"" + CityLabel.ClassId + "\",\"Object\":\"" + Json.GetText(RequestJson["Request"]["Object"]) + "\"}}"
                                    };
                                }                               

                                // The pop goes back to the page under this picker. Tab and letter
                                // reloads remove the old picker each time, so that page is the one
                                // that opened the picker.
                                await Navigation.PopAsync(true);
                            };
                            CityFrame.GestureRecognizers.Add(CityTapGestureRecognizer);
                            SearchCityStackLayout.Children.Add(CityFrame);
                        }
                    }
                }
            };

            // Cancel restores the normal view, clears the search text and hides itself.
            CalButton.Clicked += (s, e) =>
            {
                MainStackLayout2.IsVisible = true;
                SearchCityStackLayout.IsVisible = false;
                SearchEntry.Text = "";
                CalButton.IsVisible = false;
                // Setting Text to "" above raises TextChanged synchronously, and that handler
                // hides MainStackLayout2 again. These two lines therefore run after it to leave
                // the tabs and grid visible.
                MainStackLayout2.IsVisible = true;
                SearchCityStackLayout.IsVisible = false;
            };

            MainStackLayout.Children.Add(SearchCityStackLayout);


            
            // The two equal star columns hold the domestic and international tabs. Each tab is a
            // coloured wrapper around a white inner layout.
            Grid CountryGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                ColumnDefinitions = {
                new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
            }
            };            
            Button DomesticButton = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "国内",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#FF571A")
            };
            // The outer layout's one-unit bottom padding and its background colour show as an
            // underline under the tab. The block at the end recolours this wrapper and the
            // button.
            CountryGrid.Children.Add(new StackLayout{
                Padding = new Thickness(0, 0, 0, 1),                
                BackgroundColor = Color.FromHex("#FF571A"),
                Children = {
                    new StackLayout{
                        HorizontalOptions = LayoutOptions.Fill,                        
                        Padding = new Thickness(0, 0, 0, 0),
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Children = {
                            DomesticButton
                        }
                    }
                }
            }, 0, 0);


            Button InternationalButton = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "国际",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#333333")
            };
            CountryGrid.Children.Add(new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 1),
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Children = {
                    new StackLayout{
                        HorizontalOptions = LayoutOptions.Fill,                        
                        Padding = new Thickness(0, 0, 0, 0),
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Children = {
                            InternationalButton
                        }
                    }
                }
            }, 1, 0);
            MainStackLayout2.Children.Add(CountryGrid);

            // A tab press reloads the picker rather than filtering in place. It rebuilds the
            // request with Country "0", keeps Value, Object and Page, and sets an empty Key, so
            // the new page opens on the hot list.
            DomesticButton.Clicked += async (s, e) =>
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true, null))
                {
                    // Awaiting the delay yields to the UI loop before the new picker's constructor
                    // runs its synchronous list fetch.
                    await System.Threading.Tasks.Task.Delay(100);
                    await Navigation.PushAsync(
                        new DalnoviaCityPicker(
                            "{\"Request\":{\"Value\":\"" + Json.GetText(RequestJson["Request"]["Value"]) + "\",\"Country\":\"0\",\"Object\":\"" + Json.GetText(RequestJson["Request"]["Object"]) + "\",\"Page\":\"" + Json.GetText(RequestJson["Request"]["Page"]) + "\",\"Key\":\"\"}}"
                        )
                    );
                    // Removing this page after the push leaves only the new picker above the
                    // calling page. The loading dialog is disposed when the using block ends.
                    Navigation.RemovePage(this);
                }                
            };

            // Same reload as the domestic tab but with Country "1". Any Country other than "0" is
            // styled as international by the block near the end.
            InternationalButton.Clicked += async (s, e) =>
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true, null))
                {
                    await System.Threading.Tasks.Task.Delay(100);
                    await Navigation.PushAsync(
                        new DalnoviaCityPicker(
                            "{\"Request\":{\"Value\":\"" + Json.GetText(RequestJson["Request"]["Value"]) + "\",\"Country\":\"1\",\"Object\":\"" + Json.GetText(RequestJson["Request"]["Object"]) + "\",\"Page\":\"" + Json.GetText(RequestJson["Request"]["Page"]) + "\",\"Key\":\"\"}}"
                        )
                    );
                    Navigation.RemovePage(this);
                }                    
            };

            #endregion

            

            #region StackLayout MainStackLayout2

            StackLayout MainStackLayout2_inside = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0)
            };
            // The grid has two columns: a narrow one (0.1 star) for the letter strip and a wide
            // one (0.9 star) for the city grid.
            Grid MainCodeGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                ColumnDefinitions = {
                new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) },
            }
            };            

            /* 側邊字母 */            
            StackLayout LetterStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#EEEEEE"),
            };
            // The first entry is the hot list and the rest are letters. The entry equal to CityKey
            // gets a white background to mark the current view. Tapping an entry reloads the
            // picker with that entry as Key.
            foreach (string L in "热门,A,B,C,D,E,F,G,H,I,J,K,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y,Z".Split(','))
            {
                Label ZLetterLabel = new Label
                {
                    HeightRequest = 30,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 12,
                    BackgroundColor = CityKey == L.ToUpper() ? Color.FromHex("#FFFFFF") : Color.FromHex("#EEEEEE"),
                    Text = L
                };

                TapGestureRecognizer ShowCityTapGestureRecognizer = new TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1,
                };
                // A letter tap keeps the current Country and sets Key to the tapped label. Tapping
                // the hot entry sends that text itself, which the constructor accepts as the hot
                // key just as it accepts an empty Key.
                ShowCityTapGestureRecognizer.Tapped += async (s, e) =>
                {
                    using (Acr.UserDialogs.UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true, null))
                    {
                        // Unlike the tab handlers, this one has no delay before the push, so the
                        // loading dialog may not appear before the constructor fetches the list.
                        await Navigation.PushAsync(
                            new DalnoviaCityPicker(
                                "{\"Request\":{\"Value\":\"" + Json.GetText(RequestJson["Request"]["Value"]) + "\",\"Country\":\"" + Json.GetText(RequestJson["Request"]["Country"]) + "\",\"Object\":\"" + Json.GetText(RequestJson["Request"]["Object"]) + "\",\"Page\":\"" + Json.GetText(RequestJson["Request"]["Page"]) + "\",\"Key\":\"" + ZLetterLabel.Text + "\"}}"
                            )
                        );
                        // As with the tabs, the old picker is removed so that it never piles up
                        // under the new one.
                        Navigation.RemovePage(this);
                    }                        
                };
                ZLetterLabel.GestureRecognizers.Add(ShowCityTapGestureRecognizer);
                LetterStackLayout.Children.Add(ZLetterLabel);
            }
            MainCodeGrid.Children.Add(LetterStackLayout, 0, 0);
            /* 熱門城市 */
            int PositionRow = 0;
            // PositionRow and PositionColumn always increase together, so both hold the count of
            // cities placed so far.
            int PositionColumn = 0;
            Grid HotCityGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(0.33, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.33, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.33, GridUnitType.Star) },
                }
            };
            // Only cities that match the current key are placed in the three-column grid, in the
            // order the list returns them.
            foreach (var a in CityJson["result"]["citys"])
            {
                JObject CityResult = (JObject)a;
                // A city matches when its upper-cased acronym equals the key, or, on the hot list,
                // when its hot field is "1". With key "B", a city whose acronym is "b" matches.
                if (Json.GetText(CityResult["acronym"]).ToUpper() == CityKey || (CityKey == "热门" && Json.GetText(CityResult["hot"]).ToUpper() == "1"))
                { 
                    Label CityLabel = new Label
                    {
                        BackgroundColor = Color.White,
                        HorizontalOptions = LayoutOptions.Fill,
                        Text = "  " + Common.Flight.ConvertCity(Json.GetText(CityResult["name"]), Json.GetText(RequestJson["Request"]["Page"]).ToUpper()),
                        ClassId = Common.Flight.ConvertCity(Json.GetText(CityResult["name"]), Json.GetText(RequestJson["Request"]["Page"]).ToUpper())
                    };

                    Frame CityFrame = new Frame
                    {
                        Margin = new Thickness(3, 0, 0, 5),
                        Padding = new Thickness(0.5, 0.5, 0.5, 0.5),
                        BackgroundColor = Color.FromHex("#EEEEEE"),
                        CornerRadius = 1,
                        HasShadow = false,
                        HorizontalOptions = LayoutOptions.Fill,
                        Content = CityLabel
                    };

                    TapGestureRecognizer CityTapGestureRecognizer = new TapGestureRecognizer()
                    {
                        NumberOfTapsRequired = 1,
                    };

                    // This handler is the same as the search-result handler above. Any change to
                    // how results are returned must be made in both places.
                    CityTapGestureRecognizer.Tapped += async (ss, ee) =>
                    {
                        //前一頁
                        Page Page = new Page();
                        switch (Json.GetText(RequestJson["Request"]["Page"]).ToUpper())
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

                        if (Page != null)
                        {
                            Page.BindingContext = new Response
                            {
                                Value = "{\"Response\":{\"Value\":\"" + CityLabel.ClassId + "\",\"Object\":\"" + Json.GetText(RequestJson["Request"]["Object"]) + "\"}}"
                            };
                        }

                        await Navigation.PopAsync(true);
                    };
                    CityFrame.GestureRecognizers.Add(CityTapGestureRecognizer);
                    // The nth match (counting from 0) goes to column n % 3 and row n / 3. The
                    // fifth city, n = 4, lands in column 1 of row 1, and the grid grows a row
                    // every three cities.
                    HotCityGrid.Children.Add(CityFrame, PositionColumn % 3, PositionRow / 3);
                    PositionRow++;
                    PositionColumn++;
                }
            }
            MainCodeGrid.Children.Add(HotCityGrid, 1, 0);
            /* 加入到主頁面 */
            MainStackLayout2_inside.Children.Add(MainCodeGrid);
            MainStackLayout2.Children.Add(MainStackLayout2_inside);
            #endregion

            MainStackLayout.Children.Add(MainStackLayout2);

            // This block overrides the colours set when the tabs were built. The selected tab gets
            // #FF4040 text and a #FF4040 one-unit underline through its wrapper; the other gets
            // #333333 text and a #EEEEEE underline. Children[0] and Children[1] are the two
            // wrappers, in the order they were added.
            if (Json.GetText(RequestJson["Request"]["Country"]) == "0")
            {
                DomesticButton.TextColor = Color.FromHex("#FF4040");
                InternationalButton.TextColor = Color.FromHex("#333333");
                CountryGrid.Children[0].BackgroundColor = Color.FromHex("#FF4040");
                CountryGrid.Children[1].BackgroundColor = Color.FromHex("#EEEEEE");
            }
            else
            {
                DomesticButton.TextColor = Color.FromHex("#333333");
                InternationalButton.TextColor = Color.FromHex("#FF4040");
                CountryGrid.Children[0].BackgroundColor = Color.FromHex("#EEEEEE");
                CountryGrid.Children[1].BackgroundColor = Color.FromHex("#FF4040");
            }

            // The whole page sits in one ScrollView, so the search panel, tabs, letter strip and
            // grid scroll together.
            this.Content = new ScrollView
            {
                Content = MainStackLayout
            };
        }
    }
}
