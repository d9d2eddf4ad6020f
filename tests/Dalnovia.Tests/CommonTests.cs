// The rules in Dalnovia.Common that the booking and order jobs rest on.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Dalnovia.Common;
using Xunit;

namespace Dalnovia.Tests
{
    /// <summary>
    /// Calls the static helpers directly, with no pages: order status labels built from a row's
    /// fields, price mark-ups, city lookups in a JSON city list, night counts, time bands, and the
    /// opening bytes Http.Post sends over https. The theories take their expected value as the last
    /// argument.
    /// </summary>
    public class CommonTests
    {
        /// <summary>
        /// The status name combines with audit and toOA into a longer label, audit "9" gives 已拒绝,
        /// source "0" passes 已开票 through as is, and an unknown product type such as "visa" gives an
        /// empty label.
        /// </summary>
        [Theory]
        [InlineData("1", "1", "0", "", "", "flight", "待发送")]
        [InlineData("1", "9", "1", "王建国", "确认", "hotel", "已拒绝")]
        [InlineData("1", "0", "0", "王建国", "", "train", "待审批")]
        [InlineData("1", "0", "0", "", "确认", "flight", "已确认,待发送出票通知")]
        [InlineData("1", "1", "1", "", "确认", "hotel", "已确认,待发送确认通知")]
        [InlineData("1", "1", "1", "", "预订", "train", "预订,待供应商确认")]
        [InlineData("0", "1", "1", "", "已开票", "flight", "已开票")]
        [InlineData("1", "1", "0", "", "", "visa", "")]
        public void OrderStatusLabelsEachProductAndState(string source, string audit, string toOA, string staff, string statusName, string type, string label)
        {
            Assert.Equal(label, Order.OrderStatus(source, audit, toOA, staff, statusName, type));
        }

        /// <summary>
        /// A mark-up ending in % is a share of the price, anything else a fixed amount, and an
        /// empty one leaves the price: 1000 with "5%" gives 1050, with "30" gives 1030; "F0"
        /// formats without decimals.
        /// </summary>
        [Theory]
        [InlineData("1000", "5%", "1050")]
        [InlineData("1000", "30", "1030")]
        [InlineData("1000", "", "1000")]
        public void AddPriceAddsAPercentOrAFixedMarkUp(string price, string markUp, string total)
        {
            Assert.Equal(total, price.AddPrice(markUp, "F0"));
        }

        const string Cities = "{\"code\":\"0\",\"result\":{\"citys\":[{\"code\":\"SHA\",\"name\":\"上海虹桥\",\"acronym\":\"S\",\"hot\":\"1\"},{\"code\":\"PEK\",\"name\":\"北京首都\",\"acronym\":\"B\",\"hot\":\"1\"}]}}";

        [Fact]
        public void CityNamesAndCodesComeFromTheCityList()
        {
            // Lookups that find nothing return their input unchanged, whether looking up a name by
            // code or a code by name.
            Assert.Equal("北京首都", Flight.GetCityName("PEK", Cities));
            Assert.Equal("CAN", Flight.GetCityName("CAN", Cities));
            Assert.Equal("SH", Flight.GetCityName("SH", Cities));   // only inside "SHA"
            Assert.Equal("SHA", Flight.GetCityCode("上海虹桥", Cities));
            Assert.Equal("广州", Flight.GetCityCode("广州", Cities));
            Assert.Equal("上海", Flight.ConvertCity("上海虹桥", "train"));
            Assert.Equal("上海虹桥", Flight.ConvertCity("上海虹桥", "flight"));
        }

        [Fact]
        public void DateDaysCountsNightsEitherWayAndFallsBackOnBadDates()
        {
            // The order of the dates does not matter, the 20th to the 23rd is 3 either way; an
            // unparsable date returns the third argument.
            Assert.Equal("3", DataTime.GetDateDays("2026-12-20", "2026-12-23", "1"));
            Assert.Equal("3", DataTime.GetDateDays("2026-12-23", "2026-12-20", "1"));
            Assert.Equal("1", DataTime.GetDateDays("2026-12-20", "not a date", "1"));
        }

        [Fact]
        public void TimeBandsTakeTheSixHoursUpToTheirEnd()
        {
            // A band is the hour it ends and covers the six hours before it: "12" runs from 06:00
            // to 12:00, so 08:30 is in and 12:30 out; bands are comma separated and an empty list
            // matches nothing.
            Assert.True(DataTime.IsExistence("12", "08:30"));
            Assert.False(DataTime.IsExistence("12", "12:30"));
            Assert.True(DataTime.IsExistence("18,24", "20:00"));
            Assert.False(DataTime.IsExistence("", "20:00"));
        }

        [Fact]
        public async Task PostOverHttpsOpensATls12Handshake()
        {
            // Port 0 lets the system choose a free port; the listener never replies, it only reads
            // what the client sends first.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var hello = new byte[11];
            var accepted = listener.AcceptTcpClientAsync().ContinueWith(t =>
            {
                using (var client = t.Result)
                {
                    var stream = client.GetStream();
                    // Reads until all 11 bytes have arrived or the client closes the stream.
                    for (int read = 0, n; read < hello.Length && (n = stream.Read(hello, read, hello.Length - read)) > 0; read += n) { }
                }
            });
            // The listener closes the connection after reading, so no handshake completes; even
            // then the reply must still contain a "code" field.
            string reply = Http.Post("https://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/api/Client/ClientInfo", "={}");
            listener.Stop();

            await accepted.WaitAsync(TimeSpan.FromSeconds(5));   // fails when no connection was made
            Assert.Equal(new byte[] { 0x16, 0x01, 0x03, 0x03 }, new[] { hello[0], hello[5], hello[9], hello[10] });   // a ClientHello of TLS 1.2 or later
            Assert.Contains("\"code\"", reply);
        }
    }
}
