/*
 * Picks the start page: login when nobody is signed in, otherwise the main page, each inside a
 * NavigationPage.
 */
using Xamarin.Forms;

namespace Dalnovia.Pages
{
    public class Initialization
    {
        public Page InitializationPage()
        {
            if (Common.Login.IsLogin() == false)
            {
                return new NavigationPage(new Login());
            }
            else
            {
                return new NavigationPage(new Pages.Main());
            }

        }
    }
}
