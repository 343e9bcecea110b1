/*
 * Tests the offline activation check against a pos.dat written by DataManager.SaveConfig. A
 * disabled config and an expired one each give AuthState.Error with their own message, and content
 * that is not a pos.dat gives ToAuth. The separate part assembly's Main is also run to show that
 * it prints the saved file's JSON. SaveRefusedConfig clears DataCache.ConfigCould after saving, so
 * each Checked call has to load the config back from the file.
 */
using POS.Core;
using POS.Data.Cache;
using POS.Data.Entity;
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace POS.Tests
{
    public class ActivationTests
    {
        /// <summary>
        /// Writes pos.dat as the program does, from a config that the check must refuse.
        /// </summary>
        static void SaveRefusedConfig(bool isCanUse, DateTime vaildTime)
        {
            DataCache.ConfigCould = new ConfigCould { machineNo = "M-01", isCanUse = isCanUse, vaildTime = vaildTime };
            DataManager.SaveConfig().Wait();
            // Cleared so the next Checked call cannot pass on the config held in memory; the later
            // assertion on machineNo then shows it was reloaded from pos.dat.
            DataCache.ConfigCould = null;
        }

        [Fact]
        public void OfflineCheckReadsPosDatAndRefusesADisabledOrExpiredConfig()
        {
            CrmManager.BaseUri = "http://127.0.0.1:9";

            SaveRefusedConfig(false, DateTime.Now.AddYears(1));
            Assert.Equal(AuthState.Error, AuthManager.Checked("00AABBCCDDEE", out string msg));
            Assert.Equal("软件被禁止使用！", msg);
            Assert.Equal("M-01", DataCache.ConfigCould.machineNo);

            SaveRefusedConfig(true, DateTime.Now.AddDays(-1));
            Assert.Equal(AuthState.Error, AuthManager.Checked("00AABBCCDDEE", out msg));
            Assert.Equal("该设备已超过有效期，已停止使用！", msg);

            // A file that cannot be read as a pos.dat is expected to send the check back to
            // authorisation (ToAuth) rather than report Error.
            File.WriteAllText(AppCache.DatPath, "not a pos.dat");
            Assert.Equal(AuthState.ToAuth, AuthManager.Checked("00AABBCCDDEE", out msg));
        }

        /// <summary>
        /// What the pos.dat tool (part) prints for the program's pos.dat.
        /// </summary>
        internal static string PrintPosDat()
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // Main is looked up as a non-public static method and given the pos.dat path as
                // its only argument; the console is swapped before and restored in finally, even
                // when Invoke throws.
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
        public void TheToolPrintsThePlainTextOfAPosDat()
        {
            SaveRefusedConfig(false, new DateTime(2020, 1, 1));
            var output = PrintPosDat();
            Assert.Contains("\"machineNo\":\"M-01\"", output);
            Assert.Contains("\"isCanUse\":false", output);
        }
    }
}
