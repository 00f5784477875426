using System;
using System.IO;

namespace MiraRo.Host
{
    /// <summary>
    /// dotnet run --project host [-- FILE] [--scene NAME]: boots the game and runs commands, one a line, from FILE or
    /// standard input until quit, the end of input or Application.Quit.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string file = null, scene = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
                else if (args[i] == "--") continue;
                else file ??= args[i];
            }

            var host = GameHost.Boot(scene: scene);
            using var reader = file != null ? File.OpenText(file) : Console.In;
            string line;
            while (!host.Quit && (line = reader.ReadLine()) != null)
            {
                if (GameHost.IsCommand(line)) Console.WriteLine("> " + line.Trim());
                var output = host.Run(line);
                if (!string.IsNullOrEmpty(output)) Console.WriteLine(output);
            }
            return 0;
        }
    }
}
