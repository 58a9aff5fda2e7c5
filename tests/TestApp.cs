/*
 * The Avalonia application of the tests: Aurora's App (Fluent theme; no window of its own, as the
 * headless lifetime is not a classic desktop one) on the headless platform, drawn with Skia. As soon as the test
 * assembly loads, HOME points to a temporary folder with a Documents folder in it, so the settings
 * that AuroraJson and LocalSettings keep under "Aurora Desktop" in the documents folder go there and
 * no test touches the user's own folder (on Linux and macOS; Windows takes the documents folder
 * from the shell, not from HOME). The folder goes when the test process ends.
 */
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using Aurora.Tests;

[assembly: AvaloniaTestApplication(typeof(TestAppBuilder))]

namespace Aurora.Tests;

public static class TestAppBuilder
{
    public static string Home { get; } = Path.Combine(Path.GetTempPath(), "aurora-tests-home-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void UseTemporaryHome()
    {
        Directory.CreateDirectory(Path.Combine(Home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", null);
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            try { Directory.Delete(Home, true); } catch (IOException) { }
        };
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
