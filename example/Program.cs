using System;
using System.IO;

namespace Example
{
    public static class Program
    {
        /// <summary>Reads commands from the file named on the command line, else from standard input.</summary>
        public static void Main(string[] args)
        {
            Host host = new Host(Path.Combine(Environment.CurrentDirectory, "BepInEx", "config"));
            using TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
            for (string? line = input.ReadLine(); line != null; line = input.ReadLine())
            {
                host.Run(line);
            }
        }
    }
}
