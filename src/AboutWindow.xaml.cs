/*
 * Shows an about dialog with the assembly version, buttons that open a web page or a mail draft,
 * and a button that copies the support address, and reports results or failures in the Msg text
 * block. A refresh action rewrites the version text and clears the message. It runs once at
 * construction and again on every language change, and is unsubscribed when the window closes so
 * the static event no longer holds the window.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace FlpExtractor
{
    public partial class AboutWindow : Window
    {
        private const string WebUrl = "https://shop.example";
        private const string SupportMail = "support@shop.example";

        public AboutWindow()
        {
            InitializeComponent();
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            string ver = v.Major + "." + v.Minor + "." + v.Build;

            Action refresh = () =>
            {
                VersionText.Text = Loc.F("about_version", ver);
                Msg.Text = "";
            };
            refresh();
            Loc.LanguageChanged += refresh;
            Closed += (s, e) => { Loc.LanguageChanged -= refresh; };

            TitleBar.MouseLeftButtonDown += (s, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed) DragMove();
            };
            Inner.SizeChanged += (s, e) =>
            {
                // Recomputed on every resize so the rounded clip, radius 25, always matches the
                // panel's current size.
                Inner.Clip = new RectangleGeometry(new Rect(0, 0, Inner.ActualWidth, Inner.ActualHeight), 25, 25);
            };
            KeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape) Close();
            };
        }

        private void Open(string target)
        {
            try
            {
                // UseShellExecute hands the web address or mailto link to the shell's default
                // handler. Any failure is caught and shown in amber with the target instead of
                // throwing.
                Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
            }
            catch
            {
                Msg.Foreground = (Brush)FindResource("AmberBrush");
                Msg.Text = Loc.F("about_openfail", target);
            }
        }

        private void Web_Click(object sender, RoutedEventArgs e)
        {
            Open(WebUrl);
        }

        private void Mail_Click(object sender, RoutedEventArgs e)
        {
            // The subject is already URL-encoded, with %20 standing for a space.
            Open("mailto:" + SupportMail + "?subject=.flp%20Extractor");
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard access can throw when another process holds the clipboard, which is
                // why the catch shows an amber message.
                Clipboard.SetText(SupportMail);
                Msg.Foreground = (Brush)FindResource("MintBrush");
                Msg.Text = Loc.T("about_copied");
            }
            catch
            {
                Msg.Foreground = (Brush)FindResource("AmberBrush");
                Msg.Text = Loc.T("about_clipfail");
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
