/*
 * Builds a hotel detail page from a JSON request string. It signs and sends a hotel-info query,
 * fetches the client's price markup, then lists each room rate with a per-night average price and
 * a booking button. Below the rates it adds a four-tab panel of hotel text. All of this runs in
 * the constructor, and the HTTP helpers return strings rather than tasks, so both responses are in
 * hand before any layout is built. A booking button pushes an order page carrying a JSON summary
 * of the chosen rate.
 */
using System;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using Dalnovia.Common;
using static Dalnovia.Initialization;

namespace Dalnovia.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class HotelDomesticInfo : ContentPage
    {
		/// <summary>
		/// RequestString must hold a JSON object with a "Hotel" object (HotelID, CheckIn,
		/// CheckOut), plus RoomNumber, StartDate and EndDate, which are read later. The cast at 26
		/// throws if the top level is not an object.
		/// </summary>
		public HotelDomesticInfo(String RequestString)
		{
			// Login.CheckLogin
			Common.Login.CheckLogin();
			// Base address of the hotel API; the method name and query string are appended at 32
			// and sent at 33.
			String url = ApiConfig.ApiUrl + "hotel/";
			BackgroundColor = Color.FromHex("#F2F2F2");
			BackgroundImageSource=ImageSource.FromResource("Dalnovia.Resource.hotelbg.png");

			JObject RequestJson = (JObject)JsonConvert.DeserializeObject(RequestString);
			// 摘要
			String head = "{\"HotelID\":\"" + Json.GetText(RequestJson["Hotel"]["HotelID"]) + "\",\"CheckIn\":\"" + Json.GetText(RequestJson["Hotel"]["CheckIn"]) + "\",\"CheckOut\":\"" + Json.GetText(RequestJson["Hotel"]["CheckOut"]) + "\"}";
			// The signature is the exact head text followed by HotelPassword, lowercased,
			// MD5-hashed and lowercased again. The same head string is signed here and embedded in
			// the query at 32, so any change to its formatting changes both together.
			String sign = (head + ApiConfig.HotelPassword).ToLower();
			sign = Encryption.MD5(sign).ToLower();
			// 请求接口
			String paramString = "DomesticHotelInfo?RequestJson={\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\", \"Sign\":\"" + sign + "\", \"Hotel\":" + head + "}";
			// The full URL is url + "DomesticHotelInfo?RequestJson=" + a JSON object holding the
			// ClientCode preference as Channel, the signature and the head object.
			String GetResult = Common.Http.Get(url + paramString);

			// The response is read for "code", "message" and "result.hotelinfo".
			JObject jhotel = (JObject)JsonConvert.DeserializeObject(GetResult);
			// 房间数
			int RoomNumber = Numberic.ConvertToInt32(Json.GetText(RequestJson["RoomNumber"]), 1);

			// 主布局
			StackLayout layout = new StackLayout();
			// content collects the cards, while layout holds the hotel photo above content; the
			// two are joined at 356.
			StackLayout content = new StackLayout();
			// Any code other than "1" shows only the no-data label with the server message in
			// brackets. In that case no title, photo or client lookup happens.
			if (Json.GetText(jhotel["code"]) != "1")
			{
				Label message = new Label{
					Text="对不起！暂无数据["+Json.GetText(jhotel["message"])+"]"
				};
				content.Children.Add(message);
			}
			else
			{

				StringBuilder Condition = new StringBuilder();
				// The body is "=" followed by a JSON object holding the Channel, DalnoviaPassword
				// and a Condition whose ClientCode comes from the ClientClientCode preference.
				Condition.Append("={")
						.Append("\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\",")
						.Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")
						.Append("\"Condition\":{")
						.Append("\"ClientCode\":\"" + UserPreferences.Get("ClientClientCode") + "\"")
						.Append("}")
				.Append("}");
				// Fetched once per page, so every price below applies the same HotelAddPrice value
				// from this response.
				String GetClient = Http.Post(ApiConfig.DalnoviaApiUrl + "Client/ClientInfo", Condition.ToString());
				JObject clientinfo = (JObject)JsonConvert.DeserializeObject(GetClient);

				// Only the first hotelinfo entry is shown. An empty array falls through to the
				// no-data label at 350.
				if (jhotel["result"]["hotelinfo"].Count() > 0)
				{
					JObject HotelInfo = (JObject)jhotel["result"]["hotelinfo"][0];
					// 页面
					Title = Json.GetText(HotelInfo["name"]);
					// 图片
					StackLayout wrapper = new StackLayout{Padding=new Thickness(0,0,0,0),Margin=new Thickness(0,0,0,0),HorizontalOptions=LayoutOptions.Fill,Children={
							new Image{Source=Json.GetText(HotelInfo["photo"]),Aspect=Aspect.AspectFill,HorizontalOptions=LayoutOptions.Fill}
						}
					};
					layout.Children.Add(wrapper);


					// 酒店相关信息
					StackLayout hotelwrapper = new StackLayout{HorizontalOptions=LayoutOptions.Fill,
						Children={
							new StackLayout{HorizontalOptions=LayoutOptions.Fill,Padding=new Thickness(5,0,0,0),Children={
								new Label{Text=Json.GetText(HotelInfo["name"]),FontSize=18,FontAttributes=FontAttributes.Bold},
								new Label{TextColor=Color.FromHex("#FF6600"),Text=Dalnovia.Common.Hotel.GetStarRate(Json.GetText(HotelInfo["category"])),FontSize=14,FontAttributes=FontAttributes.Bold},
								new Label{Text=Json.GetText(HotelInfo["cityname"])+" "+Json.GetText(HotelInfo["districtname"])+" "+Json.GetText(HotelInfo["address"]),TextColor=Color.FromHex("#999999"),FontSize=11}
							}}
						}
					};

					Frame hotelcard = new Frame{CornerRadius=3,HasShadow=false,Margin=new Thickness(3,3,3,0),Padding=new Thickness(5,5,5,5),BackgroundColor=Color.FromHex("#FFFFFF"),Content=hotelwrapper};
					content.Children.Add(hotelcard);
					// 房型相关
					foreach(JObject Room in HotelInfo["rooms"])
					{
						// 获取房型最低价
						foreach(JObject Rates in Room["rates"])
						{
							// RoomPrice and PriceCount are declared inside the rates loop, so each
							// booking handler captures its own rate's average. Declaring them
							// outside the loop would make every button send the last rate's price.
							decimal RoomPrice = 0;
							Int32 PriceCount = 0;
							foreach(JObject Prices in Rates["prices"])
							{
								// Each night's price goes through AddPrice with the client's
								// HotelAddPrice and "F0", then Convert.ToDecimal, and is added to
								// the rate total.
								RoomPrice = RoomPrice + Convert.ToDecimal(Numberic.AddPrice(Json.GetText(Prices["price"]),Json.GetText(clientinfo["result"]["HotelAddPrice"]),"F0"));
								PriceCount++;
							}

							// A rate whose total is zero, including one with an empty prices
							// array, gets no card. Otherwise the total is divided by the night
							// count. For example, nights priced 300, 320 and 340 give 960 / 3 =
							// 320, while a single night keeps its own price.
							if(RoomPrice>0){
								// 日均价
								RoomPrice = PriceCount>1 ? RoomPrice/PriceCount : RoomPrice;
								// The layout is: image at index 0 and an info stack at index 1.
								// The info stack holds the name label at 0, a row at 1 and the
								// description at 2; that row holds the bed label at 0 and a
								// price-and-button stack at 1, with the Button at index 1. The
								// handler below reaches the button through exactly these indices
								// and casts, so reordering children breaks it.
								StackLayout roomwrapper = new StackLayout { HorizontalOptions=LayoutOptions.Fill,Orientation=StackOrientation.Horizontal,BackgroundColor=Color.FromHex("#FFFFFF"),Padding=new Thickness(2,5,5,5),Children={
										new Image{Source=Json.GetText(Room["img"]),HorizontalOptions=LayoutOptions.Start},
										new StackLayout{HorizontalOptions=LayoutOptions.EndAndExpand,Children={
												new Label{FontSize=16,HorizontalOptions=LayoutOptions.Fill,FontAttributes=FontAttributes.Bold,VerticalTextAlignment=TextAlignment.Start,Text=Json.GetText(Room["name"])+" "+Json.GetText(Rates["desc"])},
												new StackLayout{Orientation=StackOrientation.Horizontal,HorizontalOptions=LayoutOptions.Fill,Children={
														new Label{FontSize=14,FontAttributes=FontAttributes.Bold,VerticalTextAlignment=TextAlignment.Start,HorizontalOptions=LayoutOptions.StartAndExpand,Text=Json.GetText(Room["bed"])},
														new StackLayout{HorizontalOptions=LayoutOptions.StartAndExpand,Orientation=StackOrientation.Horizontal,Padding=new Thickness(0,0,4,0),Children={
																new Label{TextColor=Color.FromHex("#FF6600"),FontSize=16,FontAttributes=FontAttributes.Bold,VerticalTextAlignment=TextAlignment.Center,HorizontalOptions=LayoutOptions.StartAndExpand,Text="日均价:¥"+RoomPrice.ToString()},
																new Button { Text = "预订",FontSize=12,HorizontalOptions=LayoutOptions.End, BackgroundColor=Color.FromHex("#FF571A"),TextColor=Color.FromHex("#FFFFFF"),HeightRequest=25,WidthRequest=50,Padding=new Thickness(2,2,2,2) }
															}
														}
													}
												},
												new Label{FontSize=12,VerticalTextAlignment=TextAlignment.Center,TextColor=Color.FromHex("#999999"),Text=Json.GetText(Room["desc"])}
											}
										}
									}
								};

								// 绑定事件
								StackLayout roombutton = (StackLayout)((StackLayout)((StackLayout)roomwrapper.Children[1]).Children[1]).Children[1];
								// 事件
								((Button)roombutton.Children[1]).Clicked += async (object s, EventArgs e) =>
								{
									// The order JSON is built at tap time from the captured
									// HotelInfo, Room, this rate's RoomPrice, RoomNumber and
									// RequestJson.
									StringBuilder Order = new StringBuilder();

									// JsonConvert.ToString yields quoted, escaped string literals
									// for the text fields, so no quotes are added around them.
									// Dates, price, number and paytype are placed inside quotes as
									// they are. The dates come from StartDate and EndDate, not
									// from the Hotel.CheckIn and CheckOut values used in the
									// query.
									Order.Append("{")
									.Append("\"hotelname\":" + JsonConvert.ToString(Json.GetText(HotelInfo["name"])) + ",")
									.Append("\"hoteltel\":" + JsonConvert.ToString(Json.GetText(HotelInfo["tel"])) + ",")
									.Append("\"hotelcity\":" + JsonConvert.ToString(Json.GetText(HotelInfo["city"])) + ",")
									.Append("\"hoteladdress\":" + JsonConvert.ToString(Json.GetText(HotelInfo["address"])) + ",")
									.Append("\"roomname\":" + JsonConvert.ToString(Json.GetText(Room["name"])) + ",")
									.Append("\"startdate\":\"" + Json.GetText(RequestJson["StartDate"]) + "\",")
									.Append("\"enddate\":\"" + Json.GetText(RequestJson["EndDate"]) + "\",")
									.Append("\"price\":\"" + RoomPrice.ToString() + "\",")
									.Append("\"number\":\"" + RoomNumber.ToString() + "\",")
									.Append("\"paytype\":\"" + Dalnovia.Common.Hotel.GetPaymentType(Json.GetText(Room["PaymentType"])) + "\"")
									.Append("}");

									// Hands the order string to HotelOrderBook on the navigation
									// stack, so back navigation returns to this page.
									await Navigation.PushAsync(new HotelOrderBook(Order.ToString()));
								};


								// 房型区域
								Frame roomcard = new Frame{CornerRadius=3,HasShadow=false,Margin=new Thickness(3,3,3,0),Padding=new Thickness(2,0,0,0),BackgroundColor=Color.FromHex("#FF571A"),Content=roomwrapper};
								// Cards are appended room by room, then rate by rate. The orange
								// frame background shows through the 2-unit left padding as a
								// strip beside the white room row.
								content.Children.Add(roomcard);
							}
						}
					}

					// 酒店信息
					#region 酒店信息
					Grid NavigationGrid = new Grid
					{ 
						HorizontalOptions=LayoutOptions.StartAndExpand,
						RowSpacing=0,ColumnSpacing=0,
						Padding = new Thickness(0,0,0,0),
						ColumnDefinitions = {
							new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
							new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
							new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) },
							new ColumnDefinition { Width = new GridLength(0.25, GridUnitType.Star) }
						}
					};

					#region 设施服务
					// Amenities is the initially selected tab: its orange text here and orange
					// underline at 183 match AmenitiesLabel being the only visible label at 266.
					Button AmenitiesButton = new Button
					{
						HorizontalOptions = LayoutOptions.Fill,
						Text = "设施服务",
						FontSize=16,
						FontAttributes=FontAttributes.Bold,
						BackgroundColor = Color.Transparent,
						TextColor=Color.FromHex("#FF571A")
					};
					// The outer stack's 1-unit bottom padding lets its background show as a line
					// under the white inner stack. The colour of that line marks the selected tab.
					StackLayout AmenitiesStackLayout = new StackLayout {
						Padding = new Thickness(0,0,0,1),
						BackgroundColor =  Color.FromHex("#FF571A"),
						Children ={
							new StackLayout{
								HorizontalOptions=LayoutOptions.Fill,Padding = new Thickness(0,0,0,0),
								BackgroundColor = Color.FromHex("#FFFFFF"),
								Children ={AmenitiesButton}
							}
						}
					};
					// Four 0.25-star columns split the width equally. The tab order by column is
					// Amenities, Features, Description, Traffic.
					NavigationGrid.Children.Add(AmenitiesStackLayout, 0, 0);
					#endregion
					#region 特色介绍
					Button FeaturesButton = new Button
					{
						HorizontalOptions = LayoutOptions.Fill,
						Text = "特色介绍",
						FontSize=16,
						FontAttributes=FontAttributes.Bold,
						BackgroundColor = Color.Transparent,
						TextColor=Color.FromHex("#333333")
					};
					// Unselected tabs start with a grey underline and dark text; the handlers
					// below swap these colours.
					StackLayout FeaturesStackLayout = new StackLayout {
						Padding = new Thickness(0,0,0,1),
						BackgroundColor =  Color.FromHex("#EEEEEE"),
						Children ={
							new StackLayout{
								HorizontalOptions=LayoutOptions.Fill,Padding = new Thickness(0,0,0,0),
								BackgroundColor = Color.FromHex("#FFFFFF"),
								Children ={FeaturesButton}
							}
						}
					};
					NavigationGrid.Children.Add(FeaturesStackLayout, 1, 0);
					#endregion
					#region 酒店描述
					Button DescriptionButton = new Button
					{ 
						HorizontalOptions = LayoutOptions.Fill,
						Text="酒店描述",
						FontSize=16,
						FontAttributes=FontAttributes.Bold,
						BackgroundColor=Color.Transparent,
						TextColor=Color.FromHex("#333333")
					};
					StackLayout DescriptionStackLayout = new StackLayout { Padding = new Thickness(0,0,0,1),BackgroundColor = Color.FromHex("#EEEEEE"),
						Children ={
							new StackLayout{
								HorizontalOptions=LayoutOptions.Fill,Padding = new Thickness(0,0,0,0),
								BackgroundColor = Color.FromHex("#FFFFFF"),
								Children ={DescriptionButton}
							}
						}
					};

					// Description takes the third column even though its label comes second in
					// navcontent at 268.
					NavigationGrid.Children.Add(DescriptionStackLayout, 2, 0);
					#endregion
					#region 交通状况
					Button TrafficButton = new Button
					{
						HorizontalOptions = LayoutOptions.Fill,
						Text="交通状况",
						FontSize=16,
						FontAttributes=FontAttributes.Bold,
						BackgroundColor=Color.Transparent,
						TextColor=Color.FromHex("#333333")
					};
					StackLayout TrafficStackLayout = new StackLayout { Padding = new Thickness(0,0,0,1),BackgroundColor = Color.FromHex("#EEEEEE"),
						Children ={
							new StackLayout{
								HorizontalOptions=LayoutOptions.Fill,Padding = new Thickness(0,0,0,0),
								BackgroundColor = Color.FromHex("#FFFFFF"),
								Children ={TrafficButton}
							}
						}
					};
					// Traffic fills the last of the four columns.
					NavigationGrid.Children.Add(TrafficStackLayout, 3, 0);
					#endregion

					// 显示区域
					StackLayout navcontent = new StackLayout();
					navcontent.Children.Add(NavigationGrid);


					// The labels are stacked in a different order from the tabs. Only one is
					// visible at a time, so the stacking order does not show. The description text
					// is read from the "dec" key.
					Label AmenitiesLabel = new Label{FontSize=14,LineHeight=1.5,Margin=new Thickness(5,5,5,5),TextColor=Color.FromHex("#666666"),IsVisible=true,Text=Json.GetText(HotelInfo["generalamenities"])}; 
					navcontent.Children.Add(AmenitiesLabel);
					Label DescriptionLabel = new Label{FontSize=14,LineHeight=1.5,Margin=new Thickness(5,5,5,5),TextColor=Color.FromHex("#666666"),IsVisible=false,Text=Json.GetText(HotelInfo["dec"])}; 
					navcontent.Children.Add(DescriptionLabel);
					Label FeaturesLabel = new Label{FontSize=14,LineHeight=1.5,Margin=new Thickness(5,5,5,5),TextColor=Color.FromHex("#666666"),IsVisible=false,Text=Json.GetText(HotelInfo["features"])}; 
					navcontent.Children.Add(FeaturesLabel);
					Label TrafficLabel = new Label{FontSize=14,LineHeight=1.5,Margin=new Thickness(5,5,5,5),TextColor=Color.FromHex("#666666"),IsVisible=false,Text=Json.GetText(HotelInfo["traffic"])}; 
					navcontent.Children.Add(TrafficLabel);

					// 描述
					DescriptionButton.Clicked += (object s,EventArgs e)=>{
						// Each of the four handlers sets all twelve properties: one label visible,
						// plus one button text and one underline orange, with the rest reset. A
						// new tab would have to be added to every handler.
						DescriptionLabel.IsVisible= true;
						FeaturesLabel.IsVisible = false;
						AmenitiesLabel.IsVisible= false;
						TrafficLabel.IsVisible= false;

						DescriptionButton.TextColor=Color.FromHex("#FF571A");
						FeaturesButton.TextColor=Color.FromHex("#333333");
						AmenitiesButton.TextColor=Color.FromHex("#333333");
						TrafficButton.TextColor=Color.FromHex("#333333");

						DescriptionStackLayout.BackgroundColor =Color.FromHex("#FF571A");
						FeaturesStackLayout.BackgroundColor = Color.FromHex("#EEEEEE");
						AmenitiesStackLayout.BackgroundColor = Color.FromHex("#EEEEEE");
						TrafficStackLayout.BackgroundColor = Color.FromHex("#EEEEEE");
					};
					// 特色
					FeaturesButton.Clicked += (object s,EventArgs e)=>{
						// Same pattern as the description handler, with Features as the selected
						// tab.
						DescriptionLabel.IsVisible= false;
						FeaturesLabel.IsVisible = true;
						AmenitiesLabel.IsVisible= false;
						TrafficLabel.IsVisible= false;

						DescriptionButton.TextColor=Color.FromHex("#333333");
						FeaturesButton.TextColor=Color.FromHex("#FF571A");
						AmenitiesButton.TextColor=Color.FromHex("#333333");
						TrafficButton.TextColor=Color.FromHex("#333333");

						DescriptionStackLayout.BackgroundColor =Color.FromHex("#EEEEEE");
						FeaturesStackLayout.BackgroundColor =Color.FromHex("#FF571A");
						AmenitiesStackLayout.BackgroundColor =Color.FromHex("#EEEEEE");
						TrafficStackLayout.BackgroundColor =Color.FromHex("#EEEEEE");
					};
					// 设施
					AmenitiesButton.Clicked += (object s,EventArgs e)=>{
						// Re-selecting Amenities restores the initial state set at construction.
						DescriptionLabel.IsVisible= false;
						FeaturesLabel.IsVisible = false;
						AmenitiesLabel.IsVisible= true;
						TrafficLabel.IsVisible= false;

						DescriptionButton.TextColor=Color.FromHex("#333333");
						FeaturesButton.TextColor=Color.FromHex("#333333");
						AmenitiesButton.TextColor=Color.FromHex("#FF571A");
						TrafficButton.TextColor=Color.FromHex("#333333");

						DescriptionStackLayout.BackgroundColor =Color.FromHex("#EEEEEE");
						FeaturesStackLayout.BackgroundColor =Color.FromHex("#EEEEEE");
						AmenitiesStackLayout.BackgroundColor =Color.FromHex("#FF571A");
						TrafficStackLayout.BackgroundColor =Color.FromHex("#EEEEEE");
					};
					// 交通
					TrafficButton.Clicked += (object s,EventArgs e)=>{
						// Same pattern, with Traffic as the selected tab.
						DescriptionLabel.IsVisible= false;
						FeaturesLabel.IsVisible = false;
						AmenitiesLabel.IsVisible= false;
						TrafficLabel.IsVisible= true;

						DescriptionButton.TextColor=Color.FromHex("#333333");
						FeaturesButton.TextColor=Color.FromHex("#333333");
						AmenitiesButton.TextColor=Color.FromHex("#333333");
						TrafficButton.TextColor=Color.FromHex("#FF571A");

						DescriptionStackLayout.BackgroundColor =Color.FromHex("#EEEEEE");
						FeaturesStackLayout.BackgroundColor =Color.FromHex("#EEEEEE");
						AmenitiesStackLayout.BackgroundColor =Color.FromHex("#EEEEEE");
						TrafficStackLayout.BackgroundColor =Color.FromHex("#FF571A");
					};

					// Wraps the tab strip and the four labels in one card placed after all room
					// cards.
					Frame hotelinfocard = new Frame{CornerRadius=3,HasShadow=false,Margin=new Thickness(3,3,3,0),Padding=new Thickness(2,0,0,0),BackgroundColor=Color.FromHex("#FFFFFF"),Content=navcontent};
					content.Children.Add(hotelinfocard);
					#endregion
				}
				else
				{
					// Reached when the hotelinfo array is empty; it shows the same bracketed
					// message as 44.
					Label message = new Label{
						Text="对不起！暂无数据["+Json.GetText(jhotel["message"])+"]"
					};
					content.Children.Add(message);
				}
			}
			// On the success path, layout ends up holding the photo and then the cards; on either
			// no-data path, it holds only the message.
			layout.Children.Add(content);
			// The ScrollView lets a long list of room cards and hotel text scroll, with 5 units of
			// padding at the bottom.
			Content = new ScrollView{ Padding=new Thickness(0,0,0,5),Content=layout};
		}
    }
}
