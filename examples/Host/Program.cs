// The start: does the Unity player's part for the game's scripts (see README, "Start").
using System;
using System.IO;

public static class Program
{
    /// <summary>
    /// Exits with 2 when either folder is missing. Otherwise it reads standard input until a quit
    /// or the end of input.
    /// </summary>
    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Host <save folder> <server folder>");
            return 2;
        }
        HostCommands host = HostCommands.Start(args[0], args[1]);
        string line;
        while (!host.Quit && (line = Console.ReadLine()) != null)
        {
            try
            {
                host.Execute(line);
            }
            catch (Exception e)
            {
                // A failing command prints its message after "! " and the loop goes on.
                Console.WriteLine("! " + e.Message);
            }
        }
        // Reaching the end of input without a quit still runs quit, so the scripts receive
        // OnApplicationQuit.
        if (!host.Quit)
            host.Execute("quit");
        return 0;
    }
}
