/*
 * Builds a hotel order detail page entirely inside the constructor. It reads an order code from
 * the incoming JSON string, posts it to the Hotel/OrderInfo endpoint, and renders a header with
 * status and total plus one block per room from the response. Depending on TmcSource,
 * TmcAuditStatus, TmcToOA and StatusName, it adds confirm, send/cancel or approve/reject buttons.
 * Each button calls a Common.Order method and shows the outcome. On success it pushes a new
 * HotelOrderInfo for the same order and removes the current one, which is how the page reloads.
 */
using System;
using System.Text;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Acr.UserDialogs;
using Dalnovia.Common;
using static Dalnovia.Initialization;
using Dalnovia.Pages;
namespace Dalnovia.Pages {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class HotelOrderInfo : ContentPage {
		public HotelOrderInfo (string RequestString) {
			Common.Login.CheckLogin();
			BackgroundColor = Color.FromHex("#F2F2F2");
			BackgroundImageSource = ImageSource.FromResource("Dalnovia.Resource.hotelbg.png");
			Title = "酒店订单";
            // The input is expected to look like {"Request":{"OrderCode":"..."}}, the same shape
            // the buttons build when reloading. If the text is not a JSON object, the `as` cast
            // yields null and the indexing below throws.
            JObject Request = JsonConvert.DeserializeObject(RequestString) as JObject;
			string ApiUrl = ApiConfig.DalnoviaApiUrl;
			StringBuilder RequestBuiler = new StringBuilder();
			string Response = "";
			// The body is "=" followed by JSON assembled by concatenation: Channel comes from the
			// stored ClientCode preference, Password from ApiConfig, and Condition.OrderCode from
			// the request.
			RequestBuiler.Append("={")
						 .Append("\"Channel\":\"" + UserPreferences.Get("ClientCode") + "\",")
						 .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")
						 .Append("\"Condition\":{")
						 .Append("\"OrderCode\":\"" + Json.GetText(Request["Request"]["OrderCode"]) + "\",")
						 .Append("}")
						 .Append("}");
			// Http.Post returns the response text directly, so building the page waits for the
			// server reply before any view exists.
			Response = Http.Post(ApiUrl+"Hotel/OrderInfo",RequestBuiler.ToString());
			JObject Order = JsonConvert.DeserializeObject(Response) as JObject;
			//列表
			StackLayout OrderListView = new StackLayout();
			StackLayout RoomListView = new StackLayout();
			string ApprovalStaff = "";
			// Each entry in result.Rooms becomes one block, and every block repeats the hotel
			// name. If Rooms is missing, the loop fails on a null sequence.
			foreach (JObject Row in Order["result"]["Rooms"]) {
				StackLayout Room = new StackLayout();
				Room.Children.Add(new Label {FontSize=16,FontAttributes=FontAttributes.Bold,Text=Json.GetText(Order["result"]["HotelName"])});
				Room.Children.Add(new Label {FontSize=14,TextColor=Color.FromHex("#666666"),Text=Json.GetText(Row["RoomName"])+" 共"+Json.GetText(Row["Count"])+"间"});
				Room.Children.Add(new Label {FontSize=14,TextColor=Color.FromHex("#666666"),Text="入住期间:"+Json.GetText(Row["StartDate"])+"至"+Json.GetText(Row["EndDate"])});
				Room.Children.Add(new Label {FontSize=14,TextColor=Color.FromHex("#666666"),Text="入住人:"+Json.GetText(Row["Person"])});
				RoomListView.Children.Add(Room);
				// Auditors are gathered per room with a trailing comma each, and duplicates are
				// kept. Rooms with auditors "A" and "B" give "A,B,".
				ApprovalStaff += Json.GetText(Row["AuditStaff"]) + ",";
			}
			// TrimEnd strips every trailing comma, including ones left by empty auditor values, so
			// "A,," becomes "A".
			ApprovalStaff = ApprovalStaff.TrimEnd(',');
			//表头status
			Grid StatusLayout = new Grid {
			    HorizontalOptions = LayoutOptions.Fill,
				Margin = new Thickness(3,3,3,3),
				RowSpacing = 1,
				ColumnSpacing = 0,
				ColumnDefinitions = {new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},}
			};
			//status
			Label StatusText = new Label {HorizontalOptions=LayoutOptions.Start,TextColor=Color.FromHex("#FF4040"),FontSize=14,Text=Dalnovia.Common.Order.OrderStatus(Json.GetText(Order["result"]["TmcSource"]),Json.GetText(Order["result"]["TmcAuditStatus"]),Json.GetText(Order["result"]["TmcToOA"]),ApprovalStaff,Json.GetText(Order["result"]["StatusName"]),"hotel") };
			// Row 0 holds the status text on the left and the total amount on the right. Any
			// action grid is placed in row 1, column 1, under the amount.
			StatusLayout.Children.Add(StatusText,0,0);
			//header
			Label Amount = new Label {HorizontalOptions= LayoutOptions.End,TextColor=Color.FromHex("#FF6600"),FontSize=16,Text="¥"+Json.GetText(Order["result"]["TotalSales"])};
			StatusLayout.Children.Add(Amount,1,0);
			//预订确认
			if (Json.GetText(Order["result"]["TmcSource"])=="1" && Json.GetText(Order["result"]["TmcAuditStatus"])=="1" && Json.GetText(Order["result"]["TmcToOA"])=="1" && Json.GetText(Order["result"]["StatusName"])=="确认") {
				// Star widths 2:3:5 put the button in the widest column, which is half the cell,
				// aligned to its right edge.
				Grid OrderConfirmLayout = new Grid {
				    HorizontalOptions = LayoutOptions.Fill,
					Margin = new Thickness(3,3,3,3),
					RowSpacing = 1,
					ColumnSpacing = 0,
					ColumnDefinitions = {new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)},new ColumnDefinition {Width = new GridLength(3, GridUnitType.Star)},new ColumnDefinition {Width = new GridLength(5, GridUnitType.Star)},}
				};
				Button OrderConfirmButton = new Button {HorizontalOptions=LayoutOptions.End,Text="通知预订",HeightRequest=25,FontSize=12,Margin= new Thickness(0,0,5,0),Padding= new Thickness(0,0,0,0),BackgroundColor=Color.FromHex("#339933"),TextColor=Color.FromHex("#FFFFFF")};
				// Status is a bool. On failure the alert shows and the page stays as it is. On
				// success, the push comes before RemovePage, so the page being removed is no
				// longer on top and Back skips the stale copy.
				OrderConfirmButton.Clicked += async (s, e) => {
					var Status = Dalnovia.Common.Order.OrderConfirm(@"{""OrderType"":""hotel"",""OrderCode"":""" + Json.GetText(Order["result"]["OrderCode"]) + @""",""AuditStatus"":""1""}");
					await DisplayAlert("提示", Status ? "确认预订通知已发送成功" : "确认预订通知发送失败", "确认");
					if (!Status) return;
					await Navigation.PushAsync(new HotelOrderInfo(@"{""Request"":{""OrderCode"":""" + Json.GetText(Order["result"]["OrderCode"]) + @"""}}"));
					Navigation.RemovePage(this);
				};
				OrderConfirmLayout.Children.Add(OrderConfirmButton,2,0);
				StatusLayout.Children.Add(OrderConfirmLayout,1,1);
			}
			//待发送
			if (Json.GetText(Order["result"]["TmcSource"])=="1" && Json.GetText(Order["result"]["TmcAuditStatus"])=="1" && Json.GetText(Order["result"]["TmcToOA"])=="0") {
				// Widths 4:3:3 leave the first 40% empty, and send and cancel share the rest.
				Grid EditLayout = new Grid {
				    HorizontalOptions = LayoutOptions.Fill,
					Margin = new Thickness(3,3,3,3),
					RowSpacing = 1,
					ColumnSpacing = 0,
					ColumnDefinitions = {new ColumnDefinition {Width = new GridLength(4, GridUnitType.Star)},new ColumnDefinition {Width = new GridLength(3, GridUnitType.Star)},new ColumnDefinition {Width = new GridLength(3, GridUnitType.Star)},}
				};
				Button SendButton = new Button {HorizontalOptions=LayoutOptions.Fill,Text="发送",HeightRequest=25,FontSize=12,Margin= new Thickness(0,0,5,0),Padding= new Thickness(0,0,0,0),BackgroundColor=Color.FromHex("#339933"),TextColor=Color.FromHex("#FFFFFF")};
				SendButton.Clicked += async (s, e) => {
					// The payload names the order type, the code and AuditStatus "1". The cancel
					// handler below sends the same shape with "0".
					var Status = Dalnovia.Common.Order.OrderSend(@"{""OrderType"":""hotel"",""OrderCode"":""" + Json.GetText(Order["result"]["OrderCode"]) + @""",""AuditStatus"":""1""}");
					await DisplayAlert("提示", Status ? "订单已发送成功" : "订单发送失败", "确认");
					if (!Status) return;
					await Navigation.PushAsync(new HotelOrderInfo(@"{""Request"":{""OrderCode"":""" + Json.GetText(Order["result"]["OrderCode"]) + @"""}}"));
					Navigation.RemovePage(this);
				};
				EditLayout.Children.Add(SendButton,1,0);
				Button CancelButton = new Button {HorizontalOptions=LayoutOptions.Fill,Text="取消",HeightRequest=25,FontSize=12,Margin= new Thickness(0,0,5,0),Padding= new Thickness(0,0,0,0),BackgroundColor=Color.FromHex("#CC3333"),TextColor=Color.FromHex("#FFFFFF")};
				CancelButton.Clicked += async (s, e) => {
					var Status = Dalnovia.Common.Order.OrderCancel(@"{""OrderType"":""hotel"",""OrderCode"":""" + Json.GetText(Order["result"]["OrderCode"]) + @""",""AuditStatus"":""0""}");
					await DisplayAlert("提示", Status ? "取消通知已发送！" : "取消通知发送失败！", "确认");
					if (!Status) return;
					await Navigation.PushAsync(new HotelOrderInfo(@"{""Request"":{""OrderCode"":""" + Json.GetText(Order["result"]["OrderCode"]) + @"""}}"));
					Navigation.RemovePage(this);
				};
				EditLayout.Children.Add(CancelButton,2,0);
				StatusLayout.Children.Add(EditLayout,1,1);
			}
			//审批
			if (Json.GetText(Order["result"]["TmcSource"])=="1" && Json.GetText(Order["result"]["TmcAuditStatus"])=="0" && ("," + ApprovalStaff + ",").Contains("," + UserPreferences.Get("ContactName") + ",")) {
				Grid AuditLayout = new Grid {
				    HorizontalOptions = LayoutOptions.Fill,
					Margin = new Thickness(3,3,3,3),
					RowSpacing = 1,
					ColumnSpacing = 0,
					ColumnDefinitions = {new ColumnDefinition {Width = new GridLength(4, GridUnitType.Star)},new ColumnDefinition {Width = new GridLength(3, GridUnitType.Star)},new ColumnDefinition {Width = new GridLength(3, GridUnitType.Star)},}
				};
				Button AuditButton = new Button {HorizontalOptions=LayoutOptions.Fill,Text="通过",HeightRequest=25,FontSize=12,Margin= new Thickness(0,0,5,0),Padding= new Thickness(0,0,0,0),BackgroundColor=Color.FromHex("#339933"),TextColor=Color.FromHex("#FFFFFF")};
				AuditButton.Clicked += async (s, e) => {
					// Approving sends AuditStatus "1" through OrderAudit, then reloads the page
					// the same way the other handlers do.
					var Status = Dalnovia.Common.Order.OrderAudit(@"{""OrderType"":""hotel"",""OrderCode"":""" + Json.GetText(Order["result"]["OrderCode"]) + @""",""AuditStatus"":""1""}");
					await DisplayAlert("提示", Status ? "操作成功" : "操作失败", "确认");
					if (!Status) return;
					await Navigation.PushAsync(new HotelOrderInfo(@"{""Request"":{""OrderCode"":""" + Json.GetText(Order["result"]["OrderCode"]) + @"""}}"));
					Navigation.RemovePage(this);
				};
				AuditLayout.Children.Add(AuditButton,1,0);
				Button RefuseButton = new Button {HorizontalOptions=LayoutOptions.Fill,Text="拒绝",HeightRequest=25,FontSize=12,Margin= new Thickness(0,0,5,0),Padding= new Thickness(0,0,0,0),BackgroundColor=Color.FromHex("#CC3333"),TextColor=Color.FromHex("#FFFFFF")};
				RefuseButton.Clicked += async (s, e) => {
					// Rejecting calls the same audit call as approving, with AuditStatus "9"
					// instead of "1".
					var Status = Dalnovia.Common.Order.OrderAudit(@"{""OrderType"":""hotel"",""OrderCode"":""" + Json.GetText(Order["result"]["OrderCode"]) + @""",""AuditStatus"":""9""}");
					await DisplayAlert("提示", Status ? "操作成功" : "操作失败", "确认");
					if (!Status) return;
					await Navigation.PushAsync(new HotelOrderInfo(@"{""Request"":{""OrderCode"":""" + Json.GetText(Order["result"]["OrderCode"]) + @"""}}"));
					Navigation.RemovePage(this);
				};
				AuditLayout.Children.Add(RefuseButton,2,0);
				StatusLayout.Children.Add(AuditLayout,1,1);
			}
			//页面
			Frame FrameStatusLayout = new Frame {HasShadow=false,Margin = new Thickness(3,3,3,3),Padding = new Thickness(3,3,3,3),CornerRadius=2,Content = StatusLayout};
			Frame FrameRoomListView = new Frame {HasShadow=false,Margin = new Thickness(3,3,3,3),Padding = new Thickness(3,3,3,3),CornerRadius=2,Content = RoomListView};
			StackLayout Layout = new StackLayout {Children = {FrameStatusLayout,FrameRoomListView}};
			OrderListView.Children.Add(Layout);
			// OrderListView holds only this one stack, and the ScrollView lets long room lists
			// scroll.
			Content = new ScrollView {Content = OrderListView};
		}
	}
}
