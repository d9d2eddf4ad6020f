// Flights: the search form and its pickers, domestic and international results, booking and the
// flight order list, through the real pages on the phone stand-in against the API stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Dalnovia.Pages;
using DalnoviaHost;
using Xunit;

using static Dalnovia.Tests.TestApp;

namespace Dalnovia.Tests
{
    /// <summary>
    /// Each test signs in, opens the flight page from the home icon and drives it like a user: taps
    /// by visible text, reads values from the item list, and checks titles, screen text, alerts and
    /// the page on top. Fares are checked as numbers the screens derive, such as a fare plus the
    /// company's fixed 30, or fare plus taxes times passengers. Booking tests go on into the order
    /// list, so they show that what was chosen on one page arrives on the next.
    /// </summary>
    public class FlightTests
    {
        // Taps the n-th (from 0) item showing text.
        static void TapNth(Phone p, string text, int n) => p.Do("tap " + Items(p).Where(i => i.Text.Contains(text)).ElementAt(n).N);

        // The text of the item after the label showing text (a form field's value).
        static string After(Phone p, string label)
        {
            // If no item has exactly the label's text, FindIndex gives -1 and the first item's
            // text is returned.
            var items = Items(p);
            return items[items.FindIndex(i => i.Text == label) + 1].Text;
        }

        static Phone OpenFlight(TestApp app)
        {
            app.SignIn("wangjg", "wang123");
            app.Phone.Tap("flight.png");
            Assert.IsType<Flight>(app.Phone.Top);
            return app.Phone;
        }

        [Fact]
        public void DomesticSearchAndBookingReachTheOrderListWithTheOrder()
        {
            using var app = new TestApp();
            var p = OpenFlight(app);
            p.Tap("机票查询");
            // The default search joins the two airports with the date Day(1) into the result
            // page's title.
            Assert.Equal("上海虹桥-北京首都(" + Day(1) + ")", p.Top.Title);
            Assert.Contains("MU5101(333)", p.Screen());
            Assert.Equal("¥1020", After(p, "09:20"));           // 经济舱8折 990 + the company's 30

            p.Tap("MU5101");
            // The second 预订 on the opened flight is the full-fare economy cabin, 1270 on the
            // booking page.
            TapNth(p, "预订", 1);
            Assert.IsType<FlightOrderBook>(p.Top);
            Assert.Contains("经济舱  票价：¥1270   机建+燃油：¥70.00", p.Screen());
            // Submitting with no passenger is refused with an alert and the page stays.
            p.Tap("提交订单");
            Assert.Contains("请选择最少一个乘客信息", p.Alert);
            p.Answer("确定");

            p.Tap("+ 选择乘客");
            p.Check("王建国");
            p.Check("刘洋");
            p.Tap("确认选择");
            Assert.Contains("身份证：320102199211110051", p.Screen());
            // The total is fare plus taxes for each passenger: (1270 + 70) × 2 = 2680.00.
            Assert.Equal("¥2680.00", After(p, "总额："));
            p.Tap("提交订单");
            Assert.Contains("已提交成功", p.Alert);
            p.Answer("确定");

            Assert.IsType<FlightOrderList>(p.Top);
            // The new order comes first, with the passengers joined by ";", the date, flight and
            // times, the status and the total without decimals.
            Assert.Equal(new[] { "王建国;刘洋", Day(1) + "  MU5101  上海07:00 - 北京09:20", "待发送", "¥2680" },
                Items(p).Take(4).Select(i => i.Text));
            // The second page holds one more order and its next-page button is disabled, so the
            // list ends there.
            p.Tap("下一页");
            Assert.Contains("MU5102  北京10:00 - 上海12:15", p.Screen());
            Assert.Contains("[Button 下一页] (disabled)", p.Screen());
            Assert.Empty(p.Crashes);
        }

        [Fact]
        public void EachInternationalCardBooksItsOwnFlightsAtItsFareEveryTime()
        {
            using var app = new TestApp();
            var p = OpenFlight(app);
            p.Tap("国际");
            p.Tap("北京首都");
            p.Tap("国际");
            p.Tap("东京");
            p.Tap("机票查询");
            Assert.Contains("东航 MU523", p.Screen());
            Assert.Contains("全日空 NH968", p.Screen());

            TapNth(p, "预订", 0);                                 // MU523 特惠 1650 + 420 tax + 30
            Assert.Contains("上海 09:00 - 东京 11:50", p.Screen());
            Assert.Contains("经济舱  票价：¥2100", p.Screen());
            p.Back();
            // Index 3 skips the first card's buttons; MU523 being absent shows the booking page
            // took only the tapped card's flights, and 2330 shows the first booking's fare was not
            // reused.
            TapNth(p, "预订", 3);                                 // the second card's 特惠
            string book = p.Screen();
            Assert.Contains("NH968", book);
            Assert.DoesNotContain("MU523", book);
            Assert.Contains("经济舱  票价：¥2330", book);

            p.Tap("+ 选择乘客");
            p.Check("ZHANG WEI");
            p.Tap("确认选择");
            Assert.Equal("¥2330.00", After(p, "总额："));
            p.Tap("提交订单");
            p.Answer("确定");
            Assert.Equal(new[] { "ZHANG WEI", Day(1) + "  NH968  上海14:55 - 东京17:45" }, Items(p).Take(2).Select(i => i.Text));
            Assert.Equal("¥2330", Items(p)[3].Text);
            Assert.Empty(p.Crashes);
        }

        [Fact]
        public void AReturnWithATransferPricesEverySegmentWithTheFareOnTheLast()
        {
            using var app = new TestApp();
            var p = OpenFlight(app);
            p.Tap("国际");
            p.Tap("往返");
            p.Tap("上海虹桥");
            p.Tap("北京");
            p.Tap("北京首都");
            p.Tap("国际");
            p.Tap("L");
            p.Tap("伦敦");
            p.Tap("机票查询");
            Assert.Contains("中转香港", p.Screen());
            Assert.Contains("国泰 CX391/国泰 CX255", p.Screen());

            // Outbound and return each have two segments: 3600 + 1500 each way, plus the company's
            // 30, gives (3600 + 1500) × 2 + 30 = 10230.
            TapNth(p, "预订", 2);                                 // CX both ways, 特惠: 3600+1500 out, 3600+1500 back
            var trips = Items(p).Select(i => i.Text).Where(t => t.StartsWith("20")).ToList();
            // Only item texts starting with "20" are kept, the dated segment lines in travel
            // order.
            Assert.Equal(new[] { Day(1) + "  CX391", Day(1) + "  CX255", Day(2) + "  CX254", Day(3) + "  CX390" }, trips);
            // Three of the four segments show ¥0, so the whole fare sits on one segment only.
            Assert.Equal(3, Regex.Matches(p.Screen(), "票价：¥0 ").Count);
            Assert.Contains("经济舱  票价：¥10230", p.Screen());
            p.Tap("+ 选择乘客");
            p.Check("WANG JIANGUO");
            p.Tap("确认选择");
            Assert.Equal("¥10230.00", After(p, "总额："));
        }

        [Fact]
        public void TheCityAndDatePickersHandTheirChoiceBackToTheForm()
        {
            using var app = new TestApp();
            var p = OpenFlight(app);
            // Tapping the form's current city opens the picker; each choice must replace that
            // field's value, read back through After.
            p.Tap("上海虹桥");
            p.Tap("北京");                                        // 热门
            Assert.Equal("北京", After(p, "出发城市"));
            p.Tap("北京首都");
            p.Tap("S");
            p.Tap("深圳");
            Assert.Equal("深圳", After(p, "到达城市"));
            p.Tap("深圳");
            // A typed keyword filters the city list before the result is tapped.
            p.Type("请输入城市关键字", "杭");
            p.Tap("杭州");
            Assert.Equal("杭州", After(p, "到达城市"));
            p.Tap("北京");
            p.Tap("国际");
            p.Tap("新加坡");
            Assert.Equal("新加坡", After(p, "出发城市"));

            // The date field opens a calendar; the return date field is there only once 往返 is
            // chosen.
            p.Tap(Day(1));
            PickDate(p, DateTime.Today.AddDays(3));
            Assert.Equal(Day(3), After(p, "出发日期"));
            p.Tap("往返");
            p.Tap(Day(2));
            PickDate(p, DateTime.Today.AddDays(9));
            Assert.Equal(Day(9), After(p, "返回日期"));
            Assert.IsType<Flight>(p.Top);
        }

        [Fact]
        public void ARouteWithoutFlightsShowsNoData()
        {
            using var app = new TestApp();
            var p = OpenFlight(app);
            p.Tap("上海虹桥");
            p.Type("请输入城市关键字", "南");
            p.Tap("南京");
            p.Tap("机票查询");
            // With no flights the list holds exactly one item carrying the server's reason.
            Assert.Equal("对不起！暂无数据[没有符合条件的航班]", Items(p).Single().Text);
        }

        [Fact]
        public void TheNoticeShowsTheServersFlightText()
        {
            using var app = new TestApp();
            var p = OpenFlight(app);
            p.Tap("机票预订须知");
            Assert.IsType<FlightNotice>(p.Top);
            Assert.Contains("国际航班请使用护照预订", p.Screen());
        }
    }
}
