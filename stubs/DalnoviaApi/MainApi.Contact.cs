// Part of the booking-server stand-in: the client's contacts (travellers) and cooperation requests.
// Client/ContactInfo reads one contact by ContactCode (the profile and traveller pages; an empty code
// gives an empty record of the company to start a new one) or by ContactName (the booking pages);
// Client/ContactList pages the company's contacts; Client/ContactUpdate stores a new or changed contact;
// Common/Cooperation keeps a cooperation request sent from the login page.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using static DalnoviaApi.Store;

namespace DalnoviaApi
{
    public partial class MainApi
    {
        // The fields of a contact record that the pages read and send back on save.
        static readonly string[] ContactFields =
        {
            "ClientCode", "ContactCode", "ContactName", "ContactNamePinyin", "ContactPinyin", "ContactTel", "ContactFax",
            "ContactMail", "ContactType", "ContactSex", "ContactCountry", "ContactDepartment", "ContactJob", "ContactAddress",
            "ContactZipcode", "ContactMobile1", "ContactMobile2", "ContactQQ", "ContactHomeTel", "ContactHomeFax",
            "ContactHomeAddress", "ContactHomeZipcode", "ContactIDCardNo", "ContactIDCardEndDate", "ContactPassportNo",
            "ContactPassportEndDate", "ContactPassportPinyin", "ContactCardType", "ContactCardNo", "ContactCardEndDate",
            "ContactBirthday", "ContactTmsAudit", "ContactRemark", "ContactAddtime", "ContactTmsStandard", "ContactVip",
            "ContactStatus", "ContactTmsUser", "ContactTmsAuthority", "ContactTmsStatus"
        };

        // A contact as the pages read it: never the password; the booking pages read the mobile as ContactMobile.
        static JObject ContactView(JObject contact)
        {
            var view = (JObject)contact.DeepClone();
            view.Remove("ContactTmsPass");
            view["ContactMobile"] = Text(contact["ContactMobile1"]);
            return view;
        }

        public JObject Client_ContactInfo(JObject body)
        {
            var condition = (JObject)body["Condition"] ?? new JObject();
            string clientCode = Text(condition["ClientCode"]);
            if (condition.ContainsKey("ContactCode") && Text(condition["ContactCode"]) == "")
            {
                var empty = new JObject();
                foreach (string field in ContactFields) empty[field] = "";
                empty["ClientCode"] = store.Client["ClientClientCode"];
                empty["ContactMobile"] = "";
                return Ok(empty);
            }
            var contact = store.Items("contacts").FirstOrDefault(c => Text(c["ClientCode"]) == clientCode &&
                (condition.ContainsKey("ContactCode")
                    ? Text(c["ContactCode"]) == Text(condition["ContactCode"])
                    : Text(c["ContactName"]) == Text(condition["ContactName"])));
            return contact == null ? Fail("联系人不存在") : Ok(ContactView(contact));
        }

        public JObject Client_ContactList(JObject body)
        {
            var condition = (JObject)body["Condition"] ?? new JObject();
            var contacts = store.Items("contacts").Where(c => Text(c["ClientCode"]) == Text(condition["ClientCode"]) &&
                new[] { "ContactName", "ContactTel", "ContactMail" }.All(f => Text(c[f]).Contains(Text(condition[f]))));
            var page = Page(contacts.Select(ContactView), condition);
            return Ok(new JObject { ["Total"] = page.Total, ["TotalPage"] = page.TotalPage, ["Contacts"] = page.Items });
        }

        public JObject Client_ContactUpdate(JObject body)
        {
            var info = (JObject)body["ContactInfo"] ?? new JObject();
            if (Text(info["ContactName"]).Trim() == "")
                return Fail("请填写姓名");
            JObject contact;
            if (Text(info["ContactCode"]) == "")
            {
                contact = new JObject { ["ContactCode"] = store.NewCode("P"), ["ContactTmsPass"] = "" };
                store.List("contacts").Add(contact);
            }
            else
            {
                contact = store.Items("contacts").FirstOrDefault(c =>
                    Text(c["ContactCode"]) == Text(info["ContactCode"]) && Text(c["ClientCode"]) == Text(info["ClientCode"]));
                if (contact == null)
                    return Fail("联系人不存在");
            }
            foreach (string field in ContactFields.Where(f => f != "ContactCode" && f != "ContactPinyin"))
                contact[field] = Text(info[field]);
            if (Text(contact["ClientCode"]) == "")
                contact["ClientCode"] = store.Client["ClientClientCode"];
            contact["ContactPinyin"] = contact["ContactNamePinyin"];
            // The app always sends an empty password: that leaves the sign-in password as it is.
            if (Text(info["ContactTmsPass"]) != "")
                contact["ContactTmsPass"] = Text(info["ContactTmsPass"]);
            return Ok(ContactView(contact));
        }

        public JObject Common_Cooperation(JObject body)
        {
            var request = (JObject)body["Cooperation"] ?? new JObject();
            if (Text(request["Msg"]) == "")
                return Fail("申请内容不能为空");
            store.List("cooperations").Add(new JObject
            {
                ["Channel"] = Text(body["Channel"]),
                ["Title"] = Text(request["Title"]),
                ["Msg"] = Text(request["Msg"]),
                ["AddTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            });
            return Ok(null, "提交成功");
        }
    }
}
