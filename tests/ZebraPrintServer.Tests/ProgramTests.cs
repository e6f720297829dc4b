/*
 * Runs the built ZebraPrintServer.exe as a separate Mono process with command-line options and
 * talks to it over HTTP. Server tests take a free loopback URL from ServerTests.FreeUrl, poll
 * status until the program answers, and ask it to close in a finally block, so a failed assertion
 * leaves no program serving.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace ZebraPrintServer.Tests
{
    // The built program, started under Mono as the README starts it.
    public class ProgramTests
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// The exe path is quoted so a base directory with spaces stays one argument; standard
        /// output is redirected so the help test can read what the program prints.
        /// </summary>
        private static Process Run(string args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZebraPrintServer.exe");
            return Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {args}") { UseShellExecute = false, RedirectStandardOutput = true });
        }

        /// <summary>
        /// Tries up to 60 times, 500 ms apart, so a program that takes at least 30 seconds to start
        /// still passes; only HttpRequestException, as from a refused connection, counts as not up
        /// yet.
        /// </summary>
        private static async Task WaitForStatus(string url)
        {
            for (int i = 0; i < 60; i++)
            {
                try
                {
                    await Client.GetStringAsync(url + "status");
                    return;
                }
                catch (HttpRequestException)
                {
                    await Task.Delay(500);
                }
            }

            throw new TimeoutException(url + " does not answer");
        }

        /// <summary>
        /// A failed request is ignored, so the finally blocks can call this even when the program
        /// has already exited.
        /// </summary>
        private static async Task Close(string url)
        {
            try
            {
                await Client.GetAsync(url + "close");
            }
            catch (HttpRequestException)
            {
            }
        }

        [Fact]
        public async Task Help_PrintsTheUsage()
        {
            using (Process process = Run("--help"))
            {
                Assert.Contains("--use-dummy-printer", await process.StandardOutput.ReadToEndAsync());
                Assert.True(process.WaitForExit(30000));
            }
        }

        [Fact]
        public async Task ServesItsAddressWithTheDummyPrinter_UntilClosed()
        {
            string url = ServerTests.FreeUrl();
            using (Process process = Run($"--address {url} --use-dummy-printer --startup-delay 500"))
            {
                try
                {
                    await WaitForStatus(url);
                    Assert.Contains("Dummy printer", await Client.GetStringAsync(url + "printers"));
                }
                finally
                {
                    await Close(url);
                }

                Assert.True(process.WaitForExit(10000));
            }
        }

        [Fact]
        public async Task Restart_StartsTheProgramAgainWithItsOptions()
        {
            string url = ServerTests.FreeUrl();
            using (Process process = Run($"--address {url} --use-dummy-printer"))
            {
                try
                {
                    await WaitForStatus(url);
                    await Client.GetAsync(url + "restart");
                    // The process started here exits on restart; the later status and printers
                    // calls only succeed if a new program serves the same URL, and the finally
                    // block closes that one, which this Process object doesn't track.
                    Assert.True(process.WaitForExit(10000));

                    await WaitForStatus(url);
                    Assert.Contains("Dummy printer", await Client.GetStringAsync(url + "printers"));
                }
                finally
                {
                    await Close(url);
                }
            }
        }
    }
}
