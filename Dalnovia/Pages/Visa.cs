/*
 * Builds the visa page in code. After the login check it shows a white card holding a centred
 * hotline caption and number, and tapping that block opens the phone dialer. The card sits in a
 * Frame inside a ScrollView, which becomes the page content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Dalnovia.Common;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class Visa : ContentPage
    {
        public Visa()
        {
            // Runs first so an unauthenticated user is sent to the login page; construction of
            // this page continues regardless.
            Common.Login.CheckLogin();
            this.Title = "签证";
            this.BackgroundColor = Color.FromHex("#F2F2F2");
            // This is an embedded resource name built from the assembly's default namespace and
            // folder path, so renaming or moving the image changes it.
            this.BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.visabg.png");

            var tap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            tap.Tapped += (s, e) => {
                // The number dialed here is separate from the label text below, so both must be
                // changed together.
                PhoneDialer.Open("021-55550100");
            };

            var layout = new StackLayout {
                Margin = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Children = {
                    new StackLayout {
                        // This inner block carries the tap recognizer, so a tap on either label
                        // opens the dialer.
                        HorizontalOptions = LayoutOptions.Center,
                        Padding = new Thickness(0, 30, 0, 0),
                        VerticalOptions = LayoutOptions.Center,
                        Children = {
                            new Label {
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                                FontSize = 18,
                                Text = "咨询热线"
                            },
                            new Label {
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                                FontSize = 22,
                                FontAttributes = FontAttributes.Bold,
                                TextColor = Color.FromHex("#0080DF"),
                                Text = "021-55550100"
                            }
                        },
                        GestureRecognizers = {
                            tap
                        }
                    }
                }
            };

            // With no shadow and 3-unit margin and padding, the frame sets the white layout off
            // against the grey page background.
            Frame frame = new Frame
            {
                HasShadow = false,
                CornerRadius = 2,
                Margin = new Thickness(3, 3, 3, 3),
                Padding = new Thickness(3, 3, 3, 3),
                Content = layout
            };

            var scrollView = new ScrollView
            {
                Content = frame
            };
            Content = scrollView;
        }
    }
}
