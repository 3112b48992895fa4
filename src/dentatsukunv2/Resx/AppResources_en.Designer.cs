namespace dentatsukunv2.Resx {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AppResources_en {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources_en() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("dentatsukun.Resx.AppResources.en", typeof(AppResources_en).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string About {
            get {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Account management&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Account_management {
            get {
                return ResourceManager.GetString("Account_management", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Account setting&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Account_setting {
            get {
                return ResourceManager.GetString("Account_setting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Account  switching&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Account_switching {
            get {
                return ResourceManager.GetString("Account_switching", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Add device&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Add_Device {
            get {
                return ResourceManager.GetString("Add_Device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Allow the use of location information&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Allow_location_information {
            get {
                return ResourceManager.GetString("Allow_location_information", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;The API server version does not support this operation&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string API_server_does_not_support {
            get {
                return ResourceManager.GetString("API_server_does_not_support", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;API  version&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string ApiVer {
            get {
                return ResourceManager.GetString("ApiVer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Application&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Application {
            get {
                return ResourceManager.GetString("Application", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;App  version&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string AppVer {
            get {
                return ResourceManager.GetString("AppVer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Attendance&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Attendance {
            get {
                return ResourceManager.GetString("Attendance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Automatic password update&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string automatic_password_update {
            get {
                return ResourceManager.GetString("automatic_password_update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Not yet registered&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Blank {
            get {
                return ResourceManager.GetString("Blank", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Bottom color&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Bottom_color {
            get {
                return ResourceManager.GetString("Bottom_color", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Build number&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string BuildNo {
            get {
                return ResourceManager.GetString("BuildNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Can not acquire initial setting file&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Can_t_get_initial_settings {
            get {
                return ResourceManager.GetString("Can't_get_initial_settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Can not acquire attendance data&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Can_t_show_attendance_data {
            get {
                return ResourceManager.GetString("Can't_show_attendance_data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Cancel&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Unable to display the list&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Cant_display_list {
            get {
                return ResourceManager.GetString("Cant_display_list", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Change&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Change {
            get {
                return ResourceManager.GetString("Change", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Change language&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Change_Language {
            get {
                return ResourceManager.GetString("Change_Language", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Change  wallpaper&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Change_wallpaper {
            get {
                return ResourceManager.GetString("Change_wallpaper", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Language changed&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Changed_Language {
            get {
                return ResourceManager.GetString("Changed_Language", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Changed to Gradient&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Changed_to_Gradient {
            get {
                return ResourceManager.GetString("Changed_to_Gradient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Check the signal status&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Check_signal_status {
            get {
                return ResourceManager.GetString("Check_signal_status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Copyright&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Copyright {
            get {
                return ResourceManager.GetString("Copyright", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Delete&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Delete account&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Delete_account {
            get {
                return ResourceManager.GetString("Delete_account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Delete Confirmation&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Delete_Confirmation {
            get {
                return ResourceManager.GetString("Delete Confirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Delete image file&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Delete_image {
            get {
                return ResourceManager.GetString("Delete_image", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Deletion complete&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Deleted {
            get {
                return ResourceManager.GetString("Deleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Account deletion complete&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Deleted_account {
            get {
                return ResourceManager.GetString("Deleted_account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Dentatsukun&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Dentatsukun {
            get {
                return ResourceManager.GetString("Dentatsukun", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Developer&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Developer {
            get {
                return ResourceManager.GetString("Developer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Gets data from server&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Download {
            get {
                return ResourceManager.GetString("Download", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;An error is returned when acquiring data from the server&apos;s API&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Download_error {
            get {
                return ResourceManager.GetString("Download_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;DropOff&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string DropOff {
            get {
                return ResourceManager.GetString("DropOff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;The mail will be used to resend the QR code and password&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Email_address_used_for_redistribution_of_QR_code_and_password {
            get {
                return ResourceManager.GetString("Email_address_used_for_redistribution_of_QR_code_and_password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;English&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string English {
            get {
                return ResourceManager.GetString("English", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Please enter the reason above&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Enter_above_reason_here {
            get {
                return ResourceManager.GetString("Enter_above_reason_here", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Please enter the details of your health status&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Enter_details_about_your_health {
            get {
                return ResourceManager.GetString("Enter_details_about_your_health", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Enter health&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Enter_health {
            get {
                return ResourceManager.GetString("Enter_health", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Enter the message&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Enter_message {
            get {
                return ResourceManager.GetString("Enter_message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Please enter your temperature&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string EnterTemperature {
            get {
                return ResourceManager.GetString("EnterTemperature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Target date&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Event_date {
            get {
                return ResourceManager.GetString("Event_date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Deleting account failed.&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Failed_to_delete {
            get {
                return ResourceManager.GetString("Failed_to_delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Failed to acquire QR-code image.&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Failed_to_download {
            get {
                return ResourceManager.GetString("Failed_to_download", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Failed to get data.&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Failed_to_get_data {
            get {
                return ResourceManager.GetString("Failed_to_get_data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Failed to set submitted message.&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Failed_to_update {
            get {
                return ResourceManager.GetString("Failed_to_update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Failed to save account settings.&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Failed_to_update_account {
            get {
                return ResourceManager.GetString("Failed_to_update_account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Updating the email address has failed&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Failed_to_updating_email_address {
            get {
                return ResourceManager.GetString("Failed_to_updating_email_address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;FAQ&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string FAQ {
            get {
                return ResourceManager.GetString("FAQ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Get data&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Get_data {
            get {
                return ResourceManager.GetString("Get_data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Go to the login page&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Go_to_login_page {
            get {
                return ResourceManager.GetString("Go_to_login_page", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Gradation&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Gradation {
            get {
                return ResourceManager.GetString("Gradation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Holiday&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Holiday {
            get {
                return ResourceManager.GetString("Holiday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Image setting&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Image_setting {
            get {
                return ResourceManager.GetString("Image_setting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;If there is an image in the initial setting file, it will be displayed first&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Images_are_given_priority {
            get {
                return ResourceManager.GetString("Images_are_given_priority", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Initial password&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Initial_password {
            get {
                return ResourceManager.GetString("Initial_password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Inquiry about Dentatsukun&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Inquiry_about_Dentatsukun {
            get {
                return ResourceManager.GetString("Inquiry_about_Dentatsukun", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Inquiry about the Dentatsukun privacy policy&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Inquiry_about_Dentatsukuns_privacy_policy {
            get {
                return ResourceManager.GetString("Inquiry_about_Dentatsukuns_privacy_policy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Internet Offline&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Internet_Offline {
            get {
                return ResourceManager.GetString("Internet_Offline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Item&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Item {
            get {
                return ResourceManager.GetString("Item", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;items&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Items {
            get {
                return ResourceManager.GetString("Items", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Japanese&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Japanese {
            get {
                return ResourceManager.GetString("Japanese", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Language&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Latest version&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Latest_ver {
            get {
                return ResourceManager.GetString("Latest_ver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Logged-in Account&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Logged_in_Account {
            get {
                return ResourceManager.GetString("Logged-in Account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Login&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;mail address&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Mail_address {
            get {
                return ResourceManager.GetString("Mail_address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Multiple selections may be possible&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Multiple_selections_are_possible {
            get {
                return ResourceManager.GetString("Multiple_selections_are_possible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Narrow down&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Narrow_down {
            get {
                return ResourceManager.GetString("Narrow_down", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;There is a reply&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Need_reply {
            get {
                return ResourceManager.GetString("Need_reply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Next&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Jump to the next date page&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Next_date {
            get {
                return ResourceManager.GetString("Next_date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Jump to the next month calendar page&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Next_month {
            get {
                return ResourceManager.GetString("Next_month", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Nickname&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Nickname {
            get {
                return ResourceManager.GetString("Nickname", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;There are no accounts to display&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string No_accounts_to_display {
            get {
                return ResourceManager.GetString("No_accounts_to_display", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;No data&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string No_data {
            get {
                return ResourceManager.GetString("No_data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Image not set&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string No_image {
            get {
                return ResourceManager.GetString("No_image", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;No reply&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string No_replies_now {
            get {
                return ResourceManager.GetString("No_replies_now", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Not entered&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Not_entered {
            get {
                return ResourceManager.GetString("Not_entered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Start time&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Open_time {
            get {
                return ResourceManager.GetString("Open_time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Page&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Pages {
            get {
                return ResourceManager.GetString("Pages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;List of submitted attendance items&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Past_record {
            get {
                return ResourceManager.GetString("Past_record", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;preview of PDF file&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string PDF_preview {
            get {
                return ResourceManager.GetString("PDF_preview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;PickUp&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string PickUp {
            get {
                return ResourceManager.GetString("PickUp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;place&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Place {
            get {
                return ResourceManager.GetString("Place", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Please restart the application.&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Please_restart_the_app {
            get {
                return ResourceManager.GetString("Please_restart_the_app", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Portuguese&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Portuguese {
            get {
                return ResourceManager.GetString("Portuguese", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Prev&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Prev {
            get {
                return ResourceManager.GetString("Prev", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Return to the previous date page&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Prev_date {
            get {
                return ResourceManager.GetString("Prev_date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Return to previous month calendar page&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Prev_month {
            get {
                return ResourceManager.GetString("Prev_month", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;privacy policy&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Privacy_policy {
            get {
                return ResourceManager.GetString("Privacy_policy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;QR code and initial password are required to login&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string QR_code_and_initial_password_are_required_for_login {
            get {
                return ResourceManager.GetString("QR_code_and_initial_password_are_required_for_login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Really Delete&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Really_Delete {
            get {
                return ResourceManager.GetString("Really_Delete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Reason&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Reason {
            get {
                return ResourceManager.GetString("Reason", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Register&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Regist {
            get {
                return ResourceManager.GetString("Regist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Account registration&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Register_account {
            get {
                return ResourceManager.GetString("Register_account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;I registered your health status&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Registered_your_health {
            get {
                return ResourceManager.GetString("Registered_your_health", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Registration completion&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Registration_complete {
            get {
                return ResourceManager.GetString("Registration_complete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Incorrect messages are sent in the initial setting file&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Reissue_message {
            get {
                return ResourceManager.GetString("Reissue_message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Remove this account from this application.&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Remove_this_account_from_this_app {
            get {
                return ResourceManager.GetString("Remove_this_account_from_this_app", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Reply&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Reply {
            get {
                return ResourceManager.GetString("Reply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Reply to this submitted messages&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Reply_to_this {
            get {
                return ResourceManager.GetString("Reply_to_this", resourceCulture);
            }
        }
        
        public static string Resend_after_entering {
            get {
                return ResourceManager.GetString("Resend_after_entering", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Without making any changes, I will return it.&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Return_without {
            get {
                return ResourceManager.GetString("Return_without", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Return without Switching&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Return_without_Switching {
            get {
                return ResourceManager.GetString("Return_without_Switching", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Select any symptoms that apply&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Select_any_symptoms_that_apply {
            get {
                return ResourceManager.GetString("Select_any_symptoms_that_apply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Select color&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Select_color {
            get {
                return ResourceManager.GetString("Select_color", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Please make a selection from the following&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Select_from_the_following {
            get {
                return ResourceManager.GetString("Select_from_the_following", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Please make a selection from the following (allows multiple selections)&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Select_from_the_following_multiple {
            get {
                return ResourceManager.GetString("Select_from_the_following_multiple", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Select image&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Select_image {
            get {
                return ResourceManager.GetString("Select_image", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Select language&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Select_language {
            get {
                return ResourceManager.GetString("Select_language", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Send&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Send {
            get {
                return ResourceManager.GetString("Send", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Send as is&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Send_as_is {
            get {
                return ResourceManager.GetString("Send_as_is", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Send completely&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Send_completely {
            get {
                return ResourceManager.GetString("Send_completely", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Sent message&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Sent_message {
            get {
                return ResourceManager.GetString("Sent_message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Setting&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Setting {
            get {
                return ResourceManager.GetString("Setting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Show all&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Show_all {
            get {
                return ResourceManager.GetString("Show_all", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;We received your attendance data&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Submitted_attendance_data {
            get {
                return ResourceManager.GetString("Submitted_attendance_data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;There is one account, and it has been switched&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Switched_account {
            get {
                return ResourceManager.GetString("Switched_account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Tap a date&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Tap_a_date {
            get {
                return ResourceManager.GetString("Tap_a_date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Tap a date to view details&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Tap_a_date_to_view_details {
            get {
                return ResourceManager.GetString("Tap_a_date_to_view_details", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Tapped category&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Tap_category {
            get {
                return ResourceManager.GetString("Tap_category", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;You can view the images by tapping&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Tap_image {
            get {
                return ResourceManager.GetString("Tap_image", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Tap to view details&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Tap_to_view_details {
            get {
                return ResourceManager.GetString("Tap_to_view_details", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Temperature&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Temperature {
            get {
                return ResourceManager.GetString("Temperature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;This day is off&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string This_day_is_off {
            get {
                return ResourceManager.GetString("This_day_is_off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Top color&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Top_color {
            get {
                return ResourceManager.GetString("Top_color", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Unable to send a message&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Unable_send_message {
            get {
                return ResourceManager.GetString("Unable_send_message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Unable to connect to the server.&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Unable_to_connect_to_server {
            get {
                return ResourceManager.GetString("Unable_to_connect_to_server", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Unable to display selection options.&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Unable_to_display_selection_options {
            get {
                return ResourceManager.GetString("Unable_to_display_selection_options", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Login is unavailable if you exceed the number of allowed devices&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Unable_to_log_in_if_you_exceed_the_number_of_allowed_devices {
            get {
                return ResourceManager.GetString("Unable_to_log_in_if_you_exceed_the number_of_allowed_devices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Unable to register health status.&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Unable_to_register_health_status {
            get {
                return ResourceManager.GetString("Unable_to_register_health_status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Unable to retrieve registered data.&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Unable_to_retrieve_registered_data {
            get {
                return ResourceManager.GetString("Unable_to_retrieve_registered_data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Attendance data cannot be sent&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Unable_to_send_attendance_data {
            get {
                return ResourceManager.GetString("Unable_to_send_attendance_data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Update&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Update completion&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Update_complete {
            get {
                return ResourceManager.GetString("Update_complete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Update date&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Update_date {
            get {
                return ResourceManager.GetString("Update_date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Update obtained from account setting&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Updated_account {
            get {
                return ResourceManager.GetString("Updated_account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Updated attendance data&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Updated_attendance_data {
            get {
                return ResourceManager.GetString("Updated_attendance_data", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Determine by nickname&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Updated_nickname {
            get {
                return ResourceManager.GetString("Updated_nickname", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Upload image file&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Upload_image {
            get {
                return ResourceManager.GetString("Upload_image", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;Used by the operator to identify the user&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string Used_by_the_operator_to_identify_the_user {
            get {
                return ResourceManager.GetString("Used_by_the_operator_to_identify_the_user", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;WebSite&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string WebSite {
            get {
                return ResourceManager.GetString("WebSite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   &apos;You may change the value&apos; に類似した型のローカライズされた文字列を検索します。
        /// </summary>
        public static string You_can_change_the_value {
            get {
                return ResourceManager.GetString("You_can_change_the_value", resourceCulture);
            }
        }
    }
}
