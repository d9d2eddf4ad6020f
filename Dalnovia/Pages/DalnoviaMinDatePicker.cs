/*
 * Declares a DatePicker subclass adding no members or behavior.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class DalnoviaMinDatePicker : DatePicker
    {
        public DalnoviaMinDatePicker()
        {
        }
    }
}
