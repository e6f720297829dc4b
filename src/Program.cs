/*
 * Entry point of a self-hosted OWIN web server. It parses command-line flags, optionally waits,
 * starts the Web API through Startup, then blocks until a close or restart is signaled. Two static
 * cancellation sources carry those signals from the HTTP handlers, through Close and Restart, to
 * the main thread. On restart it launches a new copy of the executable with a startup delay. The
 * current server then stops when its using block disposes the host.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Owin.Hosting;

namespace ZebraPrintServer
{
    class Program
    {
        /// <summary>
        /// Close cancels the first source and Restart the second; each ends the wait in
        /// WaitCancellationTokens.
        /// </summary>
        private static CancellationTokenSource closeCancellationTokenSource = new CancellationTokenSource();
        private static CancellationTokenSource restartCancellationTokenSource = new CancellationTokenSource();

        static async Task Main(string[] args)
        {
            // Help is shown only when it is the sole argument; alongside other flags the parser
            // simply ignores it.
            if(args.Length == 1 && (args[0] == "--help" || args[0] == "-h" || args[0] == "/?" || args[0] == "-?"))
            {
                ShowUsage();
                return;
            }

            AppConfig appCfg = new AppConfig();

            var cmdLineParams = GetCmdLineParameters(args);
            // The delay happens before anything binds the address; zero or negative values skip
            // it.
            if(cmdLineParams.StartupDelayMs > 0)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(cmdLineParams.StartupDelayMs));
            }

            appCfg.UseDummyPrinter = cmdLineParams.UseDummyPrinter;

            string baseAddress = cmdLineParams.Address ?? "http://localhost:9001/";
            var startOptions = new StartOptions(baseAddress);

            var startupInstance = new Startup();
            // Disposing the host at the end of the using block stops listening, and that happens
            // only after WaitCancellationTokens returns.
            using (WebApp.Start(startOptions, appBuilder => startupInstance.Configuration(appBuilder, appCfg)))
            {
                if(appCfg.UseDummyPrinter)
                {
                    Console.WriteLine("Using dummy printer");
                }

                Console.WriteLine("Started at " + string.Join(", ", startOptions.Urls));
                Console.WriteLine("Press CTRL+C to exit");

                // Blocks this thread synchronously; Main continues past here only after Close or
                // Restart is called.
                WaitCancellationTokens();
            }
        }

        /// <summary>
        /// Only signals the main thread; the relaunch itself happens in WaitCancellationTokens.
        /// </summary>
        public static void Restart()
        {
            restartCancellationTokenSource.Cancel();
        }

        public static void Close()
        {
            closeCancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Both tasks are infinite delays that complete, as cancelled, only when their source is
        /// cancelled. WaitAny returns the index of the first to finish: 0 for close and 1 for
        /// restart, following the argument order.
        /// </summary>
        private static void WaitCancellationTokens()
        {
            var closeTask = Task.Delay(-1, closeCancellationTokenSource.Token);
            var restartTask = Task.Delay(-1, restartCancellationTokenSource.Token);

            int waitIndex = Task.WaitAny(closeTask, restartTask);
            bool restartProgram = waitIndex == 1;

            if(restartProgram)
            {
                // The new process starts while this one still holds its host, which is disposed
                // only after this method returns. Each restart appends the delay flag again, and
                // the parser keeps the last value.
                var procInfo = new ProcessStartInfo
                {
                    FileName = Process.GetCurrentProcess().MainModule.FileName,
                    Arguments = Environment.CommandLine + " --startup-delay 3000", // The delayed start is necessary to release the port
                    UseShellExecute = false,
                };
                
                Process.Start(procInfo);
            }
        }

        /// <summary>
        /// Walks args once; a flag that takes a value consumes the next argument through ++i. A
        /// trailing --address or --startup-delay with no value is ignored, as are unknown
        /// arguments. Example: --startup-delay abc skips "abc" and leaves StartupDelayMs at 0.
        /// </summary>
        static CmdLineParameters GetCmdLineParameters(string[] args)
        {
            CmdLineParameters ret = new CmdLineParameters();

            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if(arg == "--address" && i + 1 < args.Length)
                {
                    ret.Address = args[++i];
                }
                else if(arg == "--startup-delay" && i + 1 < args.Length)
                {
                    if(int.TryParse(args[++i], out int delayMs))
                    {
                        ret.StartupDelayMs = delayMs;
                    }
                }
                else if(arg == "--use-dummy-printer")
                {
                    ret.UseDummyPrinter = true;
                }
            }

            return ret;
        }

        static void ShowUsage()
        {
            Console.WriteLine("Usage:");
            Console.WriteLine("--address - Specify the URL address to use (if not provided, the default is http://localhost:9001). Example: ZebraPrintServer.exe --address http://192.168.1.5:9001/");
            Console.WriteLine("--startup-delay - Specify how many milliseconds to wait before start listening for requests. Example: ZebraPrintServer.exe --startup-delay 5000");
            Console.WriteLine("--use-dummy-printer - Specify usage of dummy printer. Can be used if no printer is connected. Example: ZebraPrintServer.exe  --use-dummy-printer");
        }
    }

    /// <summary>
    /// Parsed flags. A null address, zero delay and false dummy flag mean Main uses its defaults.
    /// </summary>
    class CmdLineParameters
    {
        public string Address { get; set; }
        public int StartupDelayMs { get; set; }
        public bool UseDummyPrinter { get; set; }
    }
}
