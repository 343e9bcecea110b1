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

        /// <summary>
        /// A new folder of its own under the temp folder.
        /// </summary>
        public static string TempDir(string prefix)
        {
            var dir = Path.Combine(Path.GetTempPath(), "pos-tests", prefix + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A TCP port on 127.0.0.1 that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Makes the image the only camera of the AForge stand-in, which plays it in a loop.
        /// </summary>
        public static void PlayAsCamera(string image)
        {
            var camera = Path.Combine(TempDir("cameras"), "0");
            Directory.CreateDirectory(camera);
            File.Copy(image, Path.Combine(camera, Path.GetFileName(image)));
            Environment.SetEnvironmentVariable("AFORGE_CAMERAS", Path.GetDirectoryName(camera));
        }

        public static string CopySeed(string stub)
        {
            var source = Path.Combine(RepoDir, "stubs", stub, "data");
            var target = TempDir(stub);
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
        /// page: the start-up sync (DataDown), the first run of SyncManger and a heartbeat answered.
        /// </summary>
        public static CloudServer.Server StartCloudAndSync()
        {
            var cloud = StartCloud();
            TestDb.Reset();
            POS.Core.Sync.DataDown.SyncAll();
            SyncManger.SyncStart().Wait();
            DataManager.LoadDbData().Wait();
            Xunit.Assert.True(AppManager.CheckHeartbeat());
            return cloud;
        }
    }
}
