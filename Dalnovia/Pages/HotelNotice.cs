/*
 * Shows the hotel booking notice as a scrollable white card on a light grey background. The
 * constructor first runs the sign-in check and sets the page colour, background image and title.
 * It then fetches a notice JSON file synchronously and parses it. It builds a bold centred heading
 * above a grey body label and wraps both in a shadowless frame inside a ScrollView. The body text
 * comes from the "hotel" field, or from "message" when "hotel" is absent.
 */
using System;

using Dalnovia.Common;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Xamarin.Essentials;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;




namespace Dalnovia.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class HotelNotice : ContentPage
	{
		/// <summary>
		/// Sign-in is checked before any network call or layout.
		/// </summary>
		public HotelNotice ()
		{
            //登录检查
            Common.Login.CheckLogin();

            this.BackgroundColor = Color.FromHex("#F2F2F2");
            this.BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.flightbg.png");
            this.Title = "酒店预订须知";

            //预订须知
            //预订服务说明
            #region //预订服务说明
            string apiUrl = ApiConfig.DalnoviaApiUrl;
            //预订服务说明
            string Notice = Http.Get(apiUrl.Replace("api/", "") + "Notice.json");
            // Runs synchronously in the constructor, so the page blocks until the notice arrives.
            // A body that is not a JSON object reads as an empty one; a failed request shows its message.
            JObject Json = JsonConvert.DeserializeObject(Notice) as JObject ?? new JObject();

            StackLayout NoticeCont = new StackLayout { BackgroundColor = Color.FromHex("#FFFFFF") };
            StackLayout NoticeHotel = new StackLayout
            {
                Children = {
                    new Label {
                        
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 18,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment =TextAlignment.Center,
                        Text="酒店预订须知"
                    },
                    new Label {
                        
                        FontSize = 14,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        LineHeight = 1.5,
                        TextColor = Color.FromHex("#777777"),
                        Text = Dalnovia.Common.Json.GetText(Json["hotel"] ?? Json["message"])
                    }
                }
            };
            NoticeCont.Children.Add(NoticeHotel);
            // The white StackLayout inside the frame gives the card its colour; the 3-unit margin
            // lets the grey page background show around it.
            Frame NoticeFrame = new Frame
            {
                HasShadow = false,

                Margin = new Thickness(3, 3, 3, 3),
                Padding = new Thickness(5, 5, 5, 5),
                
                CornerRadius = 2.0f,

                Content = NoticeCont,
                
            };
            // The ScrollView lets a notice taller than the screen scroll instead of being cut off.
            Content = new ScrollView
            {
                Content = NoticeFrame
            };
            #endregion
        }
	}
}
