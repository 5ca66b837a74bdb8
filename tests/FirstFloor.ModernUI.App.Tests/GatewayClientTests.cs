/*
 * Runs the app's gateway clients against a local Gateway process. The class fixture builds and
 * starts the Gateway project from the stubs folder once for all tests in the class. It then waits
 * until the configured SOAP endpoint's port accepts connections, and kills the process when the
 * class is done. The tests call the settings and transaction services over that endpoint and check
 * the values the process returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using FirstFloor.ModernUI.App.TransactionsWebService;
using Obdator.Genius.Winform.HTTP;
using Xunit;

namespace FirstFloor.ModernUI.App.Tests
{
    /// <summary>
    /// The gateway clients, at the endpoints App.config names, answered by the gateway stand-in.
    /// </summary>
    public class GatewayClientTests : IClassFixture<GatewayClientTests.StandIn>
    {
        public class StandIn : IDisposable
        {
            private readonly Process _process;

            public StandIn()
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "Gateway")))
                    dir = dir.Parent;
                string project = Path.Combine(dir.FullName, "stubs", "Gateway");
                // The port to wait on is read from the client's configured endpoint, so the
                // process must listen at that same host and port.
                var address = TransactionsService.MustangSoapClient.Endpoint.Address.Uri;
                // WaitForExit blocks until the build finishes, so the run below starts from fresh
                // output in bin/test.
                Process.Start(new ProcessStartInfo("dotnet", "build -v q -o bin/test") { WorkingDirectory = project, UseShellExecute = false }).WaitForExit();
                _process = Process.Start(new ProcessStartInfo("dotnet", "bin/test/Gateway.dll") { WorkingDirectory = project, UseShellExecute = false });
                // Tries up to 100 connections, sleeping 200 ms after each failure, about 20
                // seconds in all. If the port never opens, the constructor returns anyway and the
                // tests fail at their calls.
                for (int i = 0; i < 100; i++, Thread.Sleep(200))
                {
                    try { new TcpClient(address.Host, address.Port).Close(); return; } catch (SocketException) { }
                }
            }

            public void Dispose() => _process.Kill();
        }

        [Fact]
        public void UpdateSettingsAreStampedWithThePlainSerialNumber()
        {
            // SerialNumber is expected to echo the plain first argument, not the second.
            var settings = TransactionsService.UpdateSettings("WSC101608777777", "hash-of-serial");
            Assert.Equal("WSC101608777777", settings.SerialNumber);
            Assert.Null(settings.ErrorMessage);
            Assert.Equal(1, settings.HwEMV);
            Assert.Equal("25.00", settings.OptionalSettings.ToList().Find(p => p.Key == "signature_limit").Value);
        }

        [Fact]
        public void CreateTransactionGivesAKeyForTheAmount()
        {
            var transport = PayService.CreateTransaction("MERCHANT_NAME", "SITE_ID", "MERCHANT_KEY", 12.34m);
            // The transport key is used to read the transaction back, so amount and type are
            // checked as the gateway process stored them.
            var details = TransactionsService.MustangSoapClient.RetrieveTransactionDetails("hash-of-serial", transport.TransportKey, new AdditionalRequestParametersForRetrivel());
            Assert.Equal(12.34m, details.Amount);
            Assert.Equal("SALE", details.TransactionType);
        }
    }
}
