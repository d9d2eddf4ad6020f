/*
 * Builds a page that loads one contact by StaffID from the service, shows seven of its fields in
 * an editable form and posts the whole record back on save. The constructor sends a lookup request
 * and reads the reply into a JObject. It then sets local defaults that seed the entries and
 * pickers. The Save handler captures that JObject, the controls and the shared StringBuilder, and
 * sends the edited fields along with the other fields copied from the loaded record. Request
 * bodies are built as text, and each value is quoted and escaped by JsonText.
 */
using Xamarin.Forms;
using System;

using Dalnovia.Common;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Dalnovia.Pages
{
    /// <summary>
    /// A page that edits one contact. All of its state lives in constructor locals that the Save
    /// handler captures; the class has no fields.
    /// </summary>
    public class DalnoviaGuestEditPicker : ContentPage
    {
        /// <summary>
        /// StaffID is the contact code. It goes into both the lookup and the update request, so the
        /// same record is read and written.
        /// </summary>
        public DalnoviaGuestEditPicker(string StaffID)
        {
            // The login check runs before any request is built or sent.
            Common.Login.CheckLogin();

            this.Title = "员工编辑";
            this.BackgroundColor = Color.FromHex("#F2F2F2");

            // Endpoint paths are joined to this base by plain string concatenation, so the base
            // has to end with the path separator.
            var ApiUrl = ApiConfig.DalnoviaApiUrl;
            var ResultJson = "";

            // The Save handler reuses this builder for the update body, so its contents must be
            // cleared before each request is built.
            StringBuilder ParJson = new StringBuilder();

            #region 获取信息、赋值
            ParJson.Clear();
            // The body is an equals sign followed by JSON text. The Channel value is read from the
            // ClientCode preference, while the Condition's ClientCode is read from the separate
            // ClientClientCode preference.
            ParJson.Append("={")
                    .Append("\"Channel\":" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ClientCode")) + ",")
                    .Append("\"Password\":" + JsonText(ApiConfig.DalnoviaPassword) + ",")
                   .Append("\"Condition\":{")
                    .Append("\"ClientCode\":" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ClientClientCode")) + ",")
                    .Append("\"ContactCode\":" + JsonText(StaffID))
                   .Append("}")
                  .Append("}");
            // Post returns the reply text, so the constructor waits for it before any control
            // exists.
            ResultJson = Http.Post(ApiUrl + "Client/ContactInfo", ParJson.ToString());

            // This object stays alive after the constructor ends. At save time the handler reads
            // from it every field the form does not show.
            JObject Contact = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(ResultJson);

            string Name ="";
            string Mobile = "";
            string Cardno = "";
            string PassportNo = "";
            string PassportName = "";
            // Sex holds the display text 男 or 女, not the service's code. The picker index and the
            // saved code are both derived from it.
            string Sex = "男";
            // Birthday is kept as yyyy-MM-dd text and is parsed back into a date only when the
            // date picker is built.
            string Birthday = System.DateTime.Now.ToString("yyyy-MM-dd");

            // Fields are read only when the response holds a result object. Otherwise (an empty
            // object or an error) the defaults above stay: empty text, sex 男 and today's date as
            // the birthday.
            if (Contact["result"] is JObject)
            {
                 Name = Json.GetText(Contact["result"]["ContactName"]);
                Mobile = Json.GetText(Contact["result"]["ContactMobile1"]);
                Cardno = Json.GetText(Contact["result"]["ContactIDCardNo"]);
                PassportNo = Json.GetText(Contact["result"]["ContactPassportNo"]);
                PassportName = Json.GetText(Contact["result"]["ContactPassportPinyin"]);
                // Only the code "1" maps to 男. Every other value, including empty, maps to 女. For
                // example, a stored "1" shows 男, and a stored "0" or "" shows 女.
                Sex = Json.GetText(Contact["result"]["ContactSex"]) == "1" ? "男" : "女";
                // Today's date, in the same text format, is passed as the third argument alongside
                // the birthday text and its format.
                Birthday = Common.DataTime.ToDateTime(Json.GetText(Contact["result"]["ContactBirthday"]), "yyyy-MM-dd", System.DateTime.Now.ToString("yyyy-MM-dd"));
            }
            #endregion 获取信息、赋值

            #region UI
            // The stack holds the field grid, then the Save button. It is wrapped in a Frame and a
            // ScrollView at the end.
            StackLayout MainStackLayout = new StackLayout();

            //信息
            Grid EditLay = new Grid
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 0),
                RowSpacing = 0,
                ColumnSpacing = 0,

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) },
                },
            };

            // Labels are right-aligned in column 0 so their text sits next to the input in column
            // 1 of the same row.
            EditLay.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                Text = "姓名："
            }, 0, 0);

            // Each entry is kept in a local so the Save handler can read its Text at click time
            // rather than the value it started with.
            DalnoviaEntry guestnameEntry = new DalnoviaEntry
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Text = Name
            };

            // The wrapper's gray background shows only through its 0.5 bottom padding, under the
            // white entry. This draws a thin line beneath each input; the same wrapper is repeated
            // for every field.
            EditLay.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 10, 0, 10),

                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Children =
                                {
                                        guestnameEntry
                                }
            }, 1, 0);


            EditLay.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                Text = "手机："
            }, 0, 1);

            // Seeded from ContactMobile1, and saved back to the same key.
            DalnoviaEntry mobileEntry = new DalnoviaEntry
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Text = Mobile
            };

            EditLay.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 10, 0, 10),

                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Children =
                                {
                                        mobileEntry
                                }
            }, 1, 1);

            EditLay.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                Text = "身份证号："
            }, 0, 2);

            // Seeded from ContactIDCardNo, and saved back as ContactIDCardNo.
            DalnoviaEntry cardnoEntry = new DalnoviaEntry
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Text = Cardno
            };

            EditLay.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 10, 0, 10),

                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Children =
                                {
                                        cardnoEntry
                                }
            }, 1, 2);

            EditLay.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                Text = "护照号码："
            }, 0, 3);

            // Seeded from ContactPassportNo, and saved back to the same key.
            DalnoviaEntry passportNoEntry = new DalnoviaEntry
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Text = PassportNo
            };

            EditLay.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 10, 0, 10),

                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Children =
                                {
                                        passportNoEntry
                                }
            }, 1, 3);

            EditLay.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                Text = "护照英文名拼写："
            }, 0, 4);

            // Seeded from ContactPassportPinyin and saved back there. The separate
            // ContactNamePinyin is copied unchanged from the loaded record.
            DalnoviaEntry passportNameEntry = new DalnoviaEntry
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Text = PassportName
            };

            EditLay.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Margin = new Thickness(0, 10, 0, 10),
                Padding = new Thickness(0, 0, 0, 0.5),
                Children =
                                {
                                        passportNameEntry
                                }
            }, 1, 4);

            EditLay.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "性别："
            }, 0, 5);

            DalnoviaPicker guestsexEntry = new DalnoviaPicker
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromHex("#FFFFFF"),
            };
            // Item order matters: index 0 is 男 and index 1 is 女. Both the selection below and the
            // 男 test at save time rely on these texts.
            guestsexEntry.Items.Add("男");
            guestsexEntry.Items.Add("女");
            // A Sex of 男 selects index 0. Anything else selects 1.
            guestsexEntry.SelectedIndex = Sex == "男" ? 0 : 1;

            EditLay.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 10, 0, 10),

                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Children =
                                {
                                        guestsexEntry
                                }
            }, 1, 5);

            EditLay.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "出生日期："
            }, 0, 6);

            // Convert.ToDateTime parses the yyyy-MM-dd text. The picker shows the same format that
            // the handler writes back, so a birthday of 1990-05-03 is displayed and sent as
            // 1990-05-03.
            DalnoviaMinDatePicker birthdayEntry = new DalnoviaMinDatePicker
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Format = "yyyy-MM-dd",
                Date = Convert.ToDateTime(Birthday)
            };

            EditLay.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,

                BackgroundColor = Color.FromHex("#EEEEEE"),
                Margin = new Thickness(0, 10, 0, 10),
                Padding = new Thickness(0, 0, 0, 0.5),
                Children =
                                {
                                        birthdayEntry
                                }
            }, 1, 6);
            //信息

            //保存按钮

            MainStackLayout.Children.Add(EditLay);

                // One button saves the form. Its handler reads the controls' current values, so
                // edits made after the page opened are included.
                Button Save = new Button
                {
                    BackgroundColor = Color.FromHex("#009933"),
                    TextColor=Color.FromHex("#FFFFFF"),
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    Text = "保存信息"
                };
                // The handler is async so it can wait for each alert and the navigation. The Post
                // call inside it returns its text before any alert is shown.
                Save.Clicked += async (s, e) =>
                {
                    #region 保存
                    // Without this Clear, the update body would be appended after the lookup body
                    // still held in the shared builder.
                    ParJson.Clear();
                    // When the lookup had no result object, an empty one is put in its place.
                    // Every later index by field name then yields a null token instead of indexing
                    // into a missing result.
                    if (!(Contact["result"] is JObject)) Contact["result"] = new JObject();
                    // The body mixes three sources. ContactName, mobile, ID card number, passport
                    // number and spelling, sex and birthday come from the controls. StaffName
                    // comes from the ContactName preference, and ContactAddtime is set to the
                    // current time. Every other field is echoed from the loaded result. Sex
                    // becomes "1" for 男 and "0" otherwise, so a loaded code such as "2" is shown
                    // as 女 and saved as "0".
                    ParJson.Append("={")
                    .Append("\"Channel\":" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ClientCode")) + ",")
                    .Append("\"Password\":" + JsonText(ApiConfig.DalnoviaPassword) + ",")
                    .Append("\"ContactInfo\":{")
                    .Append("\"StaffName\":" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ContactName")) + ",")
                    .Append("\"ClientCode\":" + JsonText(Json.GetText(Contact["result"]["ClientCode"])) + ",")
                    .Append("\"ContactCode\":" + JsonText(StaffID) + ",")

                    .Append("\"ContactName\":" + JsonText(guestnameEntry.Text) + ",")
                    .Append("\"ContactNamePinyin\":" + JsonText(Json.GetText(Contact["result"]["ContactNamePinyin"])) + ",")
                    .Append("\"ContactTel\":" + JsonText(Json.GetText(Contact["result"]["ContactTel"])) + ",")
                    .Append("\"ContactFax\":" + JsonText(Json.GetText(Contact["result"]["ContactFax"])) + ",")
                    .Append("\"ContactMail\":" + JsonText(Json.GetText(Contact["result"]["ContactMail"])) + ",")
                    .Append("\"ContactType\":" + JsonText(Json.GetText(Contact["result"]["ContactType"])) + ",")
                    .Append("\"ContactSex\":\"" + (guestsexEntry.SelectedItem.ToString() == "男" ?"1":"0") + "\",")
                    .Append("\"ContactCountry\":" + JsonText(Json.GetText(Contact["result"]["ContactCountry"])) + ",")
                    .Append("\"ContactDepartment\":" + JsonText(Json.GetText(Contact["result"]["ContactDepartment"])) + ",")
                    .Append("\"ContactJob\":" + JsonText(Json.GetText(Contact["result"]["ContactJob"])) + ",")
                    .Append("\"ContactAddress\":" + JsonText(Json.GetText(Contact["result"]["ContactAddress"])) + ",")
                    .Append("\"ContactZipcode\":" + JsonText(Json.GetText(Contact["result"]["ContactZipcode"])) + ",")
                    .Append("\"ContactMobile1\":" + JsonText(mobileEntry.Text) + ",")
                    .Append("\"ContactMobile2\":" + JsonText(Json.GetText(Contact["result"]["ContactMobile2"])) + ",")
                    .Append("\"ContactQQ\":" + JsonText(Json.GetText(Contact["result"]["ContactQQ"])) + ",")
                    .Append("\"ContactHomeTel\":" + JsonText(Json.GetText(Contact["result"]["ContactHomeTel"])) + ",")
                    .Append("\"ContactHomeFax\":" + JsonText(Json.GetText(Contact["result"]["ContactHomeFax"])) + ",")
                    .Append("\"ContactHomeAddress\":" + JsonText(Json.GetText(Contact["result"]["ContactHomeAddress"])) + ",")
                    .Append("\"ContactHomeZipcode\":" + JsonText(Json.GetText(Contact["result"]["ContactHomeZipcode"])) + ",")
                    .Append("\"ContactIDCardNo\":" + JsonText(cardnoEntry.Text) + ",")
                    .Append("\"ContactIDCardEndDate\":" + JsonText(Json.GetText(Contact["result"]["ContactIDCardEndDate"])) + ",")
                    .Append("\"ContactPassportNo\":" + JsonText(passportNoEntry.Text) + ",")
                    .Append("\"ContactPassportEndDate\":" + JsonText(Json.GetText(Contact["result"]["ContactPassportEndDate"])) + ",")
                    .Append("\"ContactPassportPinyin\":" + JsonText(passportNameEntry.Text) + ",")
                    .Append("\"ContactCardType\":" + JsonText(Json.GetText(Contact["result"]["ContactCardType"])) + ",")
                    .Append("\"ContactCardNo\":" + JsonText(Json.GetText(Contact["result"]["ContactCardNo"])) + ",")
                    .Append("\"ContactCardEndDate\":" + JsonText(Json.GetText(Contact["result"]["ContactCardEndDate"])) + ",")
                    .Append("\"ContactBirthday\":" + JsonText(birthdayEntry.Date.ToString("yyyy-MM-dd")) + ",")
                    .Append("\"ContactTmsAudit\":" + JsonText(Json.GetText(Contact["result"]["ContactTmsAudit"])) + ",")
                    .Append("\"ContactRemark\":" + JsonText(Json.GetText(Contact["result"]["ContactRemark"])) + ",")
                    .Append("\"ContactAddtime\":\"" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\",")
                    .Append("\"ContactTmsStandard\":" + JsonText(Json.GetText(Contact["result"]["ContactTmsStandard"])) + ",")
                    .Append("\"ContactVip\":" + JsonText(Json.GetText(Contact["result"]["ContactVip"])) + ",")
                    .Append("\"ContactStatus\":" + JsonText(Json.GetText(Contact["result"]["ContactStatus"])) + ",")
                    .Append("\"ContactTmsUser\":" + JsonText(Json.GetText(Contact["result"]["ContactTmsUser"])) + ",")
                    .Append("\"ContactTmsPass\":\"" + "" + "\",")
                    .Append("\"ContactTmsAuthority\":" + JsonText(Json.GetText(Contact["result"]["ContactTmsAuthority"])) + ",")
                    .Append("\"ContactTmsStatus\":" + JsonText(Json.GetText(Contact["result"]["ContactTmsStatus"])) + ",")
                    .Append("}")
                  .Append("}");
                    // The same ResultJson local, captured from the constructor, is overwritten
                    // with the update reply.
                    ResultJson = Http.Post(ApiUrl + "Client/ContactUpdate", ParJson.ToString());
                    // A refusal shows the service's message and keeps the page. Otherwise the
                    // alert appears once Post returns, and the page then moves on to the list.
                    JObject Result = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(ResultJson);
                    // Only the code text "0" counts as success. Any other value leads to the alert
                    // with the service's message.
                    if (Json.GetText(Result["code"]) != "0")
                    {
                        await DisplayAlert("提醒", Json.GetText(Result["message"]), "确认");
                        return;
                    }
                    await DisplayAlert("提醒", "操作成功！", "确认");

                    // PushAsync puts a new list page on top of the navigation stack, with a JSON
                    // text argument for page 1 and choice 0. This edit page stays below the list
                    // page on the stack.
                    await Navigation.PushAsync(new DalnoviaGuestPicker("{\"page\":\"1\",\"choice\":\"0\"}"));

                    #endregion 保存
                };
                // The button is added after the grid, so it appears below the seven rows.
                MainStackLayout.Children.Add(Save);
                //保存按钮

                Frame MainFrame = new Frame
                {
                    
                    HasShadow = false,
                    CornerRadius = 2,
                    Margin = new Thickness(3, 3, 3, 3),
                    Padding = new Thickness(3, 3, 3, 3),

                    Content = MainStackLayout
                };
                #endregion UI

                // The ScrollView lets the form scroll when the grid and button are taller than the
                // screen.
                Content = new ScrollView
                {
                    Content = MainFrame
                };
        }

        /// <summary>
        /// Turns any value into a quoted, escaped JSON string literal that can be dropped straight
        /// into the hand-built request text. For example, the text He said "hi" becomes "He said
        /// \"hi\"", with the outer quotes included. Convert.ToString turns a null value into an
        /// empty string, so null becomes a pair of quotes with nothing between them.
        /// </summary>
        private static string JsonText(object value)
        {
            return Newtonsoft.Json.JsonConvert.ToString(Convert.ToString(value) ?? "");
        }
	}
}
