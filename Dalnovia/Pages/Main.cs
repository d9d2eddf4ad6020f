/*
 * Builds the app's root tabbed page with three tabs, each wrapping a page (Home, Order, User) in
 * its own NavigationPage so pushes made inside one tab stay on that tab's stack. Everything is set
 * up in the constructor: the login check runs first, then the tabs are added in display order,
 * then the tab colors and the Android tab bar position are set.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Dalnovia.Common;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dalnovia.Pages
{
    /// <summary>
    /// 主 TabBar页面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)] 
    public class Main : Xamarin.Forms.TabbedPage
    {

        public Main()
        {
            Common.Login.CheckLogin();
            NavigationPage.SetHasNavigationBar(this, false);

            BackgroundColor = Color.FromHex("#FFFFFF");

            NavigationPage Home = new NavigationPage(new Home())
            {
                IconImageSource = ImageSource.FromResource("Dalnovia.Resource.home.png"),
                Title = "首页"
            };

            Children.Add(Home);

            NavigationPage Order = new NavigationPage(new Order())
            {
                IconImageSource = ImageSource.FromResource("Dalnovia.Resource.order.png"),
                Title = "订单"
            };
            Children.Add(Order);

            NavigationPage User = new NavigationPage(new User())
            {
                IconImageSource = ImageSource.FromResource("Dalnovia.Resource.user.png"),
                Title = "我的"
            };
            Children.Add(User);

            UnselectedTabColor = Color.FromHex("#AAAAAA");
            SelectedTabColor =  Color.FromHex("#4598DC");
            // Android-only setting that moves the tabs from their default place at the top of the
            // screen to the bottom.
            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);
        }


       
    }
}
