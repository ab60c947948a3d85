using System.IO;
using System.Runtime.CompilerServices;
using dormetro.tds.Common.Log;

// Mono's ConfigurationManager and Windows Forms are not safe to start from several threads at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace dormetro.tds.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// Once System.Web is used (HttpUtility), Mono reads appSettings from the test host's own
        /// config instead of the tests' App.config. FileLogHelper keeps LogRootDir once read, so
        /// it is read here, before any test.
        /// </summary>
        [ModuleInitializer]
        internal static void ReadLogRootDir()
        {
            Directory.CreateDirectory("Logs");
            FileLogHelper.Debug("tests start");
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
