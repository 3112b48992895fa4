// Stand-in for the facility's back-end server that src/Datas/ApiClient.cs talks to: the endpoints
// the app's pages reach, over HTTPS on localhost, answered from Store.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using QRCoder;

namespace Server;

public static class ServerApp
{
    enum Check { None, Csrf, Auth }
    enum Kind { Json, Bytes, Text }
    const string Unauthorized = "認証できません。登録し直してください";

    class Req
    {
        public IFormCollection Form;
        public RouteValueDictionary Route;
        public string Uid;
        public Account Acc;
        public Registration Reg;
        public string this[string key] => Form[key].ToString();
    }

    // Settings: --data FILE (default stubs/Server/sample-data.json, else the one beside the program)
    // and --port N (default 5443).
    public static void Main(string[] args)
    {
        string Arg(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
        var data = Arg("--data") ?? (File.Exists("stubs/Server/sample-data.json")
            ? "stubs/Server/sample-data.json" : Path.Combine(AppContext.BaseDirectory, "sample-data.json"));
        var app = Start(data, int.Parse(Arg("--port") ?? "5443"));
        Console.WriteLine("Server listening on " + app.Services.GetRequiredService<Store>().BaseAddress);
        app.WaitForShutdown();
    }

    // Starts the server on https://localhost:port (port 0 picks a free one) with the data file;
    // the Store it answers from is app.Services.GetRequiredService<Store>().
    public static WebApplication Start(string dataPath, int port)
    {
        if (port == 0)
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
        }
        var store = new Store(dataPath, "https://localhost:" + port);
        var cert = X509Certificate2.CreateFromPemFile(Path.Combine(AppContext.BaseDirectory, "localhost.pem"),
            Path.Combine(AppContext.BaseDirectory, "localhost.key"));
        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(k => k.ListenLocalhost(port, o => o.UseHttps(cert)));
        builder.Services.AddSingleton(store);
        var app = builder.Build();
        Map(app, store);
        app.Start();
        return app;
    }

    static object Ok(string message = "") => new { Type = "success", Message = message };
    static object Fail(string message) => new { Type = "fail", Message = message };

    // Every POST: read the form, check CSRF (and the credential), then answer under the store's lock.
    static void Post(WebApplication app, Store store, string path, Check check, Kind kind, Func<Req, object> handler) =>
        app.MapPost(path, async (HttpContext c) =>
        {
            var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : FormCollection.Empty;
            lock (store)
            {
                var r = new Req { Form = form, Route = c.Request.RouteValues };
                r.Uid = r["uid"];
                r.Acc = store.FindAccount(r.Uid);
                string error = null;
                if (check != Check.None && !store.CsrfValid(r["_csrfToken"]))
                    error = "CSRFトークンが正しくありません";
                else if (check == Check.Auth && (r.Acc == null || !store.Authorized(r.Uid, r["auth_token"])))
                    error = Unauthorized;
                if (check == Check.Auth && error == null)
                {
                    r.Reg = store.Data.registrations.FirstOrDefault(x => x.uid == r.Uid && x.auth_token == r["auth_token"]);
                    if (r.Reg != null)
                    {
                        string Sent(string key, string old) => r[key] != "" ? r[key] : old;
                        r.Reg.os_platform = Sent("os_platform", r.Reg.os_platform);
                        r.Reg.os_version = Sent("os_version", r.Reg.os_version);
                        r.Reg.app_version = Sent("app_version", r.Reg.app_version);
                        r.Reg.device_token = Sent("device_token", r.Reg.device_token);
                    }
                }
                var result = error == null ? handler(r) : kind switch
                {
                    Kind.Json => Fail(error),
                    Kind.Bytes => Encoding.ASCII.GetBytes("error"),
                    _ => "<p>error</p>",
                };
                return result switch
                {
                    byte[] b => Results.Bytes(b, "application/octet-stream"),
                    string s => Results.Text(s, (r.Route["name"]?.ToString().EndsWith(".css") == true ? "text/css" : "text/html") + "; charset=utf-8"),
                    _ => Results.Json(result, Store.Json),
                };
            }
        });

    static void Map(WebApplication app, Store store)
    {
        var data = store.Data;
        // Both forms of every path are answered, with and without the trailing slash, and nothing redirects.
        app.Use((c, next) =>
        {
            if (c.Request.Path.Value is { Length: > 1 } p && p.EndsWith('/')) c.Request.Path = p.TrimEnd('/');
            return next(c);
        });
        app.UseRouting();

        app.MapGet("/api/account/csrf_token", () => Results.Json(Ok(store.NewCsrfToken()), Store.Json));
        app.MapGet("/static/{name}", (string name) =>
            data.banners.Any(b => b.GetValueOrDefault("image", "").EndsWith("/static/" + name))
                ? Results.File(File.ReadAllBytes(Path.Combine(store.FilesDir, name)), "image/png") : Results.NotFound());

        Post(app, store, "/api/push_app_log", Check.None, Kind.Json, r =>
        {
            data.logs.Add(new Log { time = Store.Now, uid = r.Uid, os_platform = r["os_platform"], os_version = r["os_version"], app_version = r["app_version"], type = r["type"], detail = r["detail"] });
            return Ok("logged");
        });

        // Registration
        object UserInfo(Account a) => new
        {
            a.uid, server_address = store.BaseAddress, a.user_name, a.org_belong, a.class_belong, a.email, a.nickname, a.relation,
            a.notify_email, a.did, device_count = store.DeviceCount(a.uid).ToString(), max_device_count = a.max_device_count.ToString(),
        };
        Post(app, store, "/api/login1", Check.Csrf, Kind.Json, r =>
            r.Acc == null ? Fail("このIDは登録されていません") : new { Type = "success", Message = "", user_info = UserInfo(r.Acc) });
        Post(app, store, "/api/login2", Check.Csrf, Kind.Json, r =>
        {
            if (r.Acc == null) return Fail("このIDは登録されていません");
            if (r["auth_token"] != r.Acc.password) return Fail("パスワードが違います");
            var did = r["did"];
            if (did == "" || data.registrations.RemoveAll(x => x.uid == r.Uid && x.did == did) == 0)
            {
                if (store.DeviceCount(r.Uid) >= r.Acc.max_device_count) return Fail("登録できる端末の数を超えています");
                did = store.NextId("d");
            }
            var token = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            data.registrations.Add(new Registration
            {
                uid = r.Uid, did = did, auth_token = token, device_token = r["device_token"], relation = r["relation"],
                app_version = r["app_version"], created = Store.Now,
            });
            return new { Type = "success", Message = "", auth_token = token };
        });
        Post(app, store, "/api/logout", Check.Auth, Kind.Json, r =>
        {
            data.registrations.Remove(r.Reg ?? data.registrations.Last(x => x.uid == r.Uid));
            return Ok("deleted");
        });
        Post(app, store, "/api-account/reflesh_password", Check.Auth, Kind.Json, r =>
            new { Type = "success", Message = "", auth_token = r["auth_token"] });
        Post(app, store, "/api/get_default_password", Check.Auth, Kind.Json, r =>
            store.DeviceCount(r.Uid) >= r.Acc.max_device_count
                ? new { type = "fail", message = "登録できる端末の数を超えています", default_password = "" }
                : new { type = "success", message = "", default_password = r.Acc.password });
        Post(app, store, "/api/get_qrcode_data", Check.Auth, Kind.Bytes, r =>
        {
            var text = JsonSerializer.Serialize(new { access_regserver = new { server_address = store.BaseAddress, uid = r.Uid, did = "" } });
            using var qr = QRCodeGenerator.GenerateQrCode(text, QRCodeGenerator.ECCLevel.M);
            return new PngByteQRCode(qr).GetGraphic(8);
        });

        // Account settings
        Post(app, store, "/api/get_account_info", Check.Auth, Kind.Json, r => new { Type = "success", Message = "", user_info = UserInfo(r.Acc) });
        Post(app, store, "/api/regist_device_info", Check.Auth, Kind.Json, r =>
        {
            if (r["relation"] != "" && !store.Keys("account").Contains(r["relation"])) return Fail("間柄が正しくありません");
            if (r["email"] != "" && !r["email"].Contains('@')) return Fail("メールアドレスが正しくありません");
            if (r["lang"] != "") r.Acc.lang = r["lang"];
            if (r["nickname"] != "") r.Acc.nickname = r["nickname"];
            if (r["email"] != "") r.Acc.email = r["email"];
            if (r["notify_email"] != "") r.Acc.notify_email = r["notify_email"] == "1";
            if (r["relation"] != "") r.Acc.relation = r["relation"];
            if (r.Reg != null)
            {
                if (r["relation"] != "") r.Reg.relation = r["relation"];
                if (r["apply_notification"] != "") r.Reg.apply_notification = r["apply_notification"];
            }
            return new { Type = "success", Message = "更新しました", deviceToken = new { device_token = r["device_token"], r.Acc.nickname } };
        });
        Post(app, store, "/api/get_allow_langs", Check.Auth, Kind.Json, r => new { Type = "success", Message = "", data.allow_langs });
        Post(app, store, "/api/get_release_info", Check.Auth, Kind.Json, r => new { Type = "success", Message = "", data.release_info });

        // Home
        Post(app, store, "/api/home", Check.Auth, Kind.Json, r => new
        {
            Type = "success", Message = "", auth_token = r["auth_token"], data.footer, data.banners, data.banner_interval,
            badge_num = store.UnreadTotal(r.Uid).ToString(),
            allow_functions = r.Acc.functions.Where(data.functions.ContainsKey).Select(code => new
            {
                code, jname = data.functions[code]["jname"], color = data.functions[code]["color"], label = store.Unread(code, r.Uid).ToString(),
            }),
        });
        Post(app, store, "/api/get_home_image/{**date}", Check.Auth, Kind.Bytes, r =>
        {
            var since = r.Route["date"]?.ToString();
            if (data.home_image == null || !string.IsNullOrEmpty(since) && string.CompareOrdinal(data.home_image_updated, since) <= 0)
                return Encoding.ASCII.GetBytes("error");
            return File.ReadAllBytes(Path.Combine(store.FilesDir, data.home_image));
        });
        Post(app, store, "/api/update_badge_total", Check.Auth, Kind.Json, r =>
        {
            var total = r["badge_total"] != "" ? r["badge_total"] : store.UnreadTotal(r.Uid).ToString();
            if (r.Reg != null) r.Reg.badge_total = total;
            return new { Type = "success", Message = "", badge_num = total };
        });
        Post(app, store, "/api/{func}/follow_link", Check.Auth, Kind.Json, r =>
        {
            data.clicks.Add(new Click { time = Store.Now, uid = r.Uid, func = r.Route["func"].ToString(), note_id = r["note_id"], banner_id = r["banner_id"] });
            return Ok();
        });

        // Select options: the relation list is read before registration, so account and inquiry need no credential.
        foreach (var ml in new[] { true, false })
            Post(app, store, ml ? "/api-{func}/get_select_options_ml" : "/api-{func}/get_select_options", Check.Csrf, Kind.Json, r =>
            {
                var func = r.Route["func"].ToString();
                if (func != "account" && func != "inquiry" && (r.Acc == null || !store.Authorized(r.Uid, r["auth_token"])))
                    return Fail(Unauthorized);
                var options = store.OptionsOf(func);
                if (options == null) return Fail("選択肢がありません");
                // The old form: the Japanese labels of each group, as a list (a key-to-label map for healthcare).
                object shown = ml ? options : options.ToDictionary(g => g.Key, g => func == "healthcare"
                    ? (object)g.Value.GetValueOrDefault("ja") : g.Value.GetValueOrDefault("ja")?.Values.ToList());
                return new { Type = "success", Message = "", select_options = shown };
            });

        // Texts
        Post(app, store, "/api-faq/get_html", Check.Csrf, Kind.Text, r => data.texts.GetValueOrDefault("faq.html", ""));
        Post(app, store, "/api-text/get/{name}", Check.Csrf, Kind.Text, r => data.texts.GetValueOrDefault(r.Route["name"].ToString(), ""));
        Post(app, store, "/api-text/get_ml/{lang}/{name}", Check.Csrf, Kind.Text, r =>
            data.texts.GetValueOrDefault(r.Route["name"].ToString().Replace(".html", "." + r.Route["lang"] + ".html"))
            ?? data.texts.GetValueOrDefault(r.Route["name"].ToString().Replace(".html", ".ja.html"), ""));

        // Notes
        IEnumerable<Note> Notes(string uid) => data.notes.Where(n => Store.Visible(n.to, uid)).OrderByDescending(n => n.date);
        object Shown(Note n) => new { n.note_id, n.date, n.type, n.title, n.body, n.link_text, n.link_url };
        Post(app, store, "/api-notes/home", Check.Auth, Kind.Json, r => new { Type = "success", Message = "", notes = Notes(r.Uid).Where(n => n.home).Select(Shown) });
        Post(app, store, "/api-notes/list", Check.Auth, Kind.Json, r => new { Type = "success", Message = "", notes = Notes(r.Uid).Select(Shown) });
        Post(app, store, "/api-notes/get", Check.Auth, Kind.Json, r =>
            Notes(r.Uid).FirstOrDefault(n => n.note_id == r["note_id"]) is { } n
                ? new { Type = "success", Message = "", note = Shown(n) } : Fail("お知らせが見つかりません"));

        // Letters
        Post(app, store, "/api-letter/get_recently", Check.Auth, Kind.Json, r => new
        {
            Type = "success", Message = "",
            recent_letters = store.Letters(r.Uid).Select(l => new
            {
                l.letter_id, l.title, l.body, l.modified, label = l.read.Contains(r.Uid) ? "0" : "1", reply_flg = Store.ReplyFlag(l, r.Uid),
            }),
        });
        Post(app, store, "/api-letter/get", Check.Auth, Kind.Json, r =>
        {
            var l = store.Letters(r.Uid).FirstOrDefault(x => x.letter_id == r["letter_id"]);
            if (l == null) return Fail("おたよりが見つかりません");
            l.read.Add(r.Uid);
            return new
            {
                Type = "success", Message = "",
                letter = new { l.letter_id, l.title, l.body, l.modified, reply_flg = Store.ReplyFlag(l, r.Uid), l.reply_type, l.reply_choices_ml },
                replies = l.replies.Where(x => x.uid == r.Uid).OrderBy(x => x.created).Select(x => new { x.type, x.body, x.created, x.staff }),
            };
        });
        Post(app, store, "/api-letter/send_reply", Check.Auth, Kind.Json, r =>
        {
            var l = store.Letters(r.Uid).FirstOrDefault(x => x.letter_id == r["letter_id"]);
            if (l == null) return Fail("おたよりが見つかりません");
            if (l.reply_flg is "0" or "") return Fail("このおたよりには返信できません");
            if (r["body"].Trim() == "") return Fail("返信を入力してください");
            l.replies.Add(new Reply { uid = r.Uid, type = 1, body = r["body"], created = Store.Now });
            l.read.Add(r.Uid);
            return Ok("送信しました");
        });
        Post(app, store, "/api-letter/read_all", Check.Auth, Kind.Json, r =>
        {
            foreach (var l in store.Letters(r.Uid)) l.read.Add(r.Uid);
            return Ok("更新しました");
        });

        // Archive
        Post(app, store, "/api-archive/get_files", Check.Auth, Kind.Json, r => new
        {
            Type = "success", Message = "",
            files = store.Files(r.Uid).Where(f => r["purpose"] == "" || f.purpose == r["purpose"]).Select(f => new
            {
                f.fid, f.jname, f.file_name, file_ext = Path.GetExtension(f.file_name).TrimStart('.').ToLowerInvariant(), f.comment, f.update,
                purpose = store.Label("archive", f.purpose, r.Acc.lang), label = f.read.Contains(r.Uid) ? "0" : "1",
                type = Path.GetExtension(f.file_name).TrimStart('.').ToLowerInvariant(),
            }),
        });
        Post(app, store, "/api-archive/get_data", Check.Auth, Kind.Bytes, r =>
        {
            var f = store.Files(r.Uid).FirstOrDefault(x => x.fid == r["fid"]);
            if (f == null) return Array.Empty<byte>();
            f.read.Add(r.Uid);
            return File.ReadAllBytes(Path.Combine(store.FilesDir, f.file_name));
        });
        Post(app, store, "/api-archive/read_all", Check.Auth, Kind.Json, r =>
        {
            foreach (var f in store.Files(r.Uid)) f.read.Add(r.Uid);
            return Ok("更新しました");
        });

        // Schedule
        Post(app, store, "/api-schedule/get", Check.Auth, Kind.Json, r => new
        {
            Type = "success", Message = "", pdf_fid = data.schedule_pdfs.GetValueOrDefault(r["ym"], ""),
            schedules = data.schedules.Where(s => Store.Visible(s.to, r.Uid) && s.target_date.StartsWith(r["ym"] + "-"))
                .OrderBy(s => s.target_date + " " + s.target_time)
                .Select(s => new { month = r["ym"], s.title, s.target_date, s.target_time, s.place, s.detail, s.label }),
        });

        // Attendance
        Post(app, store, "/api-attendance/get", Check.Auth, Kind.Json, r =>
        {
            var day = Store.Day(r["date"]);
            if (day == null) return Fail("日付が正しくありません");
            var a = data.attendance.FirstOrDefault(x => x.uid == r.Uid && x.date == day.Value.ToString("yyyy-MM-dd")) ?? new Attendance();
            return new
            {
                Type = "success", Message = "",
                attendance = new
                {
                    a.attendance, a.transfer, a.pickup, a.reason, a.reason_other,
                    use_pitabus = r.Acc.use_pitabus ? "True" : "False", a.@checked,
                },
            };
        });
        Post(app, store, "/api-attendance/update", Check.Auth, Kind.Json, r =>
        {
            var day = Store.Day(r["date"]);
            if (day == null) return Fail("日付が正しくありません");
            if (store.Closed(day.Value)) return Fail("この日はお休みです");
            if (!store.Keys("attendance", "出欠").Contains(r["attendance"]) || !store.Keys("attendance", "理由").Contains(r["reason"]))
                return Fail("出欠と理由を選んでください");
            if (r["transfer"] != "" && !store.Keys("attendance", "送迎").Contains(r["transfer"])
                || r["pickup"] != "" && !store.Keys("attendance", "お迎え").Contains(r["pickup"]))
                return Fail("選択肢が正しくありません");
            var date = day.Value.ToString("yyyy-MM-dd");
            var updated = data.attendance.RemoveAll(x => x.uid == r.Uid && x.date == date) > 0;
            data.attendance.Add(new Attendance
            {
                uid = r.Uid, date = date, attendance = r["attendance"], transfer = r["transfer"], pickup = r["pickup"],
                reason = r["reason"], reason_other = r["reason_other"], updated = Store.Now,
            });
            return Ok(updated ? "更新しました" : "送信しました");
        });
        Post(app, store, "/api-attendance/cancel", Check.Auth, Kind.Json, r =>
        {
            var day = Store.Day(r["date"]);
            var removed = day != null && data.attendance.RemoveAll(x => x.uid == r.Uid && x.date == day.Value.ToString("yyyy-MM-dd")) > 0;
            return removed ? Ok("取り消しました") : Fail("取り消す連絡がありません");
        });
        Post(app, store, "/api-attendance/get_dates_options", Check.Auth, Kind.Json, r =>
        {
            if (!DateTime.TryParseExact(r["ym"], "yyyy-MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out var first))
                return Fail("月が正しくありません");
            var months = Enumerable.Range(0, int.TryParse(r["span"], out var n) && n > 0 ? n : 1).Select(i => first.AddMonths(i));
            List<string> Days(IEnumerable<DateTime> days, DateTime m) =>
                days.Where(d => d.Year == m.Year && d.Month == m.Month).Select(d => d.Day).Distinct().Order().Select(d => d.ToString()).ToList();
            var sent = data.attendance.Where(a => a.uid == r.Uid).Select(a => Store.Day(a.date).Value).ToList();
            var closed = data.closed_days.Select(Store.Day).OfType<DateTime>().ToList();
            return new
            {
                Type = "success", Message = "",
                dates_modified_dic = months.ToDictionary(m => m.ToString("yyyy-MM"), m => Days(sent, m)),
                dates_closing_dic = months.ToDictionary(m => m.ToString("yyyy-MM"), m => Days(closed, m)),
            };
        });

        // Healthcare
        Post(app, store, "/api-healthcare/get_registered", Check.Auth, Kind.Json, r => new
        {
            Type = "success", Message = "",
            registered = data.health.Where(h => h.uid == r.Uid).OrderByDescending(h => h.regist_time).Select(h => new { h.hid, h.temperature, h.regist_time }),
        });
        Post(app, store, "/api-healthcare/get_data", Check.Auth, Kind.Json, r =>
            data.health.FirstOrDefault(h => h.uid == r.Uid && h.hid == r["hid"]) is { } h
                ? new { Type = "success", Message = "", health_data = new { h.temperature, h.conditions, h.detail, h.regist_time } }
                : Fail("記録が見つかりません"));
        Post(app, store, "/api-healthcare/regist", Check.Auth, Kind.Json, r =>
        {
            if (!double.TryParse(r["temperature"], NumberStyles.Float, CultureInfo.InvariantCulture, out var t)) return Fail("体温が正しくありません");
            var keys = store.Keys("healthcare");
            if (r["conditions"].Any(c => !keys.Contains(c.ToString()))) return Fail("体調の選択肢が正しくありません");
            var h = data.health.FirstOrDefault(x => x.uid == r.Uid && x.hid == r["hid"] && r["hid"] != "");
            if (h == null) data.health.Add(h = new Health { hid = store.NextId("h"), uid = r.Uid, regist_time = Store.Now });
            h.temperature = t;
            h.conditions = r["conditions"];
            h.detail = r["detail"];
            return Ok("登録しました");
        });

        // Inquiry
        Post(app, store, "/api-inquiry/send", Check.Auth, Kind.Json, r =>
        {
            if (!store.Keys("inquiry", "要件").Contains(r["request"])) return Fail("要件を選んでください");
            data.inquiries.Add(new Inquiry { uid = r.Uid, request = r["request"], detail = r["detail"], time = Store.Now });
            return Ok("送信しました");
        });
    }
}
