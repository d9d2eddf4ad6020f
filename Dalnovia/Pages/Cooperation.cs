/*
 * Builds a request form in code, lays labeled rows inside a scrolling frame, and sends the answers
 * to a remote endpoint when the submit button is clicked. Every control is a constructor local, so
 * the event handlers attached at the end capture those locals instead of reading fields. Two
 * pickers decide which rows are shown. The settlement choice shows or hides the monthly spend row,
 * and the contact choice swaps the phone row for the name, mobile, address and time rows. On
 * submit the handler reads all controls, validates the fields for the chosen branches, and joins a
 * semicolon-separated message. Only when every check passed does it post that message as JSON,
 * then either show the returned message or confirm and pop the page.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Dalnovia.Common;

namespace Dalnovia.Pages
{
	/// <summary>
	/// The page declares no fields. All of its state lives in constructor locals that the lambdas
	/// close over, so the controls can only be reached through those handlers.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class Cooperation : ContentPage
	{
		/// <summary>
		/// Builds and wires everything in one pass. Each picker's default index is set before its
		/// PropertyChanged handler is attached, so the handlers do not run for the defaults. The
		/// initial IsVisible values are therefore set by hand to match what the handlers would
		/// choose.
		/// </summary>
		public Cooperation()
		{
            Title = "申请合作";
            // The page background is a light grey, while each row's inner stack is white, so the
            // rows stand out as white bands.
            BackgroundColor = Color.FromHex("#F2F2F2");
            // Rows are appended to this vertical stack in display order. The later visibility
            // toggles hide or show whole rows, and the remaining rows close up.
            var mainStackLayout = new StackLayout();

            // Setting index 0 after adding the two items makes the first item the default, so
            // SelectedItem already holds a value when the submit handler reads it.
            DalnoviaPicker Sex = new DalnoviaPicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#FFFFFF")
            };
            Sex.Items.Add("女");
            Sex.Items.Add("男");
            Sex.SelectedIndex = 0;

            // Every row uses the same pattern: a grey outer stack with 0.5 bottom padding around a
            // white horizontal stack. Only that half-unit strip of grey shows, which draws a thin
            // divider under each row.
            var sexStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Margin = new Thickness(0, 0, 0, 0),
                Children =
                {
                    new StackLayout
                    {
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Orientation=StackOrientation.Horizontal,
                        Children = {
                            new Label
                            {
                                // The label keeps its natural width at the start, and the field
                                // next to it uses FillAndExpand, so the field takes the rest of
                                // the row.
                                HorizontalOptions = LayoutOptions.Start,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center,
                                Margin = new Thickness(0, 10, 0, 10),
                                Text = "您的性别："
                            },
                            Sex
                        }
                    }
                }
            };
            mainStackLayout.Children.Add(sexStackLayout);

            DalnoviaPicker Pay = new DalnoviaPicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#FFFFFF")
            };
            Pay.Items.Add("现付");
            Pay.Items.Add("预付");
            Pay.Items.Add("月结");
            // Index 2 is the third item, the monthly option, which is the one value that makes the
            // Pay handler show the spend row. The price row is therefore left visible at start,
            // matching that rule without the handler having run.
            Pay.SelectedIndex = 2;

            var payStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Margin = new Thickness(0, 0, 0, 0),
                Children =
                {
                    new StackLayout
                    {
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Orientation=StackOrientation.Horizontal,
                        Children = {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center,
                                Margin = new Thickness(0, 10, 0, 10),
                                Text = "您希望的结算方式："
                            },
                            Pay
                        }
                    }
                }
            };
            mainStackLayout.Children.Add(payStackLayout);

            // The spend entry takes free text. Nothing converts it or checks it as a number, so
            // whatever is typed goes into the message as is, followed by the unit suffix.
            DalnoviaEntry Price = new DalnoviaEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Placeholder = "数量",
                PlaceholderColor = Color.FromHex("#CCCCCC"),
            };
            // This row alone has a trailing label after the entry, so it reads as label, amount,
            // unit. At submit the same unit is appended to the amount in the message.
            var priceStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Margin = new Thickness(0, 0, 0, 0),
                Children =
                {
                    new StackLayout
                    {
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Orientation=StackOrientation.Horizontal,
                        Children = {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center,
                                Margin = new Thickness(0, 10, 0, 10),
                                Text = "每月预估差旅消费："
                            },
                            Price,
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.End,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center,
                                Margin = new Thickness(0, 10, 0, 10),
                                Text = "万  "
                            },
                        }
                    }
                }
            };
            mainStackLayout.Children.Add(priceStackLayout);

            // The company entry has no branch condition. It is the one text field that is always
            // required at submit.
            DalnoviaEntry Company = new DalnoviaEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Placeholder = "公司全称",
                PlaceholderColor = Color.FromHex("#CCCCCC"),
            };
            var companyStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Margin = new Thickness(0, 0, 0, 0),
                Children =
                {
                    new StackLayout
                    {
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Orientation=StackOrientation.Horizontal,
                        Children = {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center,
                                Margin = new Thickness(0, 10, 0, 10),
                                Text = "您的公司名称："
                            },
                            Company
                        }
                    }
                }
            };
            mainStackLayout.Children.Add(companyStackLayout);

            DalnoviaPicker Contact = new DalnoviaPicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#FFFFFF")
            };
            Contact.Items.Add("电话回拨");
            Contact.Items.Add("预约上门");
            // Index 1 selects the visit option. The visit rows are therefore left visible and the
            // phone row is created hidden, matching what the Contact handler sets for that choice.
            Contact.SelectedIndex = 1;
            
            var contactStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Margin = new Thickness(0, 0, 0, 0),
                Children =
                {
                    new StackLayout
                    {
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Orientation=StackOrientation.Horizontal,
                        Children = {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center,
                                Margin = new Thickness(0, 10, 0, 10),
                                Text = "您希望的沟通方式："
                            },
                            Contact
                        }
                    }
                }
            };
            mainStackLayout.Children.Add(contactStackLayout);

            DalnoviaEntry Tel = new DalnoviaEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Placeholder = "您的有效电话号码",
                PlaceholderColor = Color.FromHex("#CCCCCC"),
            };
            // Starts hidden because the default contact choice is the visit, and that is the only
            // case in which the handler keeps this row hidden.
            var telStackLayout = new StackLayout
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Margin = new Thickness(0, 0, 0, 0),
                Children =
                {
                    new StackLayout
                    {
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Orientation=StackOrientation.Horizontal,
                        Children = {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center,
                                Margin = new Thickness(0, 10, 0, 10),
                                Text = "您的电话："
                            },
                            Tel
                        }
                    }
                }
            };
            mainStackLayout.Children.Add(telStackLayout);

            // The name, mobile and address rows are built visible and are only required on the
            // visit branch. Their text is read at submit even when the rows are hidden, but it is
            // appended only for that branch.
            DalnoviaEntry Name = new DalnoviaEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Placeholder = "您的真实姓名",
                PlaceholderColor = Color.FromHex("#CCCCCC"),
            };
            var nameStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Margin = new Thickness(0, 0, 0, 0),
                Children =
                {
                    new StackLayout
                    {
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Orientation=StackOrientation.Horizontal,
                        Children = {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center,
                                Margin = new Thickness(0, 10, 0, 10),
                                Text = "您的姓名："
                            },
                            Name
                        }
                    }
                }
            };
            mainStackLayout.Children.Add(nameStackLayout);

            DalnoviaEntry Mobile = new DalnoviaEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Placeholder = "您的有效手机号",
                PlaceholderColor = Color.FromHex("#CCCCCC"),
            };
            var mobileStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Margin = new Thickness(0, 0, 0, 0),
                Children =
                {
                    new StackLayout
                    {
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Orientation=StackOrientation.Horizontal,
                        Children = {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center,
                                Margin = new Thickness(0, 10, 0, 10),
                                Text = "手机号码："
                            },
                            Mobile
                        }
                    }
                }
            };
            mainStackLayout.Children.Add(mobileStackLayout);

            DalnoviaEntry Address = new DalnoviaEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Placeholder = "有效联系地址",
                PlaceholderColor = Color.FromHex("#CCCCCC"),
            };

            var addressStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0.5),
                Margin = new Thickness(0, 0, 0, 0),
                Children =
                {
                    new StackLayout
                    {
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Orientation=StackOrientation.Horizontal,
                        Children = {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center,
                                Margin = new Thickness(0, 10, 0, 10),
                                Text = "详细地址："
                            },
                            Address
                        }
                    }
                }
            };
            mainStackLayout.Children.Add(addressStackLayout);

            // Defaults to one day after the current moment. At submit only the date part is used,
            // formatted as year-month-day and joined with the time in the message.
            DalnoviaMinDatePicker Date = new DalnoviaMinDatePicker
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Format = "yyyy-MM-dd",
                Date = DateTime.Now.AddDays(1)
            };
            // Defaults to 14:00. At submit TimeSpan.ToString uses its constant format, so this
            // default reaches the message as 14:00:00 rather than the HH:mm shown in the picker.
            DalnoviaTimePicker Time = new DalnoviaTimePicker
            {
                HorizontalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromHex("#FFFFFF"),
                Format = "HH:mm",
                Time = new TimeSpan(14, 0, 0)

            };
            // Unlike the other rows, this one has zero bottom padding, so no divider line shows
            // under the date and time row above the button.
            var dateStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                Children =
                {
                    new StackLayout
                    {
                        BackgroundColor = Color.FromHex("#FFFFFF"),
                        Orientation=StackOrientation.Horizontal,
                        Children = {
                            new Label
                            {
                                HorizontalOptions = LayoutOptions.Start,
                                HorizontalTextAlignment = TextAlignment.End,
                                VerticalTextAlignment = TextAlignment.Center,
                                Margin = new Thickness(0, 10, 0, 10),
                                Text = "期望时间："
                            },
                            Date,Time
                        }
                    }
                }
            };
            mainStackLayout.Children.Add(dateStackLayout);
            

            // The button sits inside the scrolled stack instead of being pinned, so it scrolls
            // with the form when the visit rows make the form long.
            Button OKBtn = new Button
            {
                BackgroundColor = Color.FromHex("#009933"),
                TextColor = Color.FromHex("#FFFFFF"),
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                Text = "提交信息"
            };
            mainStackLayout.Children.Add(OKBtn);

            // The frame adds a small margin and padding around the whole stack, and the scroll
            // view wraps the frame, so the form scrolls as one piece.
            ScrollView scrollview = new ScrollView
            {
                Content = new Frame
                {
                    HasShadow = false,
                    Margin = new Thickness(3,3,3,3),
                    Padding = new Thickness(5, 5, 5, 5),
                    CornerRadius = 2,
                    Content = mainStackLayout
                }
            };
                Content = scrollview;
            

            // PropertyChanged fires for every property of the picker, not only the selection, so
            // this lambda runs on many changes. It recomputes all five visibilities from the
            // current SelectedItem each time, so repeated runs give the same result.
            Contact.PropertyChanged+= (s, e) => {
                // Any item other than the visit option takes the else branch. With the two items
                // added here, that means the phone callback, which shows only the phone row and
                // hides the four visit rows.
                if(Contact.SelectedItem.ToString()=="预约上门")
                {
                    nameStackLayout.IsVisible = true;
                    mobileStackLayout.IsVisible = true;
                    addressStackLayout.IsVisible = true;
                    dateStackLayout.IsVisible = true;
                    telStackLayout.IsVisible = false;
                }
                else
                {
                    nameStackLayout.IsVisible = false;
                    mobileStackLayout.IsVisible = false;
                    addressStackLayout.IsVisible = false;
                    dateStackLayout.IsVisible = false;
                    telStackLayout.IsVisible =true;
                }
            };

            // Uses the same recompute-on-any-change approach as the contact picker. The spend row
            // is shown only while the monthly option is selected, and it is hidden for cash or
            // prepaid.
            Pay.PropertyChanged += (s, e) => {
                if (Pay.SelectedItem.ToString() == "月结")
                    priceStackLayout.IsVisible = true;
                else
                    priceStackLayout.IsVisible = false;
            };

            // Reads every control first, including those in hidden rows. It then builds the
            // message and validates in a single pass, and the post happens only if Status is still
            // true after all checks.
            OKBtn.Clicked += async (s, e) =>
            {
                string sex = Sex.SelectedItem.ToString();
                string payment = Pay.SelectedItem.ToString();
                string price = Price.Text;
                string company = Company.Text;
                string connect = Contact.SelectedItem.ToString();
                string tel = Tel.Text;
                string contact = Name.Text;
                string mobile = Mobile.Text;
                string address = Address.Text;
                string day = Date.Date.ToString("yyyy-MM-dd");
                // TimeSpan.ToString gives hours, minutes and seconds, for example 14:00:00.
                string time = Time.Time.ToString();

                // This text holds the success confirmation shown after sending.
                // Each contact branch sets its own text.
                string successmsg = "";

                // The message grows by concatenation in a fixed order. Each field after the first
                // is prefixed with a full-width semicolon and its Chinese label, giving one line
                // of label-value pairs.
                string mailbody = "";
                // Status turns false at the first missing required field. Each check uses the
                // non-short-circuit & with Status, which is false once Status is, so later checks
                // no longer alert. Example: an empty company and an empty phone produce only the
                // company alert.
                bool Status = true;

                mailbody += "性别：" + sex;
                mailbody += "；结算方式：" + payment;
                // Spend is required only for monthly settlement. The amount with its unit is
                // appended even after a failed check, because a failed Status means nothing is
                // sent.
                if (payment == "月结")
                {
                    if (string.IsNullOrEmpty(price)&Status)
                    {
                        Status = false;
                        await DisplayAlert("提醒", "请填写预估差旅消费量！", "确认");
                    }                        
                    mailbody += "；预估差旅消费：" + price + "万";
                }
                // The company is checked on every submit, whichever settlement or contact choice
                // is made.
                if (string.IsNullOrEmpty(company)&Status)
                {
                    Status = false;
                    await DisplayAlert("提醒", "请填写公司名称！", "确认");
                }                    
                mailbody += "；公司：" + company;
                mailbody += "；沟通方式：" + connect;
                // Phone callback branch. Only the phone number is required here, and the
                // confirmation text depends on the time of submission.
                if (connect == "电话回拨")
                {
                    if (string.IsNullOrEmpty(tel)&Status)
                    {
                        Status = false;
                        await DisplayAlert("提醒", "请填写您的电话！", "确认");
                    }                        
                    mailbody += "；电话：" + tel;

                    // Builds today's 09:00 and 17:00 by formatting the current date with a fixed
                    // clock time and parsing it back, then applies strict bounds. At 16:59 the
                    // in-hours text is chosen; at exactly 09:00, at 17:00 or later, the
                    // next-working-day text is used. Only the time of day is compared, not the
                    // weekday.
                    if (DateTime.Now > Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd 09:00:00")) && DateTime.Now < Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd 17:00:00")))
                        successmsg = "您的申请已被受理，我们将尽快与您联系，请保持电话畅通并注意接听021-5550开头的电话！";
                    else
                        successmsg = "您的申请已被受理，目前不是我们的工作时间，我们将在下一个工作日与您联系，请保持电话畅通并注意接听021-5550开头的电话！";
                }
                // Visit branch. Name, mobile and address are checked in that order. The date and
                // time are appended without a check because the pickers always hold a value.
                if (connect == "预约上门")
                {
                    if (string.IsNullOrEmpty(contact)&Status)
                    {
                        Status = false;
                        await DisplayAlert("提醒", "请填写您的姓名！", "确认");
                    }                        
                    if (string.IsNullOrEmpty(mobile)&Status)
                    {
                        Status = false;
                        await DisplayAlert("提醒", "请填写您的手机！", "确认");
                    }                        
                    if (string.IsNullOrEmpty(address)&Status)
                    {
                        Status = false;
                        await DisplayAlert("提醒", "请填写您的地址！", "确认");
                    }                        
                    mailbody += "；姓名：" + contact;
                    mailbody += "；手机：" + mobile;
                    mailbody += "；地址：" + address;
                    mailbody += "；期望拜访时间：" + day + " " + time;

                    // Visits get a single confirmation text with no working-hours distinction,
                    // unlike the phone branch.
                    successmsg = "您的申请已被受理，我们将尽快与您联系进行确认，请保持电话畅通并注意接听021-5550开头的电话！";
                }
                // When any check failed, nothing is posted. The user has seen exactly one alert
                // and stays on the page with the inputs intact.
                if (Status)
                {
                    // The body is built by hand. It starts with an equals sign followed by a JSON
                    // object holding a channel value, the configured password, and a nested object
                    // with the message and a fixed title. Only the message goes through
                    // JsonConvert.ToString, which returns a quoted and escaped JSON string, so
                    // quotes typed by the user do not break the object.
                    var ParJson = new System.Text.StringBuilder();
                    ParJson.Append("={")
                        .Append("\"Channel\":\"10008\",")
                        .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")
                        .Append("\"Cooperation\":{")
                            .Append("\"Msg\":" + JsonConvert.ToString(mailbody) + ",")
                            .Append("\"Title\":\"通过月划算APP提交的预约申请\"")
                        .Append("}")
                        .Append("}");
                    // A refusal shows the service's message and keeps the page. Otherwise the
                    // confirmation alert and the page pop follow.
                    var ResultJson = Http.Post(ApiConfig.DalnoviaApiUrl+ "Common/Cooperation", ParJson.ToString());
                    // The reply is cast to a JObject, and its code field is compared as text. Only
                    // the value 0 is treated as acceptance; any other code takes the early return.
                    var Result = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(ResultJson);
                    if (Json.GetText(Result["code"]) != "0")
                    {
                        await DisplayAlert("提醒", Json.GetText(Result["message"]), "确认");
                        return;
                    }
                    // The confirmation is the text chosen by whichever contact branch ran.
                    await DisplayAlert("提醒", successmsg, "确认");
                    // DisplayAlert's task completes when the alert is dismissed, so the page pops,
                    // animated, only after the user closes the confirmation.
                    await Navigation.PopAsync(true);
                }
            };

        }

        
    }
}
