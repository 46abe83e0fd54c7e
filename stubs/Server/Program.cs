// Stands in for the backend Web API that the app calls (and for its sign-in service): an ASP.NET
// Core minimal API on 127.0.0.1 only, serving every call from data.json, loaded at start and kept
// in memory (Backend.cs). Start: dotnet run --project stubs/Server -- [PORT]
// PORT 0 or none takes a free port; the first line printed is the base URL to put in the app's
// settings. Tests start it in-process: await using var app = await Backend.StartAsync(0);
var app = await Backend.StartAsync(args.Length > 0 ? int.Parse(args[0]) : 0);
Console.WriteLine(app.Urls.First());
await app.WaitForShutdownAsync();
