// Trains: the search form and its pickers, the results with their filters and day buttons, booking, the
// train order list and an order's detail, through the real pages on the phone stand-in against the API
// stand-in.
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
    /// Each test starts a fresh app, so a booking made in one test does not appear in another
    /// test's seat counts or order list.
    /// </summary>
    public class TrainTests
    {
        // The first item showing each text in turn, each after the one before (e.g. train, seat, its button).
        static (int N, string Text) Find(Phone p, params string[] texts)
        {
            var items = Items(p);
            int at = -1;
            // Each search starts just past the previous match, so ("G2", "二等座", "预订") finds the G2
            // row, then its first 二等座, then the 预订 button after that seat. If a text is missing,
            // at becomes -1 and the next search starts again from the top; if the last text is
            // missing, items[-1] throws and the test fails.
            foreach (var text in texts)
                at = items.FindIndex(at + 1, i => i.Text.Contains(text));
            return items[at];
        }

        /// <summary>
        /// Signs in as 王建国 and opens the train search form; the tests then use its defaults, 上海 to
        /// 北京 with the date one day after today.
        /// </summary>
        static Phone Search(TestApp app)
        {
            app.SignIn("wangjg", "wang123");
            app.Phone.Tap("train.png");
            Assert.IsType<Train>(app.Phone.Top);
            return app.Phone;
        }

        [Fact]
        public void SearchAndBookingReachTheOrderListWithTheOrder()
        {
            using var app = new TestApp();
            var p = Search(app);
            // Both filters are checked on the search form before the search, so the first results
            // are already filtered.
            p.Check("只看高铁/动车");
            p.Check("18-24点");
            p.Tap("列车查询");
            Assert.Equal("上海-北京", p.Top.Title);
            var screen = p.Screen();
            // The results header shows the date with its weekday, here one day after today.
            Assert.Contains(Day(1) + "(周", screen);
            Assert.Contains("4小时28分", screen);
            Assert.DoesNotContain("T110", screen);                  // an ordinary train
            Assert.DoesNotContain("D312", screen);                  // leaves at 19:46
            Assert.Contains("(disabled)", Find(p, "G2", "余0张", "预订").Text);   // 商务座 sold out
            Assert.Equal("¥558", Find(p, "G2", "二等座", "¥").Text);             // 553 + the company's 5
            Assert.Equal("余136张", Find(p, "G2", "二等座", "余").Text);

            // The item is tapped by its number because 预订 appears once for every seat row.
            p.Do("tap " + Find(p, "G2", "二等座", "预订").N);
            Assert.IsType<TrainOrderBook>(p.Top);
            // Submitting without a passenger raises the alert and leaves the booking page open.
            p.Tap("提交订单");
            Assert.Equal("系统提醒\n请选择最少一个乘客信息", p.Alert);
            p.Answer("确定");
            p.Tap("+ 选择乘客");
            p.Check("李娜");
            p.Tap("确认选择");
            Assert.Contains("¥558.00", p.Screen());
            p.Tap("提交订单");
            Assert.StartsWith("系统提醒\n订单提交成功，订单号：T", p.Alert);
            p.Answer("确定");

            // After a booking the app shows the train order list, and the new order's name, trip,
            // status and price are its first four items.
            Assert.IsType<TrainOrderList>(p.Top);
            var items = Items(p);
            Assert.Equal("李娜", items[0].Text);
            Assert.Equal(Day(1) + "  G2  上海虹桥09:00 - 北京南13:28", items[1].Text);
            Assert.Equal("待审批", items[2].Text);                  // 李娜's trips need 王建国's approval
            Assert.Equal("¥558.00", items[3].Text);
        }

        [Fact]
        public void AFilterAndTheDayButtonsChangeTheListedTrains()
        {
            using var app = new TestApp();
            var p = Search(app);
            // With no filter checked, ordinary trains such as T110 are listed.
            p.Tap("列车查询");
            Assert.Contains("T110", p.Screen());
            p.Check("普通列车");
            var screen = p.Screen();
            Assert.DoesNotContain("T110", screen);
            Assert.Contains("G2", screen);
            Assert.Contains("D312", screen);
            Assert.DoesNotContain("G8", screen);                    // runs on some days only

            // 后一天 loads the next day's trains with the filters cleared, so both G8 and T110
            // appear.
            p.Tap("后一天");
            screen = p.Screen();
            Assert.Contains(Day(2) + "(周", screen);
            Assert.Contains("G8", screen);
            Assert.Contains("T110", screen);                        // the filters start again
            p.Tap("前一天");
            Assert.DoesNotContain("G8", p.Screen());
            // Two taps of 前一天 go from two days ahead back to today.
            p.Tap("前一天");
            Assert.Contains(Day(0) + "(周", p.Screen());
            Assert.Contains("(disabled)", Find(p, "前一天").Text);   // no day before today
        }

        [Fact]
        public void APairWithoutTrainsShowsNoData()
        {
            using var app = new TestApp();
            var p = Search(app);
            // Tapping the arrival city opens the city picker, and 广州 replaces 北京; the departure
            // stays 上海.
            p.Tap("北京");
            p.Tap("广州");
            var date = DateTime.Today.AddDays(3);
            p.Tap(Day(1));
            var items = Items(p);
            // The day is looked for only after its month's heading, so a day with the same number
            // under an earlier month is not tapped.
            int month = items.FindIndex(i => i.Text == date.ToString("yyyy年MM月"));
            p.Do("tap " + items.Skip(month).First(i => i.Text == date.ToString("dd")).N);
            p.Tap("列车查询");
            Assert.Equal("上海-广州", p.Top.Title);
            // The server's no-train message names the route and the date.
            Assert.Contains("对不起！暂无数据[上海至广州在" + Day(3) + "没有车次]", p.Screen());
        }

        [Fact]
        public void TooFewSeatsKeepTheBookingPageWithTheServerMessage()
        {
            using var app = new TestApp();
            var p = Search(app);
            p.Tap("列车查询");
            p.Do("tap " + Find(p, "D312", "一等卧", "预订").N);     // 4 seats left
            p.Tap("+ 选择乘客");
            // Five passengers are chosen, more than the 4 seats left, so the server refuses the
            // order.
            foreach (var name in new[] { "王建国", "李娜", "张伟", "ZHANG WEI", "刘洋" })
                p.Check(name);
            p.Tap("确认选择");
            p.Tap("提交订单");
            Assert.Equal("系统提醒\nD312次一等卧余票不足", p.Alert);
            p.Answer("确定");
            // The refusal keeps the booking page, with the chosen passengers still on it.
            Assert.IsType<TrainOrderBook>(p.Top);
        }

        [Fact]
        public void TheOrderListPagesAndOpensTheOrder()
        {
            using var app = new TestApp();
            app.SignIn("wangjg", "wang123");
            var p = app.Phone;
            p.Do("tab 2");
            p.Tap("火车票订单");
            Assert.IsType<TrainOrderList>(p.Top);
            Assert.Contains("(disabled)", Find(p, "上一页").Text);
            // Each price item stands for one order, so the first page holds ten orders.
            Assert.Equal(10, Items(p).Count(i => i.Text.StartsWith("¥")));
            p.Tap("下一页");
            var screen = p.Screen();
            // The second page holds two more, twelve in all.
            Assert.Equal(2, Items(p).Count(i => i.Text.StartsWith("¥")));
            Assert.Contains("(disabled)", Find(p, "下一页").Text);
            Assert.Contains(Day(8) + "  T109  北京20:05 - 上海10:34", screen);

            p.Tap("T109");
            Assert.IsType<TrainOrderInfo>(p.Top);
            var items = Items(p).Select(i => i.Text).ToList();
            // The detail is exactly six items: status, total, date, train with seat and times,
            // then the traveller and the traveller's ID.
            Assert.Equal(new[] { "预订,待供应商确认", "¥506.00", Day(8), "T109 软卧  20:05 北京 - 10:34 上海", "王建国", "身份证:310101197503150012" }, items);
            p.Back();
            Assert.IsType<TrainOrderList>(p.Top);
            // Back returns to the second page, not to the first.
            Assert.Equal(2, Items(p).Count(i => i.Text.StartsWith("¥")));
        }
    }
}
