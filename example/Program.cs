// The start: the host's part and no more. It loads the plugin as BepInEx would, lets its Start run,
// starts the game manager, then runs each line typed on standard input as a console command.
using System;
using System.IO;
using System.Reflection;
using StandIn;

public static class Program
{
    public static void Main()
    {
        Host.LoadPlugin(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "ScienceGunMad.dll")));
        Host.Step(0f);
        Host.StartGameManager();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            ETGModConsole.RunCommand(line);
        }
    }
}
