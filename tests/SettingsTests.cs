/*
 * Tests the settings page and the full resync. SetViewModel.SaveCommand checks the values, then
 * saves them locally and sends the changed keys to the cloud. The tests watch the page's dialogs
 * and the files the server receives. A failed save is forced by putting a folder where the dat
 * file goes. The resync test deletes rows, then checks that SyncAllFull brings them back and
 * LoadDbData reloads the caches.
 */
using Newtonsoft.Json.Linq;
using POS.Business;
using POS.Common.Extensions;
using POS.Core;
using POS.Core.Sync;
using POS.Data;
using POS.Data.Cache;
using POS.Data.DB;
using POS.Data.Entity;
using POS.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace POS.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SaveRefusesAWrongValueThenKeepsAndSendsOnlyTheChangedKeys()
        {
            using (var cloud = Stands.StartCloud())
            {
                DataCache.ConfigCould.AI_IP = "http://127.0.0.1:8011/";
                var dialogs = ViewModels.UseDialogs();
                var vm = new SetViewModel();
                // A heart port of 0 is refused, so nothing is saved and the cached DishSimilarity
                // stays 80.
                vm.Config.DishSimilarity = 90;
                vm.Config.FM_Local_Heart_Port = 0;

                vm.SaveCommand.Execute();
                Assert.Equal("请将参数填写正确", dialogs.Messages.Single());
                Assert.Equal(80, DataCache.ConfigCould.DishSimilarity);

                vm.Config.FM_Local_Heart_Port = 8899;
                vm.SaveCommand.Execute();
                var received = Path.Combine(cloud.DataDir, "received", "config_mobile.json");
                // Waits up to 10 s for both the second message and the file the server received.
                for (int i = 0; i < 100 && !(dialogs.Messages.Count == 2 && File.Exists(received)); i++) Thread.Sleep(100);

                Assert.Equal("保存成功！", dialogs.Messages.Last());
                // Under machine M-01 the server got only the two changed keys plus UPDATETIME,
                // compared in ordinal order.
                var kept = (JObject)JObject.Parse(File.ReadAllText(received))["M-01"];
                Assert.Equal(new[] { "DishSimilarity", "FM_Local_Heart_Port", "UPDATETIME" }, kept.Properties().Select(p => p.Name).OrderBy(x => x, StringComparer.Ordinal));
                Assert.Equal("90", (string)kept["DishSimilarity"]);
                var dat = ActivationTests.PrintPosDat();
                Assert.Contains("\"FM_Local_Heart_Port\":8899", dat);
                Assert.Contains("\"isCanUse\":false", dat);
            }
        }

        [Fact]
        public async Task AFailedSaveReachesTheCallerAndThePageSaysSoAndKeepsTheCache()
        {
            DataCache.ConfigCould = new ConfigCould { machineNo = "M-01", serverIp = "http://127.0.0.1:18080", AI_IP = "http://127.0.0.1:8011" };
            // A directory at the dat path makes writing the file throw.
            File.Delete(AppCache.DatPath);
            Directory.CreateDirectory(AppCache.DatPath);
            try
            {
                // SaveConfig lets the exception reach its caller.
                await Assert.ThrowsAnyAsync<Exception>(() => DataManager.SaveConfig());

                var dialogs = ViewModels.UseDialogs();
                var vm = new SetViewModel();
                vm.Config.DishSimilarity = 90;
                vm.SaveCommand.Execute();
                // The page must report the failure and leave the cache at 80.
                for (int i = 0; i < 50 && dialogs.Messages.Count == 0; i++) await Task.Delay(100);
                Assert.Equal("保存失败", dialogs.Messages.Single());
                Assert.Equal(80, DataCache.ConfigCould.DishSimilarity);
            }
            finally
            {
                // Removes the directory so later tests can write the dat file.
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
                // Deletes one commodity and one mealtime. MealtimeList is cleared so the count
                // below proves a reload.
                DbBaseManager.Execute("DELETE FROM tf_erp_commodity WHERE CI_ID = '1001'");
                DbBaseManager.Execute("DELETE FROM tf_mealtimes WHERE MT_ID = '3'");
                DataCache.MealtimeList = null;

                DataDown.SyncAllFull();
                await DataManager.LoadDbData();

                // The full sync restored 1001 at price 12, and the reload shows all 3 mealtimes.
                Assert.Equal(12, ErpCommodityDBM.GetCommodity("1001").SALE_PRICE);
                Assert.Equal(3, DataCache.MealtimeList.Count);
            }
        }
    }
}
