/*
 * Attaches DserpExtension as the SOAP extension for the member it marks. Priority is stored as set
 * and is 0 until assigned.
 */
using System;
using System.Web.Services.Protocols;

namespace dormetro.tds.WS.Extension
{
    /// <summary>
    /// SOAP扩展特性
    /// </summary>
    public class DserpExtensionAttribute : SoapExtensionAttribute
    {
        int priority;

        public override Type ExtensionType
        {
            get { return typeof(DserpExtension); }
        }

        public override int Priority
        {
            get { return priority; }
            set { priority = value; }
        }
    }

}
