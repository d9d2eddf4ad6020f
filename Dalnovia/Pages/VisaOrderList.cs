/*
 * A page that runs the login check and sets a grey background; it sets no content.
 */
using Dalnovia.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class VisaOrderList : ContentPage
    {
        public VisaOrderList()
        {
            Common.Login.CheckLogin();
            this.BackgroundColor = Color.FromHex("#F2F2F2");
        }
    }
}
