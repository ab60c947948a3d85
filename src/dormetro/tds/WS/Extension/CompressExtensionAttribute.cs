/*
 * Marks a web service method so that ASP.NET runs CompressExtension on its SOAP messages. The
 * attribute carries a compression level and a priority.
 */
using System;
using System.Web.Services.Protocols;

namespace dormetro.tds.WS.Extension
{
    /// <summary>
    /// SOAP扩展类。用于设置方法压缩功能
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CompressExtensionAttribute : System.Web.Services.Protocols.SoapExtensionAttribute
    {
        /// <summary>
        /// Backs Priority, which ASP.NET uses to order this extension among other SOAP extensions
        /// on the same method.
        /// </summary>
        private int _priority;

        /// <summary>
        /// Backs CompressLevel. There is no range check, so any int set on the attribute is stored
        /// as given.
        /// </summary>
        private int _level;

        //构造函数--将优先级设置为0，压缩级别设置为9
        public CompressExtensionAttribute()
        {
            _level = 9;
            _priority = 0;
        }

        public override Type ExtensionType
        {
            get { return typeof(CompressExtension); }
        }

        public int CompressLevel
        {
            get { return _level; }
            set { _level = value; }
        }

        public override int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

    }
}
