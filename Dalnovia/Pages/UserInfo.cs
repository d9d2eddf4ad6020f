/*
 * Shows a contact's profile as an editable form and saves it back to the Dalnovia service. The
 * constructor calls the login check, posts a ContactInfo request built from stored preferences and
 * fills nine label-and-input rows from the returned result object. When there is no result object,
 * the rows use defaults instead. The save button's handler reads the inputs back by their position
 * in the grid and merges them with the other loaded fields. It then posts the whole record to
 * ContactUpdate. The loaded JObject, the StringBuilder and the layout are shared between the
 * constructor and that handler through its closure, and JsonText escapes each value before it goes
 * into the hand-built JSON text.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using Dalnovia.Common;

namespace Dalnovia.Pages
{
    /// <summary>
    /// The page is built in code, with no XAML content. All of its state lives in locals of the
    /// constructor that the save handler captures, so the class has no fields.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class UserInfo : ContentPage
    {
        /// <summary>
        /// Loading happens inside the constructor. Common.Http.Post returns the response text
        /// directly, so the page's content is set only after the ContactInfo reply has come back
        /// and been parsed. The whole form is then built at once.
        /// </summary>
        public UserInfo()
        {
            // The login check runs before any preference is read or any request is sent.
            Common.Login.CheckLogin();
            Title = "个人信息";
            BackgroundColor = Color.FromHex("#F2F2F2");
            BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.otherbg.png");
            // Both endpoint paths, Client/ContactInfo and Client/ContactUpdate, are appended
            // straight to this base value with no separator added.
            string ApiUrl = ApiConfig.DalnoviaApiUrl;
            string ResultJson = "";
            // One builder serves both requests. The save handler clears it and refills it, so the
            // load request text does not outlive the constructor.
            StringBuilder ParJson = new StringBuilder();
            {
                //读取通讯录信息
                ParJson.Clear();
                // The posted text is a leading = followed by one JSON object. Channel comes from
                // the ClientCode preference, and the Condition block holds the ClientClientCode
                // and ContactCode preferences. Every value passes through JsonText, so a quote or
                // backslash in a preference cannot end the string early.
                ParJson.Append("=")
                .Append("{")
                .Append("\"Channel\":\"" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ClientCode")) + "\",")
                .Append("\"Password\":\"" + JsonText(ApiConfig.DalnoviaPassword) + "\",")
                .Append("\"Condition\":{")
                .Append("\"ClientCode\":\"" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ClientClientCode")) + "\",")
                .Append("\"ContactCode\":\"" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ContactCode")) + "\"")
                .Append("}")
                .Append("}");
                // ResultJson is a local that the save handler also captures. It is reused there
                // for the update response.
                ResultJson = Common.Http.Post(ApiUrl + "Client/ContactInfo", ParJson.ToString());
                // The cast requires the reply to parse as a JSON object. The rest of the page
                // reads only its result member.
                JObject Contact = (JObject)JsonConvert.DeserializeObject(ResultJson);

                string ContactName = "";
                string ContactMobile1 = "";
                string ContactIDCardNo = "";
                string ContactPassportNo = "";
                string ContactPassportPinyin = "";
                // The default 男 makes the picker start at index 0 when nothing is loaded.
                string ContactSex = "男";
                // The default is today's date as yyyy-MM-dd. This is the same shape the date
                // picker's Format and the later Convert.ToDateTime call work with.
                string ContactBirthday = DateTime.Now.ToString("yyyy-MM-dd");
                string ContactDepartment = "";
                string ContactJob = "";
                // When the service returns no result object (an empty object or an error), the
                // fields keep the defaults above: empty text, sex 男 and birthday today. Every read
                // below goes through Contact["result"].
                if (Contact["result"] is JObject)
                {
                    // Json.GetText turns each token into display text. Fields absent from the
                    // result are passed to it as null tokens, because a JObject indexer yields
                    // null for a missing key.
                    ContactName = Json.GetText(Contact["result"]["ContactName"]);
                    ContactMobile1 = Json.GetText(Contact["result"]["ContactMobile1"]);
                    ContactIDCardNo = Json.GetText(Contact["result"]["ContactIDCardNo"]);
                    ContactPassportNo = Json.GetText(Contact["result"]["ContactPassportNo"]);
                    ContactPassportPinyin = Json.GetText(Contact["result"]["ContactPassportPinyin"]);
                    // The service stores sex as a code. Only the text 1 maps to 男, and any other
                    // value (0, empty or missing) maps to 女. Saving reverses this: 男 is sent as 1
                    // and anything else as 0.
                    ContactSex = Json.GetText(Contact["result"]["ContactSex"]) == "1" ? "男" : "女";
                    // The stored birthday goes through DataTime.ToDateTime with the yyyy-MM-dd
                    // format, and today's date is passed as the fallback argument. The result
                    // stays a string until the date picker converts it.
                    ContactBirthday = DataTime.ToDateTime(Json.GetText(Contact["result"]["ContactBirthday"]), "yyyy-MM-dd", DateTime.Now.ToString("yyyy-MM-dd"));
                    ContactDepartment = Json.GetText(Contact["result"]["ContactDepartment"]);
                    ContactJob = Json.GetText(Contact["result"]["ContactJob"]);
                }
                // main holds exactly two children: the grid at index 0 and the save button at
                // index 1. The click wiring and every field read in the handler depend on this
                // order.
                StackLayout main = new StackLayout()
                {
                    Children =
                {
                    new Grid()
                    {
                        // The two star columns split the width 0.4 to 0.6, so labels take 40
                        // percent of the row and inputs take 60 percent. Children are added in
                        // label, input pairs, so for row r the label sits at grid child 2r and the
                        // input wrapper at 2r+1.
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Margin = new Thickness(0d, 0d, 0d, 0d),
                        Padding = new Thickness(0d, 0d, 0d, 0d),
                        RowSpacing=0,
                        ColumnSpacing=0,
                        ColumnDefinitions = 
                        {
                            new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) },
                        },
                        Children =
                        {
                            {
                                new Label
                                {
                                    // Text is right-aligned and vertically centred, so each
                                    // label's colon sits against its input in the next column.
                                    HorizontalOptions = LayoutOptions.Fill,
                                    HorizontalTextAlignment=TextAlignment.End,
                                    VerticalTextAlignment=TextAlignment.Center,
                                    Margin = new Thickness (0d, 0d, 0d, 0d),
                                    Text = "姓名："
                                },0, 0
                            },
                            {
                                new StackLayout{
                                    // Each input sits in a gray StackLayout with 0.5 of bottom
                                    // padding. Because the input itself is white, the gray shows
                                    // through only as a thin line under it.
                                    HorizontalOptions = LayoutOptions.Fill,
                                    Margin = new Thickness (0d, 10d, 0d, 10d),
                                    BackgroundColor = Color.FromHex("#EEEEEE"),
                                    Padding = new Thickness (0d, 0d, 0d, 0.5),
                                    Children = { 
                                        new DalnoviaEntry () 
                                        { 
                                            // Grid child 1 wraps the name entry. The handler reads
                                            // it back as Children[1].Children[0].
                                            BackgroundColor = Color.FromHex ("#FFFFFF"), 
                                            HorizontalOptions = LayoutOptions.Fill, 
                                            Text = ContactName
                                        }
                                    }
                                }, 1, 0
                            },
                            {
                                new Label
                                {
                                    HorizontalOptions = LayoutOptions.Fill,
                                    HorizontalTextAlignment=TextAlignment.End,
                                    VerticalTextAlignment=TextAlignment.Center,
                                    Margin = new Thickness (0d, 10d, 0d, 10d),
                                    Text = "性别："
                                },0, 1
                            },
                            {
                                new StackLayout{
                                    HorizontalOptions = LayoutOptions.Fill,
                                    Margin = new Thickness (0d, 10d, 0d, 10d),
                                    BackgroundColor = Color.FromHex("#EEEEEE"),
                                    Padding = new Thickness (0d, 0d, 0d, 0.5),
                                    Children = {
                                        new DalnoviaPicker () 
                                        { 
                                            // The item order is fixed: index 0 is 男 and index 1 is
                                            // 女. Both the SelectedIndex below and the SelectedItem
                                            // text compared at save time rely on this order.
                                            BackgroundColor = Color.FromHex ("#FFFFFF"), 
                                            HorizontalOptions = LayoutOptions.Fill, 
                                            Items = {"男","女"},
                                            SelectedIndex=ContactSex=="男"?0:1
                                        }
                                    }
                                }, 1, 1
                            },
                            {
                                new Label
                                {
                                    HorizontalOptions = LayoutOptions.Fill,
                                    HorizontalTextAlignment=TextAlignment.End,
                                    VerticalTextAlignment=TextAlignment.Center,
                                    Margin = new Thickness (0d, 0d, 0d, 0d),
                                    Text = "手机："
                                },0, 2
                            },
                            {
                                new StackLayout{
                                    // Row 2, the first mobile number, is grid child 5.
                                    HorizontalOptions = LayoutOptions.Fill,
                                    Margin = new Thickness (0d, 10d, 0d, 10d),
                                    BackgroundColor = Color.FromHex("#EEEEEE"),
                                    Padding = new Thickness (0d, 0d, 0d, 0.5),
                                    Children = { 
                                        new DalnoviaEntry () 
                                        { 
                                            BackgroundColor = Color.FromHex ("#FFFFFF"), 
                                            HorizontalOptions = LayoutOptions.Fill, 
                                            Text = ContactMobile1
                                        }
                                    }
                                }, 1, 2
                            },
                            {
                                new Label
                                {
                                    HorizontalOptions = LayoutOptions.Fill,
                                    HorizontalTextAlignment=TextAlignment.End,
                                    VerticalTextAlignment=TextAlignment.Center,
                                    Margin = new Thickness (0d, 0d, 0d, 0d),
                                    Text = "身份证号："
                                },0, 3
                            },
                            {
                                new StackLayout{
                                    // Row 3, the ID card number, is grid child 7.
                                    HorizontalOptions = LayoutOptions.Fill,
                                    Margin = new Thickness (0d, 10d, 0d, 10d),
                                    BackgroundColor = Color.FromHex("#EEEEEE"),
                                    Padding = new Thickness (0d, 0d, 0d, 0.5),
                                    Children = {
                                        new DalnoviaEntry () 
                                        { 
                                            BackgroundColor = Color.FromHex ("#FFFFFF"), 
                                            HorizontalOptions = LayoutOptions.Fill, 
                                            Text = ContactIDCardNo
                                        }
                                    }
                                }, 1, 3
                            },
                            {
                                new Label
                                {
                                    HorizontalOptions = LayoutOptions.Fill,
                                    HorizontalTextAlignment=TextAlignment.End,
                                    VerticalTextAlignment=TextAlignment.Center,
                                    Margin = new Thickness (0d, 0d, 0d, 0d),
                                    Text = "护照号码："
                                },0, 4
                            },
                            {
                                new StackLayout{
                                    // Row 4, the passport number, is grid child 9.
                                    HorizontalOptions = LayoutOptions.Fill,
                                    Margin = new Thickness (0d, 10d, 0d, 10d),
                                    BackgroundColor = Color.FromHex("#EEEEEE"),
                                    Padding = new Thickness (0d, 0d, 0d, 0.5),
                                    Children = {
                                        new DalnoviaEntry () 
                                        { 
                                            BackgroundColor = Color.FromHex ("#FFFFFF"), 
                                            HorizontalOptions = LayoutOptions.Fill,
                                            Text = ContactPassportNo
                                        }
                                    }
                                }, 1, 4
                            },
                            {
                                new Label
                                {
                                    HorizontalOptions = LayoutOptions.Fill,
                                    HorizontalTextAlignment=TextAlignment.End,
                                    VerticalTextAlignment=TextAlignment.Center,
                                    Margin = new Thickness (0d, 0d, 0d, 0d),
                                    Text = "护照英文名拼写："
                                },0, 5
                            },
                            {
                                new StackLayout{
                                    // Row 5, the passport pinyin spelling, is grid child 11.
                                    HorizontalOptions = LayoutOptions.Fill,
                                    BackgroundColor = Color.FromHex("#EEEEEE"),
                                    Margin = new Thickness (0d, 10d, 0d, 10d),
                                    Padding = new Thickness (0d, 0d, 0d, 0.5),
                                    Children = {
                                        new DalnoviaEntry () 
                                        { 
                                            BackgroundColor = Color.FromHex ("#FFFFFF"),
                                            HorizontalOptions = LayoutOptions.Fill,
                                            Text = ContactPassportPinyin
                                        }
                                    }
                                }, 1, 5
                            },
                            {
                                new Label
                                {
                                    HorizontalOptions = LayoutOptions.Fill,
                                    HorizontalTextAlignment=TextAlignment.End,
                                    VerticalTextAlignment=TextAlignment.Center,
                                    Margin = new Thickness (0d, 0d, 0d, 0d),
                                    Text = "出生日期："
                                },0, 6
                            },
                            {
                                new StackLayout{
                                    HorizontalOptions = LayoutOptions.Fill,
                                    BackgroundColor = Color.FromHex("#EEEEEE"),
                                    Margin = new Thickness (0d, 10d, 0d, 10d),
                                    Padding = new Thickness (0d, 0d, 0d, 0.5),
                                    Children = {
                                        new DalnoviaMinDatePicker () 
                                        { 
                                            // Convert.ToDateTime throws FormatException on text it
                                            // cannot read as a date. The birthday string therefore
                                            // has to be a parseable date by this point. The save
                                            // handler writes it back with the same yyyy-MM-dd
                                            // format shown here.
                                            BackgroundColor = Color.FromHex ("#FFFFFF"), 
                                            HorizontalOptions = LayoutOptions.Fill,
                                            Format="yyyy-MM-dd",
                                            Date= Convert.ToDateTime(ContactBirthday)
                                        }
                                    }
                                }, 1, 6
                            },
                            {
                                new Label
                                {
                                    HorizontalOptions = LayoutOptions.Fill,
                                    HorizontalTextAlignment=TextAlignment.End,
                                    VerticalTextAlignment=TextAlignment.Center,
                                    Margin = new Thickness (0d, 0d, 0d, 0d),
                                    Text = "部门："
                                },0, 7
                            },
                            {
                                new StackLayout{
                                    // Row 7, the department, is grid child 15.
                                    HorizontalOptions = LayoutOptions.Fill,
                                    BackgroundColor = Color.FromHex("#EEEEEE"),
                                    Margin = new Thickness (0d, 10d, 0d, 10d),
                                    Padding = new Thickness (0d, 0d, 0d, 0.5),
                                    Children = {
                                        new DalnoviaEntry () 
                                        { 
                                            BackgroundColor = Color.FromHex ("#FFFFFF"),
                                            HorizontalOptions = LayoutOptions.Fill,
                                            Text = ContactDepartment
                                        }
                                    }
                                },1, 7
                            },
                            {
                                new Label
                                {
                                    HorizontalOptions = LayoutOptions.Fill,
                                    HorizontalTextAlignment=TextAlignment.End,
                                    VerticalTextAlignment=TextAlignment.Center,
                                    Margin = new Thickness (0d, 0d, 0d, 0d),
                                    Text = "职位："
                                },0, 8
                            },
                            {
                                new StackLayout{
                                    // Row 8, the job title, is grid child 17. It is the last
                                    // input, and adding or moving any row changes every index the
                                    // save handler reads.
                                    HorizontalOptions = LayoutOptions.Fill,
                                    BackgroundColor = Color.FromHex("#EEEEEE"),
                                    Margin = new Thickness (0d, 10d, 0d, 10d),
                                    Padding = new Thickness (0d, 0d, 0d, 0.5),
                                    Children = {
                                        new DalnoviaEntry () 
                                        { 
                                            BackgroundColor = Color.FromHex ("#FFFFFF"), 
                                            HorizontalOptions = LayoutOptions.Fill,
                                            Text = ContactJob
                                        }
                                    }
                                },1, 8
                            },
                        }
                    },
                    new Button { 
                        BackgroundColor = Color.FromHex ("#009933"), 
                        TextColor=Color.FromHex ("#FFFFFF"), 
                        FontSize=16, 
                        FontAttributes=FontAttributes.Bold,
                        Text = "保存信息" 
                    }
                }
                };
                ((Button)main.Children[1]).Clicked += async (s, e) =>
                {
                    // Each click rebuilds the update request from scratch in the shared builder.
                    ParJson.Clear();
                    // A missing result would make every Contact["result"]["..."] lookup below
                    // throw NullReferenceException. Replacing it with an empty object makes those
                    // lookups return null tokens instead. The replacement stays in Contact, so
                    // later clicks see the same object.
                    if (!(Contact["result"] is JObject)) Contact["result"] = new JObject();
                    // Fields shown on the page are taken from the current input text. Every other
                    // field is copied from the loaded result, so the service receives those fields
                    // as they were read. For example, ContactMail comes straight from the load
                    // reply. StaffName comes from the ContactName preference, while ClientCode
                    // here comes from the loaded result rather than from preferences.
                    ParJson.Append("=")
                    .Append("{")
                    .Append("\"Channel\":\"" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ClientCode")) + "\",")
                    .Append("\"Password\":\"" + JsonText(ApiConfig.DalnoviaPassword) + "\",")
                    .Append("\"ContactInfo\":{")
                    .Append("\"StaffName\":\"" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ContactName")) + "\",")
                    .Append("\"ClientCode\":\"" + JsonText(Json.GetText(Contact["result"]["ClientCode"])) + "\",")
                    .Append("\"ContactCode\":\"" + JsonText(Dalnovia.Initialization.UserPreferences.Get("ContactCode")) + "\",")
                    .Append("\"ContactName\":\"" + JsonText(((DalnoviaEntry)((StackLayout)((Grid)main.Children[0]).Children[1]).Children[0]).Text) + "\",")
                    .Append("\"ContactNamePinyin\":\"" + JsonText(Json.GetText(Contact["result"]["ContactNamePinyin"])) + "\",")
                    .Append("\"ContactTel\":\"" + JsonText(Json.GetText(Contact["result"]["ContactTel"])) + "\",")
                    .Append("\"ContactFax\":\"" + JsonText(Json.GetText(Contact["result"]["ContactFax"])) + "\",")
                    .Append("\"ContactMail\":\"" + JsonText(Json.GetText(Contact["result"]["ContactMail"])) + "\",")
                    .Append("\"ContactType\":\"" + JsonText(Json.GetText(Contact["result"]["ContactType"])) + "\",")
                    .Append("\"ContactSex\":\"" + (((DalnoviaPicker)((StackLayout)((Grid)main.Children[0]).Children[3]).Children[0]).SelectedItem.ToString() == "男" ? "1" : "0") + "\",")
                    .Append("\"ContactCountry\":\"" + JsonText(Json.GetText(Contact["result"]["ContactCountry"])) + "\",")
                    .Append("\"ContactDepartment\":\"" + JsonText(((DalnoviaEntry)((StackLayout)((Grid)main.Children[0]).Children[15]).Children[0]).Text) + "\",")
                    .Append("\"ContactJob\":\"" + JsonText(((DalnoviaEntry)((StackLayout)((Grid)main.Children[0]).Children[17]).Children[0]).Text) + "\",")
                    .Append("\"ContactAddress\":\"" + JsonText(Json.GetText(Contact["result"]["ContactAddress"])) + "\",")
                    .Append("\"ContactZipcode\":\"" + JsonText(Json.GetText(Contact["result"]["ContactZipcode"])) + "\",")
                    .Append("\"ContactMobile1\":\"" + JsonText(((DalnoviaEntry)((StackLayout)((Grid)main.Children[0]).Children[5]).Children[0]).Text) + "\",")
                    .Append("\"ContactMobile2\":\"" + JsonText(Json.GetText(Contact["result"]["ContactMobile2"])) + "\",")
                    .Append("\"ContactQQ\":\"" + JsonText(Json.GetText(Contact["result"]["ContactQQ"])) + "\",")
                    .Append("\"ContactHomeTel\":\"" + JsonText(Json.GetText(Contact["result"]["ContactHomeTel"])) + "\",")
                    .Append("\"ContactHomeFax\":\"" + JsonText(Json.GetText(Contact["result"]["ContactHomeFax"])) + "\",")
                    .Append("\"ContactHomeAddress\":\"" + JsonText(Json.GetText(Contact["result"]["ContactHomeAddress"])) + "\",")
                    .Append("\"ContactHomeZipcode\":\"" + JsonText(Json.GetText(Contact["result"]["ContactHomeZipcode"])) + "\",")
                    .Append("\"ContactIDCardNo\":\"" + JsonText(((DalnoviaEntry)((StackLayout)((Grid)main.Children[0]).Children[7]).Children[0]).Text) + "\",")
                    .Append("\"ContactIDCardEndDate\":\"" + JsonText(Json.GetText(Contact["result"]["ContactIDCardEndDate"])) + "\",")
                    .Append("\"ContactPassportNo\":\"" + JsonText(((DalnoviaEntry)((StackLayout)((Grid)main.Children[0]).Children[9]).Children[0]).Text) + "\",")
                    .Append("\"ContactPassportEndDate\":\"" + JsonText(Json.GetText(Contact["result"]["ContactPassportEndDate"])) + "\",")
                    .Append("\"ContactPassportPinyin\":\"" + JsonText(((DalnoviaEntry)((StackLayout)((Grid)main.Children[0]).Children[11]).Children[0]).Text) + "\",")
                    .Append("\"ContactCardType\":\"" + JsonText(Json.GetText(Contact["result"]["ContactCardType"])) + "\",")
                    .Append("\"ContactCardNo\":\"" + JsonText(Json.GetText(Contact["result"]["ContactCardNo"])) + "\",")
                    .Append("\"ContactCardEndDate\":\"" + JsonText(Json.GetText(Contact["result"]["ContactCardEndDate"])) + "\",")
                    .Append("\"ContactBirthday\":\"" + JsonText(((DalnoviaMinDatePicker)((StackLayout)((Grid)main.Children[0]).Children[13]).Children[0]).Date.ToString("yyyy-MM-dd")) + "\",")
                    .Append("\"ContactTmsAudit\":\"" + JsonText(Json.GetText(Contact["result"]["ContactTmsAudit"])) + "\",")
                    .Append("\"ContactRemark\":\"" + JsonText(Json.GetText(Contact["result"]["ContactRemark"])) + "\",")
                    .Append("\"ContactAddtime\":\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\",")
                    .Append("\"ContactTmsStandard\":\"" + JsonText(Json.GetText(Contact["result"]["ContactTmsStandard"])) + "\",")
                    .Append("\"ContactVip\":\"" + JsonText(Json.GetText(Contact["result"]["ContactVip"])) + "\",")
                    .Append("\"ContactStatus\":\"" + JsonText(Json.GetText(Contact["result"]["ContactStatus"])) + "\",")
                    .Append("\"ContactTmsUser\":\"" + JsonText(Json.GetText(Contact["result"]["ContactTmsUser"])) + "\",")
                    .Append("\"ContactTmsPass\":\"\",")
                    .Append("\"ContactTmsAuthority\":\"" + JsonText(Json.GetText(Contact["result"]["ContactTmsAuthority"])) + "\",")
                    .Append("\"ContactTmsStatus\":\"" + JsonText(Json.GetText(Contact["result"]["ContactTmsStatus"])) + "\",")
                    .Append("}")
                    .Append("}");
                    // ResultJson is overwritten with the save response. A refusal shows the
                    // service's message and keeps the page; success shows the alert and goes back.
                    ResultJson = Http.Post(ApiUrl + "Client/ContactUpdate", ParJson.ToString());
                    // The reply must parse as a JSON object. Its code and message fields decide
                    // the outcome.
                    JObject Result = (JObject)JsonConvert.DeserializeObject(ResultJson);
                    // Only the code text 0 counts as success. Any other value, including one that
                    // is absent, shows the service's message and leaves the form as it is, so the
                    // user can edit and press save again.
                    if (Json.GetText(Result["code"]) != "0")
                    {
                        await DisplayAlert("提醒", Json.GetText(Result["message"]), "确认");
                        return;
                    }
                    await DisplayAlert("提醒", "操作成功！", "确认");
                    // Leaving the page through PopAsync requires it to have been pushed onto a
                    // navigation stack.
                    await Navigation.PopAsync();
                };
                // The nine rows and the button sit inside a Frame inside a ScrollView, so the form
                // can scroll when it is taller than the screen. HasShadow is off, so the Frame
                // adds only its small margin, padding and rounded corners.
                Content = new ScrollView() { Content = new Frame { Margin = new Thickness(3d, 3d, 3d, 3d), Padding = new Thickness(0d, 3d, 3d, 3d), HasShadow = false, CornerRadius = 2, Content = main } };
            }
        }

        /// <summary>
        /// Escapes a value for use inside a JSON string literal that the callers quote themselves.
        /// The value is turned into text with Convert.ToString, and null becomes empty text.
        /// </summary>
        private static string JsonText(object value)
        {
            // JsonConvert.ToString applies JSON escaping and wraps the result in double quotes.
            // For example, a"b becomes "a\"b".
            string quoted = JsonConvert.ToString(Convert.ToString(value) ?? string.Empty);
            // Dropping the first and last characters removes only the added quotes. In the
            // example, "a\"b" becomes a\"b, which the callers place between their own quotes.
            return quoted.Substring(1, quoted.Length - 2);
        }
    }
}
