// The 我的 tab (my details, travellers), the cooperation request from the login page and the visa
// hotline, through the real pages on the phone stand-in against the API stand-in.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Dalnovia.Pages;
using DalnoviaHost;
using Xunit;

namespace Dalnovia.Tests
{
    public class UserTests
    {
        // The number of the element shown right after the label showing text (a form field).
        static int After(Phone p, string label) =>
            int.Parse(Regex.Match(p.Screen(), @"^\s*\d+ [ *] " + label + @".*\n\s*(\d+) ", RegexOptions.Multiline).Groups[1].Value);

        /// <summary>
        /// Used by both the personal details form and the traveller form; the save must succeed,
        /// and the success alert is dismissed.
        /// </summary>
        static void Save(Phone p)
        {
            p.Tap("保存信息");
            Assert.Equal("提醒\n操作成功！", p.Alert);
            p.Answer("确认");
        }

        [Fact]
        public void SavedDetailsShowWhenOpenedAgainAndKeepThePassword()
        {
            using var app = new TestApp();
            var p = app.SignIn("lina", "li123").Phone;
            p.Tap("我的");
            Assert.Contains("李娜", p.Screen());
            p.Tap("个人信息");
            // The seeded phone number is shown in an Entry field before any edit.
            Assert.Contains("[Entry : 13800000002]", p.Screen());
            p.Type("手机", "13911110000");
            p.Type("护照号码", "E55556666");
            p.Pick("性别", 0);
            // The date control has no label of its own, so it is found by its number as the
            // element shown right after the 出生日期 label.
            p.Date(After(p, "出生日期"), new DateTime(1988, 7, 22));
            p.Type("部门", "国际业务部");
            Save(p);
            // A successful save returns to the 我的 page.
            Assert.IsType<User>(p.Top);

            p.Tap("个人信息");
            var screen = p.Screen();
            // 市场经理 was never edited, so this also checks that fields the form did not change are
            // kept.
            foreach (var shown in new[] { "[Entry : 13911110000]", "[Entry : E55556666]", "[Picker : 男]", "[Date 1988-07-22]", "[Entry : 国际业务部]", "[Entry : 市场经理]" })
                Assert.Contains(shown, screen);

            // The page sends an empty password: signing in again still works.
            p.Back();
            p.Tap("立即退出");
            // 李娜 signs in again with her old password after the save.
            app.SignIn("lina", "li123");
            Assert.IsType<Home>(p.Top);
        }

        [Fact]
        public void AddedAndEditedTravellersShowInTheList()
        {
            using var app = new TestApp();
            var p = app.SignIn("wangjg", "wang123").Phone;
            p.Tap("我的");
            p.Tap("旅客信息");
            Assert.Contains("身份证：320102199211110051", p.Screen());   // 刘洋: an ID card only
            // 刘洋 has no passport yet, so no passport card shows his pinyin name.
            Assert.DoesNotContain("LIU YANG", p.Screen());

            p.Tap("添加旅客信息");
            Assert.DoesNotContain("王建国", p.Screen());                  // an empty record to start from
            p.Type("姓名", "周杰");
            p.Type("身份证号", "310101198506060011");
            p.Type("护照号码", "E99990000");
            // The new traveller has both an ID card and a passport number, so the list shows a
            // card for each.
            Save(p);
            var screen = p.Screen();
            Assert.Contains("身份证：310101198506060011", screen);
            Assert.Contains("护照：E99990000", screen);
            Assert.Equal(2, Regex.Matches(screen, @"\* 周杰\r?$", RegexOptions.Multiline).Count);   // both cards: no passport name, so the name

            // Opening a traveller by the text of their ID card item opens that traveller's edit
            // form.
            p.Tap("身份证：320102199211110051");
            Assert.Contains("[Entry : 刘洋]", p.Screen());
            p.Type("护照号码", "E77778888");
            Save(p);
            Assert.Contains("LIU YANG", p.Screen());                     // the passport card: his pinyin
            Assert.Contains("护照：E77778888", p.Screen());
            Assert.Equal(2, Regex.Matches(p.Screen(), "周杰").Count);      // saved once
        }

        [Fact]
        public void ASaveTheServerRefusesShowsItsMessageAndStays()
        {
            using var app = new TestApp();
            var p = app.SignIn("wangjg", "wang123").Phone;
            p.Tap("我的");
            p.Tap("个人信息");
            // An empty name is sent to the server, and the alert shown is the server's own
            // message.
            p.Type("姓名", "");
            p.Tap("保存信息");
            Assert.Equal("提醒\n请填写姓名", p.Alert);
            p.Answer("确认");
            // After a refused save the form stays open with what was typed.
            Assert.IsType<UserInfo>(p.Top);

            p.Back();
            p.Tap("旅客信息");
            p.Tap("身份证：320102199211110051");
            p.Type("姓名", "");
            p.Tap("保存信息");
            Assert.Equal("提醒\n请填写姓名", p.Alert);
            p.Answer("确认");
            // The traveller form is refused the same way and also stays open.
            Assert.IsType<DalnoviaGuestEditPicker>(p.Top);
            Assert.Empty(p.Crashes);
        }

        [Fact]
        public void AContactGoneFromTheServerOpensEmptyAndItsSaveShowsWhy()
        {
            using var app = new TestApp();
            var p = app.SignIn("wangjg", "wang123").Phone;
            p.Tap("我的");
            p.Tap("旅客信息");
            // The contact is removed after the list has loaded, so his card is still shown but the
            // server cannot find him when he is opened.
            app.Store.List("contacts").Remove(app.Store.ContactByName("刘洋"));
            p.Tap("身份证：320102199211110051");
            Assert.IsType<DalnoviaGuestEditPicker>(p.Top);
            Assert.DoesNotContain("刘洋", p.Screen());                     // the form's defaults
            p.Type("姓名", "刘洋");
            p.Tap("保存信息");
            // The save is refused because the contact no longer exists on the server.
            Assert.Equal("提醒\n联系人不存在", p.Alert);
            p.Answer("确认");

            // Two steps back return to the 我的 page.
            p.Back();
            p.Back();
            // This time the signed-in user's own contact record is removed.
            app.Store.List("contacts").Remove(app.Store.ContactByName("王建国"));
            p.Tap("个人信息");
            Assert.IsType<UserInfo>(p.Top);
            // The personal details form opens without his details.
            Assert.DoesNotContain("王建国", p.Screen());
            p.Type("姓名", "王建国");
            p.Tap("保存信息");
            Assert.Equal("提醒\n联系人不存在", p.Alert);
            p.Answer("确认");
            Assert.IsType<UserInfo>(p.Top);
            Assert.Empty(p.Crashes);
        }

        [Fact]
        public void TheTravellerListWithTheServerDownListsNoOne()
        {
            using var app = new TestApp();
            var p = app.SignIn("wangjg", "wang123").Phone;
            p.Tap("我的");
            // The server is stopped after sign-in, so only the traveller list's request fails.
            app.StopServer();
            p.Tap("旅客信息");
            // The list page still opens, with no travellers listed.
            Assert.IsType<DalnoviaGuestPicker>(p.Top);
            Assert.DoesNotContain("王建国", p.Screen());
            Assert.Empty(p.Crashes);
        }

        // A complete cooperation request by phone call-back, ready to submit.
        static Phone FillCooperation(TestApp app)
        {
            var p = app.Phone;
            p.Tap("申请合作");
            // 数量 is filled because the default settlement choice, 月结, asks for an estimated
            // volume.
            p.Type("数量", "20");
            p.Type("公司全称", "达诺维亚测试公司");
            // Index 0 of 沟通方式 asks for a phone call-back, which needs only 您的有效电话号码.
            p.Pick("沟通方式", 0);
            p.Type("您的有效电话号码", "021-66668888");
            return p;
        }

        [Fact]
        public void CooperationFormChecksWhatTheChosenWayNeeds()
        {
            using var app = new TestApp();
            var p = app.Phone;
            p.Tap("申请合作");
            // Each submit must fail with the given alert, which is then dismissed so the form can
            // be changed again.
            void Submit(string alert)
            {
                p.Tap("提交信息");
                Assert.Equal("提醒\n" + alert, p.Alert);
                p.Answer("确认");
            }
            Submit("请填写预估差旅消费量！");                             // 月结 at start
            // Choosing index 0 of 结算方式 hides the 数量 field, and the volume is no longer checked.
            p.Pick("结算方式", 0);
            Assert.DoesNotContain("数量", p.Screen());
            Submit("请填写公司名称！");
            p.Type("公司全称", "达诺维亚测试公司");
            Submit("请填写您的姓名！");                                   // 预约上门 at start
            p.Type("您的真实姓名", "孙丽");
            Submit("请填写您的手机！");
            p.Type("您的有效手机号", "13700001234");
            Submit("请填写您的地址！");
            // Switching 沟通方式 to index 0 hides the name, mobile and address fields; now only the
            // phone number is asked for.
            p.Pick("沟通方式", 0);
            Assert.DoesNotContain("您的真实姓名", p.Screen());
            Submit("请填写您的电话！");
            // Every check failed, so the form is still open.
            Assert.IsType<Cooperation>(p.Top);
        }

        [Fact]
        public void CompleteCooperationRequestIsSentAndReturnsToLogin()
        {
            using var app = new TestApp();
            var p = FillCooperation(app);
            p.Tap("提交信息");
            Assert.Contains("您的申请已被受理", p.Alert);
            p.Answer("确认");
            Assert.IsType<Login>(p.Top);
            Assert.Empty(p.Crashes);
            // Exactly one cooperation request is stored, and its Msg text holds the form's fields
            // as labelled lines.
            string stored = app.Store.List("cooperations").Single()["Msg"].ToString();
            Assert.Contains("公司：达诺维亚测试公司", stored);
            Assert.Contains("电话：021-66668888", stored);
        }

        [Fact]
        public void ACooperationRequestWithTheServerDownShowsTheErrorAndStays()
        {
            using var app = new TestApp();
            var p = FillCooperation(app);
            // The form is filled before the server stops, so the failure happens only at submit.
            app.StopServer();
            p.Tap("提交信息");
            // Any alert except the success message is accepted; the error text itself is not
            // checked.
            Assert.DoesNotContain("您的申请已被受理", p.Alert);
            p.Answer("确认");
            // The app stays on the form rather than going back to the login page.
            Assert.IsType<Cooperation>(p.Top);
            Assert.Empty(p.Crashes);
        }

        [Fact]
        public void VisaHotlineOpensTheDialer()
        {
            using var app = new TestApp();
            var p = app.SignIn("wangjg", "wang123").Phone;
            p.Tap("visa.png");
            Assert.IsType<Visa>(p.Top);
            p.Tap("021-55550100");
            Assert.Contains(p.Reported, r => r.Contains("PhoneDialer.Open"));
            Assert.Empty(p.Crashes);
        }
    }
}
