/*
 * Drives SerialManager.RunD3 against a Reader on one end of a socat pseudo-terminal pair and
 * checks the cards raised through CardOut. A card left on the reader is reported once, then again
 * after it is lifted and laid back and again after a replug, and a new D3Stand moves polling to
 * its own port. RunD8 reports the card given in the DECARD_CARD environment variable. D3Stand owns
 * the socat process, the Reader, a DataReceived pump and a CardOut subscription, and Dispose
 * undoes all four.
 */
using D3Reader;
using POS.Core.Serial;
using POS.Data.Cache;
using POS.Data.Entity;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using Xunit;

namespace POS.Tests
{
    /// <summary>
    /// RunD3 and RunD8 run once per process: each D3 test gives the running reader job a new port.
    /// </summary>
    public class CardReaderTests
    {
        [Fact]
        public void ACardLeftOnTheD3ReaderIsReadOnceAndAgainWhenLaidBackOrTheReaderIsPluggedBackIn()
        {
            using (var d3 = new D3Stand(12345678))
            {
                SerialManager.RunD3();
                Assert.Equal("0012345678", d3.NextCard(15000));
                // A card that stays on the reader must not be reported again within 1.5 seconds.
                Assert.Null(d3.NextCard(1500));

                d3.Reader.Card = null;
                // The pause lets polling see the empty reader before the card returns, so the card
                // counts as laid back.
                Thread.Sleep(800);
                d3.Reader.Card = 12345678;
                Assert.Equal("0012345678", d3.NextCard(3000));

                d3.Replug();
                Assert.Equal("0012345678", d3.NextCard(15000));
            }
        }

        [Fact]
        public void WhenD3SerialChangesTheOldPortIsNoLongerPolled()
        {
            using (var old = new D3Stand(1111))
            {
                SerialManager.RunD3();
                Assert.Equal("0000001111", old.NextCard(15000));
                using (var d3 = new D3Stand(2222))
                {
                    Assert.Equal("0000002222", d3.NextCard(15000));
                    // Received is the old reader's count of what reached it; once the config
                    // points at the new port it must not grow over a second.
                    int polled = old.Reader.Received;
                    Thread.Sleep(1000);
                    Assert.Equal(polled, old.Reader.Received);
                }
            }
        }

        [Fact]
        public void RunD8ReadsTheCardOnTheReaderIntoCardOut()
        {
            var cards = new BlockingCollection<string>();
            Action<string> onCard = cards.Add;
            SerialManager.CardOut += onCard;
            // The card number is expected back zero-padded to ten digits, as 0305419896.
            Environment.SetEnvironmentVariable("DECARD_CARD", "305419896");
            try
            {
                SerialManager.RunD8();
                Assert.True(cards.TryTake(out string card, 10000));
                Assert.Equal("0305419896", card);
            }
            finally
            {
                SerialManager.CardOut -= onCard;
                Environment.SetEnvironmentVariable("DECARD_CARD", null);
            }
        }

        /// <summary>
        /// The D3 reader stand-in on one end of a socat pty pair, the config's D3Serial on the other, and
        /// the cards that CardOut raises.
        /// </summary>
        sealed class D3Stand : IDisposable
        {
            /// <summary>
            /// SerialManager's private static D3S is read through reflection to find the port that
            /// is currently polled.
            /// </summary>
            static readonly FieldInfo D3S = typeof(SerialManager).GetField("D3S", BindingFlags.NonPublic | BindingFlags.Static);
            readonly string readerEnd, posEnd;
            Process socat;
            readonly IDisposable pump;
            readonly BlockingCollection<string> cards = new BlockingCollection<string>();

            public Reader Reader { get; private set; }

            public D3Stand(uint card)
            {
                var name = Path.Combine(Stands.TempDir("d3"), "tty");
                readerEnd = name + "-reader";
                posEnd = name + "-pos";
                Plug(card);
                DataCache.ConfigCould = new ConfigCould { D3Serial = posEnd };
                // Mono's SerialPort never raises DataReceived: raise it for the D3 reader's port as Windows does.
                pump = DataReceivedPump.Start(() =>
                {
                    // The pump gets the D3S object's Serial port only while its PortName is this
                    // stand's pos end, so an older or newer stand's port is not pumped.
                    var d3 = D3S.GetValue(null);
                    var serial = (SerialPort)d3?.GetType().GetField("Serial").GetValue(d3);
                    return serial?.PortName == posEnd ? serial : null;
                });
                SerialManager.CardOut += cards.Add;
            }

            /// <summary>The next card CardOut raised, or null when none came within the time.</summary>
            public string NextCard(int milliseconds) => cards.TryTake(out string card, milliseconds) ? card : null;

            /// <summary>Pulls the reader's cable (its end of the pty pair goes) and plugs it in again.</summary>
            public void Replug()
            {
                Unplug();
                // Plugging back in keeps the card that was on the reader, so the same card should
                // be read again.
                Plug(Reader.Card);
            }

            void Plug(uint? card)
            {
                socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={readerEnd} pty,raw,echo=0,link={posEnd}") { UseShellExecute = false });
                // Waits up to 100 × 50 ms = 5 seconds for socat to create both links; the Reader
                // is started even if they never appear.
                for (int i = 0; i < 100 && !(File.Exists(readerEnd) && File.Exists(posEnd)); i++)
                    Thread.Sleep(50);
                Reader = new Reader(readerEnd, card) { Quiet = true };
                Reader.Start();
            }

            public void Dispose()
            {
                // Unsubscribes first, so cards raised after this stand is gone do not land in its
                // collection.
                SerialManager.CardOut -= cards.Add;
                pump.Dispose();
                Unplug();
            }

            void Unplug()
            {
                socat.Kill();
                socat.WaitForExit();
                Reader.Dispose();
                File.Delete(readerEnd);
                File.Delete(posEnd);
            }
        }
    }
}
