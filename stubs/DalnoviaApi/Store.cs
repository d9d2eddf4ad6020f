// Part of the booking-server stand-in: the data it works on. seed.json is read once at start; a date
// written {+N} in it is the day N days after the server starts (yyyy-MM-dd). What the app writes is kept
// in memory while the server runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalnoviaApi
{
    public class Store
    {
        readonly object gate = new object();
        int lastCode;

        /// <summary>
        /// The whole data set: the seed as read, plus what the app has written since.
        /// </summary>
        public JObject Data { get; }

        public Store(string seedPath)
        {
            string text = Regex.Replace(File.ReadAllText(seedPath), @"\{([+-]\d+)\}",
                m => DateTime.Today.AddDays(int.Parse(m.Groups[1].Value)).ToString("yyyy-MM-dd"));
            Data = JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        public T Read<T>(Func<T> work) { lock (gate) return work(); }
        public T Write<T>(Func<T> work) { lock (gate) return work(); }

        public JArray List(string name) => (JArray)(Data[name] ?? (Data[name] = new JArray()));
        public IEnumerable<JObject> Items(string name) => List(name).Cast<JObject>();

        /// <summary>
        /// The one client company of the seed.
        /// </summary>
        public JObject Client => (JObject)Data["client"];

        /// <summary>
        /// A new code, e.g. NewCode("F") gives F20261213000001.
        /// </summary>
        public string NewCode(string prefix) => prefix + DateTime.Today.ToString("yyyyMMdd") + (++lastCode).ToString("000000");

        public static string Text(JToken token) => token == null || token.Type == JTokenType.Null ? "" : token.ToString();

        /// <summary>
        /// The main API's reply: code "0" is success.
        /// </summary>
        public static JObject Ok(JToken result, string message = "操作成功") =>
            new JObject { ["code"] = "0", ["message"] = message, ["result"] = result };

        public static JObject Fail(string message, string code = "1") =>
            new JObject { ["code"] = code, ["message"] = message, ["result"] = null };

        /// <summary>
        /// One page of items by Condition.Page (from 1) and Condition.PageNumber (its size).
        /// </summary>
        public static (JArray Items, int Total, int TotalPage) Page(IEnumerable<JObject> items, JObject condition, int defaultSize = 10)
        {
            var all = items.ToList();
            int size = int.TryParse(Text(condition?["PageNumber"]), out var s) && s > 0 ? s : defaultSize;
            int page = int.TryParse(Text(condition?["Page"]), out var p) && p > 0 ? p : 1;
            int totalPage = (all.Count + size - 1) / size;
            return (new JArray(all.Skip((page - 1) * size).Take(size).Select(o => o.DeepClone())), all.Count, totalPage);
        }

        /// <summary>
        /// The order collection for flight, hotel or train.
        /// </summary>
        public JArray Orders(string orderType) => List(orderType.ToLowerInvariant() + "Orders");

        public JObject FindOrder(string orderType, string orderCode) =>
            Orders(orderType).Cast<JObject>().FirstOrDefault(o => Text(o["OrderCode"]) == orderCode);

        /// <summary>
        /// The contact of the client company whose name (or passport name) is given.
        /// </summary>
        public JObject ContactByName(string name) => name == "" ? null :
            Items("contacts").FirstOrDefault(c => Text(c["ContactName"]) == name || Text(c["ContactPassportPinyin"]) == name);

        /// <summary>
        /// The approvers a traveller's trips need: the client's approvers when the traveller's record asks
        /// for approval (ContactTmsAudit "1"), else "".
        /// </summary>
        public string AuditStaffFor(string guestName)
        {
            var contact = ContactByName(guestName);
            return contact != null && Text(contact["ContactTmsAudit"]) == "1" ? Text(Client["ClientAuditStaff"]) : "";
        }

        /// <summary>
        /// Stores a new order of the given type and starts its life cycle. The order already holds the
        /// names the info and list pages read; its Guests get their AuditStaff here. An order with any
        /// approver starts awaiting approval (TmcAuditStatus "0") and each approver gets a reminder;
        /// otherwise it is approved and waits to be sent (TmcAuditStatus "1", TmcToOA "0").
        /// </summary>
        public JObject PlaceOrder(string orderType, JObject order, string contactName)
        {
            string code = NewCode(orderType.Substring(0, 1).ToUpperInvariant());
            var approvers = new List<string>();
            foreach (JObject guest in (JArray)(order["Guests"] ?? new JArray()))
            {
                string staff = AuditStaffFor(Text(guest["Name"]));
                guest["AuditStaff"] = staff;
                approvers.AddRange(staff.Split(',', StringSplitOptions.RemoveEmptyEntries));
            }
            order["OrderCode"] = code;
            order["OrderType"] = orderType;
            order["ContactName"] = contactName;
            order["AddTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            order["TmcSource"] = "1";
            order["TmcAuditStatus"] = approvers.Count > 0 ? "0" : "1";
            order["TmcToOA"] = "0";
            order["TitcketStatus"] = "0";
            SetStatus(order, "");
            Orders(orderType).Insert(0, order);
            foreach (string approver in approvers.Distinct())
                AddRemind(approver, contactName + "提交了" + code + "订单，请审批", orderType, code);
            return order;
        }

        /// <summary>
        /// The agency's status of an order: the detail reads StatusName, the list OrderStatusName.
        /// </summary>
        public static void SetStatus(JObject order, string statusName)
        {
            order["StatusName"] = statusName;
            order["OrderStatusName"] = statusName;
        }

        public void AddRemind(string contactName, string title, string orderType, string orderCode)
        {
            List("reminds").Insert(0, new JObject
            {
                ["RemindCode"] = NewCode("R"),
                ["ContactName"] = contactName,
                ["RemindTitle"] = title,
                ["RemindOrderType"] = orderType + "order",
                ["RemindOrderCode"] = orderCode,
                ["Status"] = "0",
                ["AddTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            });
        }
    }
}
