using Dalnovia.Common;
using Dalnovia.Pages;
using Xamarin.Forms;

namespace Dalnovia
{
    public class Initialization : Application
    {
        /// <summary>
        /// Set only through Init, so it stays null until Init runs; pages reading it before then
        /// see null.
        /// </summary>
        public static IPreferences UserPreferences { get; private set; }
        public static void Init(IPreferences userPreferencesImpl)
        {
            UserPreferences = userPreferencesImpl;
        }
        public Initialization()
        {
            // Builds the first page from the Dalnovia.Pages.Initialization class, which differs
            // from this Application subclass.
            MainPage = new Dalnovia.Pages.Initialization().InitializationPage();
        }
    }
}
