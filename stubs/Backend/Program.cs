// Backend stand-in (see BackendStandIn): listens on http://127.0.0.1:5000 unless --urls says otherwise.
var app = Daldatra.BackendStandIn.BackendStandIn.Build(args);
await app.RunAsync();
