// Part of the booking-server stand-in: the main API. Each action <Controller>/<Action> is the public
// method <Controller>_<Action>(JObject body) of this partial class; body is the JSON the app posts.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using static DalnoviaApi.Store;

namespace DalnoviaApi
{
    public partial class MainApi
    {
        readonly Store store;

        public MainApi(Store store)
        {
            this.store = store;
        }

        public JObject Client_ContactLogin(JObject body)
        {
            var condition = (JObject)body["Condition"] ?? new JObject();
            var client = store.Client;
            var contact = store.Items("contacts").FirstOrDefault(c =>
                Text(client["ClientTmsCode"]) == Text(condition["TmsCode"]) &&
                Text(c["ContactTmsUser"]) != "" &&
                Text(c["ContactTmsUser"]) == Text(condition["TmcUser"]) &&
                Text(c["ContactTmsPass"]) == Text(condition["TmcPass"]));
            if (contact == null)
                return Fail("企业代码、用户名或密码错误！");
            return Ok(new JObject
            {
                ["ClientCode"] = client["ClientCode"],
                ["ClientClientCode"] = client["ClientClientCode"],
                ["ClientTmsCode"] = client["ClientTmsCode"],
                ["ClientName"] = client["ClientName"],
                ["ClientShortName"] = client["ClientShortName"],
                ["ContactCode"] = contact["ContactCode"],
                ["ContactName"] = contact["ContactName"],
                ["ContactUser"] = contact["ContactTmsUser"]
            }, "登录成功");
        }

        public JObject Client_ClientInfo(JObject body)
        {
            var client = (JObject)store.Client.DeepClone();
            // The app uses the client's account code as ClientCode of what it asks next.
            client["ClientCode"] = client["ClientClientCode"];
            return Ok(client);
        }

        public JObject Client_ContactRemindList(JObject body)
        {
            var condition = (JObject)body["Condition"] ?? new JObject();
            var reminds = store.Items("reminds").Where(r =>
                Text(r["ContactName"]) == Text(condition["ContactName"]) &&
                (Text(condition["Status"]) == "" || Text(r["Status"]) == Text(condition["Status"])));
            var page = Page(reminds, condition);
            return Ok(new JObject { ["Total"] = page.Total, ["TotalPage"] = page.TotalPage, ["Reminds"] = page.Items });
        }

        public JObject Client_ContactUpdateRemindStatus(JObject body)
        {
            var condition = (JObject)body["Condition"] ?? new JObject();
            var remind = store.Items("reminds").FirstOrDefault(r => Text(r["RemindCode"]) == Text(condition["RemindCode"]));
            if (remind == null)
                return Fail("消息不存在");
            remind["Status"] = Text(condition["Status"]);
            return Ok(remind.DeepClone());
        }
    }
}
