/*
 * Checks the file logger and the log4net wrapper by reading back what they append under Logs.
 * NewLines counts a file's lines before the call and returns only the lines added, so the checks
 * hold however much earlier runs or tests have already written. Each level gets its own file,
 * lines written from many threads at once must all arrive, an exception adds its message and stack
 * lines, and the log4net wrapper must reach both a log4net appender and the same files.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using dormetro.tds.Common.Exceptions;
using dormetro.tds.Common.Log;
using log4net;
using log4net.Appender;
using log4net.Config;
using Xunit;

namespace dormetro.tds.Tests
{
    public class LogTests
    {
        // LogRootDir is "Logs" in the tests' App.config; the helper joins it with "\\".
        private static string LogFile(string name)
        {
            return Path.Combine("Logs", name);
        }

        private static string[] NewLines(string file, Action log)
        {
            int before = File.Exists(file) ? File.ReadAllLines(file).Length : 0;
            log();
            // Example: 10 lines before and one written gives Skip(10), leaving only the new line;
            // if nothing was written and the file never existed, ReadAllLines throws and the test
            // fails.
            return File.ReadAllLines(file).Skip(before).ToArray();
        }

        [Fact]
        public void FileLogWritesOneFilePerLevel()
        {
            Assert.Equal(new[] { "debug line" }, NewLines(LogFile("FileLogInfo.log"), () => FileLogHelper.Debug("debug line")));
            Assert.Equal(new[] { "info line" }, NewLines(LogFile("FileInfoInfo.log"), () => FileLogHelper.Info("info line")));
            Assert.Equal(new[] { "warn line" }, NewLines(LogFile("FileWaringInfo.log"), () => FileLogHelper.Waring("warn line")));
            Assert.Equal(new[] { "error line" }, NewLines(LogFile("FileErrorInfo.log"), () => FileLogHelper.Error("error line")));
        }

        [Fact]
        public void FileLogFromSeveralThreadsAtOnceKeepsEveryLine()
        {
            // 400 writes of the same text from the thread pool; exactly 400 matching lines must
            // appear, so a lost line or two writes merged onto one line fails it.
            string[] lines = NewLines(LogFile("FileInfoInfo.log"), () => Parallel.For(0, 400, i => FileLogHelper.Info("parallel line")));
            Assert.Equal(400, lines.Count(l => l == "parallel line"));
        }

        [Fact]
        public void FileLogErrorWithAnExceptionWritesItsMessageAndStack()
        {
            Exception thrown;
            try
            {
                throw new InvalidOperationException("boom");
            }
            catch (Exception ex)
            {
                thrown = ex;
            }
            string[] lines = NewLines(LogFile("FileErrorInfo.log"), () => FileLogHelper.Error("failed", thrown));
            // The error file gets the message, then the exception's message, then stack lines, the
            // first naming this test method because the exception was thrown here.
            Assert.Equal("failed", lines[0]);
            Assert.Equal("boom", lines[1]);
            Assert.Contains("FileLogErrorWithAnExceptionWritesItsMessageAndStack", lines[2]);
        }

        [Fact]
        public void Log4netHelperLogsToLog4netAndTheFileLog()
        {
            MemoryAppender memory = new MemoryAppender();
            // Attaches an in-memory appender to the repository of the helper's assembly, so events
            // logged through the wrapper can be inspected below.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Log4netHelper).Assembly), memory);

            string[] lines = NewLines(LogFile("FileInfoInfo.log"), () => Log4netHelper.Log(typeof(LogTests)).Info("through log4net"));
            Assert.Contains("through log4net", lines);
            Assert.Contains(memory.GetEvents(), e => e.RenderedMessage == "through log4net" && e.LoggerName == typeof(LogTests).FullName);
            // The wrapper hands back the same logger object each time for a given type.
            Assert.Same(Log4netHelper.Log(typeof(LogTests)), Log4netHelper.Log(typeof(LogTests)));

            lines = NewLines(LogFile("FileErrorInfo.log"), () => Log4netHelper.Log().Error("bad", new Exception("inner")));
            Assert.Equal(new[] { "bad", "inner" }, lines.Take(2));
            Assert.Contains(memory.GetEvents(), e => e.RenderedMessage == "bad" && e.ExceptionObject.Message == "inner");

            // A null type must raise the library's QmException.
            Assert.Throws<QmException>(() => Log4netHelper.Log(null));
        }
    }
}
