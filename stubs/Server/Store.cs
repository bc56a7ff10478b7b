// Stand-in for the app's backend server: the seeded data (data.json) and everything earlier calls
// stored, kept in memory; each route's answer is worked out here (text = string, else JSON).
using System.Globalization;
using System.Text.Json;

namespace StubServer;

public class Area { public int id { get; set; } public string name { get; set; } public double lat { get; set; } public double lon { get; set; } }
public class ExamType { public string Title { get; set; } public string SubName { get; set; } public int TypeId { get; set; } }
public class TypeGroup { public string Title { get; set; } public string SubName { get; set; } public List<ExamType> list { get; set; } = new(); }
public class Topic { public int tqtId { get; set; } public string typeName { get; set; } }

public class Bank
{
    public int tId { get; set; }
    public string testName { get; set; }
    public string cashMoeny { get; set; }
    public int TypeId { get; set; }
    public int areaId { get; set; }
    public string typeFenShu { get; set; }
    public int examSize { get; set; }
    public List<Topic> topics { get; set; } = new();
}

public class Question
{
    public int qId { get; set; }
    public int tId { get; set; }
    public string tqtId { get; set; }
    public int questionsType { get; set; }
    public string content { get; set; }
    public string options { get; set; }
    public string rightAnswer { get; set; }
    public string questionsImg { get; set; }
    public string qparse { get; set; }
}

public class SeedData
{
    public int newestVersion { get; set; }
    public string downloadUrl { get; set; }
    public List<Area> areas { get; set; } = new();
    public List<TypeGroup> groups { get; set; } = new();
    public List<Bank> banks { get; set; } = new();
    public List<Question> questions { get; set; } = new();
}

public class User
{
    public int UserID { get; set; }
    public string activateGUID { get; set; }
    public string UPhoneNumber { get; set; }
    public string UserName { get; set; }
    public string UserImg { get; set; }
    public string Password { get; set; }
}

public class Attempt
{
    public int uaId { get; set; }
    public int UserID { get; set; }
    public int tId { get; set; }
    public string Answers { get; set; }
    public int grade { get; set; }
    public DateTime Time { get; set; }
}

public class Store
{
    readonly object gate = new();
    int nextUserId = 1, nextUaId = 1;

    public SeedData Data { get; }
    // State stored by earlier calls; read them after the calls have finished.
    public readonly Dictionary<int, User> Users = new();
    public readonly Dictionary<string, string> PendingCodes = new();   // phone -> code not yet used
    public readonly Dictionary<string, string> SentCodes = new();      // phone -> last code "sent"
    public readonly HashSet<(int userId, int tId)> Bought = new();
    public readonly Dictionary<int, HashSet<int>> Practised = new();   // user -> qIds
    public readonly Dictionary<(int userId, int tqtId), int> LastPractised = new();
    public readonly Dictionary<int, List<int>> Favourites = new();     // user -> qIds, order added
    public readonly List<Attempt> Attempts = new();
    public readonly Dictionary<(int userId, int tId), List<int>> Wrong = new();  // order added
    public readonly Dictionary<(int userId, int qId), int> WrongTimes = new();    // wrong answers in exams
    public readonly Dictionary<int, HashSet<int>> YiHui = new();       // user -> qIds marked 已会

    public Store(SeedData data) { Data = data; }

    public static Store Load(string path = null)
    {
        path ??= Path.Combine(AppContext.BaseDirectory, "data.json");
        return new Store(JsonSerializer.Deserialize<SeedData>(File.ReadAllText(path)));
    }

    // ---- for tests (in-process only; no route can buy) ----
    public void MarkBought(int userId, int tId) { lock (gate) Bought.Add((userId, tId)); }
    public string LastCode(string phone) { lock (gate) return SentCodes.GetValueOrDefault(phone); }
    public User FindUser(string phone) { lock (gate) return Users.Values.FirstOrDefault(u => u.UPhoneNumber == phone); }

    // ---- helpers (call inside the lock) ----
    Bank BankOf(int tId) => Data.banks.FirstOrDefault(b => b.tId == tId);
    Question Q(int qId) => Data.questions.FirstOrDefault(q => q.qId == qId);
    static int Tq(Question q) => int.TryParse(q.tqtId, out var v) ? v : 0;
    List<Question> InBank(int tId) => Data.questions.Where(q => q.tId == tId).ToList();
    List<Question> InTopic(int tId, int tqtId) => Data.questions.Where(q => q.tId == tId && Tq(q) == tqtId).ToList();
    string TopicName(Question q) => BankOf(q.tId)?.topics.FirstOrDefault(t => t.tqtId == Tq(q))?.typeName ?? "";
    bool GuidOk(int uid, string guid) => Users.TryGetValue(uid, out var u) && u.activateGUID == guid;
    static V Get<K, V>(Dictionary<K, V> d, K k) where V : new() => d.TryGetValue(k, out var v) ? v : d[k] = new V();

    // ---- sign-in ----
    public object SendCode(string phone)
    {
        if (phone == null || phone.Length != 11 || !phone.All(char.IsAsciiDigit)) return "no";
        var code = Random.Shared.Next(100000, 1000000).ToString();
        lock (gate) { PendingCodes[phone] = code; SentCodes[phone] = code; }
        Console.WriteLine($"[短信] {phone} 验证码 {code}");
        return "ok";
    }

    public object CodeLogin(string phone, string code, string password)
    {
        lock (gate)
        {
            if (phone == null || !PendingCodes.TryGetValue(phone, out var want)) return "ko";
            if (code != want) return "no";
            PendingCodes.Remove(phone);
            var u = Users.Values.FirstOrDefault(x => x.UPhoneNumber == phone);
            if (u == null)
            {
                u = new User { UserID = nextUserId++, UPhoneNumber = phone, UserName = phone[^4..] + "手机用户",
                               UserImg = "/imgs/user/default.png", Password = string.IsNullOrEmpty(password) ? code : password };
                Users[u.UserID] = u;
            }
            else if (!string.IsNullOrEmpty(password)) u.Password = password;
            return SignIn(u);
        }
    }

    public object PasswordLogin(string phone, string password)
    {
        lock (gate)
        {
            var u = Users.Values.FirstOrDefault(x => x.UPhoneNumber == phone && !string.IsNullOrEmpty(password) && x.Password == password);
            return u == null ? "no" : SignIn(u);
        }
    }

    static object SignIn(User u)
    {
        u.activateGUID = Guid.NewGuid().ToString("N");
        return new { u.UserID, u.activateGUID, u.UPhoneNumber, u.UserName, u.UserImg };
    }

    // ---- choosing a bank ----
    public object Groups() { lock (gate) return Data.groups; }

    public object BankForArea(int areaId, int typeId)
    {
        lock (gate)
        {
            var b = Data.banks.FirstOrDefault(x => x.TypeId == typeId && x.areaId == areaId)
                 ?? Data.banks.FirstOrDefault(x => x.TypeId == typeId && x.areaId == 0);
            return b == null ? "0" : b.tId.ToString();
        }
    }

    public object Nearest(double lat, double lon)
    {
        lock (gate)
        {
            var a = Data.areas.Where(x => x.id != 0)
                .OrderBy(x => (x.lat - lat) * (x.lat - lat) + (x.lon - lon) * (x.lon - lon)).First();
            return $"{a.name},{a.id}";
        }
    }

    public object TestById(int tId, bool withCount)
    {
        lock (gate)
        {
            var b = BankOf(tId);
            if (b == null) return new object[0];
            return withCount ? new object[] { new { b.tId, b.testName, b.cashMoeny, coun = InBank(tId).Count } }
                             : new object[] { new { b.tId, b.testName, b.cashMoeny } };
        }
    }

    public object SelectUp(int version) { lock (gate) return version < Data.newestVersion ? Data.downloadUrl : ""; }

    // ---- bank page ----
    public object Points(int tId, int uid)
    {
        lock (gate)
        {
            var b = BankOf(tId);
            if (b == null) return new object[0];
            var done = uid == 0 ? new HashSet<int>() : Get(Practised, uid);
            return b.topics.Select(t =>
            {
                var qs = InTopic(tId, t.tqtId);
                int? last = uid != 0 && LastPractised.TryGetValue((uid, t.tqtId), out var l) ? l : null;
                return new { tId, t.tqtId, qId = last, t.typeName, all = qs.Count, count = qs.Count(q => done.Contains(q.qId)) };
            }).ToList();
        }
    }

    public object ShowHeader(int tId, int uid)
    {
        lock (gate)
        {
            var hui = Get(YiHui, uid);
            int exams = Attempts.Count(a => a.UserID == uid && a.tId == tId);
            int wrong = Get(Wrong, (uid, tId)).Count;
            int mastered = InBank(tId).Count(q => hui.Contains(q.qId));
            return $"{exams},{wrong},{mastered}";
        }
    }

    public object ClearYiHui(int tId, int uid)
    {
        lock (gate) { var ids = InBank(tId).Select(q => q.qId).ToHashSet(); Get(YiHui, uid).RemoveWhere(ids.Contains); }
        return "ok";
    }

    public object IsBought(int uid, string guid, int tId)
    {
        lock (gate) return !GuidOk(uid, guid) ? "ko" : Bought.Contains((uid, tId)) ? "ok" : "请购买";
    }

    public object ThisIsBought(int uid, int tId) { lock (gate) return Bought.Contains((uid, tId)) ? "ok" : "no"; }

    // ---- practice ----
    public object FirstQId(int tId, int tqtId) { lock (gate) return (InTopic(tId, tqtId).FirstOrDefault()?.qId ?? 0).ToString(); }

    public object TopicQuestionAt(int tId, int tqtId, int num)
    {
        lock (gate) { var qs = InTopic(tId, tqtId); return (num >= 1 && num <= qs.Count ? qs[num - 1].qId : 0).ToString(); }
    }

    public object LianXi(int id, int uid, int tId)
    {
        lock (gate)
        {
            if (!Bought.Contains((uid, tId))) return "g";
            var q = Q(id);
            if (q == null) return "";
            var topic = InTopic(q.tId, Tq(q));
            int i = topic.FindIndex(x => x.qId == id);
            return new
            {
                Question = new[] { q },
                BackModel = new[] { new { al = topic.Count.ToString(), c = i, qId = i > 0 ? topic[i - 1].qId.ToString() : "" } },
                typeName = TopicName(q),
                NextId = i + 1 < topic.Count ? topic[i + 1].qId.ToString() : "0"
            };
        }
    }

    public object RecordPractice(int qId, int uid)
    {
        lock (gate)
        {
            var q = Q(qId);
            if (q != null) { Get(Practised, uid).Add(qId); LastPractised[(uid, Tq(q))] = qId; }
        }
        return "ok";
    }

    // ---- favourites ----
    public object AddFavourite(int qId, int uid)
    {
        lock (gate) { var f = Get(Favourites, uid); if (Q(qId) != null && !f.Contains(qId)) f.Add(qId); }
        return "ok";
    }

    public object IsFavourite(int qId, int uid) { lock (gate) return Get(Favourites, uid).Contains(qId) ? "y" : "n"; }

    public object DelFavourite(int qId, int uid, string guid)
    {
        lock (gate) { if (!GuidOk(uid, guid)) return "ko"; Get(Favourites, uid).Remove(qId); return "ok"; }
    }

    public object CountFavourites(int uid, string guid)
    {
        lock (gate) return GuidOk(uid, guid) ? Get(Favourites, uid).Count.ToString() : "ko";
    }

    public object FavouriteAt(int num, int uid, string guid)
    {
        lock (gate)
        {
            if (!GuidOk(uid, guid)) return "ko";
            var f = Get(Favourites, uid);
            if (num < 1 || num > f.Count) return "d";
            var q = Q(f[num - 1]);
            return new { question = new[] { q }, typeName = TopicName(q) };
        }
    }

    // ---- exams ----
    public object OnlineTest(int tId, int uid)
    {
        lock (gate)
        {
            var b = BankOf(tId);
            var all = InBank(tId);
            var hui = Get(YiHui, uid);
            var pick = all.Where(q => !hui.Contains(q.qId)).OrderBy(_ => Random.Shared.Next()).Take(b?.examSize ?? 0).ToList();
            return new
            {
                CountQuestions = all.Count,
                huiCount = all.Count(q => hui.Contains(q.qId)),
                dtQuessions = pick,
                dtTest = b == null ? new object[0] : new object[] { new { b.testName, b.typeFenShu } }
            };
        }
    }

    public object Submit(int tId, int uid, string answers, string yiCuo, int grade)
    {
        lock (gate)
        {
            var a = new Attempt { uaId = nextUaId++, UserID = uid, tId = tId, Answers = answers ?? "", grade = grade, Time = DateTime.Now };
            Attempts.Add(a);
            var w = Get(Wrong, (uid, tId));
            foreach (var part in (yiCuo ?? "").Split('&', StringSplitOptions.RemoveEmptyEntries))
                if (int.TryParse(part.Split('=')[0], out var id) && Q(id) != null)
                {
                    WrongTimes[(uid, id)] = WrongTimes.GetValueOrDefault((uid, id)) + 1;
                    if (!w.Contains(id)) w.Add(id);
                }
            return a.uaId.ToString();
        }
    }

    public object MyGrades(int uid)
    {
        lock (gate)
            return Attempts.Where(a => a.UserID == uid).OrderByDescending(a => a.uaId).Select(a => new
            {
                uaId = a.uaId.ToString(),
                a.grade,
                answerStartTime = a.Time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                testName = BankOf(a.tId)?.testName ?? ""
            }).ToList();
    }

    public object Result(int uaId, int uid)
    {
        lock (gate)
        {
            var a = Attempts.FirstOrDefault(x => x.uaId == uaId);
            if (a == null) return "null";
            if (a.UserID != uid) return "no";
            if (string.IsNullOrEmpty(a.Answers)) return "null";
            var hui = Get(YiHui, uid);
            var qs = new List<object>();
            foreach (var part in a.Answers.Split('&', StringSplitOptions.RemoveEmptyEntries))
                if (int.TryParse(part.Split('=')[0], out var id) && Q(id) is Question q)
                    qs.Add(new { q.qId, q.tId, q.tqtId, q.questionsType, q.content, q.options, q.rightAnswer, q.questionsImg, q.qparse,
                                 UserID = hui.Contains(id) ? uid : (int?)null });
            return new { uAnswer = new[] { new { a.Answers, a.grade } }, Quessions = qs };
        }
    }

    public object MarkYiHui(int qId, int uid)
    {
        lock (gate) if (Q(qId) != null) Get(YiHui, uid).Add(qId);
        return "ok";
    }

    public object MarkAllYiHui(string right, int uid)
    {
        foreach (var part in (right ?? "").Split('_', StringSplitOptions.RemoveEmptyEntries))
            if (int.TryParse(part, out var id)) MarkYiHui(id, uid);
        return "ok";
    }

    public object WrongQuestion(int tId, int uid, int qId)
    {
        lock (gate)
        {
            var w = Get(Wrong, (uid, tId));
            if (w.Count == 0) return "";
            int i = w.IndexOf(qId) + 1;   // qId 0 or unknown: -1 + 1 = first
            if (i >= w.Count) i = 0;
            var q = Q(w[i]);
            return new { QuestionDt = new[] { q }, typeName = TopicName(q), wrongCount = w.Count, qCount = WrongTimes.GetValueOrDefault((uid, w[i])) };
        }
    }

    public object MyTest(int uid)
    {
        lock (gate)
        {
            var done = Get(Practised, uid);
            return Data.banks.Where(b => Bought.Contains((uid, b.tId))
                                      || InBank(b.tId).Any(q => done.Contains(q.qId))
                                      || Attempts.Any(a => a.UserID == uid && a.tId == b.tId))
                             .Select(b => new { b.tId, b.testName }).ToList();
        }
    }
}
