/*
 * Checks that Logger.Common.MethodName returns the name of the method calling it.
 */
using Xunit;

namespace LightningProtection.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void MethodName_returns_the_calling_method()
        {
            Assert.Equal(nameof(MethodName_returns_the_calling_method), Logger.Common.MethodName());
        }
    }
}
