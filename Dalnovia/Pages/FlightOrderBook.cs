/*
 * Builds a flight order form from a JSON request that lists trips and per-trip prices, lets the
 * user pick passengers on another page, and submits the order to a remote API. The constructor
 * lays out the page and keeps the raw request text, the fare sums and the selected-passenger text
 * in locals that three handlers capture. The passenger tap pushes a picker page. The Appearing
 * handler reads the picked passengers from BindingContext and recomputes the total. The submit
 * click joins the request with those passengers, looks up client and contact details, builds the
 * order body and posts it, moving on to the order list only when the result code is "0".
 */
using Acr.UserDialogs;
using Dalnovia.Common;
using static Dalnovia.Initialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class FlightOrderBook : ContentPage
    {
        /// <summary>
        /// Turns a value into a quoted, escaped JSON string literal, with null treated as an empty
        /// string, so text from preferences or server replies can be spliced into the hand-built
        /// request bodies without breaking their syntax.
        /// </summary>
        private static string JsonText(string value)
        {
            return JsonConvert.ToString(value ?? "");
        }

        /// <summary>
        /// RequestString must be a JSON object with "trips" and "prices" arrays. Trip i is matched
        /// with prices[i], and prices[i] must have a "seats" array with at least i+1 entries,
        /// because the seat for trip i is also read at index i. Non-numeric fare text makes
        /// Convert.ToDecimal throw here in the constructor.
        /// </summary>
        public FlightOrderBook(string RequestString)
        {
            Common.Login.CheckLogin();
            this.BackgroundColor = Color.FromHex("#F2F2F2");
            this.BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.flightbg.png");
            this.Title = "机票订单";
            // The cast requires a top-level JSON object; a top-level array would throw
            // InvalidCastException.
            JObject RequestJson = (JObject)JsonConvert.DeserializeObject(RequestString);
            // AirInfo keeps the untouched request text. At submit it is spliced in as the value of
            // "orders", so it must stay valid JSON.
            string AirInfo = RequestString;
            // Only the Appearing handler sets GuestInfo, to the text of the picked passengers. The
            // submit handler refuses to continue while it has no "name" in it.
            string GuestInfo = "";
            // These two layouts differ only in case. stackLayout is the page's root column, while
            // StackLayout holds one block per trip and goes inside the order frame.
            StackLayout stackLayout = new StackLayout();
            StackLayout StackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill
            };
            // These four sums start as totals over all trips and are captured by the handlers
            // below. The Appearing handler adds them once per passenger.
            decimal Price = 0;
            decimal airporttax = 0;
            decimal fueltax = 0;
            decimal settleprice = 0;
            int D = 0;
            // D pairs each trip with the price entry at the same position. These sums cover every
            // trip.
            foreach (JToken trip in RequestJson["trips"])
            {
                JObject item = (JObject)trip;
                // Each trip block has three lines: date and flight number, then airports with
                // their times, then the seat text with the fare and the combined airport and fuel
                // tax in two decimals. For example, taxes of 50 and 10 show as "60.00".
                StackLayout sl = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(5, 5, 5, 5),
                    Children ={ new Label {
                      HorizontalOptions= LayoutOptions.Fill,
                        FontSize = 20,
                        FontAttributes = FontAttributes.Bold,
                        Text = Json.GetText(item["date"]) + "  " + Json.GetText(item["flightno"])

                  },
                    new Label {
                      HorizontalOptions= LayoutOptions.Fill,
                        FontSize = 16,
                        Text = Json.GetText(item["departureairportname"]) + " "+ Json.GetText(item["departuretime"]) +" - "+   Json.GetText(item["arrivalairportname"])  +" "+ Json.GetText(item["arrivaltime"])

                  },
                    new Label {
                      HorizontalOptions= LayoutOptions.Fill,
                        FontSize = 16,
                        TextColor = Color.FromHex("#999999"),
                        Text = Json.GetText(RequestJson["prices"][D]["seats"][D]["seatmsg"]) +  "  票价：¥" + Convert.ToDecimal(Json.GetText(RequestJson["prices"][D]["price"])) +
                "   机建+燃油：¥" + (Convert.ToDecimal(Json.GetText(RequestJson["prices"][D]["airporttax"])) + Convert.ToDecimal(Json.GetText(RequestJson["prices"][D]["fueltax"]))).ToString("F2")
                  }
                }
                };
                // The fare fields are read again here rather than taken from the label text. For
                // example, two trips priced 500 and 600 leave Price at 1100.
                Price += Convert.ToDecimal(Json.GetText(RequestJson["prices"][D]["price"]));
                airporttax += Convert.ToDecimal(Json.GetText(RequestJson["prices"][D]["airporttax"]));
                fueltax += Convert.ToDecimal(Json.GetText(RequestJson["prices"][D]["fueltax"]));
                settleprice += Convert.ToDecimal(Json.GetText(RequestJson["prices"][D]["settleprice"]));
                StackLayout.Children.Add(sl);
                // D advances once per loop pass, so inside the loop it equals the index of the
                // current trip.
                D++;
            }

            Frame frameOrder = new Frame
            {
                Margin = new Thickness(3, 3, 3, 3),
                Padding = new Thickness(5, 5, 5, 5),
                HasShadow = false,
                CornerRadius = 2,
                Content = StackLayout
            };



            // The root column holds, in order, the trip frame, the passenger frame, the total
            // frame and the submit button.
            stackLayout.Children.Add(frameOrder);

            Label GuestComposeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "+ 选择乘客",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("#FF4040"),
            };


            TapGestureRecognizer selectGuestTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The loading dialog stays open through the 100 ms delay and the push, and it is
            // disposed when the using block ends after PushAsync completes.
            selectGuestTap.Tapped += (async (s, e) =>
            {
                using (Acr.UserDialogs.UserDialogs.Instance.Loading("请稍后，数据加载中..."))
                {

                    await Task.Delay(100);
                    // The picker gets JSON request text carrying this page's ClassId as Value,
                    // with Object "Guest" and Page "Flight". The ClassId is concatenated without
                    // escaping.
                    await Navigation.PushAsync(new DalnoviaGuestPicker("{\"page\":\"1\",\"choice\":\"1\",\"Request\":{\"Value\":\"" + this.ClassId + "\",\"Object\":\"Guest\",\"Page\":\"Flight\"}}"));


                }

            });

            GuestComposeLabel.GestureRecognizers.Add(selectGuestTap);

            // The Appearing handler clears and fills this list, adding one row per picked
            // passenger.
            StackLayout guestListStackLayout = new StackLayout();
            //乘机人列表
            StackLayout GuestComposeLabelStackLayout = new StackLayout
            {
                Children ={
                     new StackLayout {
                     BackgroundColor = Color.FromHex("#EEEEEE"),
                          Padding = new Thickness(0, 0, 0, 0.5),
                          Children =
                          {
                              new Label { HorizontalOptions = LayoutOptions.FillAndExpand,
                                BackgroundColor = Color.FromHex("#FFFFFF"),
                                FontSize = 16,FontAttributes=FontAttributes.Bold
                                  , Text = "乘客信息" }
                          }
                      }
                 ,GuestComposeLabel
                 ,guestListStackLayout
                 }
            };




            //乘机人列表
            Frame GuestInfoFrame = new Frame
            {
                Margin = new Thickness(3, 3, 3, 3),
                HasShadow = false,
                CornerRadius = 2,
                Padding = new Thickness(3, 3, 3, 3),
                Content = GuestComposeLabelStackLayout,
            };


            stackLayout.Children.Add(GuestInfoFrame);


            // The label starts at zero and only the Appearing handler rewrites it.
            Label priceLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#FF6600"),
                FontSize = 16,
                Text = "¥0.00"
            };

            StackLayout PriceStackLayout = new StackLayout
            {
                BackgroundColor = Color.FromHex("#FFFFFF"),
                HorizontalOptions = LayoutOptions.Fill,
                Padding = new Thickness(5, 5, 5, 5),
                Orientation = StackOrientation.Horizontal,
                Children = {


                    new Label {
                        FontAttributes= FontAttributes.Bold,
                        FontSize = 18,
                        TextColor = Color.FromHex("#666666"),
                        Text = "总额："
                    },
                    priceLabel



                }
            };

            Frame PriceFrame = new Frame
            {
                Margin = new Thickness(3, 3, 3, 3),
                Padding = new Thickness(3, 3, 3, 3),
                HasShadow = false,
                CornerRadius = 2,
                Content = PriceStackLayout
            };


            stackLayout.Children.Add(PriceFrame);

            Button SubmitButton = new Button
            {
                Margin = new Thickness(3, 3, 3, 3),
                BackgroundColor = Color.FromHex("#FF4040"),
                TextColor = Color.FromHex("#FFFFFF"),
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                Text = "提交订单"
            };

            stackLayout.Children.Add(SubmitButton);

            // Placing the root column in a ScrollView lets long trip and passenger lists scroll.
            Content = new ScrollView { Content = stackLayout };

            SubmitButton.Clicked += (async (s, e) =>
            {
                // This is a substring test on raw text, not a parse. Any text containing "name"
                // passes, and a cleared selection fails.
                if (GuestInfo.Contains("name") == false)
                {
                    await DisplayAlert("系统提醒", "请选择最少一个乘客信息", "确定");
                    return;
                }
                // The result has the form {"orders":<request>,"guest":<passengers>}, so GuestInfo
                // must be a JSON value for the parse on the next line to succeed.
                string OrderJson = "{\"orders\":" + AirInfo + ",\"guest\":" + GuestInfo + "}";
                JObject OrderNew = (JObject)JsonConvert.DeserializeObject(OrderJson);

                string ApiUrl = ApiConfig.DalnoviaApiUrl;
                decimal TotalTax = 0;
                decimal TicketTotalPrice = 0;
                decimal BuildTotalSales = 0;
                decimal FuelTotalSales = 0;
                decimal TotalSales = 0;
                decimal TotalFloor = 0;
                decimal TicketTotalFloor = 0;
                StringBuilder ParJson = new StringBuilder();
                // Each request body here starts with "=" followed by a JSON object. Channel and
                // Password come from the stored client code and ApiConfig, and the same prefix and
                // credentials are used for all three posts.
                ParJson.Append("={")
                .Append("\"Channel\":" + JsonText(UserPreferences.Get("ClientCode")) + ",")
                .Append("\"Password\":" + JsonText(ApiConfig.DalnoviaPassword) + ",")
                .Append("\"Condition\":{")
                .Append("\"ClientCode\":" + JsonText(UserPreferences.Get("ClientClientCode")))
                .Append("}")
                .Append("}");
                // The "result" object of this reply supplies the settlement, codes, names, source,
                // sales and customer-service fields of the order.
                string ResultJson = Http.Post(ApiUrl + "Client/ClientInfo", ParJson.ToString());
                JObject Client = (JObject)JsonConvert.DeserializeObject(ResultJson);

                ParJson.Clear();
                ParJson.Append("={")
                .Append("\"Channel\":" + JsonText(UserPreferences.Get("ClientCode")) + ",")
                .Append("\"Password\":" + JsonText(ApiConfig.DalnoviaPassword) + ",")
                .Append("\"Condition\":{")
                .Append("\"ClientCode\":" + JsonText(UserPreferences.Get("ClientClientCode")) + ",")
                .Append("\"ContactName\":" + JsonText(UserPreferences.Get("ContactName")))
                .Append("}")
                .Append("}");
                // This lookup adds the stored ContactName to the condition. Its "result" supplies
                // the contact name, phone, fax, mobile and mail.
                ResultJson = Http.Post(ApiUrl + "Client/ContactInfo", ParJson.ToString());
                JObject Contact = (JObject)JsonConvert.DeserializeObject(ResultJson);




                // These fields are shared with the Appearing handler. The trip loop below uses them
                // for one trip at a time, and after it they get back the sums over every trip, which
                // the handler reads the next time the page appears.
                Price = 0;
                airporttax = 0;
                fueltax = 0;
                settleprice = 0;
                StringBuilder RequestOrderJson = new StringBuilder();
                // Most values go through JsonText. Type, ClientSettle and ClientSource are
                // inserted as raw text, so each must already read as a JSON value on its own, such
                // as a number.
                RequestOrderJson.Append("={")
                .Append("\"Channel\":" + JsonText(UserPreferences.Get("ClientCode")) + ",")
                .Append("\"Password\":" + JsonText(ApiConfig.DalnoviaPassword) + ",")
                .Append("\"OrderInfo\":{")
                .Append("\"Source\":\"自动录入\",")
                .Append("\"SourceItem\":\"差旅系统\",")
                .Append("\"Type\":" + OrderNew["orders"]["type"] + ",")
                .Append("\"Status\":" + 0 + ",")
                .Append("\"TicketType\":\"\",")
                .Append("\"ClientSettle\":" + Json.GetText(Client["result"]["ClientSettle"]) + ",")
                .Append("\"ClientCode\":" + JsonText(Json.GetText(Client["result"]["ClientCode"])) + ",")
                .Append("\"ClientName\":" + JsonText(Json.GetText(Client["result"]["ClientShortName"])) + ",")
                .Append("\"ClientContact\":" + JsonText(Json.GetText(Contact["result"]["ContactName"])) + ", ")
                .Append("\"ClientTel\":" + JsonText(Json.GetText(Contact["result"]["ContactTel"])) + ", ")
                .Append("\"ClientFax\":" + JsonText(Json.GetText(Contact["result"]["ContactFax"])) + ", ")
                .Append("\"ClientMobile\":" + JsonText(Json.GetText(Contact["result"]["ContactMobile"])) + ", ")
                .Append("\"ClientMail\":" + JsonText(Json.GetText(Contact["result"]["ContactMail"])) + ", ")
                .Append("\"ClientSource\":" + Json.GetText(Client["result"]["ClientSoure"]) + ",")
                .Append("\"ClientSalesDepartment\":" + JsonText(Json.GetText(Client["result"]["ClientSalesDepartment"])) + ",")
                .Append("\"ClientSalesName\":" + JsonText(Json.GetText(Client["result"]["ClientSalesName"])) + ",")
                .Append("\"ClientBookDepartment\":" + JsonText(Json.GetText(Client["result"]["ClientKeFu"]["Department"])) + ",")
                .Append("\"ClientBookName\":" + JsonText(Json.GetText(Client["result"]["ClientKeFu"]["Name"])) + ",")
                .Append("\"AgentCode\":\"" + "" + "\",")
                .Append("\"AgentName\":\"" + "" + "\",")
                .Append("\"AgentContact\":\"" + "" + "\",")
                .Append("\"AgentSettle\":" + 0 + ",")

                .Append("\"Sure\":" + 0 + ",")
                .Append("\"Remark\":\"" + "" + "\",")
                .Append("\"ReturnRemark\":\"" + "" + "\",")
                .Append("\"ChangeRemark\":\"" + "" + "\",")
                .Append("\"SignRemark\":\"" + "" + "\",")
                .Append("\"OpenName\":" + JsonText(Json.GetText(Client["result"]["ClientKeFu"]["Name"])) + ",")
                .Append("\"Trips\":[");

                // D is reused from the constructor and reset, so trip i again reads prices[i] and
                // seats[i], this time from the copy inside OrderNew.
                D = 0;
                foreach (JToken Trip in OrderNew["orders"]["trips"])
                {
                    JObject item = (JObject)Trip;
                    // Rebates are sent as zero. Price, Build and Fuel are copied as raw text from
                    // the matching price entry.
                    RequestOrderJson.Append("{")
                    .Append("\"StartCode\":" + JsonText(Json.GetText(item["departureairportcode"])) + ",")
                    .Append("\"StartName\":" + JsonText(Json.GetText(item["departureairportname"])) + ",")
                    .Append("\"EndCode\":" + JsonText(Json.GetText(item["arrivalairportcode"])) + ",")
                    .Append("\"EndName\":" + JsonText(Json.GetText(item["arrivalairportname"])) + ",")
                    .Append("\"AirNo\":" + JsonText(Json.GetText(item["flightno"])) + ",")
                    .Append("\"BerthCode\":" + JsonText(Json.GetText(OrderNew["orders"]["prices"][D]["seats"][D]["seatcode"])) + ",")
                    .Append("\"BerthName\":" + JsonText(Json.GetText(OrderNew["orders"]["prices"][D]["seats"][D]["seatmsg"])) + ",")
                    .Append("\"Date\":" + JsonText(Json.GetText(item["date"])) + ",")
                    .Append("\"StartTime\":" + JsonText(Json.GetText(item["departuretime"])) + ",")
                    .Append("\"EndTime\":" + JsonText(Json.GetText(item["arrivaltime"])) + ",")
                    .Append("\"Price\":" + Json.GetText(OrderNew["orders"]["prices"][D]["price"]) + ",")
                    .Append("\"RebateFloor\":0.00" + ",")
                    .Append("\"RebateSales\":0.00" + ",")
                    .Append("\"Build\":" + Json.GetText(OrderNew["orders"]["prices"][D]["airporttax"]) + ",")
                    .Append("\"Fuel\":" + Json.GetText(OrderNew["orders"]["prices"][D]["fueltax"]) + ",")
                    .Append("\"Show\":0")
                    .Append("},");

                    // Each trip's fare parts overwrite the shared fields and then feed the running
                    // totals. TicketTotalFloor sums settleprice.
                    Price = Convert.ToDecimal(Json.GetText(OrderNew["orders"]["prices"][D]["price"]));
                    airporttax = Convert.ToDecimal(Json.GetText(OrderNew["orders"]["prices"][D]["airporttax"]));
                    fueltax = Convert.ToDecimal(Json.GetText(OrderNew["orders"]["prices"][D]["fueltax"]));
                    settleprice = Convert.ToDecimal(Json.GetText(OrderNew["orders"]["prices"][D]["settleprice"]));
                    TicketTotalPrice += Price;
                    BuildTotalSales += airporttax;
                    FuelTotalSales += fueltax;
                    TicketTotalFloor += settleprice;


                    D++;
                }
                Price = TicketTotalPrice;
                airporttax = BuildTotalSales;
                fueltax = FuelTotalSales;
                settleprice = TicketTotalFloor;


                RequestOrderJson.Append("],")
                .Append("\"Guests\":[");

                // Every passenger is sent as "成人" with sex 1 and no insurance. Each is charged the
                // fare and tax of the whole itinerary, not of one trip.
                foreach (JToken Guest in OrderNew["guest"])
                {
                    JObject item = (JObject)Guest;
                    RequestOrderJson.Append("{")
                    .Append("\"Type\":\"成人\",")
                    .Append("\"Name\":" + JsonText(Json.GetText(item["name"])) + ",")
                    .Append("\"Sex\":1,")
                    .Append("\"CardType\":" + JsonText(Json.GetText(item["cardtype"])) + ",")
                    .Append("\"CardNo\":" + JsonText(Json.GetText(item["cardno"])) + ",")
                    .Append("\"Insurance\":0,")
                    .Append("\"TicketNo\":\"" + "" + "\",")
                    .Append("\"Price\":" + TicketTotalPrice.ToString() + ",")
                    .Append("\"Tax\":" + (BuildTotalSales + FuelTotalSales).ToString())
                    .Append("},");



                    // For example, take two trips with fares 500 and 600, settle prices 480 and
                    // 570, and airport tax 50 and fuel 10 on each. One passenger adds sales of
                    // 1220 and floor of 1170. Two passengers give TotalSales 2440, TotalFloor 2340
                    // and TotalTax 240, which makes TotalProfits 100 below.
                    TotalSales += TicketTotalPrice + BuildTotalSales + FuelTotalSales;
                    TotalFloor += TicketTotalFloor + BuildTotalSales + FuelTotalSales;
                    TotalTax += BuildTotalSales + FuelTotalSales;
                }



                // Apart from the computed totals, every amount, including the whole insurance
                // block, is sent as zero or an empty string.
                RequestOrderJson.Append("],")
.Append("\"ClientRemark\":\"" + "" + "\",")
                .Append("\"TicketTotalSales\":" + TicketTotalPrice.ToString() + ",")
                .Append("\"BuildTotalSales\":" + BuildTotalSales + ",")
                .Append("\"FuelTotalSales\":" + FuelTotalSales + ",")
                .Append("\"TotalFloor\":" + TotalFloor + ",")
                .Append("\"TotalSales\":" + TotalSales + ",")
                .Append("\"TotalReward\":" + 0 + ",")
                .Append("\"TotalRebate\":" + 0 + ",")
                .Append("\"TotalProfits\":" + (TotalSales - TotalFloor) + ",")
                .Append("\"TotalDiscount\":" + 0 + ",")
                .Append("\"TotalService\":" + 0 + ",")
                .Append("\"TotalTax\":" + TotalTax + ",")
                .Append("\"Insurance\":{")
                .Append("\"OrderType\":\"" + "" + "\",")
                .Append("\"AgentCode\":\"" + "" + "\",")
                .Append("\"AgentName\":\"" + "" + "\",")
                .Append("\"AgentContact\":\"" + "" + "\",")
                .Append("\"Type\":\"" + "" + "\",")
                .Append("\"Date\":\"" + "" + "\",")
                .Append("\"Guest\":\"" + "" + "\",")
                .Append("\"CardNo\":\"" + "" + "\",")
                .Append("\"StartDate\":\"" + "" + "\",")
                .Append("\"EndDate\":\"" + "" + "\",")
                .Append("\"Number\":" + 0 + ",")
                .Append("\"Floor\":" + 0 + ",")
                .Append("\"Sales\":" + 0 + ",")
                .Append("\"Profit\":" + 0 + ",")
                .Append("\"Remark\":\"" + "0" + "\",")
                .Append("\"Status\":" + 0)
                .Append("}")
                .Append("}")
                .Append("}");





                // The order post uses the same "=" prefixed form as the lookups. The reply must be
                // a JSON object holding "message" and "code".
                ResultJson = Http.Post(ApiUrl + "Flight/OrderInsert", RequestOrderJson.ToString());

                JObject Result = (JObject)JsonConvert.DeserializeObject(ResultJson);

                // The server's message is shown whether the order succeeded or not.
                await DisplayAlert("系统提醒", Result["message"].ToString(), "确定");

                // Navigation leaves this page only on the success code "0". In any other case
                // the user stays here after the alert.
                if (Result["code"].ToString() == "0")
                {
                    // The list is pushed first and this page removed after, so the list takes this
                    // page's place and going back skips the submitted form.
                    await Navigation.PushAsync(new FlightOrderList("{\"page\":\"1\"}"));
                    Navigation.RemovePage(this);
                }



            });


            //计算总额

            this.Appearing += ((object sender, EventArgs args) =>
            {
                // Each appearance rebuilds the total and the selection from BindingContext,
                // dropping the previous total and selection text first.
                decimal TotalPrice = 0;
                priceLabel.Text = "¥0.00";
                // Because GuestInfo is cleared here, a submit after an appearance that finds no
                // Response in BindingContext is refused.
                GuestInfo = "";

                // A Response here must carry in Value JSON text with a "Response" object holding
                // "Object" and "Value".
                if (BindingContext is Response resp)
                {
                    JObject objResponse = (JObject)JsonConvert.DeserializeObject(resp.Value);
                    if (string.IsNullOrEmpty(Json.GetText(objResponse["Response"]["Object"])) == false)
                    {
                        //清理内容
                        guestListStackLayout.Children.Clear();
                        // GuestInfo keeps Value as text for the submit handler, which splices it
                        // in as the "guest" array.
                        GuestInfo = Json.GetText(objResponse["Response"]["Value"]);
                        //循环乘客信息
                        foreach (JToken Guest in objResponse["Response"]["Value"])
                        {
                            JObject guest = (JObject)Guest;

                            StackLayout GuestInfoStack = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                BackgroundColor = Color.FromHex("#EEEEEE"),
                                Padding = new Thickness(0, 0.5, 0, 0),
                                Children ={

                              new StackLayout { HorizontalOptions = LayoutOptions.Fill, BackgroundColor = Color.FromHex("#FFFFFF"),Children=
                              {

                              new Label { FontSize = 16,FontAttributes=FontAttributes.Bold, Text = Json.GetText(guest["name"]) },
                              new Label { FontSize = 14, Text = Json.GetText(guest["cardtype"]) +"："+ Json.GetText(guest["cardno"]) }

                              }}

                             }
                            };
                            // Every passenger adds the same full-itinerary amount. With a fare
                            // total of 1100, fuel 20 and airport tax 100, three passengers show
                            // ¥3660.00.
                            TotalPrice += (Price + fueltax + airporttax);
                            guestListStackLayout.Children.Add(GuestInfoStack);
                        }
                    }

                    // The label is set only when BindingContext is a Response; otherwise it keeps
                    // the ¥0.00 set above.
                    priceLabel.Text = "¥" + TotalPrice.ToString("F2");
                }
            });





        }



    }

}
