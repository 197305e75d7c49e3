/*
 * Wraps log4net. The static constructor reads the log4net configuration from the application
 * config once, before any logger is handed out. getLogger wraps one log4net logger per class.
 * getMethodLogger returns an object that writes a method's start when created and its end when
 * disposed, and it is meant for a using block.
 */
using System;
using System.Diagnostics;
using log4net;
using log4net.Config;

namespace Jp.Co.Sony.VersionupTool.LogUtility
{
    /// <summary>
    /// ロガーの生成（log4net、App.configで設定）
    /// </summary>
    public static class VTLogManager
    {
        static VTLogManager()
        {
            XmlConfigurator.Configure();
        }

        /// <summary>
        /// ロガーを取得する
        /// </summary>
        /// <param name="type">ログを出力するクラス</param>
        /// <returns>ロガー</returns>
        public static IVTLogger getLogger(Type type)
        {
            return new VTLogger(LogManager.GetLogger(type));
        }

        /// <summary>
        /// 呼び出し元メソッドの開始を書き込み、Disposeで終了を書き込む
        /// </summary>
        /// <param name="log">ロガー</param>
        /// <returns>メソッドの終了を書き込むオブジェクト</returns>
        public static IDisposable getMethodLogger(IVTLogger log)
        {
            // Frame 1 is the method that called getMethodLogger, so the log shows that caller's
            // name.
            return new VTMethodLogger(log, new StackFrame(1).GetMethod().Name);
        }

        /// <summary>
        /// log4netのロガー
        /// </summary>
        private class VTLogger : IVTLogger
        {
            private ILog _log;

            public VTLogger(ILog log)
            {
                _log = log;
            }

            /// <summary>
            /// Each call goes to the matching log4net level and passes the exception on where one
            /// is given; there is no error level here.
            /// </summary>
            public void debug(string message) { _log.Debug(message); }
            public void debug(string message, Exception e) { _log.Debug(message, e); }
            public void info(string message) { _log.Info(message); }
            public void info(string message, Exception e) { _log.Info(message, e); }
            public void warn(string message) { _log.Warn(message); }
            public void warn(string message, Exception e) { _log.Warn(message, e); }
            public void fatal(string message) { _log.Fatal(message); }
            public void fatal(string message, Exception e) { _log.Fatal(message, e); }
            public void Dispose() { }
        }

        /// <summary>
        /// メソッドの開始・終了ログ
        /// </summary>
        private class VTMethodLogger : IDisposable
        {
            private IVTLogger _log;
            private string _method;

            public VTMethodLogger(IVTLogger log, string method)
            {
                _log = log;
                _method = method;
                // Start is written here and end in Dispose, so a using block logs both even when
                // its body throws.
                _log.debug(_method + " start");
            }

            public void Dispose()
            {
                _log.debug(_method + " end");
            }
        }
    }
}
