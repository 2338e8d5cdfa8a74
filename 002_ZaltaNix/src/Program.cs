using System.Runtime.CompilerServices;
using ZaltaNix.Helpers;
using SingleInstance = ZaltaNix.Helpers.SingleInstance;
using Velopack;
using Velopack.Logging;

/* Program (custom Main() replacing WPF's auto-generated one)

  0. Apply the app-wide pointer support policy before any WPF/Wpf.Ui types load.
  1. Velopack.VelopackApp.Build().Run() — install/update hook handling, MUST run
     before the app starts; both hooks (re)register the protocol.
  2. Register the protocol and configure the app paths from the arguments.
  3. SingleInstance.TryOwn — a second instance hands its args over and exits.
  4. new App(), subscribe it to second-instance requests, InitializeComponent()
     and Run().
*/

namespace ZaltaNix;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // App-wide pointer policy, FIRST.
        PointerSupportPolicy.Apply();

        VelopackApp.Build()
            .SetArgs(args)
            .SetAppUserModelId("ZaltaNix.Desktop")
            .SetLogger(BootstrapLogger.Instance)
            .OnAfterInstallFastCallback(_ => ProtocolRegistration.TryRegister(args, allowDuringVelopackHook: true))
            .OnAfterUpdateFastCallback(_ => ProtocolRegistration.TryRegister(args, allowDuringVelopackHook: true))
            .Run();
        // Registration without force runs on every normal launch; the install and update hooks
        // force it instead.
        ProtocolRegistration.TryRegister(args, allowDuringVelopackHook: false);

        // Configure paths BEFORE SingleInstance.TryOwn.
        ZaltaNixPaths.ConfigureFromStartup(args);

        var singleInstance = new SingleInstance();
        // A false result means another copy already owns the instance and has been handed these
        // arguments, so this process releases its handle and exits without creating App.
        if (!singleInstance.TryOwn(args))
        {
            singleInstance.Dispose();
            Environment.Exit(0);
            return;
        }

        try
        {
            var app = new App();
            // Subscribing before Run lets arguments from later launches reach the running app
            // through its SecondInstance handler.
            singleInstance.Subscribe(app.SecondInstance.OnRequest);
            app.InitializeComponent();
            app.Run();
        }
        finally
        {
            // Releases single-instance ownership even if App construction or Run throws, so a
            // later launch can become the owner.
            singleInstance.Dispose();
        }
    }

    private sealed class BootstrapLogger : IVelopackLogger
    {
        public static readonly BootstrapLogger Instance = new();

        public void Log(VelopackLogLevel logLevel, string message, Exception? exception)
        {
            // Deliberately writes nothing.
            if (exception is not null)
            {
                // Formats the message but discards it, matching the no-output policy while still
                // touching both inputs.
                _ = string.IsNullOrEmpty(message)
                    ? exception.ToString()
                    : $"{message}{Environment.NewLine}{exception}";
                return;
            }

            _ = message ?? string.Empty;
        }
    }
}
