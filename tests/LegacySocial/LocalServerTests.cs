/*
 * Checks LocalServer's redirect rule: an address on another host keeps its path and query but goes
 * to the configured loopback address, while loopback and empty addresses come back unchanged. The
 * constructor sets the address and Dispose clears it, so the shared static holds no value between
 * tests.
 */
using CyneRa.Legacy;
using Xunit;

namespace Tests.LegacySocial
{
    /// <summary>The rule every server request rests on: the servers the code names are reached on this machine.</summary>
    public class LocalServerTests : System.IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each one starts with this address.
        /// </summary>
        public LocalServerTests() { LocalServer.Address = "http://127.0.0.1:8123/"; }

        public void Dispose() { LocalServer.Address = null; }

        [Fact]
        public void AServerTheCodeNamesIsReachedOnThisMachineWithItsPathAndQuery()
        {
            Assert.Equal("http://127.0.0.1:8123/gateway.php?method=AppOpen&version=v1", LocalServer.Redirect("https://3d.appserver.example/gateway.php?method=AppOpen&version=v1"));
            Assert.Equal("http://127.0.0.1:8123/oauth2/v4/token", LocalServer.Redirect("https://www.googleapis.com/oauth2/v4/token"));
            // A bare host with no path gives just the configured address, its trailing slash
            // included.
            Assert.Equal("http://127.0.0.1:8123/", LocalServer.Redirect("https://regional-app.example/"));
        }

        [Fact]
        public void AddressesAlreadyOnThisMachineAndEmptyOnesAreKept()
        {
            Assert.Equal("http://127.0.0.1:5000/cb?code=1", LocalServer.Redirect("http://127.0.0.1:5000/cb?code=1"));
            Assert.Equal("http://localhost:7/x", LocalServer.Redirect("http://localhost:7/x"));
            Assert.Equal("", LocalServer.Redirect(""));
        }

        [Fact]
        public void ByDefaultTheAddressIsALoopbackPortWhereNothingAnswers()
        {
            // Cleared here and with the environment variable unset, the address must come from
            // DefaultAddress.
            LocalServer.Address = null;
            var saved = System.Environment.GetEnvironmentVariable("CYNERA_SERVER_ADDRESS");
            System.Environment.SetEnvironmentVariable("CYNERA_SERVER_ADDRESS", null);
            try
            {
                Assert.Equal(LocalServer.DefaultAddress, LocalServer.Address);
                Assert.True(new System.Uri(LocalServer.Address).IsLoopback);
            }
            finally { System.Environment.SetEnvironmentVariable("CYNERA_SERVER_ADDRESS", saved); }
        }
    }
}
