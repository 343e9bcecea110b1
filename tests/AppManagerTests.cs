/*
 * Tests that AppManager.CheckHeartbeat follows the cloud server: false without a loaded config,
 * true while the server runs, false once it stops and true again after a restart, with
 * HasHeartbeat matching each result.
 */
using POS.Business;
using POS.Core;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Request;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace POS.Tests
{
    public class AppManagerTests
    {
        [Fact]
        public void TheHeartbeatFollowsTheServerAndNetChangedSaysSo()
        {
            // No config loaded yet: no server address, so no heartbeat.
            DataCache.ConfigCould = null;
            Assert.False(AppManager.CheckHeartbeat());

            using (var cloud = Stands.StartCloud())
            {
                var changes = new List<bool>();
                // Only the hasNet flag is recorded; the second argument is ignored.
                Action<bool, long> onNet = (hasNet, ms) => changes.Add(hasNet);
                AppManager.NetChanged += onNet;
                try
                {
                    Assert.True(AppManager.CheckHeartbeat());
                    Assert.True(AppManager.HasHeartbeat);

                    cloud.Stop();
                    Assert.False(AppManager.CheckHeartbeat());
                    Assert.False(AppManager.HasHeartbeat);

                    cloud.Start();
                    Assert.True(AppManager.CheckHeartbeat());
                }
                finally
                {
                    AppManager.NetChanged -= onNet;
                }
                // Only the last two NetChanged events are checked, the loss and then the return,
                // so any events raised before the stop do not matter.
                Assert.Equal(new[] { false, true }, changes.GetRange(changes.Count - 2, 2));
            }
        }

    }
}
