using POS.Core;
using POS.Data.Cache;
using POS.Data.Entity;
using System;
using System.IO;

namespace POS.Tests
{
    /// <summary>
    /// Test helper: starts the stand-ins of stubs/ in-process on a copy of their seed data, and puts a
    /// config into DataCache behind the activation check, as the tests begin.
    /// </summary>
    static class Stands
    {
        public static string RepoDir { get; } = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));

        public static string CopySeed(string stub)
        {
            var source = Path.Combine(RepoDir, "stubs", stub, "data");
            var target = Path.Combine(Path.GetTempPath(), "pos-tests", stub + "-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(target, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            return target;
        }

        /// <summary>
        /// The cloud stand-in, with CRM and the config's OCC address pointing at it.
        /// </summary>
        public static CloudServer.Server StartCloud()
        {
            var cloud = new CloudServer.Server(0, CopySeed("CloudServer")) { Quiet = true };
            cloud.Start();
            CrmManager.BaseUri = cloud.BaseUrl;
            DataCache.ConfigCould = new ConfigCould
            {
                machineNo = "M-01",
                clientCode = "C001",
                storeCode = "S001",
                StoreName = "测试门店",
                serverIp = cloud.BaseUrl,
            };
            return cloud;
        }

        /// <summary>
        /// The cloud stand-in and a local store synced from it, as the program has them on its home
        /// page: the start-up sync (DataDown) and the first run of SyncManger.
        /// </summary>
        public static CloudServer.Server StartCloudAndSync()
        {
            var cloud = StartCloud();
            TestDb.Reset();
            POS.Core.Sync.DataDown.SyncAll();
            SyncManger.SyncStart().Wait();
            DataManager.LoadDbData().Wait();
            return cloud;
        }
    }
}
