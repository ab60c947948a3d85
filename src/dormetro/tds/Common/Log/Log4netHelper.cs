/*
 * Hands out one cached logger wrapper per type, and each wrapper writes every message both to
 * log4net and to FileLogHelper. Log(Type) adds a type to the shared static map on its first use
 * and logs the addition. Afterwards it returns the same instance for that type. Log() uses the
 * wrapper's own type as the key.
 */
using System;
using dormetro.tds.Common.Exceptions;
using dormetro.tds.Common;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using log4net;
using dormetro.tds.Common.Log;

namespace dormetro.tds.Common.Log
{
    public class Log4netHelper
    {
        /// <summary>
        /// 当前类型
        /// </summary>
        private static Dictionary<Type,Log4netHelper> _LogMap = new Dictionary<Type,Log4netHelper>();
        /// <summary>
        /// 调用函数获取类型值
        /// </summary>
        /// <returns></returns>
        public static Log4netHelper Log()
        {
            return Log(typeof(Log4netHelper));
        }
        /// <summary>
        /// 增加类型
        /// </summary>
        /// <param name="objType"></param>
        /// <returns></returns>
        //多个线程同时增加类型时逐个进行
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static Log4netHelper Log(Type objType)
        {
            // A null type throws QmException. A type already in the map returns the cached wrapper
            // without logging again.
            if (objType != null)
            {
                if (!_LogMap.ContainsKey(objType))
                {
                    _LogMap.Add(objType, new Log4netHelper(objType));
                    // Goes through the new wrapper, so it reaches log4net and FileLogHelper; the
                    // next line writes a second entry to FileLogHelper.
                    _LogMap[objType].Info("Add Log:" + objType);
                    FileLogHelper.Debug("Add Log:" + objType+";"+_LogMap[objType]);
                }
            }
            else
            {
                throw new QmException("类型不能为空！");
            }
            return _LogMap[objType];
        }
        private ILog _logObj = null;
        private Log4netHelper(Type objType)
        {
            this._logObj = LogManager.GetLogger(objType);
        }
        /// <summary>
        /// 打印调试信息
        /// </summary>
        /// <param name="content">调试内容</param>
        public void Debug(string content)
        {
            _logObj.Debug(content);
            FileLogHelper.Debug(content);
        }
 
        /// <summary>
        /// 打印提示信息
        /// </summary>
        /// <param name="content">提示内容</param>
        public void Info(string content)
        {
            _logObj.Info(content);
            FileLogHelper.Info(content);
        }
 
        /// <summary>
        /// 打印错误信息
        /// </summary>
        /// <param name="content">错误内容</param>
        public void Error(string content)
        {
            _logObj.Error(content);
            FileLogHelper.Error(content);
        }
 
        /// <summary>
        /// 打印错误信息
        /// </summary>
        /// <param name="content">内容</param>
        public void Error(string content, Exception ex)
        {
            _logObj.Error(content, ex);
            FileLogHelper.Error(content, ex);
        }

    }
}
