/*
 * Holds app-wide settings in one shared instance and stores them as JSON files in the app's
 * isolated storage. getInstance calls Load until a load finishes. Load first moves any file whose
 * path contains "AppConfigDirectory" into the config folder under a dated name. It then reads the
 * last file in sorted order and copies its values onto the shared instance, converting older data
 * shapes on the way. Save writes the public properties and fields to a file named by today's date,
 * so later days sort last. GetAllFiles and GetAllDirectories walk the store recursively to supply
 * the paths that both methods read.
 */
using dentatsukun.Datas;
using dentatsukun.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace dentatsukun
{
    /// <summary>
    /// アプリ全体から参照する設定データを保持し、ローカルファイルへ永続化するシングルトン。
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// Created eagerly, but its values are read from disk only when getInstance first finds
        /// isLoaded false. The private constructor sends other code through getInstance.
        /// </summary>
        private static AppConfig _instance = new AppConfig();

        /// <summary>
        /// Set only at the end of a Load that neither threw nor stopped early. While it is false,
        /// every getInstance call runs Load again.
        /// </summary>
        private bool isLoaded = false;

        /// <summary>
        /// Relative folder inside isolated storage that Save writes to. GetFiles also uses it as a
        /// substring filter, so any stored path containing this text counts as a config file.
        /// </summary>
        private string configFilePath = "dentatsuConfigDirectory";

        public Dictionary<string, string> serverBadgeDic { get; set; } = new Dictionary<string, string>();
        public string lang { get; set; }
        public DatesOptionsResult datesOptionsResult { get; set; } = new DatesOptionsResult();
        public SortedSet<string> datesOptionsModifiedList { get; set; } = new SortedSet<string>();
        public SortedSet<string> datesOptionsClosingList { get; set; } = new SortedSet<string>();
        public Dictionary<string,string> homeColorDic { get; set; } = new Dictionary<string, string>();
        public HomeResult homeResult { get; set; } = new HomeResult();
        public bool needUpdateAttendanceDateList { get; set; } = true;
        /// <summary>
        /// Older address-to-token map. Load turns each entry into a Server in serverDic2, but only
        /// when serverDic2 is empty.
        /// </summary>
        [Obsolete("代わりに 'serverDic2 ' を使用します。")]public Dictionary<string, string> serverDic = new Dictionary<string, string>();
        /// <summary>
        /// Server objects keyed by server address. After Load, each entry also carries any language
        /// that was stored in the old top-level lang.
        /// </summary>
        public Dictionary<string, Server> serverDic2 = new Dictionary<string, Server>();
        public double deviceWidth { get; set; } = 300;
        public double deviceHeight { get; set; } = 500;

        public Dictionary<string, string> funcParams { get; set; } = new Dictionary<string, string>();

        public ObservableCollection<Account> accountList { get; set; } = new ObservableCollection<Account>();

        /// <summary>
        /// After Load, this points to the accountList element with the same server address and uid,
        /// when there is one. Changes made through either reference then reach the same object.
        /// </summary>
        public Account currentAccount { get; set; } = new Account();

        public double distanceOfNotification { get; set; } = 0.4;

        public double intervalOfNotification { get; set; } = 5;

        #region singleton
        private AppConfig() { }

        /// <summary>
        /// このクラスの唯一のインスタンスを返す。
        /// </summary>
        public static AppConfig getInstance()
        {
            if (!_instance.isLoaded)
            {
                _instance.Load();
            }
            return _instance;
        }
        #endregion


        #region setter／getter

        /// <summary>
        ///  Appconfigデータセーブ時間
        /// </summary>
        public string configSaveDateStr { get; set; }

        public bool needUpdateIconBadge { get; set; }

        public string selectedPurposeStr { get; set; }

        public bool allowedNotification { get; set; }

        public bool isSameWallPaper { get; set; }

        public bool isSameServer { get; set; }

        public string htmlStr { get; set; }

        public bool setServerToAccount { get; set; }

        public string device_id { get; set; }

        public string notified_address { get; set; }

        public string notified_bid { get; set; }

        /// <summary>
        /// Stored and restored as ordinary data. The local variables named filePath in Load and
        /// Save are separate and leave this property unchanged.
        /// </summary>
        public string filePath { get; set; } = null;

        public bool notification { get; set; }

        public bool inSizeAllocated { get; set; }

        public bool isAcountChanged { get; set; }

        /// <summary>
        /// Appconfigデータをローカルファイルから読み取る
        /// </summary>
        public void Load()
        {
            try
            {
                IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication();

                // GetAllFiles returns null when listing the store throws. Load then returns
                // without setting isLoaded, so the next getInstance retries.
                if (GetAllFiles() == null)
                {
                    return;
                }

                //第1世代のconfigがあったら、ローカル階層を変えて別名再保存。
                foreach (var oldFile in GetAllFiles())
                {
                    // After moving, each matching file is deleted, so a later Load does not find
                    // it and move it again.
                    if (oldFile.Contains("AppConfigDirectory"))
                    {
                        using (var isoFileStream = userStore.OpenFile(oldFile, System.IO.FileMode.Open))
                        {
                            using (var reader = new StreamReader(isoFileStream))
                            {
                                // Deserializing and then serializing drops JSON members that
                                // AppConfig does not declare and fills missing ones with their
                                // defaults.
                                var serializedJson = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<AppConfig>(reader.ReadToEnd()));
                                userStore.CreateDirectory(configFilePath);
                                // CreateFile replaces a file that already has today's name, so a
                                // file moved here on the same day as a save overwrites that save.
                                string filePath = configFilePath + "/" + "app_data_" + DateTime.Now.ToString("yyyyMMdd") + ".json";
                                using (var fs = userStore.CreateFile(filePath))
                                {
                                    using (var writer = new StreamWriter(fs))
                                    {
                                        writer.Write(serializedJson);
                                    }
                                }
                            }
                        }
                        userStore.DeleteFile(oldFile);

                    }
                }

                //最新config1ファイルを読む。
                if (GetFiles().Count > 0) {
                    using (var isoFileStream = userStore.OpenFile(GetFiles().Last(), System.IO.FileMode.Open))
                    {
                        using (var reader = new StreamReader(isoFileStream))
                        {
                            // Values are copied field by field onto this instance instead of
                            // replacing _instance, so references already held to the shared object
                            // keep seeing the loaded data.
                            AppConfig tempAppConfig = JsonConvert.DeserializeObject<AppConfig>(reader.ReadToEnd());
                            // isSameServer, htmlStr, notified_address and notified_bid are written
                            // by Save but not copied here, so they keep their in-memory values.
                            configSaveDateStr = tempAppConfig.configSaveDateStr;
                            serverBadgeDic = tempAppConfig.serverBadgeDic;
                            needUpdateIconBadge = tempAppConfig.needUpdateIconBadge;
                            isSameWallPaper = tempAppConfig.isSameWallPaper;
                            lang = tempAppConfig.lang;
                            selectedPurposeStr = tempAppConfig.selectedPurposeStr;
                            needUpdateAttendanceDateList = tempAppConfig.needUpdateAttendanceDateList;
                            homeColorDic = tempAppConfig.homeColorDic;
                            datesOptionsResult = tempAppConfig.datesOptionsResult;
                            datesOptionsModifiedList = tempAppConfig.datesOptionsModifiedList;
                            datesOptionsClosingList = tempAppConfig.datesOptionsClosingList;
                            deviceWidth = tempAppConfig.deviceWidth;
                            deviceHeight = tempAppConfig.deviceHeight;
                            device_id = tempAppConfig.device_id;
                            filePath = tempAppConfig.filePath;
                            distanceOfNotification = tempAppConfig.distanceOfNotification;
                            intervalOfNotification = tempAppConfig.intervalOfNotification;
                            notification = tempAppConfig.notification;
                            isAcountChanged = tempAppConfig.isAcountChanged;
                            setServerToAccount = tempAppConfig.setServerToAccount;
                            inSizeAllocated = tempAppConfig.inSizeAllocated;
                            homeResult = tempAppConfig.homeResult;
                            allowedNotification = tempAppConfig.allowedNotification;
                            serverDic = tempAppConfig.serverDic;
                            serverDic2 = tempAppConfig.serverDic2;

                            // Only these three keep their current values when the file holds null.
                            // The assignments above copy nulls across unchanged.
                            if (tempAppConfig.funcParams != null)
                            {
                                funcParams = tempAppConfig.funcParams;
                            }

                            if (tempAppConfig.accountList != null)
                            {
                                accountList = tempAppConfig.accountList;
                            }

                            if (tempAppConfig.currentAccount != null)
                            {
                                currentAccount = tempAppConfig.currentAccount;
                            }

                            // A stored top-level lang is copied into every Server in serverDic2
                            // and then cleared. The next Save therefore writes lang as null, and
                            // this step does not repeat. An empty string skips the step.
                            if (this.lang != null && this.lang != "")
                            {
                                if (this.serverDic2 != null)
                                {
                                    foreach (KeyValuePair<string, Server> pair in this.serverDic2)
                                    {
                                        pair.Value.lang = this.lang;
                                    }
                                }

                                this.lang = null;
                            }


                            // Example: a file with serverDic holding one address mapped to one
                            // token, and an empty serverDic2, produces one Server whose
                            // server_address is that address and whose auth_token is that token.
                            if (this.serverDic != null && this.serverDic.Count != 0 && this.serverDic2.Count == 0)
                            {
                                foreach (KeyValuePair<string, string> pair in this.serverDic)
                                {
                                    Server server = new Server();
                                    server.server_address = pair.Key;
                                    server.auth_token = pair.Value;
                                    this.serverDic2[pair.Key] = server;
                                }

                            }

                            //ここから後付けconfigManage
                            if (this.accountList.Count != 0)
                            {
                                foreach (Account item in accountList)
                                {
                                    //壁紙未設定なら既定色を設定
                                    if (item.wallPaper == null)
                                    {
                                        WallPaper wallPaper = new WallPaper();
                                        wallPaper.start_color = "#c34e98";
                                        wallPaper.end_color = "#fff462";
                                        item.wallPaper = wallPaper;
                                        // currentAccount was deserialized as its own object. When
                                        // it matches this account by uid and address, it gets the
                                        // same default wallpaper.
                                        if (currentAccount.uid == item.uid && currentAccount.server_address == item.server_address)
                                        {
                                            currentAccount.wallPaper = wallPaper;
                                        }
                                        item.wallPaper = wallPaper;
                                    }
                                    //server_addressが空だったら代入（Account）
                                    if (item.server_address == null && item.server.server_address != null)
                                    {
                                        item.server_address = item.server.server_address;
                                    }
                                    //server_addressが空だったら代入（currentAccount）
                                    if (currentAccount.server_address == null && currentAccount.server.server_address != null)
                                    {
                                        currentAccount.server_address = currentAccount.server.server_address;
                                    }
                                    //選択したcurrentAccountをaccountListから探し出して
                                    //他の付帯情報すべて上書き

                                    AccountClass accountClassA = new AccountClass(item.server_address, item.uid);
                                    // Both keys are built after the address fix-ups above, so an
                                    // account whose address came from its server object can still
                                    // match.
                                    AccountClass accountClassC = new AccountClass(currentAccount.server_address, currentAccount.uid);
                                    if (accountClassA.Equals(accountClassC))
                                    {
                                        // currentAccount is replaced by the list instance, so
                                        // later edits through either name affect the same object.
                                        // The loop goes on, so later accounts get their default
                                        // wallpaper and address fix-up too.
                                        currentAccount = item;
                                    }
                                }

                                //どのアカウントのserver_addressにも該当しないバッジキーを削除
                                HashSet<string> removeKeys = new HashSet<string>();

                                if (serverBadgeDic != null)
                                {
                                    foreach (KeyValuePair<string, string> item in serverBadgeDic)
                                    {
                                        bool existFlag = false;

                                        foreach (var account in accountList)
                                        {
                                            String server_address = account.server_address
                                                            .Replace("https://", "");
                                            if (item.Key == server_address)
                                            {
                                                existFlag = true;
                                            }
                                        }

                                        if (!existFlag)
                                        {
                                            removeKeys.Add(item.Key);
                                        }
                                    }

                                    foreach(string removeKey in removeKeys)
                                    {
                                        serverBadgeDic.Remove(removeKey);
                                    }
                                }
                            }
                        }
                    }
                }


            }
            catch (Exception e)
            {
                // Any failure, including a parse error in the stored JSON, is sent as an error log
                // and leaves isLoaded false. Values copied before the failure stay assigned.
                LogMessage logMsg = new LogMessage();
                logMsg.displayError(e.StackTrace, ConstantsValues.debugServerAddress, ConstantsValues.debugUserId, "[ERR:AppConfig.Load()]");
                return;
            }
            isLoaded = true;
        }

        private bool isSameReference(Account account1 ,Account account2)
        {
            // Uses == on two Account references, which compares identity unless Account overloads
            // the operator.
            if (account1 == account2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// アカウント情報を初期化する。
        /// </summary>
        public void Reset()
        {
            try
            {
                // Replaces only the account data. Other settings stay as they are, and nothing
                // reaches disk until Save is called.
                this.accountList = new ObservableCollection<Account>();
                this.currentAccount = new Account();
            }
            catch (Exception ex)
            {
                string msg = ex.Message + "\r\n" + ex.StackTrace;
            }
        }

        public override string ToString()
        {
            try
            {
                // Produces the same JSON that Save writes. If serialization fails, it returns the
                // exception text instead of throwing.
                return JsonConvert.SerializeObject(this);
            }
            catch (Exception e)
            {
                return e.Message + "\r\n" + e.StackTrace;
            }

        }

        /// <summary>
        /// Appconfigのローカルファイルへの保存
        /// </summary>
        public void Save()
        {
            try
            {
                // Set before serializing so the saved JSON carries its own save time.
                configSaveDateStr = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm");

                
                var serializedJson = JsonConvert.SerializeObject(this);

                

                var userStore = IsolatedStorageFile.GetUserStoreForApplication();
                if (!System.IO.Directory.Exists(configFilePath))
                {
                    userStore.CreateDirectory(configFilePath);
                }

                // One file per calendar day. A second save on the same day overwrites the first
                // through CreateFile, and files from earlier days remain.
                string fileDataStr = System.DateTime.Now.ToString("yyyyMMdd");
                
                string filePath = configFilePath + "/" + "app_data_" + fileDataStr + ".json";

                using (var fs = userStore.CreateFile(filePath))
                {
                    using (var writer = new StreamWriter(fs))
                    {
                        writer.Write(serializedJson);
                    }
                }
            }
            catch (Exception e)
            {
                LogMessage logMsg = new LogMessage();
                logMsg.displayError(e.StackTrace, ConstantsValues.debugServerAddress, ConstantsValues.debugUserId, "[ERR:AppConfig.Save()]");
            }
        }

        /// <summary>
        /// 指定したフォルダの中にある全ディレクトリのパスを調べる
        /// ネストしていたら再帰で探す
        /// </summary>
        /// <param name="pattern">調べたいフォルダのパス</param>
        /// <param name="storeFile">Isolated Storage</param>
        /// <returns></returns>
        private List<string> GetAllDirectories(string pattern,  IsolatedStorageFile storeFile)
        {
            try { 
            string parent_directory_path = System.IO.Path.GetDirectoryName(pattern);
            if (parent_directory_path != "")
            {
                parent_directory_path += "/";
            }
            // 指定したフォルダ直下のディレクトリのパスを取得
            List<string> directoryPaths = new List<string>(storeFile.GetDirectoryNames(pattern));


            // Example: a root with folders a and b, where a holds c, gives [a, a/c, b]. Each
            // parent comes before its children, and each path is relative to the starting folder.
            for (int i = 0, count = directoryPaths.Count; i < count; i++)
            {
                string directory_path = directoryPaths[i] + "/";

                // 子以降にディレクトリがあったら再帰的に探す
                List<string> child_directorys = GetAllDirectories(parent_directory_path + directory_path + "*", storeFile);
                for (int j = 0, _count = child_directorys.Count; j < _count; j++)
                {

                    // The recursive call returns paths relative to this child, so the child's name
                    // is put in front of each one.
                    child_directorys[j] = directory_path + child_directorys[j];
                }
                directoryPaths.InsertRange(i + 1, child_directorys);
                // i skips past the inserted descendants, which already hold full paths. count
                // grows by the same amount, so the loop still reaches the remaining siblings.
                i += child_directorys.Count;
                count += child_directorys.Count;
            }

            return directoryPaths;
            }
            catch (Exception e)
            {
                LogMessage logMsg = new LogMessage();
                logMsg.displayError(e.StackTrace, ConstantsValues.debugServerAddress, ConstantsValues.debugUserId, "[ERR:AppConfig.GetAllDirectories()]");
                // A null result makes the foreach in GetAllFiles throw into its own catch, which
                // also returns null.
                return null;
            }
        }

        /// <summary>
        /// ローカルファイルから全ファイルリストを取得する。
        /// </summary>
        private List<string> GetAllFiles()
        {

            try { 
            IsolatedStorageFile storeFile = IsolatedStorageFile.GetUserStoreForApplication();
            string pattern = "*";
            string filePattern = System.IO.Path.GetFileName(pattern);
            // Files at the root of the store are listed with no folder prefix.
            List<string> fileList = new List<string>(storeFile.GetFileNames(pattern));

            foreach (string directory in GetAllDirectories(pattern, storeFile))
            {
                foreach (string file in storeFile.GetFileNames(directory + "/" + filePattern))
                {
                    fileList.Add(directory + "/" + file);
                }
            }
            return fileList;
            }
            catch (Exception e)
            {
                LogMessage logMsg = new LogMessage();
                logMsg.displayError(e.StackTrace, ConstantsValues.debugServerAddress, ConstantsValues.debugUserId, "[ERR:AppConfig.GetAllFiles()]");
                return null;
            }
        }

        public List<string> GetFiles()
        {
            try { 
            List<String> resultList = new List<String>();

            foreach (var file in GetAllFiles())
            {
                // A substring match, not a folder check, so any path containing the config folder
                // name qualifies.
                if (file.Contains(configFilePath))
                {
                    resultList.Add(file);
                }
            }

            // Sorting puts the newest dated file last, which is what Load takes.
            resultList.Sort();
            return resultList;
            }
            catch (Exception e)
            {
                LogMessage logMsg = new LogMessage();
                logMsg.displayError(e.StackTrace, ConstantsValues.debugServerAddress, ConstantsValues.debugUserId, "[ERR:AppConfig.GetFiles()]");
                // Any failure, including a null result from GetAllFiles, is logged and returns
                // null.
                return null;
            }
        }
        #endregion

    }
}
