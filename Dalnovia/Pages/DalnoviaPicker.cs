/*
 * Declares a Picker subclass with no added members or behavior.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class DalnoviaPicker : Picker
    {
		public DalnoviaPicker ()
		{

		}
	}
}
