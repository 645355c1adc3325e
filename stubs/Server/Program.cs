// Stands in for the pharmacy's web API server process: starts ServerHost on --urls (default
// http://127.0.0.1:5080) with --seed (default seed.json beside the program) and runs until stopped.
using System;
using Microsoft.Extensions.Hosting;
using TorvaNia.Server;

string url = ServerHost.DefaultUrl, seed = null;
for (int i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--urls") url = args[++i];
    else if (args[i] == "--seed") seed = args[++i];
}
var app = ServerHost.Start(url, seed);
Console.WriteLine("TorvaNia web API stand-in listening on " + url + "/{production|staging|debug}/");
app.WaitForShutdown();
