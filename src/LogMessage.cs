/*
 * Sends error and debug text to a server log through ApiClient. Every public entry point ends in
 * displayLogCommon. That method puts msgPrefix in front of the text and falls back to the debug
 * address and user id from ConstantsValues when either is null. It returns the LogResult from
 * postLogMessage. Exceptions raised while sending are caught and turned into a LogResult built
 * from the exception text, so displayLogCommon does not pass them on.
 */
using dentatsukun.Datas;
using dentatsukun.Models;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace dentatsukun
{
    /** 
     * ログをサーバへ送信する．
     */
    public class LogMessage
    {
        /// <summary>
        /// Type string sent with each post. Errors and debug text both go through postLogMessage
        /// and differ only by this value.
        /// </summary>
        private static string LOG_TYPE_ERROR = "error";

        private static string LOG_TYPE_DEBUG = "debug";

        /** 
         * Loginでのデバッグ
         */
        public LogResult displayLoginDebug(string debug, string msgPrefix = "")
        {
            //メッセージを表示するためにMainPageのポップアップ出力メソッドを使用
            Application.Current.MainPage.DisplayAlert("", debug, "OK");

            //デバッグメッセージを送信する
            return this.displayDebug(debug, null, null, msgPrefix);
        }

        /**
        * Login時のエラー
        */
        public LogResult displayLoginError(Exception error, string msgPrefix = "")
        {
            // Passing null for address and user id makes displayLogCommon send to the debug server
            // address and user id.
            return this.displayError(error, null, null, msgPrefix);
        }

        [Obsolete("displayError(string,string,string,string)を使ってください。")]
        public LogResult displayErrorString(string error, string serverAddress, string userId, string msgPrefix = "")
        { 
            // Forwards to the string overload unchanged.
            return this.displayError(error, serverAddress, userId, msgPrefix);
        }

        public LogResult displayError(Exception error, string serverAddress, string userId, string msgPrefix = "")
        {
            string errMesString;

            // A null exception sends an empty text, so only msgPrefix reaches the log.
            if (error != null)
            {
                // Message and stack trace are joined with CRLF into one text.
                errMesString = error.Message + "\r\n" + error.StackTrace;
            }
            else
            {
                errMesString = "";
            }
            return this.displayError(errMesString, serverAddress, userId, msgPrefix );
        }

        public LogResult displayError(string errorText, string serverAddress, string userId, string msgPrefix = "")
        {
            return displayLogCommon(LOG_TYPE_ERROR, errorText, serverAddress, userId, msgPrefix);
        }

        public LogResult displayDebug(string debugText, string serverAddress, string userId, string msgPrefix="")
        {
            return displayLogCommon(LOG_TYPE_DEBUG, debugText, serverAddress, userId, msgPrefix);
        }

        /** 
         * ログ送信の共通処理
         */

        #pragma warning disable IDE0060
        private LogResult displayLogCommon(string logType, string logText, string serverAddress, string userId, string msgPrefix)
        {
            try
            {
                //呼出し元としてmsgPrefixをログ先頭にセットする。
                string errTextSubstance = msgPrefix + logText;

                //エラー格納webapiCallStart
                ApiClient apiClient;
                // If either value is missing, both are replaced by the debug pair, so a real
                // address is never combined with the debug user id.
                if (serverAddress == null || userId == null)
                {
                    apiClient = Datas.ApiClient.GetInstance(ConstantsValues.debugServerAddress, ConstantsValues.debugUserId);
                }
                else
                {
                    apiClient = Datas.ApiClient.GetInstance(serverAddress, userId);
                }
                LogResult logResult = apiClient.postLogMessage(errTextSubstance, logType);


                // Success and failure both return the result unchanged, so callers read Type to
                // tell them apart. A null reply returns null, which differs from the exception
                // case below.
                if (logResult != null)
                {
                    if (logResult.Type == ConstantsValues.Success)
                    {
                        //ユーザがわかる処理は何もはさんでいない
                        return logResult;
                    }
                    else
                    {
                        //ユーザがわかる処理は何もはさんでいない
                        return logResult;
                    }
                }else{
                    //応答がない場合は何もしない。
                    return null;
                }
                //エラー格納webapiCallEnd
            }
            catch (Exception ex)
            {
                // Callers get a LogResult carrying the prefix plus the exception message and stack
                // trace instead of an exception.
                return LogResult.GetNullInstance(msgPrefix + ex.Message + "\r\n" + ex.StackTrace);
            }
        }
        #pragma warning restore IDE0060
    }
}
