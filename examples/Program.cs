/*
 * Runs the example named by the first command-line argument and returns 0. A missing or unknown
 * name prints the usage and returns 1.
 */
using System;

namespace Examples
{
    /// <summary>
    /// One short example per library: dotnet run --project examples -- match3|social|sockets|variables
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // With no argument the switch gets the empty string, which matches no case and falls
            // through to the usage.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "match3": Match3Example.Run(); return 0;
                case "social": SocialExample.Run(); return 0;
                case "sockets": SocketsExample.Run(); return 0;
                case "variables": VariablesExample.Run(); return 0;
            }
            Console.WriteLine("usage: dotnet run --project examples -- match3|social|sockets|variables");
            return 1;
        }
    }
}
