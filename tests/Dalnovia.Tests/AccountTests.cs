// Start, sign in, the home tab and sign out, through the real pages on the phone stand-in.
using System.Linq;
using Dalnovia.Pages;
using Xunit;

namespace Dalnovia.Tests
{
    /// <summary>
    /// Each test builds its own TestApp in a using block, signs in through the login page, then
    /// checks the page on top, the alert text, the saved preferences or what the phone reported.
    /// Restart checks show what outlives the running app: after a good sign-in the user lands on
    /// Home again, after a sign-out on Login. Failure cases answer the alert and confirm that the
    /// login page stays and, where checked, that no crash was recorded.
    /// </summary>
    public class AccountTests
    {
        [Fact]
        public void SignInReachesTheTabsAndStaysSignedInAfterARestart()
        {
            using var app = new TestApp();
            Assert.IsType<Login>(app.Phone.Top);
            app.SignIn("wangjg", "wang123");

            Assert.IsType<Home>(app.Phone.Top);
            Assert.Equal("王建国", app.Preferences.Get("ContactName"));
            string screen = app.Phone.Screen();
            Assert.Contains("陈小燕", screen);
            Assert.Contains("欢迎使用达诺维亚商旅", screen);

            // Reaching Home again after the restart shows the sign-in was kept beyond the running
            // app.
            app.Restart();
            Assert.IsType<Home>(app.Phone.Top);
        }

        [Fact]
        public void AWrongPasswordShowsTheServersMessageAndStaysOnLogin()
        {
            using var app = new TestApp();
            app.SignIn("wangjg", "nope");

            Assert.Contains("企业代码、用户名或密码错误！", app.Phone.Alert);
            app.Phone.Answer("确认");
            Assert.IsType<Login>(app.Phone.Top);
            // A refused sign-in must leave ContactCode unset, the same key the sign-out test
            // checks is cleared.
            Assert.Null(app.Preferences.Get("ContactCode"));
        }

        [Fact]
        public void APasswordWithAQuoteAndABackslashSignsIn()
        {
            using var app = new TestApp();
            // The stored password is changed first, so the sign-in succeeds only if the quote and
            // the backslash reach the server unchanged.
            app.Store.ContactByName("王建国")["ContactTmsPass"] = "wang\"1\\23";
            app.SignIn("wangjg", "wang\"1\\23");

            Assert.IsType<Home>(app.Phone.Top);
        }

        [Fact]
        public void SigningInWithTheServerDownShowsTheErrorAndStaysOnLogin()
        {
            using var app = new TestApp();
            app.StopServer();
            app.SignIn("wangjg", "wang123");

            Assert.StartsWith("提示\n", app.Phone.Alert);
            Assert.Contains("127.0.0.1", app.Phone.Alert);   // why: the server could not be reached
            app.Phone.Answer("确认");
            Assert.IsType<Login>(app.Phone.Top);
            Assert.Empty(app.Phone.Crashes);
        }

        [Fact]
        public void SignOutReturnsToLoginAndClearsTheKeys()
        {
            using var app = new TestApp();
            app.SignIn("wangjg", "wang123");
            app.Phone.Do("tab 3");
            app.Phone.Tap("立即退出");

            Assert.IsType<Login>(app.Phone.Top);
            Assert.Null(app.Preferences.Get("ContactCode"));
            app.Restart();
            Assert.IsType<Login>(app.Phone.Top);
        }

        [Fact]
        public void TappingTheAccountManagersNumberReachesThePhoneDialer()
        {
            using var app = new TestApp();
            app.SignIn("wangjg", "wang123");
            app.Phone.Tap("13900001111");

            // The tap leaves the app on Home; the dialer shows up only as a reported call.
            Assert.Contains(app.Phone.Reported, r => r.Contains("PhoneDialer"));
            Assert.IsType<Home>(app.Phone.Top);
        }
    }
}
