// Hotels: search, detail, booking, order list and detail, notice, through the real pages on the phone stand-in.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Dalnovia.Pages;
using DalnoviaHost;
using Xunit;

using static Dalnovia.Tests.TestApp;

namespace Dalnovia.Tests
{
    /// <summary>
    /// Each test signs in and works through the hotel pages, reading screens as element texts with
    /// their numbers removed. Prices are not written out: the daily average read from the detail
    /// page is multiplied by nights and rooms and compared with the booking page or order list.
    /// Order tests end on the order list or detail and check the status label the booking or
    /// approval produced; the last test also opens the notice with the server stopped.
    /// </summary>
    public class HotelTests
    {
        /// <summary>
        /// Prices are parsed and formatted with it, so a decimal point is read and written whatever
        /// the UI culture is.
        /// </summary>
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        // The screen's element texts, without their numbers.
        static string[] Texts(Phone p) => p.Screen().Split('\n').Select(l => Regex.Match(l.TrimEnd('\r'), @"^\s*\d+ [ *] (.*)$"))
            .Where(m => m.Success).Select(m => m.Groups[1].Value).ToArray();

        /// <summary>
        /// Takes the first 日均价:¥ amount on the screen; with no match, parsing an empty string
        /// throws and the test fails.
        /// </summary>
        static decimal AveragePrice(Phone p) => decimal.Parse(Regex.Match(p.Screen(), @"日均价:¥([\d.]+)").Groups[1].Value, Invariant);

        static void PickCity(Phone p, string tab, string city)
        {
            // Taps the current city 上海 to open the picker, then the tab and the city.
            p.Tap("上海");
            p.Tap(tab);
            p.Tap(city);
        }

        static void ChooseGuestAndSubmit(Phone p, string guest)
        {
            p.Tap("选择入住人");
            p.Check(guest);
            p.Tap("确认选择");
            p.Tap("提交订单");
            // The success alert must carry an order number starting with H before the order list
            // shows.
            Assert.StartsWith("系统提醒\n订单提交成功，订单号：H", p.Alert);
            p.Answer("确定");
            Assert.IsType<HotelOrderList>(p.Top);
        }

        [Fact]
        public void DomesticSearchDetailAndBookingReachTheOrderList()
        {
            using var app = new TestApp();
            var p = app.SignIn("wangjg", "wang123").Phone;
            p.Tap("hotel.png");
            // Moving the Day(2) date to Day(4) makes a stay of 3 nights from Day(1); picker index
            // 1 is 2 rooms.
            p.Tap(Day(2));
            PickDate(p, DateTime.Today.AddDays(4));
            p.Pick("房间数", 1);
            p.Tap("酒店查询");

            Assert.IsType<HotelDomestic>(p.Top);
            // The first page holds these four hotels with its previous-page button disabled; the
            // tapped hotel is on the second page.
            Assert.Equal(new[] { "外滩华庭酒店", "陆家嘴商务酒店", "虹桥机场快捷酒店", "静安寺精品酒店" }, Texts(p).Where(t => t.EndsWith("酒店")));
            Assert.Contains("[Button 上一页] (disabled)", Texts(p));
            p.Tap("下一页");
            Assert.Contains("[Button 下一页] (disabled)", Texts(p));
            p.Tap("徐家汇华美达酒店");

            Assert.Equal(new[] { "徐家汇华美达酒店", "★★★ 舒适", "上海 徐汇区 漕溪北路88号", "标准大床房 不含早", "大床1.5米" }, Texts(p).Take(5));
            p.Tap("交通状况");
            Assert.Contains("地铁1号线、9号线徐家汇站步行4分钟", Texts(p));
            decimal average = AveragePrice(p);
            p.Tap("预订");

            Assert.Contains("标准大床房  共 3 晚", Texts(p));
            // The room count chosen on the search form reaches the booking page, whose picker
            // offers 1 to 10 rooms.
            Assert.Contains("[Picker : 2间]  0 1间 | 1 2间 | 2 3间 | 3 4间 | 4 5间 | 5 6间 | 6 7间 | 7 8间 | 8 9间 | 9 10间", Texts(p));
            ChooseGuestAndSubmit(p, "王建国");
            // The total is the daily average × 3 nights × 2 rooms, so an average of 500.00 gives
            // ¥3000.00.
            Assert.Equal(new[] { "徐家汇华美达酒店", "王建国", $"标准大床房  入住期间:{Day(1)} - {Day(4)}", "待发送", "¥" + (average * 3 * 2).ToString("F2", Invariant) },
                Texts(p).Take(5));
        }

        [Fact]
        public void InternationalSearchPagesAndBooks()
        {
            using var app = new TestApp();
            var p = app.SignIn("wangjg", "wang123").Phone;
            p.Tap("hotel.png");
            p.Tap("国际");
            PickCity(p, "国际", "东京");
            p.Pick("房间数", 1);
            p.Tap("酒店查询");

            Assert.IsType<HotelInternational>(p.Top);
            Assert.Equal(new[] { "新宿华盛顿酒店", "新宿区西新宿3-2-9", "标准单人房" }, Texts(p).Take(3));
            Assert.Matches(@"^日均价:¥\d+", Texts(p)[3]);
            p.Tap("下一页");
            Assert.Equal(new[] { "池袋太阳城酒店", "丰岛区东池袋3-1-5", "商务单人房" }, Texts(p).Take(3));
            p.Tap("预订");

            Assert.IsType<HotelOrderBook>(p.Top);
            Assert.Contains("[Picker : 2间]", p.Screen());
            p.Tap("提交订单");
            Assert.Equal("系统提醒\n请选择最少一个乘客信息", p.Alert);
            p.Answer("确定");
            Assert.IsType<HotelOrderBook>(p.Top);
            ChooseGuestAndSubmit(p, "李娜");
            // This order lands as 待审批, where the domestic one landed as 待发送.
            Assert.Equal(new[] { "池袋太阳城酒店", "李娜", $"商务单人房  入住期间:{Day(1)} - {Day(2)}", "待审批" }, Texts(p).Take(4));
        }

        [Fact]
        public void ACityWithoutHotelsShowsTheNoDataLabelOnBothLists()
        {
            using var app = new TestApp();
            var p = app.SignIn("wangjg", "wang123").Phone;
            p.Tap("hotel.png");
            PickCity(p, "国内", "广州");
            p.Tap("酒店查询");
            // Only the no-data message is on screen, with no hotels or pager buttons.
            Assert.Equal(new[] { "对不起！暂无数据[没有找到符合条件的酒店]" }, Texts(p));

            p.Back();
            p.Tap("国际");
            p.Tap("酒店查询");
            Assert.IsType<HotelInternational>(p.Top);
            Assert.Equal(new[] { "对不起！暂无数据[没有找到符合条件的酒店]" }, Texts(p));
        }

        [Fact]
        public void TheRoomCountChosenOnTheBookingPageIsOrderedWithItsTotal()
        {
            using var app = new TestApp();
            var p = app.SignIn("wangjg", "wang123").Phone;
            p.Tap("hotel.png");
            p.Type("酒店关键字", "外滩");
            p.Tap("酒店查询");
            Assert.Equal(new[] { "外滩华庭酒店" }, Texts(p).Where(t => t.EndsWith("酒店")));
            p.Tap("外滩华庭酒店");
            decimal average = AveragePrice(p);
            p.Tap("预订");
            // Index 2 is 3 rooms; with the default single night the total is the average × 3.
            p.Pick("房间数", 2);
            string total = "¥" + (average * 3).ToString("F2", Invariant);
            Assert.Contains(total, Texts(p));

            ChooseGuestAndSubmit(p, "王建国");
            p.Tap("外滩华庭酒店");
            // The order detail starts with the status and the same total, and its room line shows
            // the count.
            Assert.Equal(new[] { "待发送", total }, Texts(p).Take(2));
            Assert.Contains("豪华大床房 共3间", Texts(p));
        }

        [Fact]
        public void AnApproverApprovesAndSendsAHotelOrder()
        {
            using var app = new TestApp();
            var p = app.SignIn("wangjg", "wang123").Phone;
            p.Do("tab 2");
            p.Tap("酒店订单");
            // The approver opens an existing pending order from the orders tab; each step below is
            // confirmed in an alert before the status and buttons change.
            Assert.Equal(new[] { "陆家嘴商务酒店", "李娜", $"商务大床房  入住期间:{Day(6)} - {Day(8)}", "待审批", "¥1302.00" }, Texts(p).Take(5));
            p.Tap("陆家嘴商务酒店");
            Assert.Equal(new[] { "待审批", "¥1302.00", "[Button 通过]", "[Button 拒绝]", "陆家嘴商务酒店", "商务大床房 共1间" }, Texts(p).Take(6));

            p.Tap("通过");
            p.Answer("确认");
            // After approval the status is 待发送 and the buttons become 发送 and 取消; sending then
            // moves it to the supplier-confirmation label.
            Assert.Equal(new[] { "待发送", "¥1302.00", "[Button 发送]", "[Button 取消]" }, Texts(p).Take(4));
            p.Tap("发送");
            p.Answer("确认");
            Assert.Equal(new[] { "预订,待供应商确认", "¥1302.00", "陆家嘴商务酒店" }, Texts(p).Take(3));
        }

        [Fact]
        public void TheNoticeShowsTheHotelText()
        {
            using var app = new TestApp();
            var p = app.SignIn("wangjg", "wang123").Phone;
            p.Tap("hotel.png");
            p.Tap("酒店预订须知");
            Assert.IsType<HotelNotice>(p.Top);
            Assert.Contains("1. 入住时间为14:00以后", p.Screen());

            p.Back();
            // Stopping the server after the first visit makes the second fetch fail; the page must
            // still open and record no crash.
            app.StopServer();
            p.Tap("酒店预订须知");
            Assert.IsType<HotelNotice>(p.Top);
            Assert.Equal(2, Texts(p).Length);                    // the title and why the text is missing
            Assert.Empty(p.Crashes);
        }
    }
}
