/*
 * Builds a read-only page of train-ticket booking notes, fetched from the server while the
 * constructor runs. The constructor first runs the login check. It then derives the notice address
 * from the API base URL, parses the reply as a JSON object, and puts its "train" text, or
 * "message" when that key is absent, into a grey label under a bold heading. The label sits in a
 * white card inside a scroll view, so long notices can scroll.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class TrainNotice : ContentPage
    {
        public TrainNotice()
        {
            Common.Login.CheckLogin();
            BackgroundColor = Color.FromHex("#F2F2F2");
            BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.flightbg.png");
            Title = "火车票预订须知";
            var apiurl = Common.ApiConfig.DalnoviaApiUrl;
            // Every "api/" in the base URL is removed before the file name is appended, so a base
            // ending in "x/api/" yields "x/Notice.json". The reply is a string, so the page is
            // built only after this call returns.
            var Notice = Common.Http.Get(apiurl.Replace("api/", "") + "Notice.json");
            // A body that is not a JSON object reads as an empty one; a failed request shows its
            // message.
            Newtonsoft.Json.Linq.JObject result = Newtonsoft.Json.JsonConvert.DeserializeObject(Notice) as Newtonsoft.Json.Linq.JObject ?? new Newtonsoft.Json.Linq.JObject();
            StackLayout itemStack = new StackLayout { BackgroundColor = Color.FromHex("#FFFFFF") };
            var NoticeTrain = new StackLayout()
            {
                Children = {
                    new Label {FontAttributes=FontAttributes.Bold, HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.Center, Text = "火车票预订须知",FontSize = 18 },
                    new Label {HorizontalOptions = LayoutOptions.FillAndExpand, Text= Common.Json.GetText(result["train"] ?? result["message"]),FontSize = 14,TextColor=Color.FromHex("#777777"),LineHeight=1.5},
                }, };
            itemStack.Children.Add(NoticeTrain);
            Frame listFrame = new Frame {HasShadow = false, CornerRadius = 2 ,Margin = new Thickness(3,3,3,3),Padding = new Thickness(5,5,5,5),Content = itemStack };
            Content = new ScrollView {
                Content = listFrame
            };
        }
    }
}
