// Stand-in for the app's backend server: builds the web app and maps every route the app calls
// onto the Store (a string answer goes out as text/plain, anything else as JSON).
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace StubServer;

public static class ServerHost
{
    static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    // Builds the app with all routes, not started. Pass --urls (e.g. http://127.0.0.1:0) in args.
    public static WebApplication Create(string[] args, Store store = null)
    {
        store ??= Store.Load();
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);   // no per-request lines
        var app = builder.Build();

        void Get(string path, Func<IQueryCollection, object> answer) =>
            app.MapGet(path, (HttpContext c) => Reply(answer(c.Request.Query)));
        void Post(string path, Func<JsonElement, object> answer) =>
            app.MapPost(path, async Task<IResult> (HttpContext c) => Reply(answer(await Body(c))));

        Get("/login/sendtomessage", q => store.SendCode(S(q, "phoneNumber")));
        Get("/login/passwordlogin", q => store.PasswordLogin(S(q, "phoneNum"), S(q, "passWord")));
        Get("/login/tologin", q => store.CodeLogin(S(q, "phoneNum"), S(q, "VerifyNum"), S(q, "password")));
        Get("/pagetypegroup/getdata", q => store.Groups());
        Get("/home/seltestbyarea", q => store.BankForArea(I(q, "areaId"), I(q, "testType")));
        Get("/dingwei/index", q => store.Nearest(D(q, "lat"), D(q, "lon")));
        Get("/test/GetTestBytId", q => store.TestById(I(q, "tId"), false));
        Get("/test/GetTestByqIdV1", q => store.TestById(I(q, "tId"), true));
        Get("/OAStudy/SelByUserIDtIdV1", q => store.Points(I(q, "tId"), I(q, "UserID")));
        Get("/test/ShowHeader", q => store.ShowHeader(I(q, "tId"), I(q, "UserID")));
        Get("/test/ClearYiHui", q => store.ClearYiHui(I(q, "tId"), I(q, "UserID")));
        Get("/OAStudy/IsGouMaiNew", q => store.IsBought(I(q, "Uid"), S(q, "guid"), I(q, "tId")));
        Get("/OAStudy/IsKaoGouMaiNew", q => store.IsBought(I(q, "Uid"), S(q, "guid"), I(q, "tId")));
        Get("/OAStudy/thisIsGouMai", q => store.ThisIsBought(I(q, "Uid"), I(q, "tId")));
        Get("/AndroidVer/SelectUp", q => store.SelectUp(I(q, "id")));
        Get("/oastudy/GetFirstqId", q => store.FirstQId(I(q, "tId"), I(q, "tqtId")));
        Get("/oastudy/LianXiNewV1", q => store.LianXi(I(q, "Id"), I(q, "UserID"), I(q, "tId")));
        Get("/oastudy/jilulianxi", q => store.RecordPractice(I(q, "qId"), I(q, "UserId")));
        Get("/oastudy/TiaoZhuanShiTi", q => store.TopicQuestionAt(I(q, "tId"), I(q, "tqtId"), I(q, "num")));
        Get("/Collect/ShouCang", q => store.AddFavourite(I(q, "qId"), I(q, "UserID")));
        Get("/Collect/SelShouCang", q => store.IsFavourite(I(q, "qId"), I(q, "UserID")));
        Get("/Collect/DelShouCang", q => store.DelFavourite(I(q, "qId"), I(q, "UserID"), S(q, "guid")));
        Get("/Collect/CountByUserId", q => store.CountFavourites(I(q, "UserID"), S(q, "guid")));
        Get("/Collect/TiaoZhuanShiTi", q => store.FavouriteAt(I(q, "num"), I(q, "UserID"), S(q, "guid")));
        Get("/test/onlinetest", q => store.OnlineTest(I(q, "tId"), I(q, "UserID")));
        Post("/test/submittest", b => store.Submit(JI(b, "tId"), JI(b, "UserID"), JS(b, "Answers"), JS(b, "YiCuo"), JI(b, "grade")));
        Get("/test/mygrades", q => store.MyGrades(I(q, "userid")));
        Get("/test/resulttestpaper", q => store.Result(I(q, "id"), I(q, "UserID")));
        Get("/test/yihui", q => store.MarkYiHui(I(q, "qId"), I(q, "UserID")));
        Post("/test/allyihui", b => store.MarkAllYiHui(JS(b, "Right"), JI(b, "UserID")));
        Get("/oastudy/wrongquestions", q => store.WrongQuestion(I(q, "tid"), I(q, "userid"), I(q, "qId")));
        Get("/test/mytest", q => store.MyTest(I(q, "userid")));
        return app;
    }

    static IResult Reply(object o) =>
        o is string s ? Results.Text(s, "text/plain; charset=utf-8") : Results.Json(o, Json);

    // Query values (names are matched case-insensitively); missing or ill-formed numbers are 0.
    static string S(IQueryCollection q, string k) => q[k].ToString();
    static int I(IQueryCollection q, string k) => int.TryParse((string)q[k], out var v) ? v : 0;
    static double D(IQueryCollection q, string k) =>
        double.TryParse(((string)q[k] ?? "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;

    static async Task<JsonElement> Body(HttpContext c)
    {
        var text = await new StreamReader(c.Request.Body).ReadToEndAsync();
        try { return JsonDocument.Parse(text).RootElement.Clone(); } catch (JsonException) { return default; }
    }

    static JsonElement? Prop(JsonElement e, string k) =>
        e.ValueKind == JsonValueKind.Object ? e.EnumerateObject().Where(p => string.Equals(p.Name, k, StringComparison.OrdinalIgnoreCase)).Select(p => (JsonElement?)p.Value).FirstOrDefault() : null;

    static int JI(JsonElement e, string k) => Prop(e, k) is JsonElement v
        ? v.ValueKind == JsonValueKind.Number ? (v.TryGetInt32(out var i) ? i : (int)Math.Round(v.GetDouble()))
        : v.ValueKind == JsonValueKind.String && int.TryParse(v.GetString(), out var j) ? j : 0
        : 0;

    static string JS(JsonElement e, string k) => Prop(e, k) is JsonElement v
        ? v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? "" : v.GetRawText()
        : "";
}
