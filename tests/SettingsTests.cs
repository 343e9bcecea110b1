using Newtonsoft.Json.Linq;
using POS.Business;
using POS.Common.Extensions;
using POS.Core;
using POS.Core.Sync;
using POS.Data;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Entity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace POS.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The keys whose text differs, as SetViewModel's save compares the edited copy with the cache.
        /// </summary>
        static List<KeyValuePair> Changes(ConfigCould edited, ConfigCould cached)
        {
            var old = cached.ToDictionary();
            return edited.ToDictionary()
                .Where(x => !(x.Value ?? "").Equals(old.TryGetValue(x.Key, out var o) ? o ?? "" : ""))
                .Select(x => new KeyValuePair { englishValue = x.Key, parameterValue = x.Value }).ToList();
        }

        static string PrintPosDat()
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Assembly.Load("part").GetType("Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic)
                    .Invoke(null, new object[] { new[] { AppCache.DatPath } });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public async Task AWrongValueHasItsErrorAndASaveKeepsAndSendsOnlyTheChangedKeys()
        {
            using (var cloud = Stands.StartCloud())
            {
                DataCache.ConfigCould.AI_IP = "http://127.0.0.1:8011/";
                var config = (ConfigCould)DataCache.ConfigCould.Clone();
                config.DishSimilarity = 90;
                config.FM_Remote_IP = "192.168.1.20";
                config.FM_Local_Heart_Port = 0;

                Assert.Equal("不能小于 1", Assert.Single(config.Errors, e => e.Key == nameof(ConfigCould.FM_Local_Heart_Port)).Value);
                Assert.Single(config.Errors);

                config.FM_Local_Heart_Port = 8899;
                Assert.Empty(config.Errors);
                var changes = Changes(config, DataCache.ConfigCould);
                Assert.Equal(new[] { "DishSimilarity", "FM_Local_Heart_Port", "FM_Remote_IP" }, changes.Select(x => x.englishValue).OrderBy(x => x, StringComparer.Ordinal));

                DataCache.ConfigCould = config;
                await DataManager.SaveConfig();
                Assert.True(DataManager.UploadConfig(changes));

                var kept = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(cloud.DataDir, "received", "config_mobile.json")))["M-01"];
                Assert.Equal(new[] { "DishSimilarity", "FM_Local_Heart_Port", "FM_Remote_IP", "UPDATETIME" }, kept.Properties().Select(p => p.Name).OrderBy(x => x, StringComparer.Ordinal));
                Assert.Equal("90", (string)kept["DishSimilarity"]);
                Assert.Equal("8899", (string)kept["FM_Local_Heart_Port"]);
                var dat = PrintPosDat();
                Assert.Contains("\"FM_Remote_IP\":\"192.168.1.20\"", dat);
                Assert.Contains("\"FM_Local_Heart_Port\":8899", dat);
                Assert.Contains("\"isCanUse\":false", dat);
            }
        }

        [Fact]
        public async Task AFailedSaveReachesTheCaller()
        {
            DataCache.ConfigCould = new ConfigCould { machineNo = "M-01" };
            File.Delete(AppCache.DatPath);
            Directory.CreateDirectory(AppCache.DatPath);
            try
            {
                await Assert.ThrowsAnyAsync<Exception>(() => DataManager.SaveConfig());
            }
            finally
            {
                Directory.Delete(AppCache.DatPath);
            }
        }

        [Fact]
        public async Task ReSyncBringsBackEveryRowAndReloadsTheCaches()
        {
            using (var cloud = Stands.StartCloud())
            {
                TestDb.Reset();
                DataDown.SyncAll();
                DbBaseManager.Execute("DELETE FROM tf_erp_commodity WHERE CI_ID = '1001'");
                DbBaseManager.Execute("DELETE FROM tf_mealtimes WHERE MT_ID = '3'");
                DataCache.MealtimeList = null;

                DataDown.SyncAllFull();
                await DataManager.LoadDbData();

                Assert.Equal(12, ErpCommodityDBM.GetCommodity("1001").SALE_PRICE);
                Assert.Equal(3, DataCache.MealtimeList.Count);
            }
        }
    }
}
