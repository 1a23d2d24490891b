// Stand-in for the Daedalos tester (a device that can't be had here): opens the serial port named
// on the command line and answers the tester's protocol until it is stopped.
using System;
using System.Threading;

namespace DaedalosSimulator
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: DaedalosSimulator PORT   (a serial port such as COM2 or /dev/pts/3)");
                return 2;
            }
            using (var tester = new TesterSimulator(args[0]))
            {
                tester.Start();
                Console.WriteLine($"Daedalos tester stand-in answering on {args[0]}; Ctrl+C stops it.");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
