// Stand-in host: starts the stand-in game with the add-on loaded and plays typed commands from
// standard input (a piped file of commands works the same). Frames keep to the wall clock.
//   dotnet run --project stubs/Host [-- GAME_FOLDER]      (./game by default)
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "game");
            World.Paced = true;
            World.Load(folder);
            World.LoadPlugins();
            World.Run(1f);
            Console.WriteLine("Game folder " + folder + ". Commands:\n" + Commands.Help);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try { if (!Commands.Run(line, Console.Out)) break; }
                catch (Exception e) { Console.WriteLine("? " + e.Message); }
            }
        }
    }
}
