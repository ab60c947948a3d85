/*
 * Appends log text to four fixed files under the directory named by the LogRootDir app setting,
 * one file each for debug, info, error and warning. Every public method checks its Is...Enabled
 * flag first. All of these flags return IsDebugMode, which is always true here, so every call
 * writes. Writes happen under one static lock. The root directory is read from configuration once
 * and then kept in a static field. The directory itself has to exist, since File.AppendAllText
 * creates the file but not its folder.
 */
using System;
using System.Configuration;
using System.IO;
using dormetro.tds.Common.Exceptions;

namespace dormetro.tds.Common.Log
{
    public class FileLogHelper
    {
        /*
         日志类：写日志至文件

         需在appSettings中配置LogRootDir（日志根目录）
         */

        #region configuration的代码

        private static string _RootPath = "";

        //多个线程同时写日志时，逐个打开文件
        private static readonly object _FileLock = new object();

        public static bool IsDebugMode
        {
            get
            {
                return true;
            }
        }

        private static string RootPath
        {
            get
            {
                // The value is cached only after a non-empty read, so while the setting is
                // missing, each access reads configuration again and throws QmException.
                if (string.IsNullOrEmpty(_RootPath))
                {
                    _RootPath = ConfigurationManager.AppSettings["LogRootDir"];
                }

                if (string.IsNullOrEmpty(_RootPath))
                {
                    throw new QmException("未配置日志根目录");
                }

                return _RootPath;
            }
        }

        private static string _LogFilePath
        {
            get
            {
                // With LogRootDir set to C:\Logs this gives C:\Logs\FileLogInfo.log; a trailing
                // backslash in the setting is not trimmed.
                return RootPath + "\\FileLogInfo.log";
            }
        }

        private static string _InfoFilePath
        {
            get
            {
                return RootPath + "\\FileInfoInfo.log";
            }
        }

        private static string _ErrorFilePath
        {
            get
            {
                return RootPath + "\\FileErrorInfo.log";
            }
        }

        private static string _WaringFilePath
        {
            get
            {
                return RootPath + "\\FileWaringInfo.log";
            }
        }

        public static bool IsDebugEnabled
        {
            get
            {
                return IsDebugMode;
            }
        }

        public static bool IsErrorEnabled
        {
            get
            {
                return IsDebugMode;
            }
        }

        public static bool IsFatalEnabled
        {
            get
            {
                return IsDebugMode;
            }
        }

        public static bool IsInfoEnabled
        {
            get
            {
                return IsDebugMode;
            }
        }

        public static bool IsWarnEnabled
        {
            get
            {
                return IsDebugMode;
            }
        }
        #endregion
        public static void Debug(string content)
        {
            if (IsDebugEnabled)
            {
                // Each line ends with "\n" only, not Environment.NewLine. Each call opens, appends
                // to and closes the file, one thread at a time.
                lock (_FileLock)
                {
                    File.AppendAllText(_LogFilePath, content + "\n");
                }
            }
        }


        public static void Info(string content)
        {
            if (IsInfoEnabled)
            {
                lock (_FileLock)
                {
                    File.AppendAllText(_InfoFilePath, content + "\n");
                }
            }
        }

        public static void Error(string content)
        {
            // Passing null writes only the content line.
            Error(content, null);
        }

        public static void Error(string content, Exception ex)
        {
            if (IsErrorEnabled)
            {
                // One lock covers all three appends, so another thread's entry cannot land between
                // a message and its exception details. It is the same lock for every file, so
                // writes to different log files also wait for each other.
                lock (_FileLock)
                {
                    File.AppendAllText(_ErrorFilePath, content + "\n");
                    if (ex != null)
                    {
                        File.AppendAllText(_ErrorFilePath, ex.Message + "\n");
                        // An exception that was never thrown has a null StackTrace, which makes
                        // this an empty line.
                        File.AppendAllText(_ErrorFilePath, ex.StackTrace + "\n");
                    }
                }
            }
        }

        public static void Waring(string content)
        {
            Waring(content, null);
        }

        public static void Waring(string content, Exception ex)
        {
            if (IsWarnEnabled)
            {
                lock (_FileLock)
                {
                    // Same layout as Error, written to FileWaringInfo.log.
                    File.AppendAllText(_WaringFilePath, content + "\n");
                    if (ex != null)
                    {
                        File.AppendAllText(_WaringFilePath, ex.Message + "\n");
                        File.AppendAllText(_WaringFilePath, ex.StackTrace + "\n");
                    }
                }
            }
        }
    }
}
