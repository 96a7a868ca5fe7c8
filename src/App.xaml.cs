/*
 * Starts the app. It exits silently when a debugger is attached or the key fingerprint check
 * fails, and otherwise refreshes the license mode. If exporting is not allowed, it shows the
 * activation dialog, first-run or expired depending on the trial state, and exits unless that
 * dialog succeeds. It then opens the main window with the file arguments.
 */
using System;
using System.Linq;
using System.Windows;

namespace FlpExtractor
{
    /// <summary>
    /// App.xaml-Startlogik.
    /// Argumente, die mit "--" beginnen, werden ignoriert; alle anderen sind Dateien.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // With explicit shutdown, closing the activation dialog does not end the app before
            // the main window opens.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            if (AppGuard.DebuggerAttached()) { Shutdown(); return; }
            if (!LicenseCore.KeyFingerprintOk()) { Shutdown(); return; }

            AppMode.Refresh();
            if (!AppMode.CanExport)
            {
                var act = new ActivationWindow(AppMode.Trial.State == TrialState.NotStarted
                    ? ActivationReason.First : ActivationReason.Expired);
                // CanExport is checked again after the dialog, because a true result alone does
                // not guarantee export is allowed.
                if (act.ShowDialog() != true || !AppMode.CanExport) { Shutdown(); return; }
            }

            // A null argument array is treated as empty.
            var files = (e.Args ?? new string[0]).Where(a => !a.StartsWith("--", StringComparison.Ordinal)).ToArray();
            var main = new MainWindow(files);
            MainWindow = main;
            main.Show();
        }
    }
}
