// Starts the stub server: dotnet run --project stubs/Stubs [-- --urls http://127.0.0.1:5080]
await RenraRa.AllaBex.Stubs.StubServer.Build(args).RunAsync();
