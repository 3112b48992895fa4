/*
 * Holds app-wide design and text settings as constants: colors as hex strings, font sizes, control
 * and list-row heights, an image resource prefix, the app name and fixed labels. Pages can read
 * these shared values instead of repeating literals. Because they are const, the compiler copies
 * each value into the code that uses it, so callers must be rebuilt after a change.
 */
namespace dentatsukun
    {
    /**
     * アプリのデザインを一括で指定
     */
    public class ThemeConfig
        {

        // 色の設定

        // メインのテーマカラー
        public const string mainColor = "#172A88";

        // サブのテーマカラー
        public const string subColor = "#FFF100";

        // クロスプラットフォーム
        public const string whiteColor = "#ffffff";
        /// <summary>
        /// These use the same #RRGGBB string form as the colors above, so whatever reads them must
        /// parse the string into a color.
        /// </summary>
        public const string redColor = "#ff0000";
        public const string LINEColor = "#06C755";

        //フォントの大きさ
        public const int exsmallFontSize = 11;
        /// <summary>
        /// The sizes rise with the name: exsmall 11 &lt; small 16 &lt; smallMidium 18 &lt; midium
        /// 22 &lt; midlarge 24 &lt; large 28 &lt; exlarge 36. Keep that order when changing one.
        /// </summary>
        public const int smallFontSize = 16;
        public const int smallMidiumFontSize = 18;
        public const int midiumFontSize = 22;
        public const int midlargeFontSize = 24;
        public const int largeFontSize = 28;
        public const int exlargeFontSize = 36;

        //画像のルートファイル
        public const string imageRootStr = "dentatsukun.img.";

        //HomeButtonの高さ
        public const int HomeButtonHeight = 60;

        //ボタンの高さ
        public const int mainButtonHeight = 50;

        //ボタンの角の丸み
        public const int mainButtonCornerRadius = 5;

        //ボタンの背景色
        public const string mainButtonBackgroundColor = "#172A88";

        //ボタンの文字色
        public const string mainButtonTextColor = "#000";

        //ページ内ボタンの文字色(必要であれば)
        public const string pageButtonTextColor = "#000";

        //テキストボックスの高さ
        public const int mainInputHeight = 50;

        //情報サンプルリストの線のHEIGHT
        public const int lineHeight = 5;

        //リストビュ用のもの
        public const int MainListViewRowHeight = 60;
        /// <summary>
        /// The popup row (40) is the shortest. The others rise from the main row (60) through 80,
        /// 100 and 130 to 150.
        /// </summary>
        public const int PopupListViewRowHeight = 40;
        public const int MainMidiumListViewRowHeight = 80;
        public const int MidiumListViewRowHeight = 100;
        public const int LargeListViewRowHeight = 130;
        public const int ExLargeListViewRowHeight = 150;

        //ローダー
        public const int pagenationNum = 10;




        // Footerの高さ
        public const int		footerHeight	= 110;

        // Headerの高さ
        public const int		headerHeight	= 80;

        // アプリ名
        public const string     apliName        = "デンタツくん";
        /// <summary>
        /// This value is also the namespace and the first segment of imageRootStr. logoImageStr
        /// equals imageRootStr + "logo.png", so renaming one of these means updating the others.
        /// </summary>
        public const string     apliFileName    = "dentatsukun";

        // 会社名
        public const string		companyName		= "株式会社サンプル商事";

        // 改訂日付
        public const string		privacypolicyDate	= "2019年5月10日";

        // メール送信先
        public const string     companyMailAddress  = "info@company.example";

        //logo画像のパス名
        public const string        logoImageStr        = "dentatsukun.img.logo.png";

        //歯車くんの車の名前
        public const string        carName        = "バス";

        // copyright文
        public const string     copyright   = "EXAMPLE CORPORATION";


        // span文言（上部のナビタブスの上に表示しています
        public const string     span        = "3";

        }

    }
