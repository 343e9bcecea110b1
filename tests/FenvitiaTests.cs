/*
 * Tests the Fenvitia parts: points deduction through FuFenService against a local points server,
 * loading and saving fenvitia.json in the program folder, and the face machine's TCP framing and
 * heartbeat link. The deduction test points FuFenService.BaseUri at the server and reads the
 * balance back from that server's points.json. The config test moves the working folder and
 * restores the folder and the file in finally, so later tests see the shipped config. The face
 * machine test connects to fixed ports, 8890 for data and 8898 for heartbeats.
 */
using Fenvitia.FuFen;
using Fenvitia.Machine;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace POS.Tests
{
    public class FenvitiaTests
    {
        /// <summary>
        /// Builds a deduction with account type "1" and the current time in Unix milliseconds.
        /// Order number, account and amount come from the caller.
        /// </summary>
        static DeductionDto Dto(string payOrderNo, string userAccount, decimal payMoney) => new DeductionDto
        {
            payOrderNo = payOrderNo,
            userAccount = userAccount,
            accountType = "1",
            payMoney = payMoney,
            payTime = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
        };

        /// <summary>
        /// Reads an account's points straight from the server's file, e.g. accounts["13900000002"]
        /// reads 8.50 after the deduction test.
        /// </summary>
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

                // Deducts 12.00. realFee is the amount taken and lastFee what is left, and the
                // file agrees, so the server stored the change.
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
            // The path is built from the program's base folder, never from the working folder.
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fenvitia.json");
            var shipped = File.ReadAllText(file);
            var cwd = Environment.CurrentDirectory;
            var elsewhere = Stands.TempDir("cwd");
            // With the working folder moved to an empty temp folder, a relative path would miss
            // the file. The later checks prove Load and the save both use the base folder.
            Environment.CurrentDirectory = elsewhere;
            try
            {
                FenvitiaConfig.Load();
                Assert.Equal((string)JObject.Parse(shipped)["RSA_Public_Key"], FenvitiaConfig.fenvitiaConfig.RSA_Public_Key);

                // AddRecentTeps saves the file. Reloading then shows T9 at the head of
                // RecentTepsIds.
                FenvitiaConfig.AddRecentTeps("T9");
                FenvitiaConfig.Load();
                Assert.Equal("T9", FenvitiaConfig.fenvitiaConfig.RecentTepsIds[0]);
                Assert.Contains("\"T9\"", File.ReadAllText(file));
                Assert.False(File.Exists(Path.Combine(elsewhere, "fenvitia.json")));

                // A file that fails to load is not saved over with what is in memory.
                var broken = shipped.Substring(0, shipped.Length / 2);
                File.WriteAllText(file, broken);
                FenvitiaConfig.Load();
                FenvitiaConfig.AddRecentTeps("T8");
                // The file still holds exactly the broken text, so the add after a failed load did
                // not write.
                Assert.Equal(broken, File.ReadAllText(file));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                // Puts back the shipped file and reloads, so the static config matches it for
                // later tests.
                File.WriteAllText(file, shipped);
                FenvitiaConfig.Load();
            }
        }

        [Fact]
        public void FaceMachineHandlesEachWholeMessageAndEndsADroppedHeartbeatLink()
        {
            var paid = new BlockingCollection<string>();
            var icons = new BlockingCollection<int>();
            // Each PayFace event queues its person_no, so the order of handling can be checked.
            Action<object, PayFaceRes> onPay = (s, r) => paid.Add(r.person_no);
            Action<int, string> onIcon = (i, s) => icons.Add(i);
            FaceMachine.Instance.PayFace += onPay;
            FaceMachine.Instance.Init();
            try
            {
                using (var data = new TcpClient("127.0.0.1", 8890))
                {
                    void Send(string text)
                    {
                        var bytes = Encoding.UTF8.GetBytes(text);
                        data.GetStream().Write(bytes, 0, bytes.Length);
                        // The pause lets each Send arrive as a separate read.
                        Thread.Sleep(200);
                    }
                    // One write carries two whole frames, then one frame is split over two writes.
                    // P1, P2 and P3 must come out in that order.
                    Send("{\"method\":\"pay/face\",\"person_no\":\"P1\"}####{\"method\":\"pay/face\",\"person_no\":\"P2\"}####");
                    Send("{\"method\":\"pay/fa");
                    Send("ce\",\"person_no\":\"P3\"}####");
                    foreach (var person in new[] { "P1", "P2", "P3" })
                    {
                        Assert.True(paid.TryTake(out var got, 5000), person);
                        Assert.Equal(person, got);
                    }

                    // Subscribed only now, so the pay traffic above adds no icon events.
                    FaceMachine.Instance.FaceIconChanged += onIcon;
                    using (var heart = new TcpClient("127.0.0.1", 8898))
                    {
                        var bytes = Encoding.UTF8.GetBytes("{\"method\":\"heart\"}####");
                        heart.GetStream().Write(bytes, 0, bytes.Length);
                        // A heartbeat on port 8898 raises icon state 1.
                        Assert.True(icons.TryTake(out var up, 5000));
                        Assert.Equal(1, up);
                        // Linger on with 0 s makes the dispose reset the connection instead of
                        // closing it. The face machine sees a dropped link and reports 0.
                        heart.LingerState = new LingerOption(true, 0);
                    }
                    Assert.True(icons.TryTake(out var down, 5000));
                    Assert.Equal(0, down);
                }
            }
            finally
            {
                FaceMachine.Instance.PayFace -= onPay;
                FaceMachine.Instance.FaceIconChanged -= onIcon;
            }
        }
    }
}
