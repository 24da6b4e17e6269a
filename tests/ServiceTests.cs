// Calls the site that `./run.sh test` starts, at SERVICE_URL; the settings come from src/Web.config.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Npgsql;
using Xunit;

public class ServiceTests
{
    static readonly string Url = Environment.GetEnvironmentVariable("SERVICE_URL") ?? throw new InvalidOperationException("SERVICE_URL is not set: run ./run.sh test");
    static readonly XDocument Config = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Web.config"));
    /// <summary>
    /// The UTF-8 bytes of the _ENKEY setting serve as both the AES key and the CBC IV. EncryptCbc
    /// and DecryptCbc need a 16-byte IV, so the setting must encode to exactly 16 bytes.
    /// </summary>
    static readonly byte[] Key = Encoding.UTF8.GetBytes(Setting("_ENKEY"));
    static readonly HttpClient Http = new();
    /// <summary>
    /// Takes the inner ADO.NET connection string out of the EF connection string named
    /// NoMoreAdsEntities. XDocument has already turned any &amp;quot; into real quotes, so the
    /// regex can capture the text between plain quotes.
    /// </summary>
    static readonly string Database = Regex.Match(Config.Descendants("add").First(a => (string?)a.Attribute("name") == "NoMoreAdsEntities")
        .Attribute("connectionString")!.Value, "provider connection string=\"([^\"]*)\"").Groups[1].Value;
    const string Mac = "AA-BB-CC-DD-EE-01";

    static string Setting(string key) =>
        Config.Descendants("add").First(a => (string?)a.Attribute("key") == key).Attribute("value")!.Value;

    /// <summary>
    /// The GUID in "N" form (32 hex digits) makes every address new on each run, so rows left by
    /// earlier runs never match.
    /// </summary>
    static string Unique(string name) => $"{name}-{Guid.NewGuid():N}@mail.example";

    /// <summary>
    /// AES-CBC with the default PKCS7 padding, sent as Base64; GetDetails undoes this on the answer
    /// with the same key and IV.
    /// </summary>
    static string Encrypt(string text)
    {
        using var aes = Aes.Create();
        aes.Key = Key;
        return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), Key));
    }

    /// <summary>
    /// Blocks on .Result and parses the body as JSON whatever the status code; a body that is not
    /// JSON makes JsonDocument.Parse throw.
    /// </summary>
    static JsonElement Post(string operation, object body)
    {
        var content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        var answer = Http.PostAsync($"{Url}/{operation}", content).Result;
        return JsonDocument.Parse(answer.Content.ReadAsStringAsync().Result).RootElement;
    }

    /// <summary>
    /// The service wraps its answer as Base64 cipher text in resData; it is decrypted with the
    /// shared key and IV and parsed as JSON.
    /// </summary>
    static JsonElement GetDetails(string jData)
    {
        using var aes = Aes.Create();
        aes.Key = Key;
        var resData = Post("getDetails", new { jData }).GetProperty("resData").GetString()!;
        return JsonDocument.Parse(aes.DecryptCbc(Convert.FromBase64String(resData), Key)).RootElement;
    }

    /// <summary>
    /// A null mac_address is sent as JSON null, not left out.
    /// </summary>
    static JsonElement GetDetails(string email, string? mac_address) =>
        GetDetails(Encrypt(JsonSerializer.Serialize(new { email, mac_address })));

    /// <summary>
    /// Only the email, order id, next check date, licence key and renewal flag vary. The answer
    /// comes back as plain JSON, unlike getDetails.
    /// </summary>
    static JsonElement Purchase(string email, int orderId, string nextCheckDate, string? licenceKey, int isRenewal = 0) =>
        Post("paymentDetails", new
        {
            oPrm = new
            {
                CustomerEmail = email, mac_address = Mac, OrderId = orderId, CheckoutId = "checkout-1", PlanId = "plan-1",
                CountryCode = "US", OrderDate = "2026-12-01 10:00:00", NextCheckDate = nextCheckDate, gatewayid = 2,
                LicenceKey = licenceKey, IsRenewal = isRenewal, IsTest = 1,
            }
        });

    static void AssertResult(JsonElement answer, int respEnum, string respDetail)
    {
        Assert.Equal(respEnum, answer.GetProperty("RespEnum").GetInt32());
        Assert.Equal(respDetail, answer.GetProperty("RespDetail").GetString());
    }

    static object? Scalar(string sql, object value)
    {
        using var db = new NpgsqlConnection(Database);
        db.Open();
        using var command = new NpgsqlCommand(sql, db);
        command.Parameters.AddWithValue("value", value);
        return command.ExecuteScalar();
    }

    [Fact]
    public void GetDetailsChecksItsFieldsAndLogsTheRequest()
    {
        // All three error answers go through the decrypting overload, so the service must encrypt
        // its error answers as well. The third call sends raw text in place of cipher text.
        AssertResult(GetDetails("", Mac), 1002, "Email Required");
        var email = Unique("nomac");
        AssertResult(GetDetails(email, null), 1001, "Mac Address Required");
        AssertResult(GetDetails("not cipher text"), 500, "Internal Error");
        // The log file is named by the test machine's local date, so the test and the service must
        // share that directory.
        var log = Path.Combine(Setting("LogDirPath"), $"{DateTime.Now:yyyy-MM-dd}.txt");
        Assert.Contains(email, File.ReadAllText(log));
    }

    [Fact]
    public void PaymentDetailsRequiresAnEmail()
    {
        AssertResult(Purchase("", 1, "2027-01-01", "KEY"), 1002, "Email is Required");
    }

    [Fact]
    public void PurchaseIsRecordedOnceAndRenewalKeepsTheLicenceKey()
    {
        var email = Unique("buyer");
        // A random id in 1..int.MaxValue-1 keeps repeated runs from being refused as an existing
        // payment.
        var orderId = Random.Shared.Next(1, int.MaxValue);
        var bought = Purchase(email, orderId, "2027-01-01", "KEY-1");
        AssertResult(bought, 200, "Update Successful");
        var userid = bought.GetProperty("userid").GetInt32();

        var details = GetDetails(email, Mac);
        AssertResult(details, 200, "Successful");
        Assert.Equal(userid, details.GetProperty("userid").GetInt32());
        // Unix seconds, allowed to lie from 300 s before to 5 s after now, to tolerate clock skew.
        Assert.InRange(details.GetProperty("dtAddDate").GetInt64(), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 300, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 5);
        Assert.Matches(@"^\d{4}-\d\d-\d\d \d{1,2}:\d\d:\d\d [AP]M$", details.GetProperty("adddate").GetString());
        Assert.Equal(orderId, details.GetProperty("POrderId").GetInt32());
        Assert.Equal("KEY-1", details.GetProperty("PLicenceKey").GetString());
        // The date-only value "2027-01-01" comes back as midnight in 12-hour form.
        Assert.Equal("2027-01-01 12:00:00 AM", details.GetProperty("PNextCheckDate").GetString());
        Assert.Equal(1, details.GetProperty("PIsTest").GetInt32());

        // The same email and order id a second time gives 404.
        AssertResult(Purchase(email, orderId, "2027-01-01", "KEY-1"), 404, "Payment already exist");

        // A renewal with a null key moves the next check date to 2027-02-01 but keeps KEY-1.
        AssertResult(Purchase(email, orderId, "2027-02-01", null, isRenewal: 1), 200, "Update Successful");
        details = GetDetails(email, Mac);
        Assert.Equal("2027-02-01 12:00:00 AM", details.GetProperty("PNextCheckDate").GetString());
        Assert.Equal("KEY-1", details.GetProperty("PLicenceKey").GetString());

        // A MAC other than the stored one gives 1003.
        AssertResult(GetDetails(email, "AA-BB-CC-DD-EE-99"), 1003, "Wrong Email and Mac Address");
    }

    [Fact]
    public void TestAccountIsFoundWithoutMacAddress()
    {
        // The answer is not checked: the call only makes sure this account exists. Unlike the null
        // MAC at the start of the file, which gave 1001, this address is then found without one.
        Purchase("tester@mail.example", Random.Shared.Next(1, int.MaxValue), "2027-01-01", "KEY-T");
        var details = GetDetails("tester@mail.example", null);
        AssertResult(details, 200, "Successful");
        Assert.Equal("tester@mail.example", details.GetProperty("email").GetString());
    }

    [Fact]
    public void NewBuyerGetsTheCountryOfTheCallersAddress()
    {
        var price = JsonDocument.Parse(Http.GetStringAsync(Setting("PriceUrl") + "127.0.0.1/46").Result).RootElement;
        var code = price.GetProperty("ccode").GetString()!.ToLower();
        Assert.NotEmpty(code);
        // Inserts a placeholder country only when the code is missing, so the lookup below finds a
        // row; ORDER BY plus LIMIT 1 picks the lowest countryid if the code appears more than
        // once.
        Scalar("INSERT INTO \"ip2nationCountries\" (code, country, lat, lon) SELECT @value, 'Test', 0, 0 WHERE NOT EXISTS (SELECT FROM \"ip2nationCountries\" WHERE code = @value)", code);
        var countryid = Scalar("SELECT countryid FROM \"ip2nationCountries\" WHERE code = @value ORDER BY countryid LIMIT 1", code);

        // The new user's countryid must equal that row's. The test therefore relies on the service
        // seeing this request come from the address queried above.
        var userid = Purchase(Unique("country"), 1, "2027-01-01", "KEY-C").GetProperty("userid").GetInt32();
        Assert.Equal(countryid, Scalar("SELECT countryid FROM users WHERE userid = @value", userid));
    }
}
