/*
 * Builds the sign-in page in code. It has entries for company number, user name and password, a
 * sign-in button, and a tappable link that opens the cooperation page. The button handler shows a
 * loading dialog and passes the three entry texts to Common.Login.Signin. It then reads the reply
 * as JSON. On code "0" it replaces the app's main page with the main page in a new NavigationPage;
 * otherwise it shows the reply's message in an alert.
 */
using System;

using Dalnovia.Common;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Xamarin.Essentials;



using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Dalnovia.Pages
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public class Login : ContentPage
    {
        public Login()
        {
            // The page is hosted in a NavigationPage, so its bar is hidden to leave only the login
            // box over the background image.
            NavigationPage.SetHasNavigationBar(this, false);
            this.Title = "用户登录";
            this.BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.loginbg.png");

            // Collects the entries, button and link in order; it becomes the content of the
            // rounded white frame built below.
            StackLayout login = new StackLayout { HorizontalOptions = LayoutOptions.Fill };

            //公司编号

            DalnoviaEntry companyEntry = new DalnoviaEntry
            {
                HorizontalOptions = LayoutOptions.Fill,
                Placeholder = "公司编号",
                FontSize = 16,

                PlaceholderColor = Color.FromHex("#CCCCCC"),
                TextColor = Color.FromHex("#333333"),
                HeightRequest = 40,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Margin = new Thickness(0, 0, 0, 0),
                Text = "",
            };
            // Each entry sits in a grey StackLayout with 0.5 bottom padding. Only that half-unit
            // strip of grey shows below the white entry, drawing a thin divider line; the password
            // field uses the same wrapper.
            StackLayout companyFrame = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, 0, 0, .5),
                Margin = new Thickness(0, 5, 0, 5),
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Children = {
                    companyEntry
                }
            };
            login.Children.Add(companyFrame);

            //用户名

            DalnoviaEntry userEntry = new DalnoviaEntry
            {
                HorizontalOptions = LayoutOptions.Fill,
                Placeholder = "用户名称",
                FontSize = 16,
                PlaceholderColor = Color.FromHex("#CCCCCC"),
                TextColor = Color.FromHex("#333333"),
                HeightRequest = 40,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Text = "",

            };
            StackLayout userFrame = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, 0, 0, .5),
                Margin = new Thickness(0, 5, 0, 5),
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Children = {
                    userEntry
                }
            };
            login.Children.Add(userFrame);

            //用户密码
            DalnoviaEntry passEntry = new DalnoviaEntry
            {
                HorizontalOptions = LayoutOptions.Fill,
                Placeholder = "用户密码",
                FontSize = 16,
                PlaceholderColor = Color.FromHex("#CCCCCC"),
                TextColor = Color.FromHex("#333333"),
                HeightRequest = 40,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                IsPassword = true,
                Text = "",
            };
            StackLayout passFrame = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0, 0, 0, .5),
                Margin = new Thickness(0, 5, 0, 5),
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Children = {
                    passEntry
                }
            };
            login.Children.Add(passFrame);
            Button btnSignIn = new Button
            {
                HorizontalOptions = LayoutOptions.Fill,
                Text = "立即登录",
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex("#48C4A2"),
                TextColor = Color.FromHex("#FFFFFF"),
            };
            login.Children.Add(btnSignIn);

            //申请合作
            Label labelCooperation = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#0099CC"),
                Margin = new Thickness(0, 5, 0, 0),
                FontSize = 14,
                Text = "» 申请合作 «",
            };
            TapGestureRecognizer tap = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
            // PushAsync needs this page to be inside a NavigationPage, which the start-up code
            // provides, so the cooperation page opens with a back route to login.
            tap.Tapped += async (s, e) =>
            {
                await Navigation.PushAsync(new Cooperation());
            };
            labelCooperation.GestureRecognizers.Add(tap);

            login.Children.Add(labelCooperation);

            //登录框样式
            Frame LoginBox = new Frame
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                HasShadow = false,
                CornerRadius = 5,
                Padding = new Thickness(8, 8, 8, 8),
                Margin = new Thickness(40, 40, 40, 0),
                Content = login
            };
            // The click handler is attached after the layout is set; both happen in the
            // constructor, before the page can be shown or tapped.
            this.Content = LoginBox;
            //登录Button触发的事件
            btnSignIn.Clicked += async (s, e) =>
            {
                // The loading dialog is disposed when this block ends. That is after the main page
                // is swapped, or after the failure alert is dismissed, so the dialog stays up
                // behind the alert.
                using (UserDialogs.Instance.Loading("请稍后，登录中..."))
                {
                    // Signin returns its string directly and so runs on the UI thread; this short
                    // await gives the loading dialog a chance to appear before that call holds the
                    // thread.
                    await Task.Delay(100);
                    string GetJson = Common.Login.Signin(companyEntry.Text, userEntry.Text, passEntry.Text);
                    // A reply that is empty or not a JSON object reads as an object with no code,
                    // so it is shown as a failed sign-in.
                    JObject Json = JsonConvert.DeserializeObject(GetJson) as JObject ?? new JObject();
                    // Only a code whose text is exactly "0" counts as success; any other code, or
                    // none at all, goes to the alert branch.
                    if (Dalnovia.Common.Json.GetText(Json["code"]) == "0")
                    {
                        // Replacing MainPage drops the login navigation stack, so the back button
                        // cannot return to this page after a successful sign-in.
                        Application.Current.MainPage = new NavigationPage(new Pages.Main());
                    }
                    else
                    {
                        // The server's message is shown as it stands, and the entries keep their
                        // text so the user can correct them and try again.
                        await DisplayAlert("提示", Dalnovia.Common.Json.GetText(Json["message"]), "确认");
                    }

                }
            };
        }
    }
}
