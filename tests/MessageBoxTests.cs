/*
 * Checks the caption and text of the boxes MessageBoxHelper shows, read through
 * MessageBoxes.Capture, which returns the caption and then the text. Every box must carry
 * MESSAGEBOXCAPTION; a number given alone is shown as its text, and an error box lists the
 * exception messages before the code.
 */
using System;
using dormetro.tds.Common;
using Xunit;

namespace dormetro.tds.Tests
{
    public class MessageBoxTests
    {
        [Fact]
        public void ShowsTextWithTheClassCaption()
        {
            Assert.Equal(new[] { MessageBoxHelper.MESSAGEBOXCAPTION, "保存成功" }, MessageBoxes.Capture(() => MessageBoxHelper.MessageBoxOK("保存成功")));
        }

        [Fact]
        public void ShowsACodeAsItsTextAfterTheException()
        {
            Assert.Equal(new[] { MessageBoxHelper.MESSAGEBOXCAPTION, "42" }, MessageBoxes.Capture(() => MessageBoxHelper.MessageBoxWarning(42)));
            Exception ex = new Exception("outer", new Exception("inner"));
            Assert.Equal("outer\ninner\n7\n\n53", MessageBoxes.Capture(() => MessageBoxHelper.MessageBoxError(7, ex, "p"))[1]);
        }

        [Fact]
        public void ErrorsByCodeOrByFormShowTheExceptionMessage()
        {
            Exception ex = new Exception("失败");
            Assert.Equal(new[] { MessageBoxHelper.MESSAGEBOXCAPTION, "失败\n9" }, MessageBoxes.Capture(() => MessageBoxHelper.MessageBoxError(9, ex)));
            // Given an object instead of a code, only the message is shown.
            Assert.Equal(new[] { MessageBoxHelper.MESSAGEBOXCAPTION, "失败" }, MessageBoxes.Capture(() => MessageBoxHelper.MessageBoxError(new object(), ex)));
        }
    }
}
