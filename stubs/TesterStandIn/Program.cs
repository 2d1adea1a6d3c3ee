// Part of TesterStandIn, the stand-in for the tester hardware (see TesterStandIn.cs).
using System;
using System.Globalization;
using System.Threading;

namespace Ixvotor.Stubs.TesterStandIn
{
    /// <summary>
    /// dotnet run --project stubs/TesterStandIn -- [port (5025)] [slots (1)] [capture start address (66; 1 for V130)]:
    /// serves until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 5025;
            var options = new StandInOptions { Slots = args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 1 };
            if (args.Length > 2)
            {
                options.CaptureStartAddress = int.Parse(args[2], CultureInfo.InvariantCulture);
            }
            using (var standIn = TesterStandIn.Start(port, options))
            using (var stopped = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stopped.Set();
                };
                foreach (var board in standIn.Boards)
                {
                    Console.WriteLine($"TesterStandIn (stand-in for the tester hardware): slot {board.SlotNo} on 127.0.0.1:{standIn.PortOf(board.SlotNo)}");
                }
                stopped.Wait();
            }
            return 0;
        }
    }
}
