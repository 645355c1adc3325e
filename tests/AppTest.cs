using System;
using DeviceStandIn;
using Microsoft.AspNetCore.Builder;
using TorvaNia.RxWebApi;
using TorvaNia.Server;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorvaNia.Tests
{
    /// <summary>
    /// Each test starts the server replacement afresh from its seed data on 127.0.0.1:5080 (the
    /// address the app's settings file names), wipes the phone, then starts the app as the
    /// launcher does and waits for its home page.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        static WebApplication server;

        // The app's statics outlive Phone.Reset and keep the IWebApi of the start that first read
        // them; on a phone they all hold the one DependencyService gives out, so every start gets it.
        static readonly IWebApi webApi = new WebApi();

        protected AppTest(bool launch = true)
        {
            server?.DisposeAsync().AsTask().Wait();
            server = ServerHost.Start();
            Phone.Reset();
            Phone.Run(() => DependencyService.RegisterSingleton(webApi));
            // A new process starts with nobody logged in.
            TorvaNia.Base.Controllers.AccountController.ClearUser(false);
            if (!launch)
                return;
            Launcher.Start(typeof(TorvaNia.Droid.MainActivity).Assembly);
            Phone.WaitFor("Refill");
        }

        protected static ServerState Server => ServerHost.State;

        /// <summary>Stops the server, so the app finds no web API (start-up error).</summary>
        protected static void StopServer()
        {
            server?.DisposeAsync().AsTask().Wait();
            server = null;
        }

        protected static string Tap(string target) => Phone.Tap(target);

        protected static string Type(string target, string text) => Phone.Type(target, text);

        public void Dispose() => Phone.Reset();
    }
}
