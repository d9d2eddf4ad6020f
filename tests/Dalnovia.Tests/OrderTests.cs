// The 订单 tab and the order actions: the lists page and open an order's detail, each detail button
// (Common.Order) moves the order as the server records it, and an approver's reminder on 首页 opens
// the order; through the real pages on the phone stand-in against the API stand-in.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Dalnovia.Pages;
using DalnoviaHost;
using Xunit;

namespace Dalnovia.Tests
{
    public class OrderTests
    {
        // The screen's numbered items, joined by "|"; {+N} in an expectation is the day N days from today.
        static string Screen(Phone p) =>
            string.Join("|", Regex.Matches(p.Screen(), @"^\s*\d+ [ *] (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value.Trim()));

        /// <summary>
        /// Turns each {+N} or {-N} into DateTime.Today plus N days as yyyy-MM-dd, so {+12} becomes
        /// the date twelve days from today and {-10} the date ten days before it; the pattern needs
        /// the sign, so a bare {12} is left as it is.
        /// </summary>
        static string Days(string text) =>
            Regex.Replace(text, @"\{([+-]\d+)\}", m => DateTime.Today.AddDays(int.Parse(m.Groups[1].Value)).ToString("yyyy-MM-dd"));

        [Fact]
        public void TheFlightListPagesBothWaysAndOpensAnOrder()
        {
            using var app = new TestApp();
            var p = app.SignIn("wangjg", "wang123").Phone;
            // Tab 2 is the 订单 tab, the page the three order lists open from.
            p.Do("tab 2");
            p.Tap("机票订单");
            // The first page's text is kept so that paging forward and back again can be checked
            // against it.
            string first = Screen(p);
            // Only the first order and the pager are pinned, so the orders in the middle of the
            // page may change without breaking this test; 上一页 is disabled because this is the
            // first page.
            Assert.StartsWith(Days("李娜|{+12}  MU5101  上海07:00 - 北京09:20|待审批|¥1340|张伟|"), first);
            Assert.EndsWith("[Button 上一页] (disabled)|[Button 下一页]", first);

            p.Tap("下一页");
            // The second page holds three orders; the last is a two-leg trip that shows both of
            // its legs before its status, and 下一页 is disabled because this is the last page.
            Assert.Equal(Days("张伟|{-10}  3U8881  成都12:30 - 北京15:25|已开票|¥1690|王建国|{-20}  CA937  北京13:25 - 伦敦00:30|已开票|¥5580|"
                + "王建国|{-45}  MU5101  上海07:00 - 北京09:20|{-42}  MU5102  北京10:00 - 上海12:15|已开票|¥2680|[Button 上一页]|[Button 下一页] (disabled)"), Screen(p));
            // MU5102 appears only in the return leg of the two-leg order, so this tap opens that
            // order.
            p.Tap("MU5102");
            Assert.IsType<FlightOrderInfo>(p.Top);
            // An issued (已开票) order offers 通知退票 as its only button, and each leg is listed with
            // its date and cabin.
            Assert.Equal(Days("已开票|¥2680|[Button 通知退票]|{-45}  MU5101|经济舱  07:00 上海 - 09:20 北京|{-42}  MU5102|经济舱  10:00 北京 - 12:15 上海|"
                + "王建国|身份证:310101197503150012"), Screen(p));

            p.Back();
            p.Tap("上一页");
            Assert.Equal(first, Screen(p));
            Assert.Empty(p.Crashes);
        }

        // Each step is button:alert:status:buttons left; the hotel's 通过 and 发送 are in HotelTests.
        [Theory]
        [InlineData("机票订单", "¥1340", "通过:操作成功:待发送:发送,取消;发送:订单已发送成功:预订,待供应商确认:")]
        [InlineData("机票订单", "¥2100", "拒绝:操作成功:已拒绝:")]
        [InlineData("机票订单", "¥4560", "取消:取消通知已发送！:已取消:")]
        [InlineData("机票订单", "¥1560", "通知出票:出票通知已发送成功:已开票:通知退票;通知退票:退票通知已发送成功:已开票:")]
        [InlineData("酒店订单", "¥1302.00", "拒绝:操作成功:已拒绝:")]
        [InlineData("酒店订单", "¥1029.00", "取消:取消通知已发送！:已取消:")]
        [InlineData("酒店订单", "¥1848.00", "通知预订:确认预订通知已发送成功:已预订:")]
        [InlineData("火车票订单", "¥558.00", "通过:操作成功:待发送:发送,取消;取消:取消通知已发送！:已取消:")]
        [InlineData("火车票订单", "¥558.00", "拒绝:操作成功:已拒绝:")]
        [InlineData("火车票订单", "¥122.00", "发送:订单已发送成功:预订,待供应商确认:")]
        [InlineData("火车票订单", "¥1362.00", "通知出票:出票通知已发送成功:已开票:")]
        public void EachOrderButtonMovesTheOrderAsTheServerRecordsIt(string list, string total, string steps)
        {
            // Each row is found by its total on the first page of its list; unlike the refusal
            // test below, none of these rows needs paging.
            using var app = new TestApp();
            var p = app.SignIn("wangjg", "wang123").Phone;
            p.Do("tab 2");
            p.Tap(list);
            p.Tap(total);
            var page = p.Top;
            // The row "通过:操作成功:待发送:发送,取消;发送:订单已发送成功:预订,待供应商确认:" gives two steps; the last field of
            // a step is the comma-joined list of buttons still shown, and it is empty when none
            // are left.
            foreach (var step in steps.Split(';').Select(s => s.Split(':')))
            {
                p.Tap(step[0]);
                Assert.Equal("提示\n" + step[1], p.Alert);
                p.Answer("确认");
                // After the alert is answered, the detail page is a new page object; the refusal
                // test checks the opposite with Assert.Same.
                Assert.NotSame(page, p.Top);                     // the detail reloaded from the server
                page = p.Top;
                string screen = Screen(p);
                Assert.StartsWith(step[2] + "|" + total + "|", screen);
                // \S+ stops at the closing bracket, so the button names come out without the
                // brackets, and a page with no buttons joins to the empty string.
                Assert.Equal(step[3], string.Join(",", Regex.Matches(screen, @"\[Button (\S+)\]").Select(m => m.Groups[1].Value)));
            }
            // Whichever list the row used, the last page reached is still an order detail page,
            // such as FlightOrderInfo.
            Assert.EndsWith("OrderInfo", page.GetType().Name);
            Assert.Empty(p.Crashes);
        }

        // The order is gone from the server by the time the button is tapped: the page says so and stays.
        [Theory]
        [InlineData("机票订单", "¥1560", "flight", "通知出票", "出票通知发送失败")]
        [InlineData("机票订单", "¥2680", "flight", "通知退票", "退票通知发送失败")]
        [InlineData("机票订单", "¥4560", "flight", "发送", "订单发送失败")]
        [InlineData("机票订单", "¥4560", "flight", "取消", "取消通知发送失败！")]
        [InlineData("机票订单", "¥1340", "flight", "通过", "操作失败")]
        [InlineData("酒店订单", "¥1848.00", "hotel", "通知预订", "确认预订通知发送失败")]
        [InlineData("火车票订单", "¥1362.00", "train", "通知出票", "出票通知发送失败")]
        [InlineData("火车票订单", "¥122.00", "train", "发送", "订单发送失败")]
        [InlineData("火车票订单", "¥122.00", "train", "取消", "取消通知发送失败！")]
        [InlineData("火车票订单", "¥558.00", "train", "通过", "操作失败")]
        [InlineData("火车票订单", "¥558.00", "train", "拒绝", "操作失败")]
        public void AButtonTheServerRefusesSaysSoAndStays(string list, string total, string type, string button, string alert)
        {
            using var app = new TestApp();
            var p = app.SignIn("wangjg", "wang123").Phone;
            p.Do("tab 2");
            p.Tap(list);
            // Some orders, such as ¥2680, are on the second page, so the test pages forward only
            // when the total is not on the first screen.
            if (!p.Screen().Contains(total))
                p.Tap("下一页");
            p.Tap(total);
            var page = p.Top;
            // The detail page is already loaded when every order of this type is removed from the
            // store, so the button's request reaches a server that no longer has the order.
            app.Store.Orders(type).Clear();
            p.Tap(button);
            Assert.Equal("提示\n" + alert, p.Alert);
            p.Answer("确认");
            // A refused action leaves the same page object on top, so the detail is not reloaded.
            Assert.Same(page, p.Top);
            Assert.Empty(p.Crashes);
        }

        [Fact]
        public void ABookingAwaitingApprovalRemindsTheApproverWhoseReminderOpensIt()
        {
            using var app = new TestApp();
            // 李娜 books for herself; her orders wait for 王建国's approval.
            var p = app.SignIn("lina", "li123").Phone;
            p.Tap("flight.png");
            p.Tap("机票查询");
            p.Tap("MU5101");
            p.Tap("预订");                                       // 经济舱8折 ¥1020 + ¥70 taxes
            p.Tap("+ 选择乘客");
            p.Check("李娜");
            p.Tap("确认选择");
            p.Tap("提交订单");
            Assert.Matches(@"订单F\d+已提交，等待审批", p.Alert);
            p.Answer("确定");
            // The new order is opened from the list by its total, ¥1020 plus ¥70.
            p.Tap("¥1090");
            string order = Days("待审批|¥1090|{+1}  MU5101|经济舱8折  07:00 上海 - 09:20 北京|李娜|身份证:310104198807210026");
            Assert.Equal(order, Screen(p));                      // the traveller cannot approve her own trip

            // Tab 3 holds 立即退出; signing in again on the same phone switches the user without
            // restarting the app.
            p.Do("tab 3");
            p.Tap("立即退出");
            app.SignIn("wangjg", "wang123");
            // The approver's reminder on 首页 starts with the traveller's name followed by 提交了.
            p.Tap("李娜提交了");
            Assert.IsType<FlightOrderInfo>(p.Top);
            // The approver sees the same detail as the traveller, with 通过 and 拒绝 added right after
            // the total.
            Assert.Equal(order.Replace("¥1090|", "¥1090|[Button 通过]|[Button 拒绝]|"), Screen(p));
            Assert.Empty(p.Crashes);
        }
    }
}
