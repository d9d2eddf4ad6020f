/*
 * Turns a small JSON request carrying OrderCode, OrderType and, for audits, AuditStatus into text
 * payloads posted to the API at ApiConfig.DalnoviaApiUrl, and reports success as a boolean. Every
 * payload is built by string concatenation, with the channel code, client account and contact name
 * read from Initialization.UserPreferences and the password from ApiConfig. The audit method makes
 * one post. The send, cancel, confirm and refund methods each post twice: first to
 * Client/ClientInfo to fetch the client's service contact, then to Common/OrderNotice with a
 * NoticeType of BOOK, CANCEL, CONFIRM or REFUND. OrderStatus stands apart and maps raw status
 * fields to a display label for each order type.
 */
using Newtonsoft.Json.Linq;
using System.Text;


namespace Dalnovia.Common
{
    /// <summary>
    /// 订单操作类
    /// </summary>
    public class Order
    {
        #region "订单审核"
        /// <summary>
        /// 订单审核
        /// </summary>
        /// <param name="RequestString">JSON参数</param>
        public static bool OrderAudit(string RequestString)
        {
            // The cast assumes RequestString parses to a JSON object; a JSON array or a bare value
            // makes the cast throw before anything is sent.
            JObject jo = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(RequestString);
            StringBuilder strJson = new StringBuilder();

            string url = ApiConfig.DalnoviaApiUrl;
            strJson.Clear();
            // The body sent is the literal "=" followed by the JSON object, e.g.
            // ={"Channel":"…","Password":"…","AuditInfo":{"ClientCode":"…","OrderCode":"…","OrderType":"…","AuditStatus":"1","AuditName":"…","AuditRemark":""}}.
            // OrderCode, OrderType and AuditStatus come from the request, and the rest come from
            // preferences. AuditStatus is passed through unchanged, so the caller decides between
            // approve and reject.
            strJson.Append("={")
                .Append("\"Channel\":\""+ Initialization.UserPreferences.Get("ClientCode") + "\",")                //渠道代码
                .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")                   //加密密钥
                .Append("\"AuditInfo\":{")
                .Append("\"ClientCode\":\"" + Initialization.UserPreferences.Get("ClientClientCode") + "\",")      //[必填]客户账套
                .Append("\"OrderCode\":\"" + Json.GetText(jo["OrderCode"]) + "\",")     //[必填]产品订单号
                .Append("\"OrderType\":\"" + Json.GetText(jo["OrderType"]) + "\",")     //[必填]产品类别
                .Append("\"AuditStatus\":\"" + Json.GetText(jo["AuditStatus"]) + "\",")     //[必填]审批结果（1=通过，9=拒绝）
                .Append("\"AuditName\":\"" + Initialization.UserPreferences.Get("ContactName") + "\",")       //[必填]操作人
                .Append("\"AuditRemark\":\"\"")     //备注
                .Append("}")
                .Append("}");

            // True only when the service answers with the success code "0".
            string resultString = Http.Post(url + "Common/OrderAuditInsert", strJson.ToString());

            // Any code other than "0" gives false. There is no try/catch, so a failed Http.Post, a
            // response that isn't JSON, or one that parses to something other than an object
            // throws to the caller instead of returning false.
            return Json.GetText(((JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(resultString))["code"]) == "0";
        }
        #endregion

        #region "订单发送"
        /// <summary>
        /// 订单发送
        /// </summary>
        /// <param name="RequestString">JSON参数</param>
        public static bool OrderSend(string RequestString)
        {
            // Only OrderCode and OrderType are read from the request here. The client account,
            // names and password come from stored preferences and config.
            JObject jo = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(RequestString);
            StringBuilder strJson = new StringBuilder();
            string url = ApiConfig.DalnoviaApiUrl;

            // The first request sends only a Condition holding the client account. Its reply
            // supplies the contact name that the notice needs as RemindName.
            strJson.Append("={")
                .Append("\"Channel\":\"" + Initialization.UserPreferences.Get("ClientCode") + "\",")                    //渠道代码
                .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")                        //加密密钥
                .Append("\"Condition\":{")
                .Append("\"ClientCode\":\"" + Initialization.UserPreferences.Get("ClientClientCode") + "\"")                  //[必填]客户账套
                .Append("}")
                .Append("}");

            string responseString = Http.Post(url + "Client/ClientInfo", strJson.ToString());
            // The reply must contain result.ClientKeFu.Name. If "result" or "ClientKeFu" is
            // absent, the indexer yields null and the chained lookup in the notice below throws.
            // The reply's own code is not checked before it is used.
            JObject ja = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(responseString);

            // The builder is reused, so clearing it keeps the ClientInfo payload from being
            // prefixed to the notice.
            strJson.Clear();
            // A BOOK notice for the order, with NoticeName taken from the stored contact name and
            // RemindName taken from the ClientInfo reply. The stored ClientShortName goes in as
            // ClientName, and NoticeRemark is a fixed text.
            strJson.Append("={")
                .Append("\"Channel\":\"" + Initialization.UserPreferences.Get("ClientCode") + "\",")                 //渠道代码
                .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")                    //加密密钥
                .Append("\"NoticeInfo\":{")
                .Append("\"ClientCode\":\"" + Initialization.UserPreferences.Get("ClientClientCode") + "\",")           //[必填]客户账套
                .Append("\"ClientName\":\"" + Initialization.UserPreferences.Get("ClientShortName") + "\",")    //[必填]客户名称，为客户在预如意的短名称
                .Append("\"OrderCode\":\"" + Json.GetText(jo["OrderCode"]) + "\",")
                .Append("\"OrderType\":\"" + Json.GetText(jo["OrderType"]) + "\",")
                .Append("\"NoticeType\":\"BOOK\",")        //[必填]通知类型，预订确认传BOOK，取消传CANCEL
                .Append("\"NoticeName\":\"" + Initialization.UserPreferences.Get("ContactName") + "\",")       //[必填]通知人
                .Append("\"RemindName\":\"" + Json.GetText(ja["result"]["ClientKeFu"]["Name"]) + "\",")       //[必填]提醒人
                .Append("\"NoticeRemark\":\"预如意APP提交\"")
                .Append("}")
                .Append("}");

            // As with the audit, true only when the notice is answered with the success code "0".
            string resultString = Dalnovia.Common.Http.Post(url + "Common/OrderNotice", strJson.ToString());

            return Json.GetText(((JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(resultString))["code"]) == "0";
        }
        #endregion

        #region "订单取消"
        /// <summary>
        /// 订单取消
        /// </summary>
        /// <param name="RequestString">JSON参数</param>
        public static bool OrderCancel(string RequestString)
        {
            // Cancel follows the same two-step path as OrderSend: fetch the client's contact, then
            // post an OrderNotice. Only the NoticeType differs.
            JObject jo = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(RequestString);
            StringBuilder strJson = new StringBuilder();
            string url = ApiConfig.DalnoviaApiUrl;

            strJson.Append("={")
                .Append("\"Channel\":\"" + Initialization.UserPreferences.Get("ClientCode") + "\",")                    //渠道代码
                .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")                        //加密密钥
                .Append("\"Condition\":{")
                .Append("\"ClientCode\":\""+ Initialization.UserPreferences.Get("ClientClientCode") + "\"")                  //[必填]客户账套
                .Append("}")
                .Append("}");

            // As in OrderSend, the ClientInfo reply is used without checking its code. A missing
            // result.ClientKeFu makes the RemindName lookup throw.
            string responseString = Http.Post(url + "Client/ClientInfo", strJson.ToString());
            JObject ja = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(responseString);

            strJson.Clear();
            // NoticeType is CANCEL, and every other field matches the BOOK notice sent by
            // OrderSend.
            strJson.Append("={")
                .Append("\"Channel\":\"" + Initialization.UserPreferences.Get("ClientCode") + "\",")                 //渠道代码
                .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",") //加密密钥
                .Append("\"NoticeInfo\":{")
                .Append("\"ClientCode\":\"" + Initialization.UserPreferences.Get("ClientClientCode") + "\",")         //[必填]客户账套
                .Append("\"ClientName\":\"" + Initialization.UserPreferences.Get("ClientShortName") + "\",")  //[必填]客户名称，为客户在预如意的短名称
                .Append("\"OrderCode\":\"" + Json.GetText(jo["OrderCode"]) + "\",")
                .Append("\"OrderType\":\"" + Json.GetText(jo["OrderType"]) + "\",")
                .Append("\"NoticeType\":\"CANCEL\",")      //[必填]通知类型，预订确认传BOOK，取消传CANCEL
                .Append("\"NoticeName\":\"" + Initialization.UserPreferences.Get("ContactName") + "\",")     //[必填]通知人
                .Append("\"RemindName\":\"" + Json.GetText(ja["result"]["ClientKeFu"]["Name"]) + "\",")     //[必填]提醒人
                .Append("\"NoticeRemark\":\"预如意APP提交\"")
                .Append("}")
                .Append("}");

            string resultString = Http.Post(url + "Common/OrderNotice", strJson.ToString());

            return Json.GetText(((JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(resultString))["code"]) == "0";
        }
        #endregion

        #region "订单确认"
        /// <summary>
        /// 订单确认
        /// </summary>
        /// <param name="RequestString">JSON参数</param>
        public static bool OrderConfirm(string RequestString)
        {
            // Confirm repeats the ClientInfo lookup and then posts an OrderNotice, so it costs two
            // round trips to the API.
            JObject jo = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(RequestString);
            StringBuilder strJson = new StringBuilder();
            string url = ApiConfig.DalnoviaApiUrl;
            strJson.Append("={")
                .Append("\"Channel\":\"" + Initialization.UserPreferences.Get("ClientCode") + "\",")  //渠道代码
                .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")     //加密密钥
                .Append("\"Condition\":{")
                .Append("\"ClientCode\":\"" + Initialization.UserPreferences.Get("ClientClientCode") + "\"")    //[必填]客户账套
                .Append("}")
                .Append("}");

            string responseString = Http.Post(url + "Client/ClientInfo", strJson.ToString());
            JObject ja = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(responseString);

            strJson.Clear();
            // NoticeType is sent as CONFIRM. The server gets this exact string, whatever the
            // trailing comment lists.
            strJson.Append("={")
                .Append("\"Channel\":\""+ Initialization.UserPreferences.Get("ClientCode") + "\",")  //渠道代码
                .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")     //加密密钥
                .Append("\"NoticeInfo\":{")
                .Append("\"ClientCode\":\"" + Initialization.UserPreferences.Get("ClientClientCode") + "\",")           //[必填]客户账套
                .Append("\"ClientName\":\"" + Initialization.UserPreferences.Get("ClientShortName") + "\",")    //[必填]客户名称，为客户在预如意的短名称
                .Append("\"OrderCode\":\"" + Json.GetText(jo["OrderCode"]) + "\",")
                .Append("\"OrderType\":\"" + Json.GetText(jo["OrderType"]) + "\",")
                .Append("\"NoticeType\":\"CONFIRM\",")     //[必填]通知类型，预订确认传BOOK，取消传CANCEL
                .Append("\"NoticeName\":\"" + Initialization.UserPreferences.Get("ContactName") + "\",")        //[必填]通知人
                .Append("\"RemindName\":\"" + Json.GetText(ja["result"]["ClientKeFu"]["Name"]) + "\",")      //[必填]提醒人
                .Append("\"NoticeRemark\":\"预如意APP提交\"")
                .Append("}")
                .Append("}");

            string resultString = Http.Post(url + "Common/OrderNotice", strJson.ToString());

            // The result is true only for the code "0" in the notice reply. The ClientInfo call's
            // outcome affects the result only by throwing.
            return Json.GetText(((JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(resultString))["code"]) == "0";
        }
        #endregion

        #region "订单退票"
        /// <summary>
        /// 订单退票
        /// </summary>
        /// <param name="RequestString">JSON参数</param>
        public static bool OrderRefund(string RequestString)
        {
            // Refund follows the same ClientInfo-then-OrderNotice order as the other notice
            // methods.
            JObject jo = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(RequestString);
            StringBuilder strJson = new StringBuilder();
            string url = ApiConfig.DalnoviaApiUrl;
            strJson.Append("={")
                .Append("\"Channel\":\""+Initialization.UserPreferences.Get("ClientCode") + "\",")  //渠道代码
                .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")     //加密密钥
                .Append("\"Condition\":{")
                .Append("\"ClientCode\":\"" + Initialization.UserPreferences.Get("ClientClientCode") + "\"")    //[必填]客户账套
                .Append("}")
                .Append("}");

            string responseString = Http.Post(url + "Client/ClientInfo", strJson.ToString());
            JObject ja = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(responseString);

            strJson.Clear();
            // NoticeType is REFUND. The remaining fields are assembled exactly as in the BOOK,
            // CANCEL and CONFIRM notices.
            strJson.Append("={")
                .Append("\"Channel\":\"" + Initialization.UserPreferences.Get("ClientCode") + "\",")  //渠道代码
                .Append("\"Password\":\"" + ApiConfig.DalnoviaPassword + "\",")     //加密密钥
                .Append("\"NoticeInfo\":{")
                .Append("\"ClientCode\":\"" + Initialization.UserPreferences.Get("ClientClientCode") + "\",")           //[必填]客户账套
                .Append("\"ClientName\":\"" + Initialization.UserPreferences.Get("ClientShortName") + "\",")    //[必填]客户名称，为客户在预如意的短名称
                .Append("\"OrderCode\":\"" + Json.GetText(jo["OrderCode"]) + "\",")
                .Append("\"OrderType\":\"" + Json.GetText(jo["OrderType"]) + "\",")
                .Append("\"NoticeType\":\"REFUND\",")      //[必填]通知类型，预订确认传BOOK，取消传CANCEL
                .Append("\"NoticeName\":\"" + Initialization.UserPreferences.Get("ContactName") + "\",")        //[必填]通知人
                .Append("\"RemindName\":\"" + Json.GetText(ja["result"]["ClientKeFu"]["Name"]) + "\",")       //[必填]提醒人
                .Append("\"NoticeRemark\":\"预如意APP提交\"")
                .Append("}")
                .Append("}");

            string resultString = Http.Post(url + "Common/OrderNotice", strJson.ToString());

            return Json.GetText(((JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(resultString))["code"]) == "0";
        }
        #endregion

        #region "订单状态"
        /// <summary>
        /// 订单状态
        /// </summary>
        /// <param name="TmcSource">预定平台</param>
        /// <param name="TmcAuditStatus">内部订单状态</param>
        /// <param name="TmcToOA">oa状态</param>
        /// <param name="AuditStaff">自带审核人</param>
        /// <param name="StatusName">外部订单状态</param>
        /// <param name="OrderType">预订类型</param>
        /// <returns>返回订单状态</returns>
        public static string OrderStatus(string TmcSource, string TmcAuditStatus, string TmcToOA, string AuditStaff, string StatusName, string OrderType)
        {
            // Stays empty unless a known OrderType sets it, so "visa", null or any unlisted type
            // returns "".
            string status = "";
            // Matching is exact and case-sensitive, so the type must be the lowercase "flight",
            // "hotel", "train" or "visa".
            switch (OrderType)
            {
                case "flight":
                    // The checks run in order and the first match wins. Source "1" with audit
                    // status "1" and OA flag "0" gives 待发送. Otherwise source "1" with audit status
                    // "9" gives 已拒绝. Otherwise source "1" with audit status "0" and a non-empty
                    // AuditStaff gives 待审批.
                    if (TmcSource == "1" && TmcAuditStatus == "1" && TmcToOA == "0")
                    {
                        status = "待发送";
                    }
                    else if (TmcSource == "1" && TmcAuditStatus == "9")
                    {
                        status = "已拒绝";
                    }
                    else if (TmcSource == "1" && TmcAuditStatus == "0" && !string.IsNullOrEmpty(AuditStaff))
                    {
                        status = "待审批";
                    }
                    else
                    {
                        // Reached when none of the internal checks match. For example, TmcSource
                        // "1", TmcAuditStatus "0" and an empty AuditStaff skip 待审批 and land here,
                        // so StatusName "预订" becomes "预订,待供应商确认".
                        if (StatusName == "预订")
                        {
                            status = "预订,待供应商确认";
                        }
                        else if (StatusName == "确认")
                        {
                            // For flights, a confirmed order reads as waiting for the ticket-issue
                            // notice. Hotel and train use the confirmation-notice wording instead.
                            status = "已确认,待发送出票通知";
                        }
                        else
                        {
                            // Any other external status, including null or empty, is returned as
                            // it stands.
                            status = StatusName;
                        }
                    }
                    break;
                case "hotel":
                    // The hotel branch uses the same three internal checks, in the same order, as
                    // the flight branch.
                    if (TmcSource == "1" && TmcAuditStatus == "1" && TmcToOA == "0")
                    {
                        status = "待发送";
                    }
                    else if (TmcSource == "1" && TmcAuditStatus == "9")
                    {
                        status = "已拒绝";
                    }
                    else if (TmcSource == "1" && TmcAuditStatus == "0" && !string.IsNullOrEmpty(AuditStaff))
                    {
                        status = "待审批";
                    }
                    else
                    {
                        if (StatusName == "预订")
                        {
                            status = "预订,待供应商确认";
                        }
                        else if (StatusName == "确认")
                        {
                            // For hotels, a confirmed order reads as waiting for the confirmation
                            // notice to be sent.
                            status = "已确认,待发送确认通知";
                        }
                        else
                        {
                            status = StatusName;
                        }
                    }
                    break;
                case "train":
                    // The train branch repeats the flight and hotel checks. Its text for a
                    // confirmed order matches the hotel branch.
                    if (TmcSource == "1" && TmcAuditStatus == "1" && TmcToOA == "0")
                    {
                        status = "待发送";
                    }
                    else if (TmcSource == "1" && TmcAuditStatus == "9")
                    {
                        status = "已拒绝";
                    }
                    else if (TmcSource == "1" && TmcAuditStatus == "0" && !string.IsNullOrEmpty(AuditStaff))
                    {
                        status = "待审批";
                    }
                    else
                    {
                        if (StatusName == "预订")
                        {
                            status = "预订,待供应商确认";
                        }
                        else if (StatusName == "确认")
                        {
                            // Train shares the hotel wording for a confirmed order, not the
                            // ticket-issue wording used for flights.
                            status = "已确认,待发送确认通知";
                        }
                        else
                        {
                            status = StatusName;
                        }
                    }
                    break;
                // Visa orders set no label, so this case returns the empty string set at the
                // start.
                case "visa":

                    break;
            }
            // The result is one of the fixed labels, the caller's StatusName passed through, or ""
            // when no branch assigns anything.
            return status;
        }
    }
    #endregion
}
