/*
 * Checks that a known key resolves to its embedded text and that an unknown key returns the key
 * itself.
 */
using NorsaVex.CVM.Common.Core.TextRepository;
using Xunit;

namespace NorsaVex.CVM.Tests
{
    public class TextRepositoryTests
    {
        [Fact]
        public void GetTextReadsTheEmbeddedResourceAndFallsBackToTheKey()
        {
            Assert.Equal("fehler aufgetreten", Runner.Instance.GetText("Test"));
            Assert.Equal("NoSuchKey", Runner.Instance.GetText("NoSuchKey"));
        }
    }
}
