/*
 * Placeholder travel page: after the login check it sets only a title, a grey background and a
 * background image, with no content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class Travel : ContentPage
    {
        public Travel()
        {
            Common.Login.CheckLogin();
            Title = "旅游";
            BackgroundColor = Color.FromHex("#F2F2F2");
            BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.comingbg.png");
        }
    }
}
