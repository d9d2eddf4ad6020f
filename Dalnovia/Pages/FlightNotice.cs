/*
 * Shows a flight booking notice page: after a login check, it fetches a JSON notice while the
 * constructor runs and puts its text under a bold heading. That label sits in a white stack inside
 * a padded frame, wrapped in a scroll view so long notices can scroll.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dalnovia.Common;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http;




namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public class FlightNotice : ContentPage
	{
		public FlightNotice()
		{
            Common.Login.CheckLogin();
            this.BackgroundColor = Color.FromHex("#F2F2F2");
            this.BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.flightbg.png");
            Title = "机票预订须知";
            var baseUrl = ApiConfig.DalnoviaApiUrl;
            // The notice file is read from beside the API path: every "api/" is removed from the
            // base URL, so a base ending in .../api/ yields .../Notice.json.
            var rest = Http.Get(baseUrl.Replace("api/", "") + "Notice.json");
            // A body that is not a JSON object reads as an empty one; a failed request shows its
            // message.
            JObject result = JsonConvert.DeserializeObject(rest) as JObject ?? new JObject();


            var stack = new StackLayout { BackgroundColor = Color.FromHex("#FFFFFF") };

            stack.Children.Add(new StackLayout { Children = {
                    new Label { Text = "机票预订须知", FontSize = 18, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold},
                    new Label { Text = Json.GetText(result["flight"] ?? result["message"]), FontSize = 14, HorizontalOptions = LayoutOptions.FillAndExpand, LineHeight = 1.5, TextColor = Color.FromHex("#777777") }
                }});

            var frame = new Frame { HasShadow = false, CornerRadius = 2, Margin = new Thickness(3, 3, 3, 3), Padding = new Thickness(5, 5, 5, 5), Content = stack };
            Content = new ScrollView { Content = frame };
        }
	}
}
