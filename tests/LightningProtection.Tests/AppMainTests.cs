/*
 * Checks that AppMain.LoggerShow writes one INFO line for a plain message and one ERROR line with
 * the exception's type and message, both into the file at FileLogger.LogFilePath.
 */
using Xunit;

namespace LightningProtection.Tests
{
    public class AppMainTests
    {
        [Fact]
        public void LoggerShow_writes_the_message_and_the_exception_into_the_log()
        {
            // A fresh GUID in each text picks out only this run's two lines from a log that other
            // tests also write to.
            string marker = Guid.NewGuid().ToString();

            AppMain.LoggerShow("сообщение " + marker);
            AppMain.LoggerShow("ошибка " + marker, new InvalidOperationException("причина " + marker));

            string[] lines = File.ReadAllLines(FileLogger.LogFilePath).Where(l => l.Contains(marker)).ToArray();
            Assert.Equal(2, lines.Length);
            Assert.Contains("INFO сообщение " + marker, lines[0]);
            Assert.Contains("ERROR ошибка " + marker, lines[1]);
            Assert.Contains("System.InvalidOperationException: причина " + marker, lines[1]);
        }
    }
}
