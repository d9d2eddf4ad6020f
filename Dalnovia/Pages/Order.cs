/*
 * Builds the orders tab as a scrollable list of three tappable rows for flight, hotel and train
 * orders. Each row is a white horizontal bar with a bold title and a grey chevron, wrapped in a
 * half-transparent colored Frame. Tapping a row shows a loading dialog while the matching
 * order-list page is pushed onto this tab's navigation stack. The three rows repeat the same
 * structure and differ only in title, color, margin and target page, so a change to one usually
 * has to be made in all three.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Dalnovia.Common;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;


namespace Dalnovia.Pages
{
    /// <summary>
    /// 订单页面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)] 
    public class Order : ContentPage
    {

        public Order()
        {
            // Called again here, after Main's own check.
            Common.Login.CheckLogin();
            Title = "订单";
            BackgroundColor = Color.FromHex("#F2F2F2");
            BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.otherbg.png");

            StackLayout content = new StackLayout();
            StackLayout menu = new StackLayout();
            // The outer row is fixed at 40 units high; the inner horizontal stack holds two labels
            // that both FillAndExpand, so they split the width, and the second, end-aligned label
            // puts the chevron at the right edge.
            StackLayout flightMenu = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 40,
                Padding = new Thickness(0,0,0,0),
                Margin = new Thickness(0,0,0,0),
                Children = {
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Children = {
                            new Label{
                                HorizontalOptions=  LayoutOptions.FillAndExpand,
                                VerticalTextAlignment = TextAlignment.Center,
                                HeightRequest =40,
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 16,
                                Text = " 机票订单" ,
                                Margin = new Thickness(0,0,0,0),
                            },
                            new Label{
                                HorizontalOptions=  LayoutOptions.FillAndExpand,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center,
                                FontSize = 16,
                                TextColor = Color.FromHex("#CCCCCC"),
                                Text = "〉 ",
                                Margin = new Thickness(0,0,0,0),
                            }
                        }
                    }
                }
            };
            // The recognizer sits on the whole row, so a tap on either label or the gap between
            // them opens the list.
            var f_tapGestureRecognizer = new TapGestureRecognizer();
            f_tapGestureRecognizer.NumberOfTapsRequired = 1;
            f_tapGestureRecognizer.Tapped += async (s, e ) => {
                // The loading dialog is disposed when the using block ends, that is after
                // PushAsync finishes, so it stays up while the new page is built and pushed.
                using (UserDialogs.Instance.Loading("请稍后，数据加载中..."))
                {
                    // Yields the UI thread for 100 ms so the loading dialog can render before the
                    // list page's constructor runs synchronously on it.
                    await Task.Delay(100);
                    // Every list page starts from the same JSON argument, with page given as the
                    // string "1" rather than a number.
                    await Navigation.PushAsync(new FlightOrderList("{\"page\":\"1\"}"));
                }

            };
            flightMenu.GestureRecognizers.Add(f_tapGestureRecognizer);

            // The 2-unit left padding leaves a strip of the frame's color visible beside the white
            // row as a colored marker; Opacity 0.5 fades the whole frame, labels included, so the
            // background image shows through.
            Frame fm = new Frame
            {
                HasShadow = false,
                CornerRadius =2 ,
                Margin = new Thickness(3,3,3,2),
                BackgroundColor = Color.FromHex("#FF4040"),
                Padding = new Thickness(2,0,0,0),
                Opacity = 0.5,
                Content = flightMenu
            };


          



            // Rows stack in the order they are added: flight, hotel, train.
            menu.Children.Add(fm);

            // Same layout as the flight row, differing only in its title text.
            StackLayout hotelMenu = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 40,
                Children = {
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Children = {
                            new Label{
                                HorizontalOptions=  LayoutOptions.FillAndExpand,
                                VerticalTextAlignment = TextAlignment.Center,
                                HeightRequest =40,
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 16,
                                Text = " 酒店订单" ,
                                Margin = new Thickness(0,0,0,0),
                            },
                            new Label{
                                HorizontalOptions=  LayoutOptions.FillAndExpand,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center,
                                FontSize = 16,
                                TextColor = Color.FromHex("#CCCCCC"),
                                Text = "〉 ",
                                Margin = new Thickness(0,0,0,0),
                            }
                        }
                    }
                }
            };
            var h_tapGestureRecognizer = new TapGestureRecognizer();
            h_tapGestureRecognizer.NumberOfTapsRequired = 1;
            // Same loading-then-push sequence as the flight row, opening the hotel order list
            // instead.
            h_tapGestureRecognizer.Tapped += async (s, e) => {
                using (UserDialogs.Instance.Loading("请稍后，数据加载中..."))
                {
                    await Task.Delay(100);
                    await Navigation.PushAsync(new HotelOrderList("{\"page\":\"1\"}"));
                }
                
            };
            hotelMenu.GestureRecognizers.Add(h_tapGestureRecognizer);
            // The top margin is 0 here and in the train row, against 3 on the first row; with
            // bottom margins of 2, rows sit 2 units apart and only the first is pushed down from
            // the top.
            Frame hm = new Frame
            {
                HasShadow = false,
                CornerRadius = 2,
                Margin = new Thickness(3, 0, 3, 2),
                BackgroundColor = Color.FromHex("#FF571A"),
                Padding = new Thickness(2, 0, 0, 0),
                Opacity = 0.5,
                Content = hotelMenu
            };
            menu.Children.Add(hm);


            // Third row, same layout again, for train orders.
            StackLayout trainOrderMenu = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 40,
                Children = {
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Children = {
                            new Label{
                                HorizontalOptions=  LayoutOptions.FillAndExpand,
                                VerticalTextAlignment = TextAlignment.Center,
                                HeightRequest =40,
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 16,
                                Text = " 火车票订单" ,
                                Margin = new Thickness(0,0,0,0),
                            },
                            new Label{
                                HorizontalOptions=  LayoutOptions.FillAndExpand,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center,
                                FontSize = 16,
                                TextColor = Color.FromHex("#CCCCCC"),
                                Text = "〉 ",
                                Margin = new Thickness(0,0,0,0),
                            }
                        }
                    }
                }
            };
            var t_tapGestureRecognizer = new TapGestureRecognizer();
            t_tapGestureRecognizer.NumberOfTapsRequired = 1;
            // Opens the train order list with the same loading dialog and delay.
            t_tapGestureRecognizer.Tapped += async (s,e) => {
                using (UserDialogs.Instance.Loading("请稍后，数据加载中..."))
                {
                    await Task.Delay(100);
                    await Navigation.PushAsync(new TrainOrderList("{\"page\":\"1\"}"));
                }
                
            };
            trainOrderMenu.GestureRecognizers.Add(t_tapGestureRecognizer);
            // Yellow marker strip; every other value matches the hotel row's frame.
            Frame tm = new Frame
            {
                HasShadow = false,
                CornerRadius = 2,
                Margin = new Thickness(3, 0, 3, 2),
                BackgroundColor = Color.FromHex("#FFC300"),
                Padding = new Thickness(2, 0, 0, 0),
                Opacity = 0.5,
                Content = trainOrderMenu
            };
            menu.Children.Add(tm);
            // The ScrollView lets the menu scroll if the rows grow taller than the screen.
            ScrollView scrollView = new ScrollView
            {
                Content = menu
            };

            // The ScrollView sits inside an outer StackLayout that has no other children.
            content.Children.Add(scrollView);
            // Content is assigned last, once the whole layout is built; nothing is added after
            // this point.
            Content = content;
        }
    }
}
