// Stand-in for the two HTTP servers the app talks to: the main booking API (<root>/api/<Controller>/<Action>,
// POST, body "=" + JSON) with <root>/Notice.json, and the partner search API
// (<root>/partner/api/<area>/<Action>?RequestJson=<json>, GET). Written from what the app sends and reads;
// it works on the seed data in seed.json and keeps what the app writes while it runs.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalnoviaApi
{
    public static class Server
    {
        /// <summary>
        /// Starts the server on url (port 0 picks a free one). Returns the running app; RootUrl gives
        /// the address it listens on.
        /// </summary>
        public static WebApplication Start(string url, string seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var store = new Store(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            var main = new MainApi(store);
            var partner = new PartnerApi(store);

            app.MapPost("/api/{controller}/{action}", async (HttpContext http, string controller, string action) =>
            {
                string text = await new StreamReader(http.Request.Body).ReadToEndAsync();
                // The app sends "=" + JSON as form data without encoding it: strip the one "=" and read the rest.
                if (text.StartsWith("=")) text = text.Substring(1);
                return Reply(http, () => Call(main, controller + "_" + action, store, Parse(text)));
            });
            app.MapGet("/partner/api/{area}/{action}", (HttpContext http, string area, string action) =>
                Reply(http, () => Call(partner, area + "_" + action, store, Parse(http.Request.Query["RequestJson"].ToString()))));
            app.MapGet("/Notice.json", (HttpContext http) => Reply(http, () => store.Read(() => (JObject)store.Data["notice"].DeepClone())));
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>
        /// The address the server listens on, e.g. http://127.0.0.1:5077/
        /// </summary>
        public static string RootUrl(this WebApplication app) =>
            app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/') + "/";

        public static void Main(string[] args)
        {
            string url = Environment.GetEnvironmentVariable("DALNOVIA_API_LISTEN") ?? "http://127.0.0.1:5077";
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--urls") url = args[i + 1];
            var app = Start(url);
            Console.WriteLine("DalnoviaApi listening on " + app.RootUrl() + " (main API " + app.RootUrl() + "api/, partner API " + app.RootUrl() + "partner/api/)");
            app.WaitForShutdown();
        }

        static JObject Parse(string text) =>
            string.IsNullOrWhiteSpace(text) ? new JObject() : JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });

        static JObject Call(object api, string name, Store store, JObject body)
        {
            var method = api.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (method == null)
                return new JObject { ["code"] = "404", ["message"] = "未知的接口：" + name.Replace('_', '/') };
            return store.Write(() => (JObject)method.Invoke(api, new object[] { body }));
        }

        // Always HTTP 200, as the app reads the body whatever the status.
        static IResult Reply(HttpContext http, Func<JObject> work)
        {
            JObject reply;
            try { reply = work(); }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                reply = new JObject { ["code"] = "500", ["message"] = ex.Message };
            }
            return Results.Text(reply.ToString(Formatting.None), "application/json; charset=utf-8");
        }
    }
}
