/*
 * Checks that a name's first SingleClient is not an existing client, that releasing lets a later
 * one start fresh, and that a second one sees existingClient while the first holds it.
 */
using Xunit;

namespace SetupBootstrapper.Tests
{
    public class SingleClientTests
    {
        [Fact]
        public void OnlyTheFirstInstanceOfANameRunsUntilItReleases()
        {
            var first = new SingleClient("SetupBootstrapperTests");
            Assert.False(first.existingClient);
            first.releaseMutex();

            var again = new SingleClient("SetupBootstrapperTests");
            Assert.False(again.existingClient);
            Assert.True(new SingleClient("SetupBootstrapperTests").existingClient);
            again.releaseMutex();
        }
    }
}
