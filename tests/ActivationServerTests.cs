/*
 * Checks that while the cloud runs, AuthManager.Bind returns Error with the server's refusal
 * message and leaves DataCache.ConfigCould null, and that a later Checked for the same MAC returns
 * ToAuth with that same message.
 */
using POS.Core;
using POS.Data;
using POS.Data.Cache;
using Xunit;

namespace POS.Tests
{
    public class ActivationServerTests
    {
        [Fact]
        public void TheLicenceServerRefusesBindAndTheMessageComesBack()
        {
            using (var cloud = Stands.StartCloud())
            {
                DataCache.ConfigCould = null;

                Assert.Equal(AuthState.Error, AuthManager.Bind(new ConfigDto { machineNo = "M-01", mac = "00AABBCCDDEE" }, out string msg));
                Assert.Equal("设备未授权", msg);
                Assert.Null(DataCache.ConfigCould);

                Assert.Equal(AuthState.ToAuth, AuthManager.Checked("00AABBCCDDEE", out msg));
                Assert.Equal("设备未授权", msg);
            }
        }
    }
}
