/*
 * Defines an order-list page that runs the login check when it is constructed. It sets only a
 * light grey background and assigns no content.
 */
using Acr.UserDialogs;
using Dalnovia.Common;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class CarOrderList : ContentPage
    {
        public CarOrderList()
        {
            Common.Login.CheckLogin();
            BackgroundColor = Color.FromHex("#F2F2F2");
        }
    }
}
