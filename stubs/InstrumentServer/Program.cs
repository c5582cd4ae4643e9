// Console host for the stand-in network instruments: `dotnet run --project stubs/InstrumentServer
// [data-file]`. Without an argument the data file is $CYBEVEL_INSTRUMENTS or stubs/instruments.json.
using Cybevel.Stubs.Instruments;

if (args.Length > 0)
    StandInInstruments.Current = StandInInstruments.Load(args[0]);

using var server = InstrumentServer.Start();
foreach (var endPoint in server.EndPoints)
    Console.WriteLine($"Serving {endPoint}");
if (server.EndPoints.Count == 0)
    Console.WriteLine($"No network instruments in {(args.Length > 0 ? args[0] : StandInInstruments.DefaultFilePath ?? "(no data file)")}.");

var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
Console.WriteLine("Ctrl+C stops.");
stop.Wait();
