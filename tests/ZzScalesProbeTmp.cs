using Avalonia.Headless.XUnit;
using Xunit;
namespace Aurora.Tests;
public class ZzProbeA { [AvaloniaFact] public async Task A() { File.AppendAllText("/tmp/scalesjob/probe.log", $"A start {DateTime.Now:HH:mm:ss.fff}\n"); await Task.Delay(1500); File.AppendAllText("/tmp/scalesjob/probe.log", $"A end {DateTime.Now:HH:mm:ss.fff}\n"); } }
public class ZzProbeB { [AvaloniaFact] public async Task B() { File.AppendAllText("/tmp/scalesjob/probe.log", $"B start {DateTime.Now:HH:mm:ss.fff}\n"); await Task.Delay(1500); File.AppendAllText("/tmp/scalesjob/probe.log", $"B end {DateTime.Now:HH:mm:ss.fff}\n"); } }
