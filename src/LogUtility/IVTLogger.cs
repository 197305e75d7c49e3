using System;

namespace Jp.Co.Sony.VersionupTool.LogUtility
{
    /// <summary>
    /// ロガーのインターフェース。
    /// </summary>
    public interface IVTLogger : IDisposable
    {
        /// <summary>
        /// ログを書き込む(debugメッセージ)
        /// </summary>
        /// <param name="message">メッセージ</param>
        void debug(string message);
        /// <summary>
        /// ログを書き込む(debugメッセージ)
        /// Exception付き
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="e">例外</param>
        void debug(string message, Exception e);
        /// <summary>
        /// ログを書き込む(infoメッセージ)
        /// </summary>
        /// <param name="message">メッセージ</param>
        void info(string message);
        /// <summary>
        /// ログを書き込む(infoメッセージ)
        /// Exception付き
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="e">例外</param>
        void info(string message, Exception e);
        /// <summary>
        /// ログを書き込む(warnメッセージ)
        /// </summary>
        /// <param name="message">メッセージ</param>
        void warn(string message);
        /// <summary>
        /// ログを書き込む(warnメッセージ)
        /// Exception付き
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="e">例外</param>
        void warn(string message, Exception e);
        /// <summary>
        /// ログを書き込む(fatalメッセージ)
        /// </summary>
        /// <param name="message">メッセージ</param>
        void fatal(string message);
        /// <summary>
        /// ログを書き込む(fatalメッセージ)
        /// Exception付き
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="e">例外</param>
        void fatal(string message, Exception e);
    }
}
