/*
 * Wraps the app's HTTP API for one server address and user id. Instances come only from
 * GetInstance, which caches one per address and uid. The constructor reads the device platform and
 * OS version, fetches a CSRF token with a GET to /api/account/csrf_token, and copies the device id
 * from AppConfig. Each request method builds an endpoint URL under address and hands it to a
 * private helper, which picks the form fields for that endpoint. Every helper funnels into
 * HttpPost or HttpStreamPost, which block on Task.Result, swallow errors and return null. Most
 * typed methods turn that null into a NullReferenceException and wrap JSON errors in
 * JsonException, while the page, image, option and log getters return null instead.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using dentatsukun.Resx;
using Newtonsoft.Json;
using dentatsukun.Models;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Text;

namespace dentatsukun.Datas
{
    /**
    * API操作用クラス
    */
    public class ApiClient
	{
        /// <summary>
        /// Instances are cached per address and uid pair for the life of the process. No entry is
        /// ever removed, so each pair keeps one HttpClient, one CSRF token and one last_access time
        /// across every screen that calls GetInstance, once it has got its token.
        /// </summary>
        private static Dictionary<String, ApiClient> _inctances = new Dictionary<String, ApiClient>();
        /// <summary>
        /// Base URL that every endpoint path is appended to, and the first half of the cache key in
        /// GetInstance. getCsrfString overwrites it with the test host when it is null or empty,
        /// while the cache key keeps the value the caller passed.
        /// </summary>
        public String address { get; set; }
        /// <summary>
        /// Set false at the start of each getCsrfString call and true only when the server reports
        /// success. A failed token fetch in the constructor therefore makes GetInstance build a
        /// fresh instance on the next call for the same key.
        /// </summary>
        public bool existCsrfToken { get; set; }

        /// <summary>
        /// One HttpClient per cached instance, reused for every request that instance makes. No
        /// base address is set on it, so every call passes a full URL built from address.
        /// </summary>
        private HttpClient client;
        /// <summary>
        /// osVersion and osPlatform are filled once by getDeviceInfo in the constructor and sent by
        /// the login1, home and log helpers.
        /// </summary>
        private String osVersion;
        private String osPlatform;
        /// <summary>
        /// Sent as the _csrfToken form field in every form the helpers build. It is set in the
        /// constructor and replaced by CheckAndUpdateHttpClient when a refresh succeeds.
        /// </summary>
        private String _csrfToken;
        private String uid;
        /// <summary>
        /// Copied from config.device_id once, in the constructor. It stays null when device_id is
        /// null or when the CSRF fetch throws before the copy runs. login2 and registDeviceToken
        /// send their own argument instead of this field.
        /// </summary>
        private String device_token;
        /// <summary>
        /// Time of the most recent request, and DateTime.MinValue until the first one.
        /// CheckAndUpdateHttpClient compares it with the current time to decide whether the CSRF
        /// token is stale.
        /// </summary>
        private DateTime last_access;
        /// <summary>
        /// Age limit for the CSRF token in minutes, applied through AddMinutes in
        /// CheckAndUpdateHttpClient.
        /// </summary>
        private int time_default = 60;
        /// <summary>
        /// Shared app configuration. It supplies the device id in the constructor and the
        /// per-address auth token in GetAuthToken.
        /// </summary>
        AppConfig config = AppConfig.getInstance();

        /**
        * コンストラクタ
        * (インスタンスはGetInstanceから取得する)
        */
        private ApiClient(String address, String uid)
        {
            // The constructor runs its steps in a fixed order: store address and uid, create the
            // client, read device info, fetch a CSRF token, then copy the device id. An exception
            // at any step skips the steps after it. The object is still returned and cached, with
            // those fields unset and existCsrfToken still false.
            try {
                this.address = address;
                this.uid = uid;
                this.client = new HttpClient();

                // Runs before the token fetch, so platform and version are known even when that
                // fetch fails.
                getDeviceInfo();
                /**
                 * CSRF(初期化：クレデンシャル情報なしにListModelDialogで使う)
                 **/
                var csrfString = getCsrfString();
                // getCsrfString throws on a failed request or a non-success reply. This empty
                // branch is therefore reached only when the server reports success with an empty
                // message. In that case existCsrfToken is already true, so GetInstance keeps this
                // instance.
                if (!string.IsNullOrEmpty(csrfString)) {
                    this._csrfToken = csrfString;
                } else {
                    // DisplayAlert returns a task that is not awaited, so construction carries on
                    // while the alert is shown.
                    Application.Current.MainPage.DisplayAlert(AppResources.CSRF_Error, AppResources.Failed_to_get_csrftoken, "OK");
                }
                if(this.config.device_id != null)
                {
                    this.device_token = this.config.device_id;
                }
            } catch (Exception e) {
                // The log entry uses a fixed address and uid, not this instance's values, so it
                // does not depend on the failing instance's state. The log host's own failure is
                // not logged: that would build the same, not yet cached, instance again without end.
                if (this.address != "https://test.server.example")
                {
                    LogMessage log = new LogMessage();
                    log.displayError(e, "https://test.server.example", "u0000000", "[ERR:ApiClient.ApiClient]");
                }
            }
        }

        public static ApiClient GetInstance(String address, String uid)
        {
            var key = address + "_" + uid;
            try {
                // Nothing locks this check-then-add. Callers reaching it from several threads at
                // once may each build an instance for the same key, and the last write wins. An
                // instance that got no CSRF token is built again, so a reload can reach the server.
                if (!_inctances.ContainsKey(key) || !_inctances[key].existCsrfToken)
                {
                    _inctances[key] = new ApiClient(address, uid);
                }

                return _inctances[key];
            } catch (Exception e) {
                LogMessage log = new LogMessage();
                log.displayError(e, "https://test.server.example", "u0000000", "[ERR:ApiClient.GetInstance]");
                // Callers receive null only when an exception escapes the constructor or the
                // dictionary access. They must check for it before calling any request method.
                return null;
            }
        }

        /**
        * CSRF Check And Update HttpClient
        */
        private void CheckAndUpdateHttpClient(Boolean isRecursively = true)
        {
            // Refreshes the CSRF token when more than time_default minutes have passed since
            // last_access. With last_access at 10:00 and time_default 60, a call at 11:01 fetches
            // a new token, while a call at 10:59 or exactly 11:00 keeps the old one. An empty
            // token result also keeps the old token.
            var message = "";
            try {
                DateTime adjusted_time = last_access.AddMinutes(time_default);
                if (adjusted_time < DateTime.Now) {
                    var csrfString = getCsrfString();
                    if (!string.IsNullOrEmpty(csrfString)) {
                        this._csrfToken = csrfString;
                    } else {

                        message = "CsrfToken is null  at ApiClient.CheckAndUpdateHttpClient()";
                    }
                }
            } catch (Exception e) {
                // A failed fetch is retried once: the nested call runs with isRecursively false
                // and repeats the age check. If it fails too, its own catch throws
                // HttpRequestException, which passes out through this catch. HttpPost catches that
                // exception and returns null, so the typed methods report it as an empty reply.
                message = e.Message + e.StackTrace;
                if(isRecursively)
                {
                    CheckAndUpdateHttpClient(false);
                }
                else
                {
                    throw new HttpRequestException(message);
                }
            }
        }
        /**
        * GETリクエストを実行し結果を返す
        */
        private async Task<String> HttpGet(String url)
        {
            // Reads the task's Result, which blocks the calling thread until the response arrives.
            // Only the body read is awaited.
            Task<HttpResponseMessage> response = client.GetAsync(url);

            // Only 200 OK returns a body. Any other status shows an alert with the status code and
            // the request description, waits for the user to dismiss it, and then throws.
            if (response.Result.StatusCode == System.Net.HttpStatusCode.OK) {
                return await response.Result.Content.ReadAsStringAsync();
            } else {
                await Application.Current.MainPage.DisplayAlert(response.Result.StatusCode.ToString(), response.Result.RequestMessage.ToString(), "OK");
            }
            // Callers that read this method's Result, as getCsrfString does, receive this
            // exception wrapped in an AggregateException.
            throw new HttpRequestException("statusCode: " + response.Result.StatusCode.ToString());
        }

        /**
        * POSTリクエストを実行し結果を返す
        */
        private async Task<String> HttpPost(String url, Dictionary<String, String> parameters)
        {
            // Shared sender for every string-returning helper. It refreshes the CSRF token if
            // stale, form-encodes the fields, posts them and returns the body text. Any exception
            // makes it return null.
            try {
                // The helper read _csrfToken into parameters before this call. A token refreshed
                // here is therefore first sent with the following request.
                this.CheckAndUpdateHttpClient();
                var content = new FormUrlEncodedContent(parameters);
                // There is no status check here: the body of any response, including one with an
                // error status, is returned and later parsed by the typed methods. PostAsync is
                // waited on through Result.
                var apiResult = await client.PostAsync(url, content).Result.Content.ReadAsStringAsync();
                // Stamped only after a body has been read, so a failed request leaves the previous
                // time in place.
                this.last_access = DateTime.Now;
                return apiResult;
            } catch {
                return null;
            }
        }
        /**
        * POSTリクエストを実行し結果を返す
        */
        private async Task<Byte[]> HttpStreamPost(String url, Dictionary<String, String> parameters)
        {
            // Binary counterpart of HttpPost, used for images, QR codes and files. It skips the
            // CSRF age check, returns the raw body bytes whatever the status, and returns null on
            // any exception.
            try {
                var content = new FormUrlEncodedContent(parameters);
                var apiResult = await client.PostAsync(url, content).Result.Content.ReadAsByteArrayAsync();
                this.last_access = DateTime.Now;
                return apiResult;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト
        * for login1()
        */
        private String HttpPostWithUid(String url)
        {
            // Builds the form for login1: uid, CSRF token, platform, OS version and app version,
            // with no auth or device token.
            try {
                var parameters = new Dictionary<String, String>();
                //バージョン情報
                var version = ConstantsValues.AppVersion.Replace("ver.", "");
                // Like every helper except the log one, this adds its fields only when uid is set.
                // With a null uid the POST still goes out, with an empty form.
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("os_platform", osPlatform);
                    parameters.Add("os_version", osVersion);
                    parameters.Add("app_version", version);
                }
                
                this.last_access = DateTime.Now;
                // Blocks on HttpPost's Result. HttpPost catches its own errors, so this yields
                // either the body text or null.
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト
        * home()
        */
        private String HttpPostHome(String url)
        {
            // Builds the form for getHome and getReleaseInfo: the login1 fields plus auth_token
            // and device_token.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                //バージョン情報
                var version = ConstantsValues.AppVersion.Replace("ver.", "");
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("os_platform", osPlatform);
                    parameters.Add("os_version", osVersion);
                    parameters.Add("app_version", version);
                    parameters.Add("device_token", device_token);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト
        */
        private String HttpPostMain(String url)
        {
            // The minimal authenticated form: uid, CSRF token, auth token and device token. Most
            // read-only endpoints below use it, along with logout-free actions such as read_all
            // and refreshPassword.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("device_token", device_token);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト
        */
        private String HttpPostForRegistDeviceInfo(String url, String device_token, String lang, String nickname, String email, String notify_email, String relation, String apply_notification)
        {
            // Builds the form for registDeviceToken. The device_token argument hides the field of
            // the same name, so the value passed in is sent. The auth token is read from config by
            // GetAuthToken.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                //バージョン情報
                var version = ConstantsValues.AppVersion.Replace("ver.", "");
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("device_token", device_token);
                    parameters.Add("app_version", version);
                    // The check is case-sensitive. "true" or "1" is sent, while null, "", "false"
                    // and "False" leave the field out; "FALSE" would still be sent.
                    if (apply_notification != null && apply_notification != "" && apply_notification != "false" && apply_notification != "False") {
                        parameters.Add("apply_notification", apply_notification);
                    }
                    // The remaining optional fields are sent only when non-empty. For blank values
                    // the server receives no key at all, rather than an empty one.
                    if (lang != null && lang != "") {
                        parameters.Add("lang", lang);
                    }
                    if (nickname != null && nickname != "") {
                        parameters.Add("nickname", nickname);
                    }
                    if (relation != null && relation != "") {
                        parameters.Add("relation", relation);
                    }
                    if (email != null && email != "") {
                        parameters.Add("email", email);
                    }
                    if (notify_email != null && notify_email != "") {
                        parameters.Add("notify_email", notify_email);
                    }
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * login2ストリーム取得リクエスト
        */
        private String HttpPostLogin2(String url, String device_token, String auth_token, String did, String relation)
        {
            // Builds the login2 form from the auth_token and device_token passed by the caller,
            // not from config or the stored field. relation is always added, even when null, while
            // did is added only when non-empty.
            try {
                var parameters = new Dictionary<String, String>();
                //バージョン情報
                var version = ConstantsValues.AppVersion.Replace("ver.", "");
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", auth_token);
                    parameters.Add("device_token", device_token);
                    parameters.Add("app_version", version);
                    parameters.Add("relation", relation);
                    if (did != null && did != "") {
                        parameters.Add("did", did);
                    }
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * EmailアドレスPOSTリクエスト
        */
        private String HttpPostEmail(String url, String email)
        {
            // Builds the form for setEmail: the minimal authenticated fields plus email, added
            // even when null.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("email", email);
                    parameters.Add("device_token", device_token);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * ログアウトPOSTリクエスト
        */
        private String HttpPostLogout(String url)
        {
            // Sends the same fields as HttpPostMain, used only by logout.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("device_token", device_token);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト
        * updateBadgeTotal()
        */
        private String HttpPostWithBadgeTotal(String url, String badge_total)
        {
            // badge_total is passed through as a string; no number check is made here.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("badge_total", badge_total);
                    parameters.Add("device_token", device_token);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト(URL:login2test_による)
        */
        private String HttpPostWithDate(String url, String date, String ym)
        {
            // date and ym are added exactly as given, including null or empty values.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("date", date);
                    parameters.Add("ym", ym);
                    parameters.Add("device_token", device_token);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト(URL:login2test_による)
        */
        private String HttpPostWithDateAndSpan(String url, String date, String ym, String span)
        {
            // Adds span to the date form. getDatesOptions calls this helper with an empty date.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("date", date);
                    parameters.Add("ym", ym);
                    parameters.Add("device_token", device_token);
                    parameters.Add("span", span);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト(URL:login2test_による)
        */
        private String HttpPostWithPurpose(String url, String purpose)
        {
            // purpose is added only when non-empty, so getFileList with a blank purpose sends no
            // purpose key.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("device_token", device_token);
                    if (purpose != null && purpose != "") {
                        parameters.Add("purpose", purpose);
                    }
                    
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }


        /**
        * UIDありPOSTリクエスト(URL:login2test_による)(バイナリフォーマットで通信)
        */
        private Byte[] HttpPostForData(String url)
        {
            // Builds a binary request with uid, CSRF token and auth token only, with no
            // device_token. The bytes come from HttpStreamPost, so no CSRF refresh is tried.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpStreamPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト(URL:login2test_による)(バイナリフォーマットで通信)
        */
        private Byte[] HttpPostWithFid(String url, String fid)
        {
            // Adds fid, the file id passed from getFile, to the authenticated fields. The reply is
            // returned as raw bytes.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("fid", fid);
                    parameters.Add("device_token", device_token);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpStreamPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト(URL:login2test_による)
        */
        private String HttpPostWithLetterId(String url, String letter_id, String letter_current, String target)
        {
            // Builds the form for getLetter02, which carries letter_id, letter_current and target
            // as given.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("letter_id", letter_id);
                    parameters.Add("letter_current", letter_current);
                    parameters.Add("target", target);
                    parameters.Add("device_token", device_token);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト(URL:login2test_による)
        */
        private String HttpPostWithTarget(String url, String letter_current, String target)
        {
            // Sends letter_current and target without letter_id, for getPrevNext.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("letter_current", letter_current);
                    parameters.Add("target", target);
                    parameters.Add("device_token", device_token);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト(URL:login2test_による)
        */
        private String HttpPostWithReplyMessage(String url, String letter_id, String body)
        {
            // The reply text goes in the body field, next to the letter it answers.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("letter_id", letter_id);
                    parameters.Add("body", body);
                    parameters.Add("device_token", device_token);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Builds the form for sendInquiry: request and detail with uid, CSRF token and auth token.
        /// Unlike most helpers, it sends no device_token.
        /// </summary>
        private String HttpPostWithInquiryData(String url, String request, String detail)
        {
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("request", request);
                    parameters.Add("detail", detail);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト(URL:login2test_による)
        */
        private String HttpPostWithNoteId(String url, String note_id)
        {
            // Adds note_id to the authenticated fields, for getNotesDetail.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("device_token", device_token);
                    parameters.Add("note_id", note_id);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * follow_link用
        **/
        private String HttpPostWithReadId(String url, String note_id, String banner_id)
        {
            // Adds both note_id and banner_id, for sendFollowLink, even when either is null.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("device_token", device_token);
                    parameters.Add("note_id", note_id);
                    parameters.Add("banner_id", banner_id);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }
        
        /**
        * UIDありPOSTリクエスト
        */
        private String HttpPostWithBusStand(String url, String lat, String lon, String address)
        {
            // The address parameter hides the address property inside this method. The address
            // form field therefore carries the stand address passed in, while the server URL
            // arrives separately in url.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("lat", lat);
                    parameters.Add("lon", lon);
                    parameters.Add("address", address);
                    parameters.Add("device_token", device_token);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト
        */
        private String HttpPostWithPhysicalCondition(String url, String hid, String temperature, String conditions, String detail)
        {
            // Builds the fields for sendPhysicalCondition. Each is added as given, whether null or
            // empty.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    // hid names the record to update; it is empty for a new record.
                    parameters.Add("hid", hid);
                    parameters.Add("temperature", temperature);
                    parameters.Add("conditions", conditions);
                    parameters.Add("detail", detail);
                    parameters.Add("device_token", device_token);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト
        */
        private String HttpPostWithHid(String url, String hid)
        {
            // Adds hid to the authenticated fields, for getDetailCondition.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("hid", hid);
                    parameters.Add("device_token", device_token);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }

        /**
        * UIDありPOSTリクエスト
        */
        private String HttpPostWithNotification(String url, String is_send, String distance_of_notification, String interval_of_notification)
        {
            // The notification settings arrive as strings and are sent unchanged, with no range or
            // format check.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("is_send", is_send);
                    parameters.Add("distance_of_notification", distance_of_notification);
                    parameters.Add("interval_of_notification", interval_of_notification);
                    parameters.Add("device_token", device_token);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }
        
        /// <summary>
        /// Looks up the auth token stored in config for this instance's address. If the lookup
        /// throws, for example because the entry is absent or null, the result is null, and the
        /// helpers then put that null in the form.
        /// </summary>
        private string GetAuthToken()
        {
            try {
                return this.config.serverDic2[this.address].auth_token;
            } catch {
                return null;
            }
        }

        /**
        * GET CSRF
        */
        private String getCsrfString()
        {
            // Cleared first, so every failure path below leaves existCsrfToken false and
            // GetInstance rebuilds the instance.
            existCsrfToken = false;
            /**
             * サーバー処理をHTTPからHTTPSに変更に伴う緊急対応
             */
            if (this.address == null || this.address == "") {
                // This changes the address property itself, so every later URL built by this
                // instance uses the test host.
                this.address = "https://test.server.example";
            }

            String apiUrl = this.address + "/api/account/csrf_token";
            // HttpGet throws on any non-200 status. Reading Result wraps that exception in an
            // AggregateException, which the constructor or CheckAndUpdateHttpClient catches.
            String apiResult = this.HttpGet(apiUrl).Result;
            //互換性のためかなり手の込んだ取得方法
            if (!String.IsNullOrEmpty(apiResult))
            {
                // The token reply is read with the PersonalInfoResult model. Its Type must equal
                // "success", and its Message then carries the token.
                PersonalInfoResult ret = JsonConvert.DeserializeObject<PersonalInfoResult>(apiResult);
                if(ret.Type == "success") {
                    existCsrfToken = true;
                    return ret.Message;
                }
        }
            // Reached for an empty body or for any Type other than "success".
            throw new Exception("CSRF処理の際にエラーが発生しました");
        }

        /**
        * ログイン処理 1
        * loginpage.jsで使用
        * 戻り値: PersonalInfoResult
        */
        public PersonalInfoResult login1()
        {
            // login1 follows the pattern shared by the typed request methods below. An empty or
            // null body, which is also what the helpers return after any transport or token
            // failure, becomes a NullReferenceException naming the URL. A body that fails to
            // deserialize becomes a JsonException carrying the original message and stack trace.
            // Callers must catch both.
            String apiUrl = address + "/api/login1/";
            String apiResult = this.HttpPostWithUid(apiUrl);
            PersonalInfoResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<PersonalInfoResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * ログイン処理 2
        * loginpage.jsで使用
        * 戻り値: Login2Result
        */
        public Login2Result login2(String device_token, String auth_token, String did, String relation)
        {
            // Sends the caller's tokens through HttpPostLogin2 and applies the same error handling
            // as login1.
            String apiUrl = address + "/api/login2/";
            String apiResult = this.HttpPostLogin2(apiUrl, device_token, auth_token, did, relation);
            Login2Result result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<Login2Result>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * ログアウト処理
        * loginpage.jsで使用
        * 戻り値: Login2Result
        */
        public Login2Result logout()
        {
            // Posts the stored auth token and device token to the logout endpoint and reads the
            // reply as Login2Result.
            String apiUrl = address + "/api/logout";
            String apiResult = this.HttpPostLogout(apiUrl);
            Login2Result result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<Login2Result>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * ホーム画像取GET（日付指定)
        * ホーム画面で使用
        * 戻り値:byte[]
        */
        public byte[] getHomeImage(String dateStr)
        {
            // Returns the image bytes for dateStr. It returns null when there is no image or when
            // any step fails.
            try 
            {
                String apiUrl = address + "/api/get_home_image/" + dateStr;
                byte[] retBinary = this.HttpPostForData(apiUrl);
                // The bytes are decoded as ASCII only to test for an error reply; for example, a
                // text body such as {"type":"error"} contains the word and gives null. A null
                // array from HttpPostForData makes GetString throw, and the catch turns that into
                // null.
                String retStr = System.Text.Encoding.ASCII.GetString(retBinary);
                if(retStr.Contains("error")) 
                {
                    //当日のデータがなければnullを返す
                    return null;
                }
                
                // An empty body also gives null. Callers see null for no image, an error reply and
                // a failed request alike.
                if(retStr == "")
                {
                    return null;
                }
                else
                {
                    return retBinary;
                }
            } 
            catch 
            {
                //通信エラーの時も null
                return null;
            }
        }
        /**
        * パスワード更新処理(リニューアル対応)
        * serversettingpassword.jsで使用
        * 戻り値: RefleshPasswordResult
        */
        public RefleshPasswordResult refreshPassword()
        {
            // Uses the minimal authenticated form and reads the reply as RefleshPasswordResult.
            String apiUrl = address + "/api-account/reflesh_password";
            String apiResult = this.HttpPostMain(apiUrl);
            RefleshPasswordResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<RefleshPasswordResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * リリース情報更新GET
        * 詳しくはをnewrelease.jsで使用
        * 戻り値: ReleaseInfoResult
        */
        public ReleaseInfoResult getReleaseInfo()
        {
            // Uses the home form, so platform, OS and app version go along with the auth fields.
            String apiUrl = address + "/api/get_release_info";
            String apiResult = this.HttpPostHome(apiUrl);
            ReleaseInfoResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<ReleaseInfoResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * アカウント情報取得GET
        * account.jsで使用
        * 戻り値: PersonalInfoResult
        */
        public PersonalInfoResult getAccountInfo()
        {
            // Posts the minimal authenticated form and reads the account reply as
            // PersonalInfoResult.
            String apiUrl = address + "/api/get_account_info";
            String apiResult = this.HttpPostMain(apiUrl);
            PersonalInfoResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<PersonalInfoResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * 言語切り替え
        * account.jsで使用
        * 戻り値: AllowLangsResult
        */
        public AllowLangsResult getAllowLangs()
        {
            // Fetches the language list with the minimal authenticated form.
            String apiUrl = address + "/api/get_allow_langs";
            String apiResult = this.HttpPostMain(apiUrl);
            AllowLangsResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<AllowLangsResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * ホーム画面データ取得GET
        * index.jsで使用
        * 戻り値: HomeResult
        */
        public HomeResult getHome()
        {
            // Uses HttpPostHome, the only typed method besides getReleaseInfo that sends device
            // and version details with its request.
            String apiUrl = address + "/api/home";
            String apiResult = this.HttpPostHome(apiUrl);
            HomeResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<HomeResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * バッジ件数取得SET
        * index.js(ことばノート更新)で使用
        * 戻り値: HomeResult
        */
        public HomeResult getBadgeNum()
        {
            // Reads the badge counts into a HomeResult through the minimal authenticated form.
            String apiUrl = address + "/api/get_badge_num";
            String apiResult = this.HttpPostMain(apiUrl);
            HomeResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<HomeResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * バッジ件数更新SET
        * notes,letter,archive(バッジ更新)で使用
        * 戻り値: HomeResult
        */
        public HomeResult updateBadgeTotal(String badge_total)
        {
            // Sends the new total through HttpPostWithBadgeTotal. The reply is returned whatever
            // its Type, so callers must inspect Type themselves.
            String apiUrl = address + "/api/update_badge_total";
            String apiResult = this.HttpPostWithBadgeTotal(apiUrl, badge_total);
            HomeResult result = null;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<HomeResult>(apiResult);
                    if (result.Type == "success") {
                        //正常時は大丈夫
                        result = JsonConvert.DeserializeObject<HomeResult>(apiResult);
                    }
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * インフォメーションはメッセージ(letter_X)ページですべて既読にする
        * */
        public HomeResult markReadLetter()
        {
            // Marks all letters as read on the server. Nothing local is changed here.
            String apiUrl = address + "/api-letter/read_all";
            String apiResult = this.HttpPostMain(apiUrl);
            HomeResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<HomeResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * アーカイブはメッセージ(archivedletter_X)ページですべて既読にする
        * */
        public HomeResult markReadArchive()
        {
            // The archive counterpart of markReadLetter, which posts the same form to the archive
            // endpoint.
            String apiUrl = address + "/api-archive/read_all";
            String apiResult = this.HttpPostMain(apiUrl);
            HomeResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<HomeResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * 連絡帳用セレクトタグオプション取得GET
        * notebook.jsで使用
        * 戻り値: SelectOptionsResult
        */
        public SelectOptionsResult getSelectOptions(String funcStr)
        {
            // Tries the multilingual options endpoint first. If that reply is not a success, it
            // falls back to the legacy endpoint and converts the legacy lists into the newer
            // shape.
            try {
                // funcStr picks the feature in the path; for example, "notebook" gives address +
                // "/api-notebook/get_select_options_ml".
                String apiUrl = address + "/api-" + funcStr + "/get_select_options_ml";
                String apiResult = this.HttpPostMain(apiUrl);
                SelectOptionsResult result = null;
                // An empty reply skips both branches and returns null, without trying the legacy
                // endpoint.
                if(!String.IsNullOrEmpty(apiResult))
                {
                    result = JsonConvert.DeserializeObject<SelectOptionsResult>(apiResult);
                    if (result.Type == "success") {
                        return result;
                    } else {
                        //失敗したら旧形式を使用する
                        apiUrl = address + "/api-" + funcStr + "/get_select_options";
                        apiResult = this.HttpPostMain(apiUrl);
                        SelectOptionsResultOld oldResult = null;
                        if(!String.IsNullOrEmpty(apiResult))
                        {
                            oldResult = JsonConvert.DeserializeObject<SelectOptionsResultOld>(apiResult);
                        }
                        var parsedResult = new SelectOptionsResult();
                        var myselect_options = new Dictionary<String, OptionItems>();
                        // Each legacy entry holds a sequence of strings, and each string becomes
                        // both key and value under ja. For example, {"color":["red","blue"]}
                        // becomes select_options["color"].ja = {"red":"red","blue":"blue"}, and a
                        // repeated string collapses into one entry. An empty legacy reply leaves
                        // oldResult null, so this loop throws and control passes to the outer
                        // catch.
                        foreach( var kv1 in oldResult.select_options )
                        {
                            var item1 = new OptionItems();
                            var myItem1 = new Dictionary<String, String>();
                            foreach( var s in kv1.Value )
                            {
                                myItem1[s] = s;
                            }
                            item1.ja = myItem1;
                            myselect_options[kv1.Key] = item1;
                        }
                        parsedResult.select_options = myselect_options;
                        // Type is set to "success" by the client; it is not read from the legacy
                        // reply.
                        parsedResult.Type = "success";
                       return parsedResult;
                    }
                }
                return result;
            } catch {
                // Any exception in the try, including one thrown from the fallback above, repeats
                // the legacy request and conversion once more. A second failure returns null.
                try {
                    String apiUrl = address + "/api-" + funcStr + "/get_select_options";
                    String apiResult = this.HttpPostMain(apiUrl);
                    SelectOptionsResultOld oldResult = null;
                    if(!String.IsNullOrEmpty(apiResult))
                    {
                        oldResult = JsonConvert.DeserializeObject<SelectOptionsResultOld>(apiResult);
                    }
                    var parsedResult = new SelectOptionsResult();
                    var myselect_options = new Dictionary<String, OptionItems>();
                    foreach( var kv1 in oldResult.select_options )
                    {
                        var item1 = new OptionItems();
                        var myItem1 = new Dictionary<String, String>();
                        foreach( var s in kv1.Value )
                        {
                            myItem1[s] = s;
                        }
                        item1.ja = myItem1;
                        myselect_options[kv1.Key] = item1;
                    }
                    parsedResult.select_options = myselect_options;
                    parsedResult.Type = "success";
                    return parsedResult;
                } catch {
                    return null;
                }
            }
        }

        /**
        * QRコード取得GET
        * account.js(厳密にはqr.js)で使用
        * 戻り値: result
        */
        public byte[] getQrcode()
        {
            // Returns the raw bytes from HttpPostForData, or null on failure. Unlike getHomeImage,
            // it does not filter out an error reply.
            try {
                String apiUrl = address + "/api/get_qrcode_data/";
                return this.HttpPostForData(apiUrl);
            } catch {
                return null;
            }
        }

        /**
        * 初期設定時のパスワード取得GET
        * initial_setting.jsで使用
        * 戻り値: result
        */
        public Invite getDefaultPassword()
        {
            // Reads the reply with the Invite model and applies the usual null and JSON error
            // handling.
            String apiUrl = address + "/api/get_default_password/";
            String apiResult = this.HttpPostMain(apiUrl);
            Invite result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<Invite>(apiResult);
                } catch(Exception e) {
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * よくある質問ページGET
        * index.jsで使用
        * 戻り値: result
        */
        public String getFaq()
        {
            // Returns the raw HTML text with no JSON parsing. Transport failures give null rather
            // than an exception.
            try {
                String apiUrl = address + "/api-faq/get_html/";
                return this.HttpPostMain(apiUrl);
            } catch {
                return null;
            }
        }
                /**
        * よくある質問CSSGET
        * index.jsで使用
        * 戻り値: result
        */
        public String getFaqCss()
        {
            try {
                // Returns the stylesheet text for the FAQ page, or null.
                String apiUrl = address + "/api-text/get/faq.css/";
                return this.HttpPostMain(apiUrl);
            } catch {
                return null;
            }
        }
        
        /**
        * プライバシーポリシーページGET
        * index.jsで使用
        * 戻り値: result
        */
        public String getPrivacy(String lang)
        {
            try {
                // lang goes into the path, so "en" requests address +
                // "/api-text/get_ml/en/privacy.html/". A null lang leaves an empty segment, giving
                // "get_ml//privacy.html/".
                String apiUrl = address + "/api-text/get_ml/" + lang + "/privacy.html/";
                return this.HttpPostMain(apiUrl);
            } catch {
                return null;
            }
        }
        
        /**
        * プライバシーポリシーページCSS
        * index.jsで使用
        * 戻り値: result
        */
        public String getPrivacyCss()
        {
            try {
                // Returns the stylesheet text for the privacy page, or null.
                String apiUrl = address + "/api-text/get/privacy.css/";
                return this.HttpPostMain(apiUrl);
            } catch {
                return null;
            }
        }

        /**
        * メールアドレス登録POST
        * account.js、email.jsで使用
        * 戻り値: RegistRoot
        */
        public RegistRoot setEmail(String email)
        {
            // Posts the email through HttpPostEmail and reads the outcome as RegistRoot.
            String apiUrl = address + "/api/set_email";
            String apiResult = this.HttpPostEmail(apiUrl, email);
            RegistRoot result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<RegistRoot>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * メールアドレス取得GET
        * email.jsで使用
        * 戻り値: PersonalInfoResult
        */
        public PersonalInfoResult getEmail()
        {
            // Fetches the stored email with the minimal form and reads it as PersonalInfoResult.
            String apiUrl = address + "/api/get_email";
            String apiResult = this.HttpPostMain(apiUrl);
            PersonalInfoResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<PersonalInfoResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * 体調管理用セレクトタグオプション取得GET
        * 戻り値: SelectOptionsResult
        */
        public SelectOptionsResult getHealthcareOptions(String funcStr)
        {
            try {
                // Uses the same fallback scheme as getSelectOptions. The legacy reply, however,
                // has fixed fields under the 健康状態 entry, and those are mapped to keys.
                String apiUrl = address + "/api-" + funcStr + "/get_select_options_ml";
                String apiResult = this.HttpPostMain(apiUrl);
                SelectOptionsResult result = null;
                if(!String.IsNullOrEmpty(apiResult))
                {
                    result = JsonConvert.DeserializeObject<SelectOptionsResult>(apiResult);
                    if (result.Type == "success") {
                        return result;
                    }
                    var newResult = new SelectOptionsResult();
                    //失敗したら旧形式を使用する
                    apiUrl = address + "/api-" + funcStr + "/get_select_options";
                    apiResult = this.HttpPostMain(apiUrl);
                    HealthcareSelectOptionsResultOld oldResult = null;
                    // When the legacy reply is empty, this path returns a SelectOptionsResult with
                    // neither select_options nor Type set, not null.
                    if(!String.IsNullOrEmpty(apiResult))
                    {
                        oldResult = JsonConvert.DeserializeObject<HealthcareSelectOptionsResultOld>(apiResult);
                        var select_options = new Dictionary<string, OptionItems>();

                        var tmpOptionItems = new OptionItems();
                        // The field-to-key mapping is fixed: one→"1", two→"2", three→"3",
                        // four→"4", a→"a". Only the 健康状態 entry is produced.
                        var tmpitems = new Dictionary<string, string>{
                            { "1", oldResult.select_options.健康状態.one },
                            { "2", oldResult.select_options.健康状態.two },
                            { "3", oldResult.select_options.健康状態.three },
                            { "4", oldResult.select_options.健康状態.four },
                            { "a", oldResult.select_options.健康状態.a}
                        };
                        tmpOptionItems.ja = tmpitems;

                        select_options.Add("健康状態", tmpOptionItems);
                        
                        newResult.select_options = select_options;
                        newResult.Type = "success";
                    }
                    return newResult;
                }
                return result;
            } catch {
                // Catch path. Unlike the try branch, an empty legacy reply here throws, and the
                // method ends by returning null.
                try {
                    var newResult = new SelectOptionsResult();
                    String apiUrl = address + "/api-" + funcStr + "/get_select_options";
                    String apiResult = this.HttpPostMain(apiUrl);
                    HealthcareSelectOptionsResultOld oldResult = null;
                    if(!String.IsNullOrEmpty(apiResult))
                    {
                        oldResult = JsonConvert.DeserializeObject<HealthcareSelectOptionsResultOld>(apiResult);
                        var select_options = new Dictionary<string, OptionItems>();

                        var tmpOptionItems = new OptionItems();
                        var tmpitems = new Dictionary<string, string>{
                            { "1", oldResult.select_options.健康状態.one },
                            { "2", oldResult.select_options.健康状態.two },
                            { "3", oldResult.select_options.健康状態.three },
                            { "4", oldResult.select_options.健康状態.four },
                            { "a", oldResult.select_options.健康状態.a}
                        };
                        tmpOptionItems.ja = tmpitems;

                        select_options.Add("健康状態", tmpOptionItems);
                        
                        newResult.select_options = select_options;
                        newResult.Type = "success";
                    }
                    else
                    {
                        throw new NullReferenceException("value is null: " + apiUrl);
                    }
                    return newResult;
                } catch {
                    return null;
                }
            }
        }


        /**
        * 機能データ取得GET
        * notebook.jsで使用
        * 戻り値: FunctionDataResult
        */
        public FunctionDataResult getFunctionData(String date, String ym, String funcStr)
        {
            // funcStr picks the feature; for example, "notebook" gives address +
            // "/api-notebook/get". date and ym go in the form exactly as given.
            String apiUrl = address + "/api-" + funcStr + "/get";
            String apiResult = this.HttpPostWithDate(apiUrl, date, ym);
            FunctionDataResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<FunctionDataResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * リスト取得GET
        * notebook.jsで使用
        * 戻り値: FunctionDataResult
        */
        public FunctionDataResult getFileList(String purpose, String funcStr)
        {
            // Lists files for the feature named by funcStr. purpose is sent only when non-empty.
            String apiUrl = address + "/api-" + funcStr + "/get_files";
            String apiResult = this.HttpPostWithPurpose(apiUrl, purpose);
            FunctionDataResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<FunctionDataResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }
        
        
        /**
        * ファイルデータ取得GET
        * email.jsで使用
        * 戻り値: Byte[]
        */
        public Byte[] getFile(String fid, String funcStr)
        {
            // Returns the bytes, or the null, from HttpPostWithFid as they are. That helper
            // catches its own errors, so null is the usual failure result rather than an
            // exception.
            try {
                String apiUrl = address + "/api-" + funcStr + "/get_data";
                return this.HttpPostWithFid(apiUrl, fid);
            } catch (Exception e) {
                throw new Exception(e.Message + e.StackTrace);
            }
        }

        /**
        * ことばノート一覧取得GET
        * letter.jsで使用
        * 戻り値: FunctionDataResult
        */
        public FunctionDataResult getLetter()
        {
            // getLetter, getLetter02 and getPrevNext share this endpoint and differ only in the
            // form. This one sends no letter fields.
            String apiUrl = address + "/api-letter/get";
            String apiResult = this.HttpPostMain(apiUrl);
            FunctionDataResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<FunctionDataResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * ことばノート取得GET
        * letter02.jsで使用
        * 戻り値: FunctionDataResult
        */
        public FunctionDataResult getLetter02(String letter_id, String letter_current, String target)
        {
            // Sends letter_id, letter_current and target to the shared letter endpoint.
            String apiUrl = address + "/api-letter/get";
            String apiResult = this.HttpPostWithLetterId(apiUrl, letter_id, letter_current, target);
            FunctionDataResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<FunctionDataResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * ことばノート取得GET
        * notesページに表示する
        * 戻り値: Notesデータ, FunctionDataResult
        */
        public HomeResult getNotes()
        {
            // Reads the notes home reply as HomeResult, not FunctionDataResult.
            String apiUrl = address + "/api-notes/home/";
            String apiResult = this.HttpPostMain(apiUrl);
            HomeResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<HomeResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * ことばノート取得GET
        * notesページに表示する
        * 戻り値: Notesデータ, FunctionDataResult
        */
        public HomeResult getNotesList()
        {
            // Lists notes through the minimal form and reads the reply as HomeResult.
            String apiUrl = address + "/api-notes/list/";
            String apiResult = this.HttpPostMain(apiUrl);
            HomeResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<HomeResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * ことばノート取得GET
        * notesページに表示する
        * 戻り値: Notesデータ, FunctionDataResult
        */
        public HomeResult getNotesDetail(String note_id)
        {
            // Fetches a single note by note_id and reads it as HomeResult.
            String apiUrl = address + "/api-notes/get/";
            String apiResult = this.HttpPostWithNoteId(apiUrl, note_id);
            HomeResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<HomeResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * 前次のことばノート取得GET
        * letter.jsで使用
        * 戻り値: FunctionDataResult
        */
        public FunctionDataResult getPrevNext(String letter_current, String target)
        {
            // Posts letter_current and target without letter_id, to the same endpoint as
            // getLetter02.
            String apiUrl = address + "/api-letter/get";
            String apiResult = this.HttpPostWithTarget(apiUrl, letter_current, target);
            FunctionDataResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<FunctionDataResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * 最近のことばノート取得GET
        * 戻り値: FunctionDataResult
        */
        public FunctionDataResult getRecentLetters()
        {
            // Fetches recent letters with the minimal form and no extra fields.
            String apiUrl = address + "/api-letter/get_recently";
            String apiResult = this.HttpPostMain(apiUrl);
            FunctionDataResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<FunctionDataResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * ことばノートの返信を送るPOST
        * ことばノートで使用
        * 戻り値: RegistRoot
        */
        public RegistRoot sendReplyMessage(String letter_id, String message)
        {
            // message is sent as the body form field of HttpPostWithReplyMessage.
            String apiUrl = address + "/api-letter/send_reply";
            String apiResult = this.HttpPostWithReplyMessage(apiUrl, letter_id, message);
            RegistRoot result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<RegistRoot>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * お問い合わせ欄の返信を送るPOST
        * お問い合わせで使用
        * 戻り値: RegistRoot
        */
        public RegistRoot sendInquiry(String request, String detail)
        {
            // The request and detail strings are sent without the device token.
            String apiUrl = address + "/api-inquiry/send";
            String apiResult = this.HttpPostWithInquiryData(apiUrl, request, detail);
            RegistRoot result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<RegistRoot>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * UIDありPOSTリクエスト
        */
        private String HttpPostWithAttenDanceData(String url, String date, String attendance, String transfer, String pickup, String reason, String reason_other)
        {
            // Every attendance field is added as given, including null or empty ones.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("date", date);
                    parameters.Add("attendance", attendance);
                    parameters.Add("transfer", transfer);
                    parameters.Add("pickup", pickup);
                    parameters.Add("reason", reason);
                    parameters.Add("reason_other", reason_other);
                    parameters.Add("device_token", device_token);
                }
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }
        /**
        * UIDありPOSTリクエスト
        */
        private String HttpPostWithAttenDanceDate(String url, String date)
        {
            // Sends only uid, CSRF token, auth token and date, with no device_token. It does not
            // stamp last_access itself; HttpPost does that after the reply.
            try {
                //AuthToken
                var authToken = this.GetAuthToken();
    
                var parameters = new Dictionary<String, String>();
                if (this.uid != null)
                {
                    parameters.Add("uid", this.uid);
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("auth_token", authToken);
                    parameters.Add("date", date);
                }
                
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }



        /*
        * 送迎データを送るPOST
        *　送迎で使用
        *　戻り値: RegistRoot
        *
        */
        public RegistRoot sendAttendanceData(string date, string attendance, string transfer, string pickup, string reason, string reason_other)
        {
            // Sends the attendance form and reads the outcome as RegistRoot, with the usual null
            // and JSON error handling.
            String apiUrl = address + "/api-attendance/update";
            String apiResult = this.HttpPostWithAttenDanceData(apiUrl, date, attendance, transfer, pickup, reason, reason_other);
            RegistRoot result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<RegistRoot>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }

            return result;
        }
        /// <summary>
        /// Passes an empty string as date, so the form carries an empty date value alongside ym and
        /// span.
        /// </summary>
        public DatesOptionsResult getDatesOptions(string ym, string span)
        {
             String apiUrl = address + "/api-attendance/get_dates_options";
            String apiResult = this.HttpPostWithDateAndSpan(apiUrl, "", ym, span);
            DatesOptionsResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<DatesOptionsResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }

            return result;
        }
        /// <summary>
        /// Reads the bus location reply into a FunctionDataResult through the minimal form.
        /// </summary>
        public FunctionDataResult getBusLocation()
        {
            String apiUrl = address + "/api-pitabus/get_location/";
            String apiResult = this.HttpPostMain(apiUrl);
            FunctionDataResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<FunctionDataResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }
        /// <summary>
        /// Fetches bus run times with the minimal form and the same error handling.
        /// </summary>
        public FunctionDataResult getBusRunTime()
        {
            String apiUrl = address + "/api-pitabus/get_runtimes";
            String apiResult = this.HttpPostMain(apiUrl);
            FunctionDataResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<FunctionDataResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }


        /// <summary>
        /// Posts only the date, through the lighter attendance-date form.
        /// </summary>
        public RegistRoot cancelAttendance(string date)
        {
            String apiUrl = address + "/api-attendance/cancel";
            String apiResult = this.HttpPostWithAttenDanceDate(apiUrl, date);
            RegistRoot result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<RegistRoot>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /*
        * バス停データを送るPOST
        *　送迎で使用
        *　戻り値: RegistRoot
        *
        */
        public RegistRoot sendBusStand(string lat, string lon, string stand_address)
        {
            // stand_address goes into the address form field. The server URL still comes from the
            // address property.
            String apiUrl = address + "/api-pitabus/regist_busStand";
            String apiResult = this.HttpPostWithBusStand(apiUrl, lat, lon, stand_address);
            RegistRoot result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<RegistRoot>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }

            return result;
        }

        /*
        * 体調データを送るPOST
        *　体調管理で使用
        *　戻り値: RegistRoot
        *
        */
        public RegistRoot sendPhysicalCondition(string hid, string temperature, string condition, string detail)
        {
            // condition is sent as the conditions form field. hid follows the comment in the
            // helper.
            String apiUrl = address + "/api-healthcare/regist";
            String apiResult = this.HttpPostWithPhysicalCondition(apiUrl, hid, temperature, condition, detail);
            RegistRoot result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<RegistRoot>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }

            return result;
        }

        /**
        * 体調詳細情報取得GET
        * 体調詳細で使用
        * 戻り値: FunctionDataResult
        */
        public FunctionDataResult getDetailCondition(string hid)
        {
            // Fetches the details for hid and reads them as FunctionDataResult.
            String apiUrl = address + "/api-healthcare/get_data";
            String apiResult = this.HttpPostWithHid(apiUrl, hid);
            FunctionDataResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<FunctionDataResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /*
        * 通知設定データを送るPOST
        *　送迎のtokeyuu.htmlで使用
        *　戻り値: RegistRoot
        *
        */
        public RegistRoot sendNotification(string is_send, string distance_of_notification, string interval_of_notification)
        {
            // Posts the three notification settings, each as the string given.
            String apiUrl = address + "/api-pitabus/set_notification";
            String apiResult = this.HttpPostWithNotification(apiUrl, is_send, distance_of_notification, interval_of_notification);
            RegistRoot result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<RegistRoot>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }

            return result;
        }

        /*
        * follow_link用
        **/
        public RegistRoot sendFollowLink(String funcStr, String note_id, String banner_id)
        {
            // Unlike the other feature URLs, which are built as "/api-" + funcStr, this one nests
            // funcStr under "/api/". For example, "notes" gives address +
            // "/api/notes/follow_link".
            String apiUrl = address + "/api/" + funcStr + "/follow_link";
            String apiResult = this.HttpPostWithReadId(apiUrl, note_id, banner_id);
            RegistRoot result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<RegistRoot>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /// <summary>
        /// Reads the platform and OS version from Xamarin.Essentials DeviceInfo. Version.ToString
        /// gives the dotted form, such as "14.2".
        /// </summary>
        private void getDeviceInfo()
        {
            osPlatform = DeviceInfo.Platform.ToString();
            osVersion = DeviceInfo.Version.ToString();
        }

        /**
        * ログ送信POSTリクエスト
        */
        private String HttpPostWithLogMessage(String url, String detail, String type)
        {
            // Unlike the other helpers, this one adds every field without checking uid, so a log
            // is posted even from an instance whose uid is null.
            try {
                var parameters = new Dictionary<String, String>();
                //バージョン情報
                var version = ConstantsValues.AppVersion.Replace("ver.", "");
                    parameters.Add("_csrfToken", this._csrfToken);
                    parameters.Add("uid", this.uid);
                    parameters.Add("os_platform", osPlatform);
                    parameters.Add("os_version", osVersion);
                    parameters.Add("app_version", version);
                    parameters.Add("detail", detail);
                    parameters.Add("type", type);
                    parameters.Add("device_token", device_token);
                
                this.last_access = DateTime.Now;
                return this.HttpPost(url, parameters).Result;
            } catch {
                return null;
            }
        }
        /**
        * エラーログを送信する
        */
        public LogResult postLogMessage(String detail, String type)
        {
            // Never throws. The JsonException and NullReferenceException raised inside are caught
            // by the outer catch and turned into null, so a failed log post is silent.
            try {
                String apiUrl = address + "/api/push_app_log";
                String apiResult = this.HttpPostWithLogMessage(apiUrl, detail, type);
                if(!String.IsNullOrEmpty(apiResult))
                {
                    try {
                        return JsonConvert.DeserializeObject<LogResult>(apiResult);
                    } catch(Exception e) {
                        //単体で投げるため、 LogMessageは生成しない
                        throw new JsonException(e.Message + ": " + e.StackTrace);
                    }
                }
                else
                {
                    throw new NullReferenceException("value is null: " + apiUrl);
                }
            } catch {
                return null;
            }
        }

        /// <summary>
        /// funcStr picks the feature path. The reply is read as FunctionDataResult.
        /// </summary>
        public FunctionDataResult getHealthRegisteredList(String funcStr)
        {
            String apiUrl = address + "/api-" + funcStr + "/get_registered";
            String apiResult = this.HttpPostMain(apiUrl);
            FunctionDataResult result;
            if(!String.IsNullOrEmpty(apiResult))
            {
                try {
                    result = JsonConvert.DeserializeObject<FunctionDataResult>(apiResult);
                } catch(Exception e) {
                    //単体で投げるため、 LogMessageは生成しない
                    throw new JsonException(e.Message + ": " + e.StackTrace);
                }
            }
            else
            {
                throw new NullReferenceException("value is null: " + apiUrl);
            }
            return result;
        }

        /**
        * 端末情報登録POST
        * 戻り値: DeviceTokenRoot
        */
        public DeviceTokenRoot registDeviceToken(String device_token, String auth_token, String lang, String nickname, String email, String notify_email, String relation, String apply_notification)
        {
                // Unlike the other typed methods, this one does not wrap a deserialization error
                // in JsonException. Such an error reaches the caller as Json.NET threw it.
                String apiUrl = address + "/api/regist_device_info/";
                String apiResult = HttpPostForRegistDeviceInfo(apiUrl, device_token, lang, nickname, email, notify_email, relation, apply_notification);
                if(!String.IsNullOrEmpty(apiResult))
                {
                    return JsonConvert.DeserializeObject<DeviceTokenRoot>(apiResult);
                }
                else
                {
                    throw new NullReferenceException("value is null: " + apiUrl);
                }
        }
    }

}
