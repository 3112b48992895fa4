// Stand-in for the facility server's database: the data loaded at start from a JSON file, and
// everything the app sends, kept in memory for the life of the process.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Options = System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>>;

namespace Server;

public class Data
{
    public Dictionary<string, string> allow_langs = new(), release_info = new(), footer = new(), texts = new(), schedule_pdfs = new();
    public List<Dictionary<string, string>> banners = new();
    public string banner_interval, home_image, home_image_updated;
    public Dictionary<string, Dictionary<string, string>> functions = new();
    // function -> option group -> language -> key -> label
    public Dictionary<string, Options> select_options = new();
    public List<string> closed_days = new();
    public List<Account> accounts = new();
    public List<Letter> letters = new();
    public List<Note> notes = new();
    public List<FileItem> files = new();
    public List<Schedule> schedules = new();
    public List<Health> health = new();
    // Stored from what the app sends.
    public List<Registration> registrations = new();
    public List<Attendance> attendance = new();
    public List<Inquiry> inquiries = new();
    public List<Log> logs = new();
    public List<Click> clicks = new();
}

public class Account
{
    public string uid, password, user_name, org_belong, class_belong, relation = "", email = "", nickname = "", did = "", lang = "ja";
    public int max_device_count = 1;
    public bool use_pitabus, notify_email;
    public List<string> functions = new();
}

public class Registration
{
    public string uid, did, auth_token, device_token, relation, app_version, os_platform, os_version, badge_total, apply_notification, created;
}

public class Letter
{
    public string letter_id, title, body, modified, reply_flg = "0", reply_type = "0";
    public List<string> to = new();
    public Dictionary<string, string> reply_choices_ml = new();
    public List<Reply> replies = new();
    public HashSet<string> read = new();
}

public class Reply { public string uid, body, created, staff = ""; public int type; }

public class Note { public string note_id, date, type, title, body, link_text = "", link_url = ""; public bool home; public List<string> to = new(); }

public class FileItem { public string fid, jname, file_name, comment = "", update, purpose; public List<string> to = new(); public HashSet<string> read = new(); }

public class Schedule { public string title, target_date, target_time, place, detail, label; public List<string> to = new(); }

public class Health { public string hid, uid, conditions, detail, regist_time; public double temperature; }

public class Attendance { public string uid, date, attendance, transfer, pickup, reason, reason_other, @checked, updated; }

public class Inquiry { public string uid, request, detail, time; }

public class Log { public string time, uid, os_platform, os_version, app_version, type, detail; }

public class Click { public string time, uid, func, note_id, banner_id; }

public class Store
{
    public static readonly JsonSerializerOptions Json = new()
    {
        IncludeFields = true,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    public readonly Data Data;
    public readonly string BaseAddress, FilesDir;
    readonly byte[] csrfKey;
    int seq = 1000;

    // The data file may write "{base}" for this server's address and "{ym}", "{ym+1}", "{ym-1}"
    // for a month counted from the current one, so the sample works on any day.
    public Store(string dataPath, string baseAddress)
    {
        BaseAddress = baseAddress;
        FilesDir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataPath)), "files");
        var text = File.ReadAllText(dataPath);
        csrfKey = SHA256.HashData(Encoding.UTF8.GetBytes(text));
        text = Regex.Replace(text.Replace("{base}", baseAddress), @"\{ym([+-]\d+)?\}",
            m => DateTime.Today.AddMonths(m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : 0).ToString("yyyy-MM"));
        Data = JsonSerializer.Deserialize<Data>(text, Json);
    }

    public static string Now => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

    public string NextId(string prefix) => prefix + ++seq;

    // CSRF tokens are a random part and its HMAC, so every issued token stays valid, also after a
    // restart with the same data file.
    public string NewCsrfToken()
    {
        var nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
        return nonce + Mac(nonce);
    }

    public bool CsrfValid(string token) =>
        token != null && token.Length == 64 && CryptographicOperations.FixedTimeEquals(
            Encoding.ASCII.GetBytes(token[32..]), Encoding.ASCII.GetBytes(Mac(token[..32])));

    string Mac(string nonce) => Convert.ToHexString(HMACSHA256.HashData(csrfKey, Encoding.ASCII.GetBytes(nonce)))[..32];

    public Account FindAccount(string uid) => Data.accounts.FirstOrDefault(a => a.uid == uid);

    // The app keeps one credential per server address and sends it for every uid there: it must
    // be one this server issued, and the uid must be registered.
    public bool Authorized(string uid, string token) =>
        !string.IsNullOrEmpty(token) && Data.registrations.Any(r => r.auth_token == token) && Data.registrations.Any(r => r.uid == uid);

    public int DeviceCount(string uid) => Data.registrations.Count(r => r.uid == uid);

    public static bool Visible(List<string> to, string uid) => to.Count == 0 || to.Contains(uid);

    public IEnumerable<Letter> Letters(string uid) => Data.letters.Where(l => Visible(l.to, uid)).OrderByDescending(l => l.modified);

    public IEnumerable<FileItem> Files(string uid) => Data.files.Where(f => Visible(f.to, uid)).OrderByDescending(f => f.update);

    // A letter that takes replies reads "1" (replied) once the uid has answered.
    public static string ReplyFlag(Letter l, string uid) =>
        l.reply_flg is "0" or "" || !l.replies.Any(r => r.uid == uid && r.type == 1) ? l.reply_flg : "1";

    public int Unread(string code, string uid) => code switch
    {
        "func_letter" => Letters(uid).Count(l => !l.read.Contains(uid)),
        "func_archive" => Files(uid).Count(f => !f.read.Contains(uid)),
        _ => 0,
    };

    public int UnreadTotal(string uid) => FindAccount(uid)?.functions.Sum(c => Unread(c, uid)) ?? 0;

    public Options OptionsOf(string func) => Data.select_options.GetValueOrDefault(func);

    // The keys of one option group (all languages), or of the last group when none is named.
    public HashSet<string> Keys(string func, string group = null)
    {
        var groups = OptionsOf(func);
        if (groups == null || groups.Count == 0) return new();
        var g = group == null ? groups.Values.Last() : groups.GetValueOrDefault(group);
        return g == null ? new() : g.Values.SelectMany(m => m.Keys).ToHashSet();
    }

    public string Label(string func, string key, string lang)
    {
        foreach (var g in OptionsOf(func)?.Values ?? Enumerable.Empty<Dictionary<string, Dictionary<string, string>>>())
        {
            var map = g.GetValueOrDefault(lang) ?? g.GetValueOrDefault("ja");
            if (map != null && map.TryGetValue(key ?? "", out var label)) return label;
        }
        return key;
    }

    // Dates arrive as yyyy-MM-dd or yyyy-MM-d; both give the same day.
    public static DateTime? Day(string s) =>
        DateTime.TryParseExact(s, new[] { "yyyy-MM-dd", "yyyy-MM-d" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

    public bool Closed(DateTime d) => Data.closed_days.Any(c => Day(c) == d);
}
