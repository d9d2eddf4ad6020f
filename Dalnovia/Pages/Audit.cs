/*
 * Defines a page that shows a single placeholder label on a light grey background. It runs no
 * login check and loads no data.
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
    public class Audit : ContentPage
    {
        public Audit()
        {
            BackgroundColor = Color.FromHex("#F2F2F2");
            StackLayout sl = new StackLayout();
            sl.Children.Add(new Label { Text = "Welcome to Xamarin.Forms!" });
            // The label appears only once the stack is assigned as the page content.
            Content = sl;
        }
    }
}
