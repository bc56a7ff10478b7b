// Stand-in for the app's backend server: entry point for `dotnet run`; builds the app and serves
// it on the address given by --urls.
StubServer.ServerHost.Create(args).Run();
