/*
 * Data models of a Xamarin.Forms client: result classes that JSON replies are read into, settings
 * kept per account and server, and items bound to views. Each ApiResult subclass shares Type,
 * Message, auth_token and other text fields. Each also has a static GetNullInstance that returns a
 * result whose Type is "fail", so a failed call has the same shape as a reply. The bindable items
 * do their work in setters: assigning a raw server value also fills derived fields such as short
 * previews, visibility flags, category colors, file icons or an HTML page, then raises
 * PropertyChanged. Several setters store a transformed value, so a property read back can differ
 * from what was assigned.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Plugin.Calendar.Models;
using Newtonsoft.Json;

namespace dentatsukun.Models
{
        // 登録キーのAPIのやり取りモデル
        public class AcccessRegserver_address
        {
            /// <summary>
            /// Newtonsoft.Json reads and writes this wrapper with the registration data nested
            /// under the key access_regserver, holding server_address, uid and did.
            /// </summary>
            public RegServerData access_regserver { get; set; }
        }

        // 登録キーのAPIのやり取りモデル
        public class AcccessRegserver_address2
        {
            /// <summary>
            /// Same wrapper key as the class above, but the nested RegServerData2 has website and
            /// server_name in place of server_address, so the two wrappers read different JSON
            /// shapes under one key.
            /// </summary>
            public RegServerData2 access_regserver { get; set; }
        }

        // 各リザルトベース
        public abstract class ApiResult
        {
            /// <summary>
            /// Every GetNullInstance in this document sets Type to "fail"; any other value is
            /// whatever text the server reply carried.
            /// </summary>
            public string Type { get; set; }
            public string Message { get; set; }
            public string auth_token { get; set; }
            /// <summary>
            /// count is text, not a number, so a numeric count from the reply arrives in string
            /// form and has to be parsed before any arithmetic.
            /// </summary>
            public string count { get; set; }
            public string pdf_fid { get; set; }
            public string email { get; set; }
        }

        // 個人情報呼び出しのAPIの戻り値リザルト
        public class PersonalInfoResult : ApiResult
        {
            /// <summary>
            /// Null in the result built by GetNullInstance, so check Type before reading user_info.
            /// </summary>
            public Account user_info { get; set; }
            public static PersonalInfoResult GetNullInstance(string message)
            {
                return new PersonalInfoResult() { Type = "fail", Message = message };
            }
        }

        // ログインのAPIの戻り値リザルト
        public class Login2Result : ApiResult
        {
            /// <summary>
            /// No fields of its own; a login reply is read only through the base fields such as
            /// Type, Message and auth_token.
            /// </summary>
            public static Login2Result GetNullInstance(string message)
            {
                return new Login2Result() { Type = "fail", Message = message };
            }
        }

        // パスワード更新のAPIの戻り値リザルト
        public class RefleshPasswordResult : ApiResult
        {
            public static RefleshPasswordResult GetNullInstance(string message)
            {
                return new RefleshPasswordResult() { Type = "fail", Message = message };
            }
        }

        // 処理ログのAPIの戻り値リザルト
        public class LogResult : ApiResult
        {
            public static LogResult GetNullInstance(string message)
            {
                return new LogResult() { Type = "fail", Message = message };
            }
        }


        public class DeviceTokenRoot : ApiResult
        {
            /// <summary>
            /// Unlike the one-argument variants above, this one also copies the given auth_token
            /// into the fail result, so the token passed in is still there after a failed call.
            /// </summary>
            public static DeviceTokenRoot GetNullInstance(string message, string auth_token)
            {
                return new DeviceTokenRoot() { Type = "fail", Message = message, auth_token = auth_token };
            }

            /// <summary>
            /// Null in a fail result; filled only when the reply has a deviceToken field.
            /// </summary>
            public DeviceToken deviceToken { get; set; }
        }

        public class HomeResult : ApiResult
        {
            /// <summary>
            /// Also keeps the passed auth_token. The collection properties below start as empty
            /// collections, so a fail result has no banners, menus or notes to enumerate, while
            /// footer, splash_screen and note stay null.
            /// </summary>
            public static new HomeResult GetNullInstance(string message, string auth_token)
            {
                return new HomeResult() { Type = "fail", Message = message, auth_token = auth_token };
            }

            public footerItem footer { get; set; }

            public SprashScreen splash_screen { get; set; }

            public ObservableCollection<Banner> banners { get; set; } = new ObservableCollection<Banner>();

            /// <summary>
            /// badge_num and banner_interval are strings, so any number handling is left to the
            /// code that reads them.
            /// </summary>
            public string badge_num { get; set; }

            public ObservableCollection<HomeMenu> allow_functions { get; set; } = new ObservableCollection<HomeMenu>();

            public ObservableCollection<NotesData> notes { get; set; } = new ObservableCollection<NotesData>();

            public NotesData note { get; set; }

            public string banner_interval { set; get; }
        }

        public class AllowLangsResult : ApiResult
        {
            public static new AllowLangsResult GetNullInstance(string message, string auth_token)
            {
                return new AllowLangsResult() { Type = "fail", Message = message, auth_token = auth_token };
            }

            /// <summary>
            /// Maps string keys to string values; null in a fail result.
            /// </summary>
            public Dictionary<string, string> allow_langs { get; set; }
        }

        public class ReleaseInfoResult : ApiResult
        {
            public static new ReleaseInfoResult GetNullInstance(string message, string auth_token)
            {
                return new ReleaseInfoResult() { Type = "fail", Message = message, auth_token = auth_token };
            }

            /// <summary>
            /// Null in a fail result; ReleaseInfo holds only string members.
            /// </summary>
            public ReleaseInfo release_info { get; set; }
        }

        public class SelectOptionsResult : ApiResult
        {
            /// <summary>
            /// Each key of the select_options object maps to an OptionItems, which holds one string
            /// dictionary for each of the JSON fields ja, en and pt.
            /// </summary>
            public Dictionary<string, OptionItems> select_options { get; set; }

            public static new SelectOptionsResult GetNullInstance(string message)
            {
                return new SelectOptionsResult() { Type = "fail", Message = message };
            }
        }

        public class SelectOptionsResultOld : ApiResult
        {
            /// <summary>
            /// Older shape of the same reply key: each option key maps straight to a list of
            /// strings, with no per-language split.
            /// </summary>
            public Dictionary<string, List<string>> select_options { get; set; }
            
            public static new SelectOptionsResultOld GetNullInstance(string message)
            {
                return new SelectOptionsResultOld() { Type = "fail", Message = message };
            }
        }

        public class HealthcareSelectOptionsResultOld : ApiResult
        {
            /// <summary>
            /// Here select_options is one object whose 健康状態 member holds fixed keys, rather than a
            /// dictionary.
            /// </summary>
            public HealthSelectOptions select_options { get; set; }

            public static new HealthcareSelectOptionsResultOld GetNullInstance(string message)
            {
                return new HealthcareSelectOptionsResultOld() { Type = "fail", Message = message };
            }
        }

        public class FunctionDataResult : ApiResult
        {
            /// <summary>
            /// One result class serves many replies: a field absent from the reply keeps its
            /// initial value, which is an empty collection for the ObservableCollection fields
            /// below and null for attendance, letter, location, runtimes and health_data.
            /// </summary>
            public static new FunctionDataResult GetNullInstance(string message)
            {
                return new FunctionDataResult() { Type = "fail", Message = message };
            }

            public ObservableCollection<FilesData> files { get; set; } = new ObservableCollection<FilesData>();
            public ObservableCollection<ScheduleData> schedules { get; set; } = new ObservableCollection<ScheduleData>();
            public ObservableCollection<Replies> replies { get; set; } = new ObservableCollection<Replies>();
            public ObservableCollection<RecentLetters> recent_letters { get; set; } = new ObservableCollection<RecentLetters>();
            public ObservableCollection<BusMessages> messages { get; set; } = new ObservableCollection<BusMessages>();
            public ObservableCollection<HealthRegisteredData> registered { get; set; } = new ObservableCollection<HealthRegisteredData>();
            public AttendanceData attendance { get; set; }
            public LetterData letter { get; set; }
            public BusLocation location { get; set; }
            public List<BusRunTimes> runtimes { get; set; }
            public HealthDetailData health_data { get; set; }
        }


        public class RegistRoot : ApiResult
        {
            /// <summary>
            /// Only the base fields; the fail result carries the message and nothing else.
            /// </summary>
            public static RegistRoot GetNullInstance(string message)
            {
                return new RegistRoot() { Type = "fail", Message = message };
            }
        }

        public class DatesOptionsResult : ApiResult
        {
            public static new DatesOptionsResult GetNullInstance(string message)
            {
                return new DatesOptionsResult() { Type = "fail", Message = message };
            }

            /// <summary>
            /// Both dictionaries map a string key to a list of strings and stay null in a fail
            /// result.
            /// </summary>
            public Dictionary<string, List<string>> dates_modified_dic { get; set; }
            public Dictionary<string, List<string>> dates_closing_dic { get; set; }
        }

        // デバイストークンのPOSTデータ
        public class DeviceToken
        {
            /// <summary>
            /// Serialized with these property names as the JSON keys.
            /// </summary>
            public string device_token { get; set; }

            public string nickname { get; set; }
        }
        /// <summary>
        /// Only CurrentAccount and badge_num raise PropertyChanged; every other property is a plain
        /// auto-property, so a view bound to one of them does not see later changes.
        /// </summary>
        public class Account : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Server.server_address is a separate property; neither updates the other.
            /// </summary>
            public string server_address { get; set; }
            public string uid { get; set; }

            [Obsolete("代わりに 'server.password' を使用します。")]
            public string auth_token { get; set; }
            private string _CurrentAccount;
            private string badge_numStr;

            public Color current_backcolor { get; set; }

            public string user_name { get; set; }

            public string org_belong { get; set; }

            public string class_id { get; set; }

            public string class_belong { get; set; }

            public string max_device_count { get; set; }

            public string relation { get; set; }

            public string device_count { get; set; }

            public bool notify_email { get; set; }

            public string email { get; set; }

            public string nickname { get; set; }

            public string did { get; set; }

            public bool visible { get; set; }

            // 表示用に生成
            public string CurrentAccount
            {
                get { return _CurrentAccount; }
                set
                {
                    _CurrentAccount = org_belong + "　" + class_belong + "\r\n" + user_name;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentAccount"));
                }
            }

            public string badge_num
            {
                get { return badge_numStr; }
                set
                {
                    // "0", "" and null all mean no badge: the stored text becomes "" and visible
                    // turns false. Any other value, such as "3", is kept as is and makes visible
                    // true. visible raises no change event itself; the event raised below names
                    // only badge_num.
                    if (value == "0" || value == "" || value == null)
                    {
                        badge_numStr = "";
                        visible = false;
                    }
                    else
                    {
                        visible = true;
                        badge_numStr = value;
                    }

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("badge_num"));
                }
            }

            /// <summary>
            /// Connection data for this account, such as address and token; null until assigned.
            /// </summary>
            public Server server { get; set; }

            /// <summary>
            /// Wallpaper settings for this account; null until assigned.
            /// </summary>
            public WallPaper wallPaper { get; set; }
        }

        // 壁紙情報を保存するモデル
        public class WallPaper
        {
            // 選択している壁紙
            public string selected_image { get; set; }

            // デフォルトの壁紙
            public string default_image { get; set; }

            // デフォルト画像
            public string default_saved { get; set; }

            // default_savedをbyteデータにしたもの
            public byte[] image_source { get; set; }

            // 画像の中心から左右上下の差分(スライダーで調整)
            public double anchor_x { get; set; }
            /// <summary>
            /// Both offsets default to 0, so a new WallPaper starts with no shift from the center,
            /// and scale below starts at 1.
            /// </summary>
            public double anchor_y { get; set; }

            // グラデーションの色
            public string start_color { get; set; } = "#C34E98";
            /// <summary>
            /// Both gradient ends have hex defaults, so a new WallPaper already has a color pair
            /// even while selectedGradient is false.
            /// </summary>
            public string end_color { get; set; } = "#FFF462";

            //  デフォルト壁紙を更新する必要があるかどうか
            public bool needUpdateDefaultImage { get; set; } = true;

            // 表示倍率(スライダーで調整)
            public double scale { get; set; } = 1;

            // グラデーション使用するかどうか
            public bool selectedGradient { get; set; }
        }

        // Server情報(api呼び出しに必要な情報をまとめている)
        public class Server
        {
            // アドレス
            public string server_address { get; set; }

            // バッジ
            public string server_badge_num { get; set; }

            // API呼び出し時に使用(他パラメーターとセットで使う)
            private string _auth_token { get; set; }

            /// <summary>
            /// Backed by the private auto-property above; writes that go through this setter pass
            /// its filter.
            /// </summary>
            public string auth_token
            {
                get { return _auth_token; }
                // Null and "" are dropped, so once a token is stored it can only be replaced by
                // another non-empty token and can never be cleared through this setter.
                set { if (value != "" && value != null) { _auth_token = value; } }
            }

            // パスワードの最終変更日時
            public DateTime last_password_change { get; set; }

            // ログインでもらうデータ
            public string nickname { get; set; }
            /// <summary>
            /// A new Server starts with lang "ja".
            /// </summary>
            public string lang { get; set; } = "ja";
        }

        // 登録キーのChackに使用するモデル
        public class RegServerData
        {
            /// <summary>
            /// Read and written nested inside AcccessRegserver_address.
            /// </summary>
            public string server_address { get; set; }
            public string uid { get; set; }
            public string did { get; set; }
        }

        // 登録キーのChackに使用するモデル
        public class RegServerData2
        {
            /// <summary>
            /// Read and written nested inside AcccessRegserver_address2.
            /// </summary>
            public string website { get; set; }
            public string server_name { get; set; }
            public string uid { get; set; }
            public string did { get; set; }
        }

        /// <summary>
        /// Filled from ReleaseInfoResult.release_info.
        /// </summary>
        public class ReleaseInfo
        {
            // 使用中のapiバージョン
            public string api_version { set; get; }

            // 該当サーバー記載のURL
            public string website { set; get; }

            // 開発者名
            public string developer { set; get; }

            // 著作権者
            public string copyright { set; get; }

            // 対応クライアント
            public string client_supported { set; get; }

        }

        // ホーム画面で表示する機能ボタンのモデル
        public class HomeMenu : INotifyPropertyChanged
        {
            /// <summary>
            /// Backing fields for the bindable properties below; each of their setters raises
            /// PropertyChanged with the public property name.
            /// </summary>
            private string _color;
            private bool _visible;
            private string _label;
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// code and jname are plain auto-properties with no change event.
            /// </summary>
            public string code { get; set; }
            public string jname { get; set; }

            /// <summary>
            /// Starts fully opaque at 1.
            /// </summary>
            private double _opacity = 1;

            /// <summary>
            /// This Color and the string in color are separate; neither converts or updates the
            /// other.
            /// </summary>
            public Color home_color { get; set; }
            public string color
            {
                get => _color;
                set
                {
                    _color = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("color"));
                }
            }

            public bool visible
            {
                get => _visible;
                set
                {
                    _visible = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("visible"));
                }
            }

            public string label
            {
                get { return _label; }
                set
                {
                    // "0" and "" hide the label and store "". Null is not part of that test, so it
                    // counts as present: visible becomes true and the label stays null. Any other
                    // text, such as "5", is kept and shown. Setting label therefore raises the
                    // visible event before its own.
                    if (value == "0" || value == "")
                    {
                        _label = "";
                        visible = false;
                    }
                    else
                    {
                        visible = true;
                        _label = value;
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("label"));
                }
            }

            public double opacity
            {
                get => _opacity;
                set
                {
                    _opacity = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("opacity"));
                }
            }
        }

        // カルーセルに表示するデータのモデル
        public class Banner : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Normally set by the image setter; assigning it directly changes only the Uri and
            /// leaves image as it was.
            /// </summary>
            public Uri image_source
            {
                get { return _image_source; }
                set
                {
                    _image_source = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("image_source"));
                }
            }

            public string image
            {
                get { return _image; }
                set
                {
                    _image = value;
                    // Parses the string into an absolute Uri, which raises the image_source event
                    // before the image event. new Uri throws UriFormatException for a relative or
                    // malformed address and ArgumentNullException for null, so image has to be a
                    // full URL.
                    image_source = new Uri(value);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("image"));
                }
            }

            /// <summary>
            /// Stored and announced, with no other effect.
            /// </summary>
            public double carousel_height
            {
                get { return _carousel_height; }
                set
                {
                    _carousel_height = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("carousel_height"));
                }
            }
            public string link { get; set; }

            public string id { get; set; }


            private Uri _image_source;
            private string _image;
            private double _carousel_height;
        }

        // デバイスストレージに保存するHomeMenu
        public class SavedHomeMenu
        {
            /// <summary>
            /// Keeps only code, jname and color of a HomeMenu; label, visibility, opacity and
            /// home_color are not part of what is saved.
            /// </summary>
            public string code { get; set; }
            public string jname { get; set; }
            public string color { get; set; }
        }

        // ホーム画面のフッター用
        public class footerItem
        {
            /// <summary>
            /// Text and link pair, both strings.
            /// </summary>
            public string text { get; set; }
            public string link { get; set; }
        }

        // スプラッシャースクリーン
        public class SprashScreen
        {
            // その学校のバナー画像
            public string image { get; set; }
            // バナーから遷移するURL
            public string link { get; set; }
            // 秒単位の表示時間
            public double wait { get; set; }
            // 閉じるボタンが表示されるまでの秒数
            public double close_button { get; set; }
        }

        // 出欠情報
        public class AttendanceData
        {
            /// <summary>
            /// All attendance fields are strings, including read_flg and use_pitabus.
            /// </summary>
            public string attendance { get; set; }

            public string transfer { get; set; }

            public string pickup { get; set; }

            public string reason { get; set; }

            public string reason_other { get; set; }

            public string read_flg { get; set; }

            public string use_pitabus { get; set; }

            /// <summary>
            /// The @ prefix lets the C# keyword checked serve as a property name, so the JSON key
            /// is plain "checked".
            /// </summary>
            public string @checked { get; set; }
        }

        /// <summary>
        /// Several setters fill display fields as well: jname fills jname_cut, comment fills
        /// comment_cut, file_ext fills imageStr and iconImageSource, and label drives visible.
        /// </summary>
        public class FilesData : INotifyPropertyChanged
        {
            private string _jname;
            private string _update;
            private bool _visible;
            private string _label;
            private string _purpose;
            private string _comment;
            private string _file_ext;
            private ImageSource _photoImageSource;
            public event PropertyChangedEventHandler PropertyChanged;
            public string fid { get; set; }

            /// <summary>
            /// Written only by the jname setter.
            /// </summary>
            public string jname_cut { get; set; }

            public string jname
            {
                get { return _jname; }
                set
                {
                    if (value != null)
                    {
                        // Names of more than 10 characters keep the first 10 and add "...":
                        // "ABCDEFGHIJKL" (12) becomes "ABCDEFGHIJ...", while "ABCDEFGHIJ" (10) is
                        // kept whole. _jname keeps the full text in both cases.
                        if (value.Length > 10)
                        {
                            jname_cut = value.Substring(0, 10) + "...";
                        }
                        else
                        {
                            jname_cut = value;
                        }
                        _jname = value;
                    }
                    else
                    {
                        // A null name shows "No Title" in both fields, so jname does not read back
                        // as null after any assignment.
                        _jname = "No Title";
                        jname_cut = "No Title";
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("jname"));
                }
            }
            public string file_name { get; set; }
            public string type { get; set; }
            public string update
            {
                get { return _update; }
                set
                {
                    // Appends "更新" to whatever is assigned, so null gives just "更新", and assigning
                    // the getter's own value back appends it a second time.
                    _update = value + "更新";
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("_update"));
                }
            }
            public bool visible
            {
                get => _visible;
                set
                {
                    _visible = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("visible"));
                }
            }
            public string label
            {
                get { return _label; }
                set
                {
                    // Same rule as HomeMenu.label: "0" and "" hide, while null counts as present
                    // and shows.
                    if (value == "0" || value == "")
                    {
                        _label = "";
                        visible = false;
                    }
                    else
                    {
                        visible = true;
                        _label = value;
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("label"));
                }
            }
            public string purpose
            {
                get { return _purpose; }
                set
                {
                    // Wraps the value in square brackets: "Notice" becomes "[Notice]" and null
                    // becomes "[]".
                    _purpose = "[" + value + "]";
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("_purpose"));
                }
            }

            public string comment_cut { get; set; }

            public string comment
            {

                get { return _comment; }
                set
                {
                    // A comment longer than 30 characters is shown cut to 30 characters plus
                    // "...". The full text stays in _comment; a file without a comment has null.
                    if (value != null && value.Length > 30)
                    {
                        comment_cut = value.Substring(0, 30) + "...";
                    }
                    else
                    {
                        comment_cut = value;
                    }
                    _comment = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("_comment"));
                }
            }
            public string imageStr { get; set; }
            public string file_ext
            {
                get { return _file_ext; }
                set
                {
                    // The match is exact and case-sensitive, so "JPG" or ".pdf" falls to the
                    // default "file", and so does null. Several extensions share one icon name;
                    // for example jpg, jpeg, gif and png all give "image".
                    switch (value)
                    {
                        case "pdf":
                            imageStr = ("pdf");
                            break;
                        case "jpg":
                            imageStr = ("image");
                            break;
                        case "jpeg":
                            imageStr = ("image");
                            break;
                        case "gif":
                            imageStr = ("image");
                            break;
                        case "png":
                            imageStr = ("image");
                            break;
                        case "doc":
                            imageStr = ("word");
                            break;
                        case "docx":
                            imageStr = ("word");
                            break;
                        case "Excel":
                            imageStr = ("excel");
                            break;
                        case "xls":
                            imageStr = ("excel");
                            break;
                        case "xlsx":
                            imageStr = ("excel");
                            break;
                        case "txt":
                            imageStr = ("text");
                            break;
                        case "ppt":
                            imageStr = ("powerpoint");
                            break;
                        case "pptx":
                            imageStr = ("powerpoint");
                            break;
                        default:
                            imageStr = ("file");
                            break;
                    }
                    _file_ext = value;
                    // Loads the icon as an embedded resource named ThemeConfig.imageRootStr, then
                    // the icon name, then ".png", so "pdf" looks up imageRootStr + "pdf.png".
                    // iconImageSource raises no event, so the one raised below is the only notice
                    // of the change.
                    iconImageSource = ImageSource.FromResource(ThemeConfig.imageRootStr + imageStr + ".png");
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("_file_ext"));
                }
            }

            /// <summary>
            /// Image for a photo preview, separate from the type icon; nothing in this class
            /// assigns it.
            /// </summary>
            public ImageSource photoImageSource
            {
                get { return _photoImageSource; }
                set
                {
                    _photoImageSource = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("_photoImageSource"));
                }
            }
            /// <summary>
            /// Written by the file_ext setter; a plain auto-property with no change event.
            /// </summary>
            public ImageSource iconImageSource
            {
                get;

                set;
            }
        }

        /// <summary>
        /// Plain shape with type, message and default_password strings; it does not derive from
        /// ApiResult and has no GetNullInstance.
        /// </summary>
        public class Invite
        {
            public string type { get; set; }
            public string message { get; set; }
            public string default_password { get; set; }
        }

        public class ScheduleData : INotifyPropertyChanged
        {
            /// <summary>
            /// Starts as "" rather than null.
            /// </summary>
            private string _label = "";

            public event PropertyChangedEventHandler PropertyChanged;
            public string month { get; set; }

            public string title { get; set; }

            public string target_date { get; set; }

            public string target_time { get; set; }

            public string place { get; set; }

            public string detail { get; set; }

            /// <summary>
            /// Driven by label; it raises no event of its own.
            /// </summary>
            public bool visible { get; set; }

            public string label
            {
                get { return _label; }
                set
                {
                    // Non-empty text is stored and shows the label. Null or "" only hides it:
                    // _label keeps its earlier text, which is "" for a new item. Unlike the label
                    // setters above, "0" counts as text here and is shown.
                    if (value != "" && value != null)
                    {
                        visible = true;
                        _label = value;
                    }
                    else
                    {
                        visible = false;
                    }

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("_label"));

                }
            }

        }
        /// <summary>
        /// No access modifier, so this class is internal to its assembly.
        /// </summary>
        class ScheduleModel
        {
            public string Title { get; set; }
            public string Body { get; set; }
            public string Date { get; set; }
            public string Time { get; set; }
            public string Place { get; set; }
        }

        public class NotesData : INotifyPropertyChanged
        {
            private string _link_text;
            private string _title;
            private string _type;
            private string _body;

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Starts true and is only ever switched off, by link_text; a later non-empty link_text
            /// does not set it back.
            /// </summary>
            public bool link_isVisible { get; set; } = true;

            public string date { get; set; }

            public string note_id { get; set; }

            public string link_text
            {
                get { return _link_text; }
                set
                {
                    // Null or "" hides the link, but the value is stored either way.
                    if (value == null || value == "")
                    {
                        link_isVisible = false;
                    }
                    _link_text = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("link_text"));
                }
            }

            public string link_url { get; set; }

            /// <summary>
            /// The type setter writes categoryBackColor and, for some codes, categoryTextColor;
            /// categoryBorderColor is not written there.
            /// </summary>
            public Color categoryBackColor { get; set; }

            public Color categoryBorderColor { get; set; }

            public Color categoryTextColor { get; set; }

            public string title_cut { get; set; }

            public string title
            {
                get { return _title; }
                set
                {
                    // 1行目だけを抜き出し
                    string[] separatingStrings2 = { System.Environment.NewLine };
                    // Split always returns at least one piece, so FirstOrDefault gives text here,
                    // but the value itself has to be non-null for Split to run. Text broken by a
                    // line ending other than Environment.NewLine stays in that first piece.
                    string subject_firstLine = value.Split(separatingStrings2, System.StringSplitOptions.None).FirstOrDefault();
                    subject_firstLine = subject_firstLine.Trim();
                    // The cut is made after trimming: "Meeting on Friday at school" (27
                    // characters) gives title_cut "Meeting on Frid..." while _title keeps the
                    // whole first line. Later lines are dropped from both.
                    if (subject_firstLine.Length > 15)
                    {
                        title_cut = subject_firstLine.Substring(0, 15) + "...";
                    }
                    else
                    {
                        title_cut = subject_firstLine;
                    }
                    _title = subject_firstLine;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("_title"));





                }
            }

            public string body_cut { get; set; }
            public string type_text { get; set; }
            public string type
            {
                get { return _type; }
                set
                {
                    // Codes are case-sensitive. "M" and "N" set only the back color, so their text
                    // color stays as it was; "i", "PR", "v" and "e" also set a text color. An
                    // unknown code such as "X" shows the code itself in black on light gray.
                    switch (value)
                    {
                        case "M":
                            type_text = Resx.AppResources.Message; //"メッセージ";
                            categoryBackColor = Color.FromHex("#da70d6");
                            break;
                        case "N":
                            type_text = Resx.AppResources.Notification;//"お知らせ";
                            categoryBackColor = Color.FromHex("#ffa500");
                            break;
                        case "i":
                            type_text = Resx.AppResources.Info;//"情報";
                            categoryBackColor = Color.FromHex(ThemeConfig.mainColor);
                            categoryTextColor = Color.White;
                            break;
                        case "PR":
                            type_text = Resx.AppResources.Advertisement;
                            categoryBackColor = Color.FromHex(ThemeConfig.redColor);
                            categoryTextColor = Color.White;
                            break;
                        case "v":
                            type_text = Resx.AppResources.AppInfo; //"アプリのお知らせ"
                            categoryBackColor = Color.Yellow;
                            categoryTextColor = Color.Black;
                            break;
                        case "e":
                            type_text = Resx.AppResources.EventInfo;
                            categoryBackColor = Color.Green;
                            categoryTextColor = Color.White;
                            break;
                        default:
                            type_text = value;
                            categoryBackColor = Color.LightGray;
                            categoryTextColor = Color.Black;
                            break;
                    }
                    _type = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("_type"));
                }
            }

            /// <summary>
            /// Set by the body setter: true when body holds text, false for null or "".
            /// </summary>
            public bool webViewframe_visible { get; set; }

            /// <summary>
            /// Plain value; nothing in this class sets it.
            /// </summary>
            public int height { get; set; }

            public string body
            {

                get { return _body; }
                set
                {

                    //文頭末尾のスペースと改行を削除
                    string[] separatingStrings2 = { System.Environment.NewLine };
                    // Tags are stripped before taking the first line, so a body such as
                    // "<p>Hello</p>\nMore" previews as "Hello". Regex.Replace needs a non-null
                    // value, so a null body previews as empty.
                    var Body_firstLine = Regex.Replace(value ?? "", "<[^>]*>", string.Empty);
                    Body_firstLine = Body_firstLine.Split(separatingStrings2, System.StringSplitOptions.None).FirstOrDefault();

                    Body_firstLine = Body_firstLine.Trim();
                    if (Body_firstLine.Length > 18)
                    {

                        // Stray "\r" and "\n" left by other line endings are removed before
                        // cutting, then 18 characters are kept with "..." added, so a first line
                        // of 25 characters previews as its first 18 plus "...".
                        body_cut = Body_firstLine.Replace("\r", "").Replace("\n", "");

                        body_cut = body_cut.Substring(0, 18) + "...";
                    }
                    else
                    {
                        body_cut = Body_firstLine;
                    }
                    bool containHtml = false;
                    string temp_html = "";
                    // The page is built only for non-empty text; null or "" hides the frame and
                    // leaves html_source.Html as it was.
                    if (value != "" && value != null)
                    {
                        // A body containing "<p>" or "<br>" is taken as HTML and passed through
                        // unchanged; otherwise each "\n" becomes "<br>", so "a\nb" renders on two
                        // lines.
                        if (value.Contains("<p>") || value.Contains("<br>"))
                        {
                            containHtml = true;
                        }
                        if (!containHtml)
                        {
                            value = value.Replace("\n", "<br>");
                        }
                        // On load the script reads the scrollHeight of the wrapper div and passes
                        // it to MyCalc.heavyAdd. The page does not define that name, so it has to
                        // exist in the page's script context for the call to succeed.
                        string HTMLScript = "<script>" +
                                     "window.onload = function() {" +
                                    "var wrapper = document.getElementById(\"wrapper\");\n" +
                                    "   var width = wrapper.scrollWidth;" +
                                    "var height = wrapper.scrollHeight;" +
                                    "var size = {scrollWidth: width, scrollHeight: height};" +
                                    "MyCalc.heavyAdd(height)" +
                                    "};" +
                                    "</script>";
                        // word-break: break-all lets long unbroken strings wrap inside the view,
                        // and the zeroed p margin and padding keep paragraphs close together.
                        string HTMLStyle =
                                     "<style>" +
                                     "body{ font-size:13pt;font-family:'MS Pゴシック',sans-serif; word-break: break-all;} " +
                                     " p {margin:0;padding:0;} " +
                                    "</style>";
                        string pattern1 = @"http(s)?://([\w-]+\.)+[\w-]+(/[\w-./?%&=]*)?";
                        var matches = Regex.Matches(value, pattern1, RegexOptions.IgnoreCase);
                        // The body goes inside the div with id wrapper, which is the element the
                        // script measures; the viewport tag sets device width at scale 1.
                        temp_html =
                                          "<html><head>" +
                                          "<meta name='viewport' content='width = device-width,initial-scale = 1'>" +
                                          HTMLStyle +
                                          "</head><body>" +
                                          "<div id=\"wrapper\" > " +
                                          value +
                                          "</div>" +
                                          HTMLScript +
                                          "</body></html>";
                        html_source.Html = temp_html;
                        webViewframe_visible = true;
                    }
                    else
                    {
                        webViewframe_visible = false;
                    }
                    // _body keeps the converted value, so for plain text body reads back with
                    // "<br>" in place of each "\n".
                    _body = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("body"));
                }
            }

            /// <summary>
            /// Created up front so the body setter can assign Html without a null check.
            /// </summary>
            public HtmlWebViewSource html_source { get; set; } = new HtmlWebViewSource();
        }

        // 個人宛伝達情報のクラスモデル
        public class LetterData : INotifyPropertyChanged
        {
            /// <summary>
            /// Starts as "" rather than null, so body reads "" before any assignment.
            /// </summary>
            private string _bodydata = "";
            private string _modified;
            private string _reply_flg;

            public event PropertyChangedEventHandler PropertyChanged;
            public string letter_id { get; set; }

            public string title { get; set; }

            public int height { get; set; }

            public string body
            {
                get
                {
                    return _bodydata;
                }
                set
                {
                    bool containHtml = false;
                    string temp_html = "";
                    // Same page building as NotesData.body: null or "" hides the frame and keeps
                    // the last Html, and text without "<p>" or "<br>" has each "\n" turned into
                    // "<br>". The converted text, not the original, is what is stored in
                    // _bodydata. No preview text is made here.
                    if (value != "" && value != null)
                    {
                        if (value.Contains("<p>") || value.Contains("<br>"))
                        {
                            containHtml = true;
                        }
                        if (!containHtml)
                        {
                            value = value.Replace("\n", "<br>");
                        }
                        string HTMLScript = "<script>" +
                                     "window.onload = function() {" +
                                    "var wrapper = document.getElementById(\"wrapper\");\n" +
                                    "   var width = wrapper.scrollWidth;" +
                                    "var height = wrapper.scrollHeight;" +
                                    "var size = {scrollWidth: width, scrollHeight: height};" +
                                    "MyCalc.heavyAdd(height)" +
                                    "};" +
                                    "</script>";
                        string HTMLStyle =
                                     "<style>" +
                                     "body{ font-size:13pt;font-family:'MS Pゴシック',sans-serif; word-break: break-all;} " +
                                     " p {margin:0;padding:0;} " +
                                    "</style>";
                        string pattern1 = @"http(s)?://([\w-]+\.)+[\w-]+(/[\w-./?%&=]*)?";
                        var matches = Regex.Matches(value, pattern1, RegexOptions.IgnoreCase);
                        temp_html =
                                          "<html><head>" +
                                          "<meta name='viewport' content='width = device-width,initial-scale = 1'>" +
                                          HTMLStyle +
                                          "</head><body>" +
                                          "<div id=\"wrapper\" > " +
                                          value +
                                          "</div>" +
                                          HTMLScript +
                                          "</body></html>";
                        html_source.Html = temp_html;
                        webViewframe_visible = true;
                    }
                    else
                    {
                        webViewframe_visible = false;
                    }
                    _bodydata = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("body"));
                }
            }

            public string modified
            {
                get { return _modified; }
                set
                {
                    // DateTime.Parse reads the text with the current culture and throws
                    // FormatException for text it cannot read and ArgumentNullException for null.
                    // The stored text drops year and seconds and has no zero padding, so minute 7
                    // shows as "7分".
                    value = DateTime.Parse(value).ToString("M月d日H時m分");
                    _modified = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("modified"));
                }
            }
            public string caution { get; set; }

            public bool is_caution_reply { get; set; } = false;

            public bool webViewframe_visible { get; set; }

            public bool reply_visible { get; set; }

            public string reply_flg
            {
                get { return _reply_flg; }
                set
                {
                    // "0", "" and null clear the flag and hide the reply area, then return before
                    // PropertyChanged, so bound views are not told of this change.
                    if (value == "0" || value == "" || value == null)
                    {
                        _reply_flg = "";
                        reply_visible = false;
                        return;
                    }
                    else
                    {
                        reply_visible = true;

                        // 未返信の場合は注意書きを表示
                        if (value == "2")
                        {
                            // Only "2" sets caution; other values leave caution as it was, and
                            // reply_visible raises no event of its own.
                            caution = "※まだ返信されていません";
                        }

                        _reply_flg = value;
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("reply_flg"));
                }
            }

            public string reply_type { get; set; }

            /// <summary>
            /// String-keyed choices, filled only from reply data.
            /// </summary>
            public Dictionary<string, string> reply_choices_ml { get; set; }

            /// <summary>
            /// Created up front so the body setter can assign Html without a null check.
            /// </summary>
            public HtmlWebViewSource html_source { get; set; } = new HtmlWebViewSource();
        }

        // 返信内容用のモデル
        public class Replies : INotifyPropertyChanged
        {
            /// <summary>
            /// Starts as "" rather than null.
            /// </summary>
            private string _body = "";
            private double _type;
            private TextAlignment _text_alignment;
            private string _created;

            public event PropertyChangedEventHandler PropertyChanged;
            public double type
            {
                get { return _type; }
                set
                {
                    // A type of 1 aligns the text to the end at font size 16; any other number, 0
                    // or 2 included, aligns to the start at 18.
                    if (value == 1)
                    {
                        text_alignment = TextAlignment.End;
                        font_size_body = 16;
                    }
                    else
                    {
                        text_alignment = TextAlignment.Start;
                        font_size_body = 18;

                    }
                    _type = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("type"));
                }
            }

            /// <summary>
            /// Written by the type setter; a plain property with no change event, like
            /// text_alignment.
            /// </summary>
            public int font_size_body { get; set; }

            public TextAlignment text_alignment
            {
                get;
                set;
            }

            /// <summary>
            /// Date text stays at 16 whatever the type is.
            /// </summary>
            public Double font_size_date { get; set; } = 16;

            public string body
            {
                get { return _body; }
                set
                {
                    // Leading and trailing white space is trimmed before storing; null cannot be
                    // trimmed, so body has to be assigned text.
                    _body = value.Trim();
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("body"));
                }
            }

            public string created
            {
                get { return _created; }
                set
                {
                    // Same conversion as LetterData.modified: the current culture parses it, and
                    // the result keeps only month, day, hour and minute.
                    value = DateTime.Parse(value).ToString("M月d日H時m分");
                    _created = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("created"));
                }
            }
            public string staff { get; set; }

            /// <summary>
            /// Every reply starts gray; nothing in this class changes it by type.
            /// </summary>
            public Color text_color { get; set; } = Color.Gray;
        }

        // みんなの伝達用のモデル
        public class RecentLetters : INotifyPropertyChanged
        {
            private string _modified;
            private string _label;
            private string _title = "";
            private string _body = "";
            private string _reply_flg;

            public event PropertyChangedEventHandler PropertyChanged;
            public string letter_id { get; set; }

            /// <summary>
            /// visible follows label and replyVisible follows reply_flg; neither raises an event.
            /// </summary>
            public bool visible { get; set; }

            public bool replyVisible { get; set; }

            public string title
            {
                get { return _title; }
                set
                {
                    // Unlike NotesData, the cut title itself is stored: a 20-character title reads
                    // back as its first 15 plus "...". The value has to be non-null for Length.
                    if (value.Length > 15)
                    {
                        _title = value.Substring(0, 15);
                        _title += "...";
                    }
                    else
                    {
                        _title = value;
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("title"));
                }
            }

            public string body
            {
                get { return _body; }
                set
                {
                    // Tags are removed first. Newlines are removed only when the text is longer
                    // than 20 characters, and what is then still longer than 20 is cut to 20
                    // characters plus "...". A shorter body keeps its line breaks; a null body
                    // shows as empty.
                    _body = Regex.Replace(value ?? "", "<[^>]*>", string.Empty);
                    if (_body.Length > 20)
                    {
                        _body = _body.Replace(System.Environment.NewLine, "");
                        _body = _body.Replace("\r", "").Replace("\n", "");

                        // Second check after line breaks are removed: 23 characters of which 2
                        // were "\r\n" leave 21, still over 20, so 20 characters plus "..." are
                        // kept. A 22-character body that drops to 20 is kept whole with no "...".
                        if (_body.Length > 20)
                        {
                            _body = _body.Substring(0
    , 20);
                            _body += "...";
                        }
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("body"));
                }
            }

            public string modified
            {
                get { return _modified; }
                set
                {
                    // Same parsing and display format as LetterData.modified.
                    value = DateTime.Parse(value).ToString("M月d日H時m分");
                    _modified = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("modified"));
                }
            }
            public string label
            {
                get { return _label; }
                set
                {
                    // "0" and "" hide and store ""; null counts as present here and shows.
                    if (value == "0" || value == "")
                    {
                        _label = "";
                        visible = false;
                    }
                    else
                    {
                        visible = true;
                        _label = value;
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("label"));
                }
            }
            public string reply_flg
            {
                get { return _reply_flg; }
                set
                {
                    // As in LetterData.reply_flg, clearing returns before PropertyChanged. Any
                    // other value, "2" included, just shows the reply marker with no caution text.
                    if (value == "0" || value == "" || value == null)
                    {
                        _reply_flg = "";
                        replyVisible = false;
                        return;
                    }
                    else
                    {
                        replyVisible = true;
                        _reply_flg = value;
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("reply_flg"));

                }
            }


        }

        // バスイベントの位置情報
        public class BusLocation
        {
            /// <summary>
            /// Coordinates and time arrive as text; dir and speed are integers.
            /// </summary>
            public string latitude { get; set; }
            public string longitude { get; set; }
            public string datetime { get; set; }
            public string place { get; set; }
            public int dir { get; set; }
            public int speed { get; set; }
        }

        // バスイベントのおしらせモデル
        public class BusMessages
        {
            /// <summary>
            /// mid and lifetime are integers; body and created stay as received, with no parsing.
            /// </summary>
            public int mid { get; set; }

            public string body { get; set; }

            public string created { get; set; }

            public int lifetime { get; set; }

            /// <summary>
            /// Xamarin.Forms image source for display.
            /// </summary>
            public Xamarin.Forms.ImageSource imageSource { get; set; }
        }

        // バスイベントの時刻表モデル
        public class BusRunTimes
        {
            /// <summary>
            /// Start and end of one run, kept as text.
            /// </summary>
            public string start { get; set; }

            public string end { get; set; }
        }

        #region ヘルスケア

        public class HealthRegisteredData : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Plain auto-properties with no change notification.
            /// </summary>
            public string hid { get; set; }
            public double temperature { get; set; }
            public string regist_time { get; set; }
        }

        public class HealthDetailData : INotifyPropertyChanged
        {
            private double _temperature;
            private string _conditions;
            private string _detail;
            private string _regist_time;

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// The three digit fields are filled from the text form of temperature.
            /// </summary>
            public string temperatureTensStr { get; set; }

            public string temperatureOneStr { get; set; }

            public string temperaturePointStr { get; set; }

            public double temperature
            {
                get
                {
                    return _temperature;
                }
                set
                {
                    _temperature = value;
                    // Reads digits by position from the current culture's text for the number. For
                    // 36.5 with a dot separator the text is "36.5": tens "3", ones "6", and
                    // position 3 gives point "5". For a whole 37 the text is "37", of length 2, so
                    // temperaturePointStr keeps its earlier value.
                    temperatureTensStr = value.ToString().Substring(0, 1);
                    temperatureOneStr = value.ToString().Substring(1, 1);
                    if (_temperature.ToString().Length >= 3)
                    {
                        temperaturePointStr = value.ToString().Substring(3, 1);
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("temperature"));
                }
            }

            public string conditions
            {
                get
                {
                    return _conditions;
                }
                set
                {
                    _conditions = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("conditions"));
                }
            }

            public string detail
            {
                get
                {
                    return _detail;
                }
                set
                {
                    _detail = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("detail"));
                }
            }

            public string regist_time
            {
                get
                {
                    return _regist_time;
                }
                set
                {
                    _regist_time = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("regist_time"));
                }
            }
        }

        // ヘルスケアのデータ取得用モデル
        public class OptionItems
        {
            /// <summary>
            /// One string dictionary for each of the JSON fields ja, en and pt; a field absent from
            /// the reply stays null.
            /// </summary>
            public Dictionary<string, string> ja { get; set; }
            public Dictionary<string, string> en { get; set; }
            public Dictionary<string, string> pt { get; set; }
        }
        public class HealthSelectOptions
        {
            /// <summary>
            /// The property name is the JSON key itself, so it uses the same Japanese identifier.
            /// </summary>
            public 健康状態 健康状態 { get; set; }
        }

        public class 健康状態
        {
            /// <summary>
            /// JSON keys "1" to "4" are not valid C# names, so JsonProperty maps them to one, two,
            /// three and four; "a" maps to a.
            /// </summary>
            [JsonProperty("1")]
            public string one { get; set; }

            [JsonProperty("2")]
            public string two { get; set; }

            [JsonProperty("3")]
            public string three { get; set; }

            [JsonProperty("4")]
            public string four { get; set; }

            [JsonProperty("a")]
            public string a { get; set; }
        }
        #endregion



        // 一覧化する予定のイベント用のモデル
        public class AdvancedEventModel : INotifyPropertyChanged
        {
            private string _name;
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Each setter in this class raises PropertyChanged with the public property name.
            /// </summary>
            public string Name
            {
                get { return _name; }
                set
                {
                    _name = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
                }
            }

            private string _description;
            public string Description
            {
                get { return _description; }
                set
                {
                    _description = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Description"));
                }
            }



            private string _label;
            public string Label
            {
                get { return _label; }
                set
                {
                    // "0" and "" hide and store ""; null counts as present and makes visible true.
                    if (value == "0" || value == "")
                    {
                        _label = "";
                        visible = false;
                    }
                    else
                    {
                        visible = true;
                        _label = value;
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Label"));
                }
            }

            private DateTime _starting;

            public DateTime Starting
            {
                get { return _starting; }
                set
                {
                    _starting = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Starting"));
                }
            }

            /// <summary>
            /// Starts false and is changed only by Label; it raises no event.
            /// </summary>
            public bool visible { get; set; } = false;
        }

        /// <summary>
        /// Event indicator colors catch listview scroll.
        /// Xamarin.Plugin.Calendar.Interfaces.IPersonalizableDayEvent.DayEventCollection<T>
        /// </summary>
        public class DayEventCollection<T> : List<T>, Xamarin.Plugin.Calendar.Interfaces.IPersonalizableDayEvent
        {
            /// <summary>
            /// Empty list with no colors and no status.
            /// </summary>
            public DayEventCollection() { }

            /// <summary>
            /// Sets Status and three of the four colors, any of which may be null;
            /// EventIndicatorTextColor stays null and the list starts empty.
            /// </summary>
            public DayEventCollection(
                string status,
                Color? eventIndicatorColor,
                Color? eventIndicatorSelectedColor,
                Color? eventIndicatorSelectedTextColor)
            {
                Status = status;
                EventIndicatorColor = eventIndicatorColor;
                EventIndicatorSelectedColor = eventIndicatorSelectedColor;
                EventIndicatorSelectedTextColor = eventIndicatorSelectedTextColor;
            }

            /// <summary>
            /// Copies the given items into the new list; colors and Status stay null.
            /// </summary>
            public DayEventCollection(IEnumerable<T> collection) : base(collection) { }

            /// <summary>
            /// Reserves room for capacity items without adding any.
            /// </summary>
            public DayEventCollection(int capacity) : base(capacity) { }

            public Color? EventIndicatorColor { get; set; }
            public Color? EventIndicatorSelectedColor { get; set; }
            public Color? EventIndicatorTextColor { get; set; }
            public Color? EventIndicatorSelectedTextColor { get; set; }
            public string Status { get; set; }
        }

        public class Conditions : INotifyPropertyChanged
        {
            /// <summary>
            /// Each setter below stores the value and raises PropertyChanged with the public
            /// property name, so bound views follow is_checked and the other properties.
            /// </summary>
            private string _conditions_title;
            private bool _is_checked;
            private string _automation_id;
            private Command _ItemTappedCommand;

            public event PropertyChangedEventHandler PropertyChanged;
            public string conditions_title
            {
                get
                {
                    return _conditions_title;
                }
                set
                {
                    _conditions_title = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("conditions_title"));
                }
            }

            public bool is_checked
            {
                get
                {
                    return _is_checked;
                }
                set
                {
                    _is_checked = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("is_checked"));
                }
            }

            public string automation_id
            {
                get
                {
                    return _automation_id;
                }
                set
                {
                    _automation_id = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("automation_id"));
                }
            }
            /// <summary>
            /// Replaced through this setter with its own change event, so a binding picks up a new
            /// command.
            /// </summary>
            public Command ItemTappedCommand
            {
                get
                {
                    return _ItemTappedCommand;
                }
                set
                {
                    _ItemTappedCommand = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ItemTappedCommand"));
                }
            }
        }
        /// <summary>
        /// Same pattern as Conditions, with category_title in place of conditions_title and no tap
        /// command.
        /// </summary>
        public class InquiryCategories : INotifyPropertyChanged
        {
            private string _category_title;
            private bool _is_checked;
            private string _automation_id;

            public event PropertyChangedEventHandler PropertyChanged;
            public string category_title
            {
                get
                {
                    return _category_title;
                }
                set
                {
                    _category_title = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("category_title"));
                }
            }

            public bool is_checked
            {
                get
                {
                    return _is_checked;
                }
                set
                {
                    _is_checked = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("is_checked"));
                }
            }
            public string automation_id
            {
                get
                {
                    return _automation_id;
                }
                set
                {
                    _automation_id = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("automation_id"));
                }
            }
        }
}
