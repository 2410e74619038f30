// Stand-in for the app's own backend (the API at AppController.app_apiurl): the catalogue comes from
// data.json, users, purchases and logs are kept in a store folder. Sign-in is a plain stand-in: it
// keeps what it is sent and never grants coins or purchases. It also answers for the card types'
// balance sites (host balance.example), which check the card accounts of data.json.
// Start: dotnet run --project stubs/server --urls http://127.0.0.1:8888
// Seed database: dotnet run --project stubs/server -- --seed giftcardbal/Resource/GcbSQLite.db3
using giftcardbal.Controller;
using giftcardbal.Model;
using lib;
using Newtonsoft.Json;
using velrelor.lib.mob.Controller;

namespace giftcardbal.Server
{
    public class CatalogueData
    {
        public List<RegionType> RegionTypes { get; set; }
        public List<GiftCardType> GiftCardTypes { get; set; }
        public List<GiftCardTypeQuery> GiftCardTypeQueries { get; set; }
        public Dictionary<string, string> CardLinks { get; set; }
        public List<CardAccount> CardAccounts { get; set; }

        public static CatalogueData Load()
        {
            return JsonConvert.DeserializeObject<CatalogueData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
        }

        /// <summary>
        /// The account of the card of that type with that number and PIN, spaces and dashes aside.
        /// </summary>
        public CardAccount Account(int typeId, string number, string pin)
        {
            Func<string, string> plain = value => new string((value ?? "").Where(char.IsLetterOrDigit).ToArray());
            return CardAccounts.FirstOrDefault(a => a.GiftCardTypeId == typeId && plain(a.CardNumber) == plain(number) && a.CardPassword == pin);
        }

        /// <summary>
        /// Copies of the types with the fields the app decrypts encrypted under the app's data key.
        /// </summary>
        public List<GiftCardType> TypesEncrypted(IEnumerable<GiftCardType> types)
        {
            var copy = JsonConvert.DeserializeObject<List<GiftCardType>>(JsonConvert.SerializeObject(types));
            EncryptionModelController.EncryptGiftCardType(copy);
            return copy;
        }

        public List<GiftCardTypeQuery> QueriesEncrypted(IEnumerable<GiftCardTypeQuery> queries)
        {
            var copy = JsonConvert.DeserializeObject<List<GiftCardTypeQuery>>(JsonConvert.SerializeObject(queries));
            EncryptionModelController.EncryptGiftCardTypeQuery(copy);
            return copy;
        }
    }

    public class CardAccount
    {
        public int GiftCardTypeId { get; set; }
        public string CardNumber { get; set; }
        public string CardPassword { get; set; }
        public string Balance { get; set; }
        public string Expiry { get; set; }
    }

    public class StoredUser : AppUser
    {
        public string PasswordHash { get; set; }
        public List<string> DeviceIds { get; set; } = new List<string>();
    }

    /// <summary>
    /// Users in users.json and an append-only log.txt, both in the store folder.
    /// </summary>
    public class Store
    {
        private readonly string folder;
        private readonly Dictionary<string, StoredUser> users;

        public Store(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "users.json");
            var saved = File.Exists(file)
                ? JsonConvert.DeserializeObject<Dictionary<string, StoredUser>>(File.ReadAllText(file))
                : new Dictionary<string, StoredUser>();
            users = new Dictionary<string, StoredUser>(saved, StringComparer.OrdinalIgnoreCase);
        }

        public StoredUser Find(string email)
        {
            lock (users)
            {
                StoredUser user;
                return email != null && users.TryGetValue(email.Trim(), out user) ? user : null;
            }
        }

        public void Save(StoredUser user)
        {
            lock (users)
            {
                users[user.UserEmail.Trim()] = user;
                File.WriteAllText(Path.Combine(folder, "users.json"), JsonConvert.SerializeObject(users, Formatting.Indented));
            }
        }

        public void Log(HttpRequest request)
        {
            lock (users)
            {
                File.AppendAllText(Path.Combine(folder, "log.txt"), DateTime.UtcNow.ToString("o") + " " + request.Path + request.QueryString + Environment.NewLine);
            }
        }
    }

    public static class Program
    {
        private const string SitesHost = "balance.example";

        public static async Task Main(string[] args)
        {
            var seed = Array.IndexOf(args, "--seed");
            if (seed >= 0)
            {
                await MakeSeed(args[seed + 1], CatalogueData.Load());
                return;
            }
            var storeFolder = Environment.GetEnvironmentVariable("GCB_SERVER_STORE") ?? Path.Combine(AppContext.BaseDirectory, "store");
            await Build(args, storeFolder).RunAsync();
        }

        /// <summary>
        /// The seed database the app copies on first run: its own tables with the catalogue.
        /// </summary>
        public static async Task MakeSeed(string path, CatalogueData data)
        {
            File.Delete(path);
            var db = new DbController(path);
            await db.database.InsertAllAsync(data.RegionTypes);
            await db.database.InsertAllAsync(data.TypesEncrypted(data.GiftCardTypes));
            await db.database.InsertAllAsync(data.QueriesEncrypted(data.GiftCardTypeQueries));
            await db.database.ExecuteScalarAsync<string>("PRAGMA journal_mode=DELETE");
            await db.database.CloseAsync();
        }

        public static WebApplication Build(string[] args, string storeFolder)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var data = CatalogueData.Load();
            var store = new Store(storeFolder);

            app.MapGet("/Mobile/RegionTypeListSync", () => Json(data.RegionTypes));
            app.MapGet("/Mobile/GiftCardTypeListSync", (string mode, DateTime? lastSyncTime) =>
                Json(data.TypesEncrypted(data.GiftCardTypes.Where(t => mode == "Full" || lastSyncTime == null || t.SyncTime >= lastSyncTime))));
            app.MapGet("/Mobile/GiftCardTypeQueryListSync", (string queryIdList) =>
            {
                var ids = IdList(queryIdList);
                return ids == null ? Results.BadRequest() : Json(data.QueriesEncrypted(data.GiftCardTypeQueries.Where(q => ids.Contains(q.GiftCardTypeQueryId))));
            });
            app.MapGet("/Mobile/GiftCardTypeSync", (string queryIdList) =>
            {
                var ids = IdList(queryIdList);
                return ids == null ? Results.BadRequest() : Json(data.TypesEncrypted(data.GiftCardTypes.Where(t => ids.Contains(t.GiftCardTypeId))));
            });
            app.MapGet("/Mobile/GiftCardTypeSetting", (string queryIdList) =>
            {
                var ids = IdList(queryIdList);
                if (ids == null)
                {
                    return Results.BadRequest();
                }
                return Json(ids.Select(id =>
                {
                    var type = data.GiftCardTypes.FirstOrDefault(t => t.GiftCardTypeId == id);
                    var query = type == null ? null : data.GiftCardTypeQueries.FirstOrDefault(q => q.GiftCardTypeQueryId == type.fk_GiftCardTypeQueryId);
                    return new GiftCardTypeSetting
                    {
                        GiftCardType = type == null ? new GiftCardType() : data.TypesEncrypted(new[] { type })[0],
                        GiftCardTypeQuery = query == null ? new GiftCardTypeQuery() : data.QueriesEncrypted(new[] { query })[0]
                    };
                }).ToList());
            });
            foreach (var logged in new[] { "/Mobile/Statistics", "/Mobile/StatisticsByCardType", "/Mobile/CardSearchMissing", "/MobileUser/DeviceAward", "/MobileOrder/PurchaseOrder" })
            {
                app.MapGet(logged, (HttpRequest request) =>
                {
                    store.Log(request);
                    return Results.Text("");
                });
            }

            app.MapPost("/MobileUser/UserRegister", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                string email = form["email"], password = form["password"], deviceId = form["deviceId"];
                if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
                {
                    return Results.Text("Email and password are required");
                }
                if (store.Find(email) != null)
                {
                    return Results.Text("Email already registered");
                }
                var user = new StoredUser { UserEmail = email.Trim(), PasswordHash = EncryptionController.HashSHA512(password) };
                user.DeviceIds.Add(deviceId);
                store.Save(user);
                return Results.Text("");
            });
            app.MapPost("/MobileUser/UserLogin", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var user = store.Find(form["email"]);
                return Results.Text(user != null && user.PasswordHash == EncryptionController.HashSHA512(form["password"].ToString()) ? "" : "Invalid email or password");
            });
            app.MapPost("/MobileUser/UserDataMerge", async (HttpRequest request) =>
            {
                var sent = await ReadUser(request);
                var user = store.Find(sent.UserEmail) ?? new StoredUser { UserEmail = sent.UserEmail };
                user.Purchase_GCB_Coin = Math.Max(user.Purchase_GCB_Coin, sent.Purchase_GCB_Coin);
                user.Purchase_AdFree |= sent.Purchase_AdFree;
                user.Purchase_Encryption |= sent.Purchase_Encryption;
                user.Purchase_Backup |= sent.Purchase_Backup;
                if (sent.Purchase_AdFree_StartDate != null && sent.Purchase_AdFree_EndDate != null)
                {
                    user.Purchase_AdFree_StartDate = user.Purchase_AdFree_StartDate == null || sent.Purchase_AdFree_StartDate < user.Purchase_AdFree_StartDate ? sent.Purchase_AdFree_StartDate : user.Purchase_AdFree_StartDate;
                    user.Purchase_AdFree_EndDate = user.Purchase_AdFree_EndDate == null || sent.Purchase_AdFree_EndDate > user.Purchase_AdFree_EndDate ? sent.Purchase_AdFree_EndDate : user.Purchase_AdFree_EndDate;
                }
                if (string.IsNullOrEmpty(user.Purchase_Encryption_PasscodeHash))
                {
                    user.Purchase_Encryption_Passcode = sent.Purchase_Encryption_Passcode;
                    user.Purchase_Encryption_PasscodeHash = sent.Purchase_Encryption_PasscodeHash;
                }
                AddDevice(user, sent.DeviceIdentifier);
                store.Save(user);
                return Results.Text("");
            });
            app.MapPost("/MobileUser/UserDataSave", async (HttpRequest request) =>
            {
                var sent = await ReadUser(request);
                var user = store.Find(sent.UserEmail);
                if (user == null)
                {
                    return Results.Text("");
                }
                user.Purchase_GCB_Coin = sent.Purchase_GCB_Coin;
                user.Purchase_AdFree = sent.Purchase_AdFree;
                user.Purchase_AdFree_StartDate = sent.Purchase_AdFree_StartDate;
                user.Purchase_AdFree_EndDate = sent.Purchase_AdFree_EndDate;
                user.Purchase_Encryption = sent.Purchase_Encryption;
                user.Purchase_Encryption_Passcode = sent.Purchase_Encryption_Passcode;
                user.Purchase_Encryption_PasscodeHash = sent.Purchase_Encryption_PasscodeHash;
                user.Purchase_Backup = sent.Purchase_Backup;
                AddDevice(user, sent.DeviceIdentifier);
                store.Save(user);
                return Results.Text("");
            });
            app.MapGet("/MobileUser/UserDataRestore", (string email, string deviceId) =>
            {
                var user = store.Find(email);
                if (user == null)
                {
                    return Results.Text("");
                }
                var reply = JsonConvert.DeserializeObject<AppUser>(JsonConvert.SerializeObject(user));
                reply.DeviceIdentifier = deviceId;
                reply.UserMessage = user.UserMessage ?? "";
                return Json(reply);
            });

            app.MapGet("/Card/Connect", (string id) =>
            {
                string url;
                return data.CardLinks.TryGetValue(id ?? "", out url) ? Results.Redirect(url) : Results.NotFound();
            });
            app.MapGet("/Order/Checkout", () => Page("Checkout", "Checkout is not available here."));
            app.MapGet("/{lang}/help/{topic}", (string lang, string topic) => Page(topic, "Help on " + topic + "."));
            app.MapGet("/help", () => Page("Help", "Help pages of Gift Card Balance."));
            app.MapGet("/privacy", () => Page("Privacy", "The app keeps your cards on your phone."));
            app.MapGet("/{lang}/privacy", (string lang) => Page("Privacy", "The app keeps your cards on your phone."));
            app.MapGet("/", () => Page("Gift Card Balance", "Keep your gift cards and check their balance."));
            MapSites(app, data);
            return app;
        }

        /// <summary>
        /// The card types' balance sites, for the host the phone sends here. Coffee House checks a
        /// card on a form; Book Store signs the card in, then its balance page fills itself by
        /// script; Grocery Mart's form is filled in by hand. A wrong number or PIN gets the site's
        /// error page.
        /// </summary>
        private static void MapSites(WebApplication app, CatalogueData data)
        {
            var signedIn = new System.Collections.Concurrent.ConcurrentDictionary<string, CardAccount>();
            var site = app.MapGroup("").RequireHost(SitesHost);
            site.MapGet("/coffee/login", () => SiteForm("Coffee House", "/coffee/balance"));
            site.MapPost("/coffee/balance", async (HttpRequest request) => SiteBalance("Coffee House", await FormAccount(request, data, 100), "/coffee/login"));
            site.MapGet("/books/login", () => SiteForm("Book Store", "/books/account"));
            site.MapPost("/books/account", async (HttpRequest request) =>
            {
                var account = await FormAccount(request, data, 101);
                if (account == null)
                {
                    return SiteBalance("Book Store", null, "/books/login");
                }
                var ticket = Guid.NewGuid().ToString("N");
                signedIn[ticket] = account;
                return Results.Redirect("/books/balance?ticket=" + ticket);
            });
            site.MapGet("/books/balance", (string ticket) =>
            {
                CardAccount account;
                if (!signedIn.TryGetValue(ticket ?? "", out account))
                {
                    return SiteBalance("Book Store", null, "/books/login");
                }
                var card = JsonConvert.SerializeObject(new { account.Balance, account.Expiry }, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml });
                return SitePage("Book Store", "<p>Balance <span id=\"balance\"></span></p><p>Expiry <span id=\"expiry\"></span></p><script>var card = " + card
                    + "; setTimeout(function () { document.querySelector('#balance').textContent = card.Balance; document.querySelector('#expiry').textContent = card.Expiry; }, 500);</script>");
            });
            site.MapGet("/grocery", () => SiteForm("Grocery Mart", "/grocery/balance"));
            site.MapPost("/grocery/balance", async (HttpRequest request) => SiteBalance("Grocery Mart", await FormAccount(request, data, 102), "/grocery"));
        }

        private static async Task<CardAccount> FormAccount(HttpRequest request, CatalogueData data, int typeId)
        {
            var form = await request.ReadFormAsync();
            return data.Account(typeId, form["card"], form["pin"]);
        }

        private static IResult SiteForm(string title, string action)
        {
            return SitePage(title, "<form method=\"post\" action=\"" + action + "\"><p><label>Card number <input id=\"card\" name=\"card\"></label></p>"
                + "<p><label>PIN <input id=\"pin\" name=\"pin\" type=\"password\"></label></p><p><button id=\"check\" type=\"submit\">Check balance</button></p></form>");
        }

        private static IResult SiteBalance(string title, CardAccount account, string retry)
        {
            if (account == null)
            {
                return SitePage(title, "<p id=\"error\">No card matches this number and PIN.</p><p><a href=\"" + retry + "\">Try again</a></p>");
            }
            return SitePage(title, "<p>Balance <span id=\"balance\">" + System.Net.WebUtility.HtmlEncode(account.Balance) + "</span></p><p>Expiry <span id=\"expiry\">"
                + System.Net.WebUtility.HtmlEncode(account.Expiry) + "</span></p>");
        }

        private static IResult Json(object value)
        {
            return Results.Text(JsonConvert.SerializeObject(value), "application/json");
        }

        private static IResult Page(string title, string text)
        {
            return SitePage(title, "<p>" + System.Net.WebUtility.HtmlEncode(text) + "</p>");
        }

        private static IResult SitePage(string title, string body)
        {
            var html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + System.Net.WebUtility.HtmlEncode(title) + "</title></head><body><h1>"
                + System.Net.WebUtility.HtmlEncode(title) + "</h1>" + body + "</body></html>";
            return Results.Content(html, "text/html");
        }

        private static List<int> IdList(string queryIdList)
        {
            try
            {
                return JsonConvert.DeserializeObject<List<int>>(queryIdList ?? "");
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static async Task<AppUser> ReadUser(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body))
            {
                return JsonConvert.DeserializeObject<AppUser>(await reader.ReadToEndAsync());
            }
        }

        private static void AddDevice(StoredUser user, string deviceId)
        {
            if (!string.IsNullOrEmpty(deviceId) && !user.DeviceIds.Contains(deviceId))
            {
                user.DeviceIds.Add(deviceId);
            }
        }
    }
}
