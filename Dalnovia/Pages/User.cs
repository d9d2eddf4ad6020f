/*
 * Builds the personal-centre page in its constructor as one vertical stack inside a scroll view.
 * The stack holds a header card with an avatar and the stored contact name, three tappable menu
 * rows and a logout button. The company and personal rows both push UserInfo, and the company row
 * is built hidden. The guest row pushes DalnoviaGuestPicker with a JSON string. Logout removes the
 * stored client and contact keys, then swaps the application's root page for a new Login page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class User : ContentPage
    {
        public User()
        {
            Common.Login.CheckLogin();
            Title = "个人中心";
            BackgroundColor = Color.FromHex("#F2F2F2");
            BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.otherbg.png");
            var Stack = new StackLayout();
            
            #region 头像
            StackLayout TopStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.FromHex("#FFFFFF")
            };

            Grid grid = new Grid();
            grid.HorizontalOptions = LayoutOptions.Start;
            grid.VerticalOptions = LayoutOptions.StartAndExpand;
            grid.Padding = new Thickness(5, 5, 5, 5);
            // The two star columns split the grid width 3:7, so on a 300-unit-wide grid the avatar
            // column gets 90 and the name column 210.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });

            StackLayout GridStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand
            }; GridStack.Children.Add(new Image { HorizontalOptions = LayoutOptions.StartAndExpand, Source = ImageSource.FromResource("Dalnovia.Resource.face.png") });
            grid.Children.Add(GridStack, 0, 0);
            // The name is read from preferences once, when the page is built. Nothing here
            // refreshes it if the stored value changes while the page is alive.
            grid.Children.Add(new Label { Margin = new Thickness(0, 15, 0, 0), FontSize = 16, FontAttributes = FontAttributes.Bold, Text = Dalnovia.Initialization.UserPreferences.Get("ContactName") }, 1, 0);

            TopStack.Children.Add(grid);

            // A bottom margin of 0 lets the first menu row sit directly under the header card.
            Frame TopStackFrame = new Frame { HasShadow = false, CornerRadius = 4, Margin = new Thickness(3, 3, 3, 0), Padding = new Thickness(0, 0, 0, 0), Content = TopStack };

            Stack.Children.Add(TopStackFrame);
            #endregion

            #region 公司
            // The recognizer is attached to the outer row stack, so a tap anywhere on the row,
            // including the arrow label, triggers navigation.
            var CompanyGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            CompanyGestureRecognizer.Tapped += async (s, e) =>
            {
                await Navigation.PushAsync(new UserInfo());
            };
            StackLayout CompanyStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                GestureRecognizers = { CompanyGestureRecognizer },
                Children = {
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Children = {
                         new Label{HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, HeightRequest = 40,FontAttributes = FontAttributes.Bold, FontSize = 16,Text = " 公司信息", Margin = new Thickness(0, 0, 0, 0)},
                         new Label{HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Center, FontSize = 16,TextColor = Color.FromHex("#CCCCCC"),Text = "〉 ", Margin = new Thickness(0, 0, 0, 0)},
                        },
                    },
                },
            };
            // This frame starts with IsVisible false, so its row and tap handler are not shown.
            // Only the personal and guest rows appear. The frame's left padding of 2 leaves its
            // red background showing as a thin strip beside the white row.
            Frame CompanyStackFame = new Frame { IsVisible = false,HasShadow = false,CornerRadius = 2, BackgroundColor = Color.FromHex("#FF4040"), Padding = new Thickness(2, 0, 0, 0), Margin = new Thickness(3, 0, 3, 2), Content = CompanyStack };
            Stack.Children.Add(CompanyStackFame);
            #endregion

            #region 个人
            var PersonalGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            PersonalGestureRecognizer.Tapped += async (s, e) =>
            {
                // This pushes the same UserInfo page as the company row.
                await Navigation.PushAsync(new UserInfo());
            };
            StackLayout PersonalStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                GestureRecognizers = { PersonalGestureRecognizer },
                Children = {
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Children = {
                         new Label{HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, HeightRequest = 40,FontAttributes = FontAttributes.Bold, FontSize = 16,Text = " 个人信息", Margin = new Thickness(0, 0, 0, 0)},
                         new Label{HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Center, FontSize = 16,TextColor = Color.FromHex("#CCCCCC"),Text = "〉 ", Margin = new Thickness(0, 0, 0, 0)},
                        },
                    },
                },
            };
            // The orange background shows only through the 2-unit left padding, as an accent strip
            // on this row.
            Frame PersonalStackFame = new Frame { HasShadow = false, CornerRadius = 2, BackgroundColor = Color.FromHex("#FF571A"), Padding = new Thickness(2, 0, 0, 0), Margin = new Thickness(3, 0, 3, 2), Content = PersonalStack };
            Stack.Children.Add(PersonalStackFame);
            #endregion


            #region 旅客
            var GuestGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            GuestGestureRecognizer.Tapped += async (s, e) =>
            {
                // The picker receives its settings as a raw JSON string. Its "page" and "choice"
                // fields are passed as string values, not numbers.
                await Navigation.PushAsync(new DalnoviaGuestPicker("{\"page\":\"1\",\"choice\":\"0\"}"));
            };
            StackLayout GuestStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                GestureRecognizers = { GuestGestureRecognizer },
                Children = {
                    new StackLayout{
                        Orientation = StackOrientation.Horizontal,
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Children = {
                         new Label{HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, HeightRequest = 40,FontAttributes = FontAttributes.Bold, FontSize = 16,Text = " 旅客信息", Margin = new Thickness(0, 0, 0, 0)},
                         new Label{HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Center, FontSize = 16,TextColor = Color.FromHex("#CCCCCC"),Text = "〉 ", Margin = new Thickness(0, 0, 0, 0)},
                        },
                    },
                },
            };
            // The yellow background shows only through the 2-unit left padding, as an accent strip
            // on this row.
            Frame GuestStackFame = new Frame { HasShadow = false,CornerRadius = 2, Margin = new Thickness(3, 0, 3, 2) ,BackgroundColor = Color.FromHex("#FFC300"),Padding = new Thickness(2, 0, 0, 0), Content = GuestStack };
            Stack.Children.Add(GuestStackFame);
            #endregion

            Button quitButton = new Button { BackgroundColor = Color.FromHex("#009933"), Margin = new Thickness(5, 0, 5, 0), TextColor = Color.FromHex("#FFFFFF"), FontSize = 16, FontAttributes = FontAttributes.Bold, Text = "立即退出" };
            quitButton.Clicked += (s, e) =>
            {
                // Eight preference keys are deleted, covering the client and contact values.
                // Removing "ContactName" means the header name on a later User page reads whatever
                // Get returns for a missing key.
                Dalnovia.Initialization.UserPreferences.Delete("ClientCode");
                Dalnovia.Initialization.UserPreferences.Delete("ClientClientCode");
                Dalnovia.Initialization.UserPreferences.Delete("ClientTmsCode");
                Dalnovia.Initialization.UserPreferences.Delete("ClientName");
                Dalnovia.Initialization.UserPreferences.Delete("ClientShortName");
                Dalnovia.Initialization.UserPreferences.Delete("ContactCode");
                Dalnovia.Initialization.UserPreferences.Delete("ContactName");
                Dalnovia.Initialization.UserPreferences.Delete("ContactUser");
                // Setting MainPage replaces the whole page tree, including this page's navigation
                // stack, so back navigation cannot return here after logout.
                Application.Current.MainPage = new NavigationPage(new Login());
            };
            Stack.Children.Add(quitButton);
            // The scroll view keeps the rows and the logout button reachable when the stack is
            // taller than the screen.
            Content = new ScrollView
            {
                Content = Stack
            };
        }
    }
}
