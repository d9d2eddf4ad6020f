/*
 * Defines a rental-car page that runs the login check first and then sets its title, background
 * and a placeholder label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Acr.UserDialogs;

using Dalnovia.Common;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class Car : ContentPage
    {
        public Car()
        {
            // Runs before any layout is set.
            Common.Login.CheckLogin();
            this.Title = "租车";
            BackgroundColor = Color.FromHex("#F2F2F2");
            // The embedded resource name must match exactly.
            BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.comingbg.png");
            Content = new Label { Text = "CAR" };
        }
    }
}
