/*
 * Empty page: the constructor runs the login check and sets a grey background, with no title or
 * content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class TravelOrderList : ContentPage
    {
        public TravelOrderList()
        {
            Common.Login.CheckLogin();
            BackgroundColor = Color.FromHex("#F2F2F2");
        }
    }
}
