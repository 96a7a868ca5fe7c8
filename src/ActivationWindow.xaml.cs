/*
 * A modal dialog that asks for a license key or offers a trial or purchase. It sets DialogResult
 * true only after a successful activation, or after a trial start that leaves the app usable. The
 * reason passed in picks the headings, the banner and which buttons show. ApplyReason runs at
 * construction and on each language change, and that handler is removed on close. The dialog shows
 * a formatted machine id the user can copy, accepts a key typed, pasted or loaded from a file, and
 * shakes the form when a key is rejected. Both success paths call AppMode.Refresh before closing
 * so callers read the new state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;

namespace FlpExtractor
{
    public partial class ActivationWindow : Window
    {
        private const string BuyUrl = "https://shop.example/flp-extractor";

        private readonly ActivationReason _reason;
        /// <summary>
        /// True while the "copied" confirmation is shown on the copy button, so ApplyReason leaves
        /// that text alone until the timer resets it.
        /// </summary>
        private bool _copiedFlash;

        /// <summary>
        /// The parameterless constructor uses the first-run layout.
        /// </summary>
        public ActivationWindow() : this(ActivationReason.First) { }

        internal ActivationWindow(ActivationReason reason)
        {
            _reason = reason;
            InitializeComponent();
            ApplyReason();

            Action onLang = () =>
            {
                ApplyReason();
                Msg.Text = "";
            };
            Loc.LanguageChanged += onLang;
            Closed += (s, e) => { Loc.LanguageChanged -= onLang; };

            IdText.Text = LicenseCore.FormatId(LicenseCore.MachineId());

            TitleBar.MouseLeftButtonDown += (s, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed) DragMove();
            };
            Inner.SizeChanged += (s, e) =>
            {
                Inner.Clip = new RectangleGeometry(new Rect(0, 0, Inner.ActualWidth, Inner.ActualHeight), 25, 25);
            };
            Loaded += (s, e) =>
            {
                // Fades in from 0 to 1 over 450 ms and scales from 0.96 to 1 over 560 ms with a
                // slight overshoot. The same animation drives both axes so the scaling stays
                // uniform.
                Shell.Opacity = 0;
                Shell.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(450)));
                var pop = new DoubleAnimation(0.96, 1, TimeSpan.FromMilliseconds(560))
                {
                    EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 }
                };
                ShellScale.BeginAnimation(ScaleTransform.ScaleXProperty, pop);
                ShellScale.BeginAnimation(ScaleTransform.ScaleYProperty, pop);
                KeyBox.Focus();
            };
        }

        private void ApplyReason()
        {
            switch (_reason)
            {
                case ActivationReason.Expired:
                    HeadText.Text = Loc.T("act_head_expired");
                    SubText.Text = Loc.T("act_sub_expired");
                    BannerTitle.Text = Loc.T("act_banner_end_title");
                    BannerTitle.Foreground = (Brush)FindResource("RedBrush");
                    BannerText.Text = Loc.T("act_banner_end_text");
                    // Once the trial has expired, no trial button is offered.
                    BtnTrial.Visibility = Visibility.Collapsed;
                    break;
                case ActivationReason.Upgrade:
                    HeadText.Text = Loc.T("act_head_upgrade");
                    SubText.Text = Loc.T("act_sub_upgrade");
                    // An upgrade hides the trial banner and relabels the quit button as close. The
                    // check below skips the quit label for this reason so the close label is kept.
                    TrialBanner.Visibility = Visibility.Collapsed;
                    BtnQuit.Content = Loc.T("act_close");
                    break;
                default:
                    HeadText.Text = Loc.T("act_head_first");
                    SubText.Text = Loc.T("act_sub_first");
                    BannerTitle.Text = Loc.T("act_banner_title");
                    // The per-run project limit is passed as a format argument to the localized text.
                    BannerText.Text = Loc.F("act_banner_text", Trial.MaxProjectsPerRun);
                    BtnTrial.Content = Loc.T("act_btn_trial");
                    break;
            }
            if (_reason != ActivationReason.Upgrade)
                BtnQuit.Content = Loc.T("act_quit");
            if (!_copiedFlash)
                BtnCopy.Content = Loc.T("act_copy");
        }

        private void Info_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow { Owner = this }.ShowDialog();
        }

        private void Quit_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal dialog and makes ShowDialog return false.
            DialogResult = false;
        }

        private void Buy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(BuyUrl) { UseShellExecute = true });
            }
            catch
            {
                Msg.Text = Loc.F("act_err_browser", BuyUrl);
            }
        }

        private void Trial_Click(object sender, RoutedEventArgs e)
        {
            // The mode is refreshed whether or not the trial started. The dialog closes only if
            // the returned status says the app is usable, otherwise it shows the trial-used error.
            TrialStatus status = Trial.Start();
            AppMode.Refresh();
            if (status.CanUse)
            {
                DialogResult = true;
                return;
            }
            Msg.Text = Loc.T("act_err_trialused");
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(IdText.Text);
                _copiedFlash = true;
                BtnCopy.Content = Loc.T("act_copied");
                // The timer stops itself on its first tick, so after 1.8 s it restores the button
                // text exactly once.
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.8) };
                timer.Tick += (s, a) =>
                {
                    timer.Stop();
                    _copiedFlash = false;
                    BtnCopy.Content = Loc.T("act_copy");
                };
                timer.Start();
            }
            catch
            {
                Msg.Text = Loc.T("act_err_copy");
            }
        }

        private void Paste_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard errors are ignored and the key box is left unchanged.
                if (Clipboard.ContainsText())
                    KeyBox.Text = Clipboard.GetText();
            }
            catch { }
        }

        private void LoadFile_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog { Title = Loc.T("act_dlg_title"), Filter = Loc.T("act_dlg_filter") };
            if (dlg.ShowDialog(this) != true) return;
            try
            {
                // The whole file content goes into the box. It is checked only when Activate is
                // pressed.
                KeyBox.Text = File.ReadAllText(dlg.FileName);
            }
            catch (Exception ex)
            {
                Msg.Text = Loc.F("act_err_read", ex.Message);
            }
        }

        private void KeyBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null check is needed because TextChanged can fire during InitializeComponent,
            // before Msg is assigned.
            if (Msg != null) Msg.Text = "";
        }

        private void Activate_Click(object sender, RoutedEventArgs e)
        {
            if (LicenseCore.Activate(KeyBox.Text))
            {
                AppMode.Refresh();
                DialogResult = true;
                return;
            }

            Msg.Text = Loc.T("act_err_invalid");
            var shake = new DoubleAnimationUsingKeyFrames { Duration = TimeSpan.FromMilliseconds(420) };
            // Offsets are in pixels. The seven frames sit at i/6 of the 420 ms (0 %, about 16.7 %,
            // … 100 %), and the last is 0, so the form ends where it started.
            double[] offsets = { 0, -12, 11, -8, 6, -3, 0 };
            for (int i = 0; i < offsets.Length; i++)
            {
                shake.KeyFrames.Add(new LinearDoubleKeyFrame(offsets[i],
                    KeyTime.FromPercent((double)i / (offsets.Length - 1))));
            }
            Shake.BeginAnimation(TranslateTransform.XProperty, shake);
        }
    }
}
