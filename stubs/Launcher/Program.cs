// Stands in for tapping the app's icon on the phone: starts the app as Android does (its
// MainLauncher activity), then runs the text screen on standard input and output. The app's own
// console logging goes to standard error, so standard output carries only the screen.
using System;
using System.IO;
using DeviceStandIn;

namespace TorvaNiaLauncher
{
    static class Program
    {
        static int Main(string[] args)
        {
            var screen = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
            Console.SetOut(Console.Error);
            Launcher.Start(Launcher.FindApp());
            return Launcher.RunScreen(Console.In, screen);
        }
    }
}
