// Part of the booking-server stand-in: approvals and notices (Common/OrderAuditInsert, Common/OrderNotice),
// which move an order through the life cycle that the app's Common.Order.OrderStatus shows.
using System;
using Newtonsoft.Json.Linq;
using static DalnoviaApi.Store;

namespace DalnoviaApi
{
    public partial class MainApi
    {
        /// <summary>
        /// One order of the given type by Condition.OrderCode, as the info pages read it.
        /// </summary>
        JObject OrderInfo(string orderType, JObject body)
        {
            var order = store.FindOrder(orderType, Text(body["Condition"]?["OrderCode"]));
            return order == null ? Fail("订单不存在") : Ok(order.DeepClone());
        }

        /// <summary>
        /// AuditStatus "1" approves the order (it then waits to be sent), "9" rejects it.
        /// </summary>
        public JObject Common_OrderAuditInsert(JObject body)
        {
            var audit = (JObject)body["AuditInfo"] ?? new JObject();
            var order = store.FindOrder(Text(audit["OrderType"]), Text(audit["OrderCode"]));
            if (order == null)
                return Fail("订单不存在");
            if (Text(order["TmcAuditStatus"]) != "0")
                return Fail("订单不在待审批状态");
            string status = Text(audit["AuditStatus"]);
            if (status != "1" && status != "9")
                return Fail("审批状态只能是1（通过）或9（拒绝）");
            order["TmcAuditStatus"] = status;
            order["AuditName"] = audit["AuditName"];
            order["AuditTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            store.List("audits").Add(audit.DeepClone());
            return Ok(order.DeepClone());
        }

        /// <summary>
        /// BOOK sends an approved order to the agency (预订); CANCEL cancels it; CONFIRM asks the agency to
        /// issue a confirmed flight or train ticket (已开票) or to book a confirmed hotel (已预订); REFUND asks
        /// for the refund of an issued ticket.
        /// </summary>
        public JObject Common_OrderNotice(JObject body)
        {
            var notice = (JObject)body["NoticeInfo"] ?? new JObject();
            string orderType = Text(notice["OrderType"]);
            var order = store.FindOrder(orderType, Text(notice["OrderCode"]));
            if (order == null)
                return Fail("订单不存在");
            string state = Text(order["TmcAuditStatus"]) + "/" + Text(order["TmcToOA"]) + "/" + Text(order["StatusName"]);
            switch (Text(notice["NoticeType"]))
            {
                case "BOOK" when state == "1/0/":
                    order["TmcToOA"] = "1";
                    SetStatus(order, "预订");
                    break;
                case "CANCEL" when state == "1/0/":
                    order["TmcToOA"] = "1";
                    SetStatus(order, "已取消");
                    break;
                case "CONFIRM" when state == "1/1/确认":
                    SetStatus(order, orderType == "hotel" ? "已预订" : "已开票");
                    break;
                case "REFUND" when state == "1/1/已开票" && Text(order["TitcketStatus"]) != "1":
                    order["TitcketStatus"] = "1";
                    break;
                default:
                    return Fail("订单当前状态不能" + Text(notice["NoticeType"]));
            }
            notice["NoticeTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            store.List("notices").Add(notice.DeepClone());
            return Ok(order.DeepClone());
        }
    }
}
