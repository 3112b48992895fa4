// Stand-in for the phone app's launcher (the Android activity's start): sets the phone up,
// starts the app, then reads one command a line from standard input and prints the screen.
using System;

namespace Phone
{
    public static class Program
    {
        public static int Main()
        {
            var phone = new StandInPhone();
            Console.Out.Write(phone.Start());
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase)) break;
                Console.Out.Write(phone.Run(line));
                Console.Out.Flush();
            }
            return 0;
        }
    }
}
