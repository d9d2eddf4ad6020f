// Test helper: the program as the README starts it, in-process. The API stand-in on a free loopback
// port, and the phone stand-in running the real Dalnovia.Initialization with fresh preferences.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DalnoviaApi;
using DalnoviaHost;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Dalnovia.Tests
{
    public sealed class TestApp : IDisposable
    {
        readonly WebApplication api;
        readonly string prefsPath = Path.Combine(Path.GetTempPath(), "dalnovia-test-" + Guid.NewGuid().ToString("N") + ".json");

        public Phone Phone { get; private set; }
        public FilePreferences Preferences { get; }

        /// <summary>
        /// What the server stand-in holds, for what the app itself never shows again.
        /// </summary>
        public Store Store => api.Services.GetRequiredService<Store>();

        public TestApp()
        {
            api = Server.Start("http://127.0.0.1:0");
            Preferences = new FilePreferences(prefsPath);
            Phone = new Phone(Preferences, api.RootUrl() + "api/", api.RootUrl() + "partner/api/");
        }

        /// <summary>
        /// Signs in through the login page as a user does, with the seed company.
        /// </summary>
        public TestApp SignIn(string user, string password)
        {
            Phone.Type("公司编号", "DALNOVIA");
            Phone.Type("用户名称", user);
            Phone.Type("用户密码", password);
            Phone.Tap("立即登录");
            return this;
        }

        /// <summary>
        /// Quits the app and starts it again on the same preferences file and server, as a phone restarts it.
        /// </summary>
        public void Restart()
        {
            Phone.Dispose();
            Phone = new Phone(new FilePreferences(prefsPath), api.RootUrl() + "api/", api.RootUrl() + "partner/api/");
        }

        /// <summary>
        /// Stops the server stand-in, as when the phone loses its connection.
        /// </summary>
        public void StopServer() => api.StopAsync().GetAwaiter().GetResult();

        public static string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// The screen's numbered items: (number, text).
        /// </summary>
        public static List<(int N, string Text)> Items(Phone p) =>
            Regex.Matches(p.Screen(), @"^\s*(\d+) [ *] (.*)$", RegexOptions.Multiline)
                .Select(m => (int.Parse(m.Groups[1].Value), m.Groups[2].Value.Trim())).ToList();

        /// <summary>
        /// Taps a day in the date picker: the day's cell under its month's heading.
        /// </summary>
        public static void PickDate(Phone p, DateTime date)
        {
            var items = Items(p);
            int month = items.FindIndex(i => i.Text == date.ToString("yyyy年MM月", CultureInfo.InvariantCulture));
            p.Do("tap " + items.Skip(month).First(i => i.Text == date.ToString("dd", CultureInfo.InvariantCulture)).N);
        }

        public void Dispose()
        {
            Phone.Dispose();
            api.StopAsync().GetAwaiter().GetResult();
            File.Delete(prefsPath);
        }
    }
}
