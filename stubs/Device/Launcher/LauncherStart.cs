// Stands in for the Android launcher and the person in front of the phone (no vendor
// counterpart): the app is started as a tap on its icon starts it (its MainLauncher activity is
// created and run), then the text screen prints what the phone shows after each command read
// from the input, once the phone is idle.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;

namespace DeviceStandIn
{
    public static class Launcher
    {
        /// <summary>
        /// Starts the app whose assembly holds the activity marked [Activity(MainLauncher = true)]:
        /// the activity is created and runs OnCreate, OnStart, OnResume. Returns once the phone is idle.
        /// </summary>
        public static Activity Start(Assembly appAssembly)
        {
            // The app's icon stays on the home screen: "launch" starts the app again once it has closed.
            Phone.Commands["launch"] = _ =>
            {
                if (Activities.Top != null)
                    return "The app is already open";
                Phone.AppClosed = false;
                Activities.Launch(appAssembly);
                return "Launched the app";
            };
            Phone.AppClosed = false;
            var activity = Headless.Loop.Send(() => Activities.Launch(appAssembly));
            Phone.WaitIdle();
            return activity;
        }

        /// <summary>The assembly in the folder (the launcher's own by default) that holds a MainLauncher activity.</summary>
        public static Assembly FindApp(string directory = null)
        {
            foreach (var file in Directory.GetFiles(directory ?? AppContext.BaseDirectory, "*.dll"))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.Load(AssemblyName.GetAssemblyName(file));
                }
                catch (Exception)
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                if (types.Any(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true))
                    return assembly;
            }
            throw new InvalidOperationException("No assembly beside the launcher has an activity marked MainLauncher = true.");
        }

        /// <summary>
        /// The text screen: prints the screen once idle, then for each command line (tap, type,
        /// pick, back, push, wait, screen, launch, quit) echoes it, does it and prints the screen again.
        /// Lines the phone shows outside the app (browser opened, dial…) are printed as they
        /// happen, prefixed "* "; errors of the app's code "! "; commands that cannot be done "? ".
        /// The end of the input quits.
        /// </summary>
        public static int RunScreen(TextReader input, TextWriter output)
        {
            var gate = new object();
            void Write(string text)
            {
                lock (gate)
                {
                    output.Write(text);
                    output.Flush();
                }
            }
            Phone.ThrowAppErrors = false;
            Phone.DeviceShowed += line => Write("* " + line + "\n");
            void ShowScreen()
            {
                if (!Phone.WaitIdle())
                    Write("(the phone is still busy)\n");
                foreach (var error in Phone.TakeErrors())
                    Write("! The app's code failed: " + error + "\n");
                Write(Phone.Screen);
            }
            ShowScreen();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                    continue;
                Write("> " + line + "\n");
                if (string.Equals(line, "quit", StringComparison.OrdinalIgnoreCase))
                    break;
                try
                {
                    var result = Phone.Execute(line);
                    if (result != null)
                        Write(result + "\n");
                }
                catch (ScreenException e)
                {
                    Write("? " + e.Message + "\n");
                }
                catch (TimeoutException e)
                {
                    Write("? " + e.Message + "\n");
                }
                ShowScreen();
            }
            return 0;
        }
    }
}
