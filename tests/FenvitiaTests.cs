using Fenvitia.FuFen;
using Fenvitia.Machine;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using Xunit;

namespace POS.Tests
{
    public class FenvitiaTests
    {
        static DeductionDto Dto(string payOrderNo, string userAccount, decimal payMoney) => new DeductionDto
        {
            payOrderNo = payOrderNo,
            userAccount = userAccount,
            accountType = "1",
            payMoney = payMoney,
            payTime = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
        };

        static decimal Points(PointsServer.Server points, string account) =>
            (decimal)JObject.Parse(File.ReadAllText(Path.Combine(points.DataDir, "points.json")))["accounts"][account];

        [Fact]
        public void DeductionLowersThePointsByTheAmount()
        {
            int port = Stands.FreePort();
            using (var points = new PointsServer.Server { Quiet = true })
            {
                points.Start(port, Stands.CopySeed("PointsServer"));
                FuFenService.BaseUri = points.BaseUrl;

                var res = FuFenService.Deduction(Dto("P0001", "13900000002", 12.00m));
                Assert.True(res.status, res.msg);
                Assert.Equal(12.00m, res.realFee);
                Assert.Equal(8.50m, res.lastFee);
                Assert.Equal(8.50m, Points(points, "13900000002"));
            }
        }

        [Fact]
        public void FenvitiaJsonIsLoadedAndSavedBesideTheProgramWhateverTheWorkingFolder()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fenvitia.json");
            var shipped = File.ReadAllText(file);
            var cwd = Environment.CurrentDirectory;
            var elsewhere = Stands.TempDir("cwd");
            Environment.CurrentDirectory = elsewhere;
            try
            {
                FenvitiaConfig.Load();
                Assert.Equal((string)JObject.Parse(shipped)["RSA_Public_Key"], FenvitiaConfig.fenvitiaConfig.RSA_Public_Key);

                FenvitiaConfig.AddRecentTeps("T9");
                FenvitiaConfig.Load();
                Assert.Equal("T9", FenvitiaConfig.fenvitiaConfig.RecentTepsIds[0]);
                Assert.Contains("\"T9\"", File.ReadAllText(file));
                Assert.False(File.Exists(Path.Combine(elsewhere, "fenvitia.json")));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                File.WriteAllText(file, shipped);
                FenvitiaConfig.Load();
            }
        }
    }
}
