/*
 * Builds a train-ticket order page from a JSON string that describes one train and seat, lets the
 * user pick passengers, and submits the order to the Dalnovia API. The constructor lays out three
 * framed sections (train details, passengers, total) and a submit button inside a scroll view.
 * Tapping the passenger label pushes a picker page. When this page appears again, its Appearing
 * handler reads the selection from BindingContext, redraws the passenger rows, recomputes the
 * total and stores the selection text in GuestInfo. The submit handler shares GuestInfo and
 * RequestJson with that handler through closures, posts two lookups for client and contact
 * details, then posts the assembled order and shows the server's reply.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class TrainOrderBook : ContentPage
    {
        /// <summary>
        /// RequestString must be a JSON object with the keys date, fromtime, fromstation, totime,
        /// tostation, trainno, seatname and price. It is parsed once into RequestJson for display
        /// and pricing. It is also kept verbatim in TrainInfo so the submit handler can embed it
        /// unchanged as the order's train part.
        /// </summary>
        public TrainOrderBook(string RequestString)
        {
            Common.Login.CheckLogin();

            BackgroundColor = Color.FromHex("#F2F2F2");
            BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.trainbg.png");

            Title = "火车票订单";

            // The cast throws InvalidCastException if RequestString parses to a JSON array or
            // scalar instead of an object.
            JObject RequestJson = (JObject)JsonConvert.DeserializeObject(RequestString);

            // TrainInfo and GuestInfo are captured by the lambdas below. GuestInfo starts empty
            // and only the Appearing handler fills it, so submitting before any selection hits the
            // passenger alert.
            string TrainInfo = RequestString;
            string GuestInfo = "";

            StackLayout container = new StackLayout();

            // Price is the per-passenger amount that the Appearing handler adds once per selected
            // guest. For example, a price of 120.5 with three passengers shows ¥361.50.
            decimal Price = Common.Numberic.ConvertToDecimal(Common.Json.GetText(RequestJson["price"]), 0);

            StackLayout tsl = new StackLayout();
            tsl.HorizontalOptions = LayoutOptions.Fill;
            tsl.Padding = new Thickness(5, 5, 5, 5);
            tsl.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                Text = Common.Json.GetText(RequestJson["date"])
            });

            tsl.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                FontSize = 16,
                Text = Common.Json.GetText(RequestJson["fromtime"]) + " " + Common.Json.GetText(RequestJson["fromstation"]) + " - " + Common.Json.GetText(RequestJson["totime"]) + " " + Common.Json.GetText(RequestJson["tostation"])
            });

            // The price here is the raw text from the request, not the formatted decimal, so it
            // shows exactly as the caller sent it.
            tsl.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                FontSize = 16,
                Text = Common.Json.GetText(RequestJson["trainno"]) + "  " + Common.Json.GetText(RequestJson["seatname"]) + "   ¥" + Common.Json.GetText(RequestJson["price"])
            });

            // TrainFrame is reused for each framed section. Each frame is added to the container
            // before the variable is reassigned, so the three frames stay in order: train,
            // passengers, total.
            Frame TrainFrame = new Frame
            {
                Margin = new Thickness(3, 3, 3, 3),
                HasShadow = false,
                Padding = new Thickness(5, 5, 5, 5),
                CornerRadius = 2,
                Content = tsl
            };

            container.Children.Add(TrainFrame);

            var LabelGuestInfo = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "+ 选择乘客",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("#FFC300")
            };

            TapGestureRecognizer selectGuestTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            // Opens the passenger picker. The loading dialog is disposed when the using block
            // ends, after the push has completed.
            selectGuestTap.Tapped += async (object s, EventArgs e) =>
            {
                using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true, null))
                {
                    // The 100 ms delay yields before the picker page is built, so the loading
                    // dialog can be shown first.
                    await Task.Delay(100);
                    // The picker request carries this page's ClassId as Value, with Object "Guest"
                    // and Page "Train". The page and choice values are sent as the strings "1".
                    await this.Navigation.PushAsync(new Pages.DalnoviaGuestPicker("{\"page\":\"1\",\"choice\":\"1\",\"Request\":{\"Value\":\"" + this.ClassId + "\",\"Object\":\"Guest\",\"Page\":\"Train\"}}"));
                }
            };

            LabelGuestInfo.GestureRecognizers.Add(selectGuestTap);

            // Only this layout's children are rebuilt when guests are selected. The heading and
            // the "+" label above it stay fixed.
            StackLayout guestListStackLayout = new StackLayout();

            StackLayout guestInfoStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                   new StackLayout
                    {
                        BackgroundColor = Color.FromHex("#EEEEEE"),
                        Padding = new Thickness(0, 0, 0, 0.5),
                        Children =
                        {
                            new Label{
                                BackgroundColor = Color.FromHex("#FFFFFF"),
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                FontSize = 16,
                                FontAttributes = FontAttributes.Bold,
                                Text = "乘客信息"
                            }
                        }
                    },
                    LabelGuestInfo,
                    guestListStackLayout
                }
            };

            TrainFrame = new Frame
            {
                Margin = new Thickness(3, 3, 3, 3),
                HasShadow = false,
                Padding = new Thickness(3, 3, 3, 3),
                CornerRadius = 2,
                Content = guestInfoStackLayout
            };

            container.Children.Add(TrainFrame);

            // Reset to ¥0.00 on every appearance before the selected guests are summed again.
            Label priceLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#FF6600"),
                FontSize = 18,
                Text = "¥0.00"
            };

            StackLayout bookTrainStackLayout = new StackLayout()
            {
                BackgroundColor = Color.FromHex("#FFFFFF"),
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(5, 5, 5, 5),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 18,
                        TextColor = Color.FromHex("#666666"),
                        Text = "总额："
                    },
                     priceLabel
                }
            };

            TrainFrame = new Frame
            {
                Margin = new Thickness(3, 3, 3, 3),
                HasShadow = false,
                Padding = new Thickness(3, 3, 3, 3),
                CornerRadius = 2,
                Content = bookTrainStackLayout
            };

            container.Children.Add(TrainFrame);

            Button committrainOrderBtn = new Button()
            {
                Margin = new Thickness(3, 3, 3, 3),
                BackgroundColor = Color.FromHex("#FFC300"),
                TextColor = Color.FromHex("#FFFFFF"),
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                Text = "提交订单"
            };

            committrainOrderBtn.Clicked += async (object s, EventArgs e) => {

                // Contains("name") is a substring test on the raw selection text, so any text
                // holding "name" passes. An empty GuestInfo fails, and the handler returns before
                // any request is sent.
                if (GuestInfo.Contains("name") == false)
                {
                    await DisplayAlert("系统提醒", "请选择最少一个乘客信息", "确定");
                    return;
                }

                // The order is stitched together as text. TrainInfo must be a JSON object and
                // GuestInfo must be the text of a JSON array of objects for this parse and the
                // later foreach over OrderNew["guest"] to succeed.
                string OrderJson = "{\"train\":" + TrainInfo + ",\"guest\":" + GuestInfo + "}";
                JObject OrderNew = (JObject)JsonConvert.DeserializeObject(OrderJson);

                var _apiurl = Common.ApiConfig.DalnoviaApiUrl;
                var body = new StringBuilder();
                   // These accumulators are filled once per guest in the loop below and written as
                   // the order totals.
                   decimal _totalFloor = 0, _totalSales = 0, _serviceSales = 0, _serviceFloor = 0;

                // Each request body is the character "=" followed by a JSON object with Channel,
                // Password and Condition. Preference values pass through JsonText so that quotes
                // and backslashes in them cannot break the JSON.
                body.Append("={")
                       .Append("\"Channel\":\"" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ClientCode")) + "\",")
                       .Append("\"Password\":\"" + Common.ApiConfig.DalnoviaPassword + "\",")
                       .Append("\"Condition\":{")
                       .Append("\"ClientCode\":\"" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ClientClientCode")) + "\"")
                       .Append("}")
                       .Append("}");

                // ServicePrice is a fixed 30 per passenger. It is written into the trip and into
                // each guest, while each guest's ServicePriceFloor is written as 2 and added to
                // _serviceFloor.
                decimal ServicePrice = 30;

                // The client lookup's result fields supply settlement, client name, sales and
                // booking staff for the order below.
                string ResultJson = Common.Http.Post(_apiurl + "Client/ClientInfo", body.ToString());
               JObject Client = (JObject)JsonConvert.DeserializeObject(ResultJson);

                // The builder is cleared and reused, so the contact request does not carry the
                // client request's text.
                body.Clear();
                body.Append("={")
                      .Append("\"Channel\":\"" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ClientCode")) + "\",")
                      .Append("\"Password\":\"" + Common.ApiConfig.DalnoviaPassword + "\",")
                      .Append("\"Condition\":{")
                      .Append("\"ClientCode\":\"" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ClientClientCode")) + "\",")
                      .Append("\"ContactName\":\"" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ContactName")) + "\"")
                      .Append("}")
                      .Append("}");
                // The contact lookup adds ContactName to the condition. Its result supplies the
                // contact's name, phone, fax, mobile and mail.
                ResultJson = Common.Http.Post(_apiurl + "Client/ContactInfo", body.ToString());
                JObject Contact = (JObject)JsonConvert.DeserializeObject(ResultJson);

                StringBuilder RequestOrderJson = new StringBuilder();
                // Numeric fields (ClientSettle, ClientSource, Price, the trip's ServicePrice) are
                // inserted as raw text without quotes, so the values the server returns must
                // already be valid JSON numbers. Text fields are escaped through JsonText.
                // ClientSource is read from the key ClientSoure in the client result.
                RequestOrderJson
                    .Append("={")
                    .Append("\"Channel\":\"" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ClientCode")) + "\",")
                    .Append("\"Password\":\"" + Common.ApiConfig.DalnoviaPassword + "\",")
                    .Append("\"OrderInfo\":{")
                    .Append("\"Source\":\"自动录入\", ")
                    .Append("\"SourceItem\":\"差旅系统\", ")
                    .Append("\"Status\":0, ")
                    .Append("\"ClientSettle\":" + Common.Json.GetText(Client["result"]["ClientSettle"]) + ",")
                    .Append("\"ClientCode\":\"" + JsonText(Common.Json.GetText(Client["result"]["ClientCode"])) + "\",")
                    .Append("\"ClientName\":\"" + JsonText(Common.Json.GetText(Client["result"]["ClientShortName"])) + "\",")
                    .Append("\"ClientContact\":\"" + JsonText(Common.Json.GetText(Contact["result"]["ContactName"])) + "\", ")
                    .Append("\"ClientTel\":\"" + JsonText(Common.Json.GetText(Contact["result"]["ContactTel"])) + "\", ")
                    .Append("\"ClientFax\":\"" + JsonText(Common.Json.GetText(Contact["result"]["ContactFax"])) + "\", ")
                    .Append("\"ClientMobile\":\"" + JsonText(Common.Json.GetText(Contact["result"]["ContactMobile"])) + "\", ")
                    .Append("\"ClientMail\":\"" + JsonText(Common.Json.GetText(Contact["result"]["ContactMail"])) + "\", ")
                    .Append("\"ClientSource\":" + Common.Json.GetText(Client["result"]["ClientSoure"]) + ",")
                    .Append("\"ClientSalesDepartment\":\"" + JsonText(Common.Json.GetText(Client["result"]["ClientSalesDepartment"])) + "\",")
                    .Append("\"ClientSalesName\":\"" + JsonText(Common.Json.GetText(Client["result"]["ClientSalesName"])) + "\",")
                    .Append("\"ClientBookDepartment\":\"" + JsonText(Common.Json.GetText(Client["result"]["ClientKeFu"]["Department"])) + "\",")
                    .Append("\"ClientBookName\":\"" + JsonText(Common.Json.GetText(Client["result"]["ClientKeFu"]["Name"])) + "\",")
                    .Append("\"AgentCode\":\"\", ")
                    .Append("\"AgentName\":\"\", ")
                    .Append("\"AgentContact\":\"\", ")
                    .Append("\"AgentSettle\":0, ")
                    .Append("\"Remark\":\"\", ")
                    .Append("\"ClientRemark\":\"\", ")
                    .Append("\"OpenName\":\"" + JsonText(Common.Json.GetText(Client["result"]["ClientKeFu"]["Name"])) + "\",")
                    .Append("\"Trips\":[{")
                    .Append("\"StartName\":\"" + JsonText(Common.Json.GetText(OrderNew["train"]["fromstation"])) + "\", ")
                    .Append("\"EndName\":\"" + JsonText(Common.Json.GetText(OrderNew["train"]["tostation"])) + "\", ")
                    .Append("\"TrainNo\":\"" + JsonText(Common.Json.GetText(OrderNew["train"]["trainno"])) + "\", ")
                    .Append("\"BerthName\":\"" + JsonText(Common.Json.GetText(OrderNew["train"]["seatname"])) + "\", ")
                    .Append("\"Date\":\"" + JsonText(Common.Json.GetText(OrderNew["train"]["date"])) + "\", ")
                    .Append("\"StartTime\":\"" + JsonText(Common.Json.GetText(OrderNew["train"]["fromtime"])) + "\", ")
                    .Append("\"EndTime\":\"" + JsonText(Common.Json.GetText(OrderNew["train"]["totime"])) + "\", ")
                    .Append("\"Price\":" + Common.Json.GetText(OrderNew["train"]["price"]) + ", ")
                    .Append("\"ServicePrice\":" + ServicePrice + ", ")
                    .Append("\"ServicePriceFloor\":2, ")
                    .Append("\"Show\":0")
                    .Append("}],")
                    .Append("\"Guests\":[");

                    // Each selected guest becomes one Guests entry typed "成人" with Sex 1. Its
                    // name, card type and card number are escaped, and its price is the train
                    // price from the request.
                    foreach (JObject guest in OrderNew["guest"])
                    {
                        RequestOrderJson
                            .Append("{")
                            .Append("\"Type\":\"成人\", ")
                            .Append("\"Name\":\"" + JsonText(Common.Json.GetText(guest["name"])) + "\",")
                            .Append("\"Sex\":1, ")
                            .Append("\"CardType\":\"" + JsonText(Common.Json.GetText(guest["cardtype"])) + "\",")
                            .Append("\"CardNo\":\"" + JsonText(Common.Json.GetText(guest["cardno"])) + "\",")
                            .Append("\"Remark\":\"\", ")
                            .Append("\"Price\":" + Common.Json.GetText(RequestJson["price"]) + ",")
                            .Append("\"ServicePrice\":" + ServicePrice.ToString("F2") + ",")
                            .Append("\"ServicePriceFloor\":2")
                            .Append("},");

                        // Floor and sales both add the same ticket price, so they cancel in the
                        // profit and only the service margin remains. With price 100 and two
                        // guests: TotalFloor 200.00, TotalSales 200.00, TotalService 60.00,
                        // TotalServiceFloor 4.00.
                        _totalFloor += Common.Numberic.ConvertToDecimal(Common.Json.GetText(RequestJson["price"]), 0);
                        _totalSales += Common.Numberic.ConvertToDecimal(Common.Json.GetText(RequestJson["price"]), 0);
                        _serviceSales += ServicePrice;
                        _serviceFloor += 2;

                }

                   // Continuing the two-guest example: 200 - 200 + 60 - 4 = 56. Unlike the other
                   // totals, this value is appended with default decimal formatting, not "F2".
                   decimal _totalProfits = _totalSales - _totalFloor + _serviceSales - _serviceFloor;
                RequestOrderJson.Append("],")
                         .Append("\"TotalFloor\":" + _totalFloor.ToString("F2") + ",")//每笔订单的门市价总的和
                         .Append("\"TotalSales\":" + _totalSales.ToString("F2") + ",")//每笔订单的直客价总的和
                         .Append("\"TotalService\":" + _serviceSales.ToString("F2") + ",")//服务费总和
                         .Append("\"TotalServiceFloor\":" + _serviceFloor.ToString("F2") + ",")//服务费底价总和
                         .Append("\"TotalReward\":0,")
                         .Append("\"TotalRebate\":0,")
                         .Append("\"TotalProfits\":" + _totalProfits)
                         .Append("}")
                         .Append("}");


                // The third post sends the complete order. Its reply must have "message" and
                // "code" fields, which are read below.
                ResultJson = Common.Http.Post(_apiurl + "Train/OrderInsert", RequestOrderJson.ToString());

                JObject Result = (JObject)JsonConvert.DeserializeObject(ResultJson);

                // The server message is always shown first. Only the success code "0" opens the
                // order list.
                await DisplayAlert("系统提醒", Result["message"].ToString(), "确定");
                // The code is compared as a string, and only "0" opens the order list at page 1.
                if (Result["code"].ToString() == "0")
                {
                    await this.Navigation.PushAsync(new TrainOrderList("{\"page\":\"1\"}"));
                }


            };

            container.Children.Add(committrainOrderBtn);

            Content = new ScrollView()
            {
                Content = container
            };

            // Runs on every appearance, including the return from the guest picker, so the
            // passenger rows, total and GuestInfo are always rebuilt from the current
            // BindingContext.
            this.Appearing += (object sender, EventArgs args) =>
            {
                decimal _price = 0;

                priceLabel.Text = "¥0.00";
                // Clearing GuestInfo here means a selection made on an earlier appearance is
                // dropped unless BindingContext still carries it.
                GuestInfo = "";

                // "as" yields null when BindingContext is not a Common.Response. In that case the
                // total stays ¥0.00 and GuestInfo stays empty.
                var res = BindingContext as Common.Response;

                if (res != null)
                {
                    JObject rjson = (JObject)JsonConvert.DeserializeObject(res.Value);

                    // When Response.Object is empty, the old guest rows are left on screen, but
                    // GuestInfo stays empty and the total shows ¥0.00.
                    if (string.IsNullOrEmpty(Common.Json.GetText(rjson["Response"]["Object"])) == false)
                    {
                        guestListStackLayout.Children.Clear();
                        // GuestInfo keeps the text of Response.Value, which the submit handler
                        // later parses as the guest array.
                        GuestInfo = Common.Json.GetText(rjson["Response"]["Value"]);

                        // Each guest object must have name, cardtype and cardno. One row is added
                        // per guest, showing the name in bold and "cardtype：cardno" below it.
                        foreach (JObject guest in rjson["Response"]["Value"])
                        {
                            StackLayout tmpguestStackLayout = new StackLayout()
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                BackgroundColor = Color.FromHex("#EEEEEE"),
                                Padding = new Thickness(0, 0.5, 0, 0),
                                Children =
                                {
                                   new StackLayout
                                    {
                                        Orientation = StackOrientation.Vertical,
                                        BackgroundColor = Color.FromHex("#FFFFFF"),
                                        HorizontalOptions = LayoutOptions.Fill,
                                        Children =
                                        {
                                            new Label{
                                                FontSize = 16,
                                                FontAttributes = FontAttributes.Bold,
                                                Text = Common.Json.GetText(guest["name"])
                                            },
                                            new Label
                                            {
                                                FontSize = 14,
                                                Text = Common.Json.GetText(guest["cardtype"]) + "：" + Common.Json.GetText(guest["cardno"])
                                            }
                                        }
                                    }
                                }
                            };

                            // The total grows by the unit price once per guest, so two guests at
                            // 85 give 170.
                            _price += Price;

                            guestListStackLayout.Children.Add(tmpguestStackLayout);

                        }
                    }

                    // "F2" always shows two decimals, for example 170 becomes ¥170.00.
                    priceLabel.Text = "¥" + _price.ToString("F2");

                }

            };

        }

        /// <summary>
        /// Escapes a string for use inside a JSON string literal. JsonConvert.ToString returns the
        /// value quoted and escaped, and the substring drops the outer quotes. For example, a"b
        /// becomes "a\"b", which is returned as a\"b. Null is treated as empty and yields an empty
        /// string.
        /// </summary>
        private static string JsonText(string value)
        {
            string quoted = JsonConvert.ToString(value ?? "");
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>
        /// Performs the same navigation as the tap handler built in the constructor. It shows the
        /// loading dialog, waits 100 ms, then pushes the guest picker with this page's ClassId as
        /// the request value.
        /// </summary>
        private async void OnSelectGuestTapped(object s, EventArgs e)
        {
            using (UserDialogs.Instance.Loading("请稍后，数据加载中...", null, null, true, null))
            {
                await Task.Delay(100);
                await this.Navigation.PushAsync(new Pages.DalnoviaGuestPicker("{\"page\":\"1\",\"choice\":\"1\",\"Request\":{\"Value\":\"" + this.ClassId + "\",\"Object\":\"Guest\",\"Page\":\"Train\"}}"));
            }
        }
    }
}
