/*
 * Gathers values shared across the app: result strings compared with server replies, the maximum
 * error-message length, push notification payload templates, notification hub names with their
 * listen connection strings for each platform and environment, a fallback server address and user
 * id used for logging, and a banner aspect ratio.
 */
namespace dentatsukun
{
    /// <summary>
    /// Has only static members. Values with set accessors can be replaced at runtime, while const
    /// values are compiled into the code that uses them.
    /// </summary>
    public class ConstantsValues
    {
        /** 
        *バージョン名
        **/ 
        public const string AppVersion = "ver.2.1.6";

        public static string NotificationChannelName {get;set;} = "デンタツくん通知チャネル";

        /**
         * 内部実行結果ディスクリプション：fail
         */ 
        public const string Fail = "fail";

        /** 
         * 内容実行結果ディスクリプション：success
         */
        public const string Success = "success";
        
        /** 
         * 許容されているエラーメッセージの最大の長さ
         */ 
        public const int errorMsgLength = 1000;

        public static string DebugTag { get; set; } = "通知";

        /// <summary>
        /// Starts as a one-element array. The setter lets other code replace the whole array.
        /// </summary>
        public static string[] SubscriptionTags { get; set; }
                    = new string[] { "default" };

        /// <summary>
        /// JSON template that carries the message under data.message. The $(messageParam) token is
        /// kept literally in this string.
        /// </summary>
        public static string FCMTemplateBody { get; set; } = "{\"data\":{\"message\":\"$(messageParam)\"}}";

        /// <summary>
        /// Puts the same $(messageParam) token under aps.alert, so one message value fills both
        /// templates.
        /// </summary>
        public static string APNTemplateBody { get; set; } = "{\"aps\":{\"alert\":\"$(messageParam)\"}}";

        /** 
           *通知ハブ（Android テスト用）
           */
        public const string NotificationHubNameAndroidTest = "dentatsukunTestAndroid";
        /// <summary>
        /// Each hub name is paired with the listen-only connection string declared right after it.
        /// </summary>
        public const string ListenConnectionStringAndroidTest = "Endpoint=sb://notify-test.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY_ANDROID_TEST>";

        /** 
          *通知ハブ（Android 本番）
          */
        public const string NotificationHubNameAndroid = "dentatsukunAndroid";
        public const string ListenConnectionStringAndroid = "Endpoint=sb://notify.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY_ANDROID>";

        /** 
          *通知ハブ（iOS サンドボックス）
          */
        public const string NotificationHubNameiOSSandbox = "dentatsukunAndroid";
        public const string ListenConnectionStringiOSSandbox = "Endpoint=sb://notify.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY_ANDROID>";

        /** 
          *通知ハブ（iOS 本番）
          */
        public const string NotificationHubNameiOSProduction = "dentatsukunNotificationiOSProduction";
        public const string ListenConnectionStringiOSProduction = "Endpoint=sb://notify.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY_IOS_PRODUCTION>";

        /** 
         * デバッグ時サーバアドレス
         */
        public const string debugServerAddress = "https://test-server.example";

        /** 
         * デバッグ時ユーザID
         */
        public const string debugUserId = "u0000000";

        /** 
         * LINE公式アカウントへのリンク
         */
        public const string lineUrl = "https://liff.line.me/<LIFF_ID>/?accountId=<LINE_ACCOUNT_ID>";

        /** 
         * ヘッダ画像の比率
         */
        public const double bannerAspectRate = 0.2;
        
        
    }
}
