/*
 * Builds a page that lists a client's contacts from the contact-list service. Each contact gets
 * one card for its ID card number and one for its passport number, and the page either lets the
 * user tick travellers or open a contact for editing. The constructor does everything in order:
 * login check, header, request, cards, then an optional confirm button. The checkbox handlers
 * share two captured local strings that collect the ticked travellers as JSON fragments. The
 * confirm button wraps them, passes them as the BindingContext of a booking page found on the
 * navigation stack, and pops this page.
 */
using Xamarin.Forms;
using Dalnovia.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Acr.UserDialogs;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using static Dalnovia.Initialization;

namespace Dalnovia.Pages
{
    /// <summary>
    /// Has no fields; all state lives in constructor locals captured by the event lambdas, so each
    /// page instance keeps its own selection.
    /// </summary>
    public class DalnoviaGuestPicker : ContentPage
    {
        /// <summary>
        /// RequestString must be a JSON object carrying page and choice, plus Request.Page and
        /// Request.Object when choice is "1". With "1" the page shows checkboxes and the confirm
        /// button, with "0" the cards can be tapped to edit, and with any other value the list is
        /// read-only.
        /// </summary>
        public DalnoviaGuestPicker(string RequestString)
        {
            // Runs before any request.
            Common.Login.CheckLogin();

            // Each checkbox handler overwrites this with its own card's fragment right before
            // using it, so sharing one variable between cards does not mix them up.
            string GuestVal = null;
            // Holds comma-terminated object fragments in the order the boxes were ticked, e.g. two
            // ticks give {...},{...}, and the confirm step trims the final comma.
            string GuestList = "";

            this.Title = "员工选择";
            this.BackgroundColor = Color.FromHex("#F2F2F2");

            //基本结构
            StackLayout StackMain = new StackLayout
            {
                Children = {
                }
            };

            #region 标题栏
            StackLayout StackHead = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 0, 0, 2),
                BackgroundColor = Color.FromHex("#FFFFFF"),
                HeightRequest = 30,
                Padding = new Thickness(4, 12, 3, 0),
                Children = {
                    new Label
                    {
                         HorizontalOptions = LayoutOptions.Fill,
                         VerticalTextAlignment= TextAlignment.Center,
                         FontSize = 16,
                         TextColor = Color.FromHex("#009933"),
                         Text = "+ 添加旅客信息",
                    },
                }
            };
            // Tapping the header opens the edit page with an empty contact code, while the cards
            // pass their own ContactCode.
            TapGestureRecognizer GuestedEventRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
            };
            GuestedEventRecognizer.Tapped += new EventHandler(async (s, e) => {
                //开新窗口
                await this.Navigation.PushAsync(new DalnoviaGuestEditPicker(""));
            });
            // The recognizer is attached to the whole header StackLayout, so a tap anywhere in the
            // bar responds, not only on the label.
            StackHead.GestureRecognizers.Add(GuestedEventRecognizer);
            //标题加到结构
            StackMain.Children.Add(StackHead);
            #endregion

            #region 请求数据
            string ApiUrl = ApiConfig.DalnoviaApiUrl;
            // The cast throws if RequestString is JSON but not an object, so callers must pass an
            // object.
            JObject RequestJson = (JObject)JsonConvert.DeserializeObject(RequestString);
            StringBuilder ComB = new StringBuilder();
            // The body is assembled by hand, and values from preferences and config are inserted
            // without escaping. The leading = is part of the body the service receives.
            ComB.Append("={");
            ComB.Append("\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\",");
            ComB.Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",");
            ComB.Append("\"Condition\":{");
            // This value is fixed for every request; only Page comes from the caller.
            ComB.Append("\"PageNumber\":50,");
            // Inserted without quotes, so page must be numeric text; for example, "1" gives
            // "Page":1.
            ComB.Append("\"Page\":" + Json.GetText(RequestJson["page"]) + ",");
            ComB.Append("\"ClientCode\":\"" + UserPreferences.Get("ClientClientCode") + "\",");
            // The three contact fields are always sent as empty strings.
            ComB.Append("\"ContactName\":\"\",");
            ComB.Append("\"ContactTel\":\"\",");
            ComB.Append("\"ContactMail\":\"\"");
            ComB.Append("}");
            ComB.Append("}");

            // The request runs synchronously in the constructor, so the page cannot be built until
            // the service replies. A reply without result.Contacts lists no one.
            string GetResultString = Http.Post(ApiUrl + "Client/ContactList", ComB.ToString());
            // The reply must also be a JSON object, or this cast throws before any card is built.
            JObject GetResultJson = (JObject)JsonConvert.DeserializeObject(GetResultString);

            Grid Con = new Grid();
            Grid Cor = new Grid();
            CheckBox CBC = new CheckBox();
            CheckBox CBR = new CheckBox();
            Label LA = new Label();
            Label LB = new Label();
            StackLayout StackDC = new StackLayout();
            StackLayout StackDR = new StackLayout();

            //循环出查询到的数据
            foreach (JToken Contact in GetResultJson.SelectToken("result.Contacts") ?? new JArray())
            {
                // A contact can produce two cards: this one if it has an ID card number and the
                // one below if it has a passport number. A contact with neither produces no card.
                if (!string.IsNullOrEmpty(Json.GetText(Contact["ContactIDCardNo"])))
                {
                    Con = new Grid
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        Margin = new Thickness(3, 0, 3, 0),
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        },
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                    };
                    // Visible only when choice is "1"; under any other choice the box cannot be
                    // ticked, so GuestList stays empty.
                    CBC = new CheckBox
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        Color = Color.FromHex("#009933"),
                        IsChecked = false,
                        IsVisible = Json.GetText(RequestJson["choice"]) == "1" ? true : false,
                    };
                    // Each handler reads its own Contact, because a C# foreach gives every pass a
                    // fresh iteration variable.
                    CBC.CheckedChanged += new EventHandler<CheckedChangedEventArgs>((sender, e) => {
                        // JsonConvert.ToString quotes and escapes each value. For example, name Li
                        // and number 110 give {"name":"Li","cardtype":"身份证","cardno":"110"},
                        // followed by a comma.
                        GuestVal = "{\"name\":" + JsonConvert.ToString(Json.GetText(Contact["ContactName"]))
                          + ",\"cardtype\":\"身份证\",\"cardno\":" + JsonConvert.ToString(Json.GetText(Contact["ContactIDCardNo"])) + "},";
                        if (e.Value)
                        {
                            GuestList = GuestList + GuestVal;
                        }
                        else
                        {
                            // Unticking rebuilds the same fragment text and removes it from the
                            // list, so removal depends on that text matching what was appended.
                            GuestList = GuestList.Replace(GuestVal, "");
                        }
                    });
                    LA = new Label
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Start,
                        FontSize = 16,
                        FontAttributes = FontAttributes.Bold,
                        Text = Json.GetText(Contact["ContactName"]),
                    };
                    StackDC = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                        CBC,
                        LA,
                    }
                    };
                    // Places the checkbox-and-name row in column 0, row 0 of the single-column
                    // grid.
                    Con.Children.Add(StackDC, 0, 0);
                    StackLayout Stack = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Padding = new Thickness(5, 5, 5, 5),
                        Margin = new Thickness(0, 0, 0, 0),
                        Children = {
                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.FromHex("#FFFFFF"),
                            Children = {
                                Con,
                                new Label
                                {
                                    HorizontalOptions = LayoutOptions.Fill,
                                    FontSize = 14,
                                    TextColor = Color.FromHex("#888888"),
                                    Text = "身份证：" + Json.GetText(Contact["ContactIDCardNo"]),
                                },
                            }
                        },
                    }
                    };
                    // Edit taps are only added in list mode, so in selection mode tapping a card
                    // never navigates away.
                    if (Json.GetText(RequestJson["choice"]) == "0")
                    {
                        TapGestureRecognizer parentEventRecognizer = new TapGestureRecognizer
                        {
                            NumberOfTapsRequired = 1,
                        };
                        parentEventRecognizer.Tapped += async (s, e) => {
                            //开新窗口
                            await this.Navigation.PushAsync(new DalnoviaGuestEditPicker(Json.GetText(Contact["ContactCode"])));
                        };
                        Stack.GestureRecognizers.Add(parentEventRecognizer);
                    }
                    Frame FrameBox = new Frame
                    {
                        Margin = new Thickness(3, 3, 3, 0),
                        Padding = new Thickness(2, 0, 0, 0),
                        BackgroundColor = Color.FromHex("#009933"),
                        HasShadow = false,
                        CornerRadius = 3,
                        Content = Stack,
                    };
                    //清单加到结构
                    StackMain.Children.Add(FrameBox);
                }
                //护照内容
                if (!string.IsNullOrEmpty(Json.GetText(Contact["ContactPassportNo"])))
                {
                    // The passport card mirrors the ID card above, but with its own grid, checkbox
                    // and label.
                    Cor = new Grid();
                    CBR = new CheckBox
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        Color = Color.FromHex("#009933"),
                        IsChecked = false,
                        IsVisible = Json.GetText(RequestJson["choice"]) == "1" ? true : false,
                    };
                    CBR.CheckedChanged += new EventHandler<CheckedChangedEventArgs>((sender, e) => {
                        // The name falls back from ContactPassportPinyin to ContactPinyin to
                        // ContactName. For example, an empty passport pinyin with pinyin LI MING
                        // sends "LI MING". The label below uses the same chain, so the text shown
                        // matches the text sent.
                        GuestVal = "{\"name\":" + JsonConvert.ToString(!string.IsNullOrEmpty(Json.GetText(Contact["ContactPassportPinyin"])) ? Json.GetText(Contact["ContactPassportPinyin"]) : (!string.IsNullOrEmpty(Json.GetText(Contact["ContactPinyin"])) ? Json.GetText(Contact["ContactPinyin"]) : Json.GetText(Contact["ContactName"])))
                          + ",\"cardtype\":\"护照\",\"cardno\":" + JsonConvert.ToString(Json.GetText(Contact["ContactPassportNo"])) + "},";
                        if (e.Value)
                        {
                            GuestList = GuestList + GuestVal;
                        }
                        else
                        {
                            // Unticking removes the passport fragment the same way as the ID card
                            // handler does.
                            GuestList = GuestList.Replace(GuestVal, "");
                        }
                    });
                    // Unlike the ID card label, this one is not bold.
                    LB = new Label
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Start,
                        FontSize = 16,
                        Text = !string.IsNullOrEmpty(Json.GetText(Contact["ContactPassportPinyin"])) ? Json.GetText(Contact["ContactPassportPinyin"]) : (!string.IsNullOrEmpty(Json.GetText(Contact["ContactPinyin"])) ? Json.GetText(Contact["ContactPinyin"]) : Json.GetText(Contact["ContactName"])),
                    };
                    StackDR = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                        CBR,
                        LB,
                    }
                    };
                    Cor.Children.Add(StackDR, 0, 0);
                    StackLayout PassportStack = new StackLayout
                    {
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Padding = new Thickness(5, 5, 5, 5),
                        Margin = new Thickness(0, 0, 0, 0),
                        Children = {
                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.FromHex("#FFFFFF"),
                            Children = {
                                Cor,
                                new Label
                                {
                                    HorizontalOptions = LayoutOptions.Fill,
                                    FontSize = 12,
                                    TextColor = Color.FromHex("#888888"),
                                    Text = "护照：" + Json.GetText(Contact["ContactPassportNo"]),
                                },
                            }
                        },
                    }
                    };
                    // Same rule as the ID card: only list mode makes the passport card open the
                    // edit page.
                    if (Json.GetText(RequestJson["choice"]) == "0")
                    {
                        TapGestureRecognizer parentEventRecognizer = new TapGestureRecognizer
                        {
                            NumberOfTapsRequired = 1,
                        };
                        parentEventRecognizer.Tapped += async (s, e) => {
                            //开新窗口
                            await this.Navigation.PushAsync(new DalnoviaGuestEditPicker(Json.GetText(Contact["ContactCode"])));
                        };
                        // Both cards of one contact open the edit page with the same ContactCode.
                        PassportStack.GestureRecognizers.Add(parentEventRecognizer);
                    }
                    Frame FrameList = new Frame
                    {
                        Margin = new Thickness(3, 3, 3, 0),
                        Padding = new Thickness(2, 0, 0, 0),
                        BackgroundColor = Color.FromHex("#009933"),
                        HasShadow = false,
                        CornerRadius = 3,
                        Content = PassportStack,
                    };
                    //清单加到结构
                    StackMain.Children.Add(FrameList);
                }
            }

            //按钮确认选择
            if (Json.GetText(RequestJson["choice"]) == "1")
            {
                // The confirm button exists only in selection mode.
                Button SubBut = new Button
                {
                    Margin = new Thickness(5, 5, 5, 5),
                    BackgroundColor = Color.FromHex("#009933"),
                    TextColor = Color.FromHex("#FFFFFF"),
                    Text = "确认选择",
                };
                // The whole hand-off happens at click time, so ticks made after the page was built
                // are included.
                SubBut.Clicked += new EventHandler(async (s, e) => {
                    //上级页面
                    Page Page = new Page();
                    // Request.Page picks the booking page type, matched without regard to case
                    // through ToUpper. Request must be present in RequestJson, or indexing it
                    // throws.
                    switch (Json.GetText(RequestJson["Request"]["Page"]).ToUpper())
                    {
                        case "FLIGHT":
                            // FirstOrDefault returns null when no page of that type is on the
                            // stack, which skips the hand-off below.
                            Page = this.Navigation.NavigationStack.FirstOrDefault(p => p is FlightOrderBook);
                            break;
                        case "HOTEL":
                            Page = this.Navigation.NavigationStack.FirstOrDefault(p => p is HotelOrderBook);
                            break;
                        case "TRAIN":
                            Page = this.Navigation.NavigationStack.FirstOrDefault(p => p is TrainOrderBook);
                            break;
                    }
                    // For a Request.Page value matching no case, Page is still the new Page
                    // created above, so it receives the result but is not on the stack.
                    if (Page != null)
                    {
                        // With one ID card ticked and Object A, Value is
                        // {"Response":{"Value":[{"name":"Li","cardtype":"身份证","cardno":"110"}],"Object":"A"}}.
                        // With nothing ticked the array is []. Object is inserted without
                        // escaping.
                        Page.BindingContext = new Response
                        {
                            Value = "{\"Response\":{\"Value\":[" + GuestList.TrimEnd(',') + "],\"Object\":\"" + Json.GetText(RequestJson["Request"]["Object"]) + "\"}}",
                        };
                    }
                    // Pops with animation whether or not a booking page was found.
                    await this.Navigation.PopAsync(true);
                });
                // Added after every card, so the button sits at the bottom of the scrollable list.
                StackMain.Children.Add(SubBut);
            }

            #endregion

            //加载到页面
            this.Content = new ScrollView
            {
                Content = StackMain,
            };
        }
    }
}
