/*
 * Keeps a queue of .flp project files, shows the worked time and notes of the selected one, and
 * exports them through Exporter under the licence or trial rules in AppMode. Files arrive from
 * drops, the two dialogs or startup paths; AddPaths collects them on a worker thread, then reads
 * them with FlpParser four at a time. Extract_Click processes the queue one file at a time and
 * records each outcome on its FlpItem. The shared _busy flag keeps adding, extracting, deleting
 * and clearing from overlapping. Other methods set _energyTarget, _progress and _doneUntil, and
 * the rendering handler turns these into the bar and pad animation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace FlpExtractor
{
    public partial class MainWindow : Window
    {
        // ===================================================================
        // Visualiser: 64 barre alla spettro + 16 pad step. A riposo si muove
        // piano; in lavorazione le barre crescono e i pad seguono l'avanzamento.
        // ===================================================================
        private const int BarCount = 64;
        /// <summary>
        /// Pad count also scales progress: at _progress 0.5, UpdatePads lights floor(0.5 * 16) = 8
        /// pads.
        /// </summary>
        private const int PadCount = 16;

        /// <summary>
        /// Bound to the Queue list in the constructor; every change to it refreshes the summary
        /// line.
        /// </summary>
        private readonly ObservableCollection<FlpItem> _items = new ObservableCollection<FlpItem>();

        /// <summary>
        /// Started once, so its elapsed seconds give a steady phase for the bar waves, the pad
        /// blink and the deadline in _doneUntil.
        /// </summary>
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly ScaleTransform[] _barScales = new ScaleTransform[BarCount];
        private readonly Border[] _pads = new Border[PadCount];
        /// <summary>
        /// Each slot holds the brush last given to that pad, so SetPad can compare references and
        /// skip assigning the same Background again.
        /// </summary>
        private readonly Brush[] _padState = new Brush[PadCount]; // per evitare di riassegnare ogni frame
        private Brush _padOff, _padScan, _padTrail, _padLit, _padDone;

        /// <summary>
        /// Eased toward _energyTarget on every processed frame. Targets used here are 0 at rest,
        /// 0.5 while scanning, 0.55 while a drag hovers and 1 while exporting.
        /// </summary>
        private double _energy;       // attuale
        private double _energyTarget;
        private double _progress;     // 0..1 durante l'estrazione
        /// <summary>
        /// Set to the clock time plus 4.5 s when an export ends; until then an idle window shows
        /// every pad in the done colour.
        /// </summary>
        private double _doneUntil;    // secondi di clock: flash di chiusura
        /// <summary>
        /// True while files are being read or exported; drops, deletes, Clear, the licence pill and
        /// new exports are refused while it is set.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Rendering time of the last frame that OnRender processed, used to throttle updates.
        /// </summary>
        private TimeSpan _lastFrame;

        /// <summary>
        /// Delegates with an empty array, so the Loaded handler adds nothing at startup.
        /// </summary>
        public MainWindow() : this(new string[0])
        {
        }

        internal MainWindow(string[] startupPaths)
        {
            InitializeComponent();
            Queue.ItemsSource = _items;

            // Kept in a local so Closed can unsubscribe this same delegate from
            // Loc.LanguageChanged.
            Action onLang = OnLanguageChanged;
            Loc.LanguageChanged += onLang;

            _items.CollectionChanged += (s, e) => RefreshSummary();

            // Bars and pads are built before OnRender is attached, because OnRender indexes
            // _barScales without a null check. Startup paths are added last, so their scanning
            // status replaces the ready message.
            Loaded += (s, e) =>
            {
                BuildEqualizer();
                BuildPads();
                CompositionTarget.Rendering += OnRender;
                PlayIntro();
                SetStatus(Loc.T("status_ready"));
                ApplyMode();
                RefreshSummary();
                if (startupPaths != null && startupPaths.Length > 0)
                    AddPaths(startupPaths);
            };
            // Closing this window stops the rendering handler, drops the language subscription and
            // shuts down the whole application.
            Closed += (s, e) =>
            {
                CompositionTarget.Rendering -= OnRender;
                Loc.LanguageChanged -= onLang;
                Application.Current.Shutdown();
            };
            Inner.SizeChanged += (s, e) => ClipShell();
            TitleBar.MouseLeftButtonDown += (s, e) =>
            {
                // DragMove requires the left button to be down, hence the state check.
                if (e.ButtonState == MouseButtonState.Pressed) DragMove();
            };
            // The same handler serves DragEnter and DragOver, so the allowed effect is set again
            // on every move.
            DragEnter += OnDragEnterOver;
            DragOver += OnDragEnterOver;
            DragLeave += (s, e) => SetDragHot(false);
            Drop += OnDropFiles;
        }

        // ===================================================================
        // Ciclo di vita
        // ===================================================================
        private void ClipShell()
        {
            // Tiene i figli dentro i bordi arrotondati del contenitore.
            Inner.Clip = new RectangleGeometry(new Rect(0, 0, Inner.ActualWidth, Inner.ActualHeight), 25, 25);
        }

        private void PlayIntro()
        {
            // Dissolvenza più uno zoom secco.
            Shell.Opacity = 0;
            // The shell is hidden first, then fades in over 520 ms.
            Shell.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(520))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
            });
            // A single animation drives both axes. BackEase with amplitude 0.35 overshoots
            // slightly past 1 before settling at full size.
            var scale = new DoubleAnimation(0.965, 1, TimeSpan.FromMilliseconds(620))
            {
                EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.35 },
            };
            ShellScale.BeginAnimation(ScaleTransform.ScaleXProperty, scale);
            ShellScale.BeginAnimation(ScaleTransform.ScaleYProperty, scale);
        }

        // ===================================================================
        // Visualiser
        // ===================================================================
        private void BuildEqualizer()
        {
            // Runs top to bottom and ends at an alpha-0 stop, so each bar fades out toward its
            // base. It is frozen because all 64 bars share it.
            var fill = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 1),
            };
            fill.GradientStops.Add(new GradientStop(Color.FromRgb(0xFF, 0xB0, 0x2E), 0.0));
            fill.GradientStops.Add(new GradientStop(Color.FromRgb(0xFF, 0x3D, 0x84), 0.5));
            fill.GradientStops.Add(new GradientStop(Color.FromArgb(0, 0x8E, 0x5B, 0xFF), 1.0));
            fill.Freeze();

            for (int i = 0; i < BarCount; i++)
            {
                // Each bar has a fixed height of 330 and is resized only through this transform,
                // starting at 5% height.
                var t = new ScaleTransform(1.0, 0.05);
                // RenderTransformOrigin (0.5, 1) anchors scaling at the bottom edge, so bars grow
                // upward.
                var bar = new Rectangle
                {
                    Fill = fill,
                    RadiusX = 3,
                    RadiusY = 3,
                    Margin = new Thickness(3, 0, 3, 0),
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Height = 330,
                    RenderTransformOrigin = new Point(0.5, 1),
                    RenderTransform = t,
                };
                // The transform is stored so OnRender can set ScaleY directly without walking the
                // visual tree.
                _barScales[i] = t;
                EqGrid.Children.Add(bar);
            }
            // One column per bar, so the 64 bars share the width evenly.
            EqGrid.Columns = BarCount;
        }

        private void BuildPads()
        {
            // These five brushes are created once and frozen. SetPad compares pads against them by
            // reference, so they must not be replaced with equal copies.
            _padOff = Frozen(new SolidColorBrush(Color.FromRgb(0x1B, 0x12, 0x29)));
            _padScan = Frozen(new SolidColorBrush(Color.FromRgb(0x4B, 0x2F, 0x70)));
            _padTrail = Frozen(new SolidColorBrush(Color.FromRgb(0x2B, 0x1C, 0x40)));
            var lit = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };
            lit.GradientStops.Add(new GradientStop(Color.FromRgb(0xFF, 0xB0, 0x2E), 0));
            lit.GradientStops.Add(new GradientStop(Color.FromRgb(0xFF, 0x3D, 0x84), 1));
            _padLit = Frozen(lit);
            var done = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };
            done.GradientStops.Add(new GradientStop(Color.FromRgb(0x37, 0xF6, 0xA4), 0));
            done.GradientStops.Add(new GradientStop(Color.FromRgb(0x19, 0xB8, 0xD8), 1));
            _padDone = Frozen(done);

            for (int i = 0; i < PadCount; i++)
            {
                // The border alpha alternates in groups of four. Pads 0–3 and 8–11 get 0x30, and
                // pads 4–7 and 12–15 get 0x14; for example, i = 5 gives (5/4)%2 = 1, the fainter
                // border.
                var pad = new Border
                {
                    Margin = new Thickness(3, 0, 3, 0),
                    CornerRadius = new CornerRadius(7),
                    Background = _padOff,
                    BorderThickness = new Thickness(1),
                    BorderBrush = new SolidColorBrush(Color.FromArgb((byte)((i / 4) % 2 == 0 ? 0x30 : 0x14), 0xFF, 0xFF, 0xFF)),
                };
                _pads[i] = pad;
                _padState[i] = _padOff;
                PadGrid.Children.Add(pad);
            }
        }

        /// <summary>
        /// Freezes the brush in place and returns it, so it can be built and frozen in one
        /// expression.
        /// </summary>
        private static Brush Frozen(Brush b) { b.Freeze(); return b; }

        /// <summary>
        /// Attached to CompositionTarget.Rendering, so it is called once per WPF frame on the UI
        /// thread.
        /// </summary>
        private void OnRender(object sender, EventArgs e)
        {
            var args = (RenderingEventArgs)e;
            // Frames that arrive less than 28 ms after the last processed one are skipped, capping
            // updates at about 35 per second.
            if ((args.RenderingTime - _lastFrame).TotalMilliseconds < 28) return;
            _lastFrame = args.RenderingTime;

            double t = _clock.Elapsed.TotalSeconds;

            // L'energia insegue il bersaglio con molla morbida, così le barre
            // non scattano quando cambia lo stato.
            _energy += (_energyTarget - _energy) * 0.07;
            // Wave strength runs from 0.10 at rest to 0.72 at full energy.
            double strength = 0.10 + 0.62 * _energy;

            for (int i = 0; i < BarCount; i++)
            {
                // Normalised bar position: bar 0 is 0 and bar 63 is 1.
                double pos = i / (double)(BarCount - 1);
                // A sine arch makes middle bars taller. The edges get 0.55, and bar 31 (pos ≈
                // 0.49) gets about 1.0.
                double shape = 0.55 + 0.45 * Math.Sin(pos * Math.PI);
                // The three sine amplitudes sum to 2.4. Adding 2.4 and dividing by 4.8 maps the
                // total into 0..1, and each term uses its own speed and per-bar phase.
                double beat = (Math.Sin(t * 1.9 + i * 0.42) + 0.6 * Math.Sin(t * 3.1 + i * 0.91 + 1.3) + 0.8 * Math.Sin(t * 0.8 + i * 0.17) + 2.4) / 4.8;
                // Worked example: at rest, beat 0.5 on a middle bar gives (0.05 + 0.5 * 0.10) * 1
                // = 0.10. At full energy, beat 1 gives 0.05 + 0.72 = 0.77.
                double h = (0.05 + beat * strength) * shape;
                // The 0.02 floor keeps a sliver of every bar visible.
                _barScales[i].ScaleY = Math.Max(0.02, h);
            }

            UpdatePads(t);
        }

        /// <summary>
        /// Assigns the brush only when it differs by reference from the last one, avoiding a
        /// property change on every frame.
        /// </summary>
        private void SetPad(int i, Brush b)
        {
            if (!ReferenceEquals(_padState[i], b))
            {
                _padState[i] = b;
                _pads[i].Background = b;
            }
        }

        private void UpdatePads(double t)
        {
            // Returns early if BuildPads has not filled the array yet.
            if (_pads[0] == null) return;

            // Flash di "tutto fatto" al completamento.
            if (!_busy && _doneUntil > t)
            {
                // The done flash only applies while idle, so an export started during the flash
                // switches the pads straight to progress.
                for (int i = 0; i < PadCount; i++) SetPad(i, _padDone);
                return;
            }

            if (_busy)
            {
                // The lit count is floor(progress * 16). The 1e-9 nudge keeps a product that
                // should be whole from flooring one short. At progress 1 all 16 are lit and no pad
                // matches lit, so nothing blinks.
                int lit = (int)Math.Floor(_progress * PadCount + 1e-9);
                // Toggles every sixth of a second. The pad just past the lit ones alternates
                // between lit and scan colours to mark the item in progress.
                bool blink = ((int)(t * 6) % 2) == 0;
                for (int i = 0; i < PadCount; i++)
                {
                    SetPad(i, i < lit ? _padLit : (i == lit ? (blink ? _padLit : _padScan) : _padOff));
                }
            }
            else
            {
                // A riposo: ping-pong lento di uno "scanner" con una coda di pad
                // vicini — come un sequencer step 16 che gira.
                int cycle = ((int)(t * 6) % 32);
                // The cycle advances 6 steps per second over 32 steps. Steps 0–15 move right, and
                // steps 16–31 map back as 31 - cycle (16 → 15, 31 → 0), so each end pad holds for
                // two steps.
                int pos = cycle < PadCount ? cycle : 31 - cycle;
                for (int i = 0; i < PadCount; i++)
                {
                    // Only the immediate neighbours of the scanner get the trail brush; all other
                    // pads are off.
                    SetPad(i, i == pos ? _padScan : (Math.Abs(i - pos) == 1 ? _padTrail : _padOff));
                }
            }
        }

        private void SetDragHot(bool hot)
        {
            // Fades the drop highlight in or out over 180 ms, starting from its current opacity.
            var op = new DoubleAnimation(hot ? 1 : 0, TimeSpan.FromMilliseconds(180));
            DropHot.BeginAnimation(OpacityProperty, op);
            // When the drag ends, energy goes back to 1 if an export or a read is running,
            // otherwise to rest.
            _energyTarget = hot ? 0.55 : (_busy ? 1.0 : 0.0);
        }

        // ===================================================================
        // Drop e aggiunta
        // ===================================================================
        private void OnDragEnterOver(object sender, DragEventArgs e)
        {
            // Only file drops are accepted, and only while nothing is running; otherwise the
            // cursor shows no-drop.
            bool ok = e.Data.GetDataPresent(DataFormats.FileDrop);
            e.Effects = ok && !_busy ? DragDropEffects.Copy : DragDropEffects.None;
            if (ok && !_busy) SetDragHot(true);
            // Marked handled so the effect chosen here is the one reported to the drag source.
            e.Handled = true;
        }

        private void OnDropFiles(object sender, DragEventArgs e)
        {
            SetDragHot(false);
            // The highlight is cleared even when the drop is then refused because an export or a
            // read is running.
            if (_busy) return;
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
            // The cast yields null for unexpected payloads, which are then ignored.
            var paths = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (paths != null) AddPaths(paths);
        }

        private void AddFiles_Click(object sender, RoutedEventArgs e)
        {
            // Title and filter come from Loc, so they follow the current language.
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = Loc.T("dlg_files_title"),
                Filter = Loc.T("dlg_files_filter"),
                Multiselect = true,
            };
            bool? ok = dlg.ShowDialog(this);
            if (ok == true) AddPaths(dlg.FileNames);
        }

        private void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            // A Windows Forms dialog is used for folders and disposed by the using block. The
            // chosen folder goes through the same path as a dropped folder.
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = Loc.T("dlg_folder"),
                ShowNewFolderButton = false,
            })
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    AddPaths(new[] { dlg.SelectedPath });
            }
        }

        /// <summary>
        /// Async void on the UI thread. It collects files on a worker, queues only new paths, reads
        /// them in parallel, then restores idle state and reports. Every path after setting _busy
        /// clears it again.
        /// </summary>
        private async void AddPaths(string[] paths)
        {
            if (_busy) return;
            // _busy is held until the new items are read, so Extract, deletes, Clear and further
            // adds cannot touch items that LoadItem is still filling in.
            _busy = true;
            // Checkbox values are read before the await, while still on the UI thread.
            bool recurse = ChkRecurse.IsChecked == true;
            bool skipBackup = ChkSkipBackup.IsChecked == true;
            SetStatus(Loc.T("msg_scanning"));
            _energyTarget = 0.5;

            // The await resumes on the UI thread, so _items is only modified there.
            var found = await Task.Run(() => Collect(paths, recurse, skipBackup));

            // Paths are compared as strings ignoring case, against both the queued items and
            // earlier entries of this same scan.
            var known = new HashSet<string>(
                _items.Select(i => i.Path), StringComparer.OrdinalIgnoreCase);

            var fresh = new List<FlpItem>();
            foreach (var f in found)
            {
                // HashSet.Add returns false for a repeat, so duplicates are skipped without being
                // queued twice.
                if (!known.Add(f)) continue;
                var it = new FlpItem(f);
                _items.Add(it);
                fresh.Add(it);
            }

            if (fresh.Count == 0)
            {
                _busy = false;
                _energyTarget = 0;
                // With no new items, the status distinguishes "nothing found" from "all already
                // queued", shown in amber.
                SetStatus(Loc.T(found.Count == 0 ? "msg_nofiles" : "msg_already"), false);
                RefreshSummary();
                return;
            }

            SetStatus(Loc.F("msg_reading", fresh.Count));

            // Lettura in parallelo, al massimo quattro file alla volta.
            await Task.Run(() =>
                Parallel.ForEach(fresh,
                    new ParallelOptions { MaxDegreeOfParallelism = 4 },
                    LoadItem));

            _busy = false;
            _energyTarget = 0;
            // New items were appended at the end, so this index is the first of them. For example,
            // 3 queued plus 2 new selects index 3.
            if (Queue.SelectedItem == null && _items.Count > 0) Queue.SelectedIndex = _items.Count - fresh.Count;

            int bad = fresh.Count(i => i.Status == ItemStatus.Error);
            // Shown in the default colour when every file was read, and in amber with an
            // unreadable count otherwise.
            SetStatus(Loc.F("msg_ready", fresh.Count - bad) + (bad > 0 ? "  ·  " + Loc.F("msg_unreadable", bad) : ""), bad == 0 ? (bool?)null : false);
            RefreshSummary();
            UpdateDetail();
        }

        /// <summary>
        /// Runs on worker threads from Parallel.ForEach and fills the item's fields there. Any
        /// parse exception turns the item into an Error entry carrying the exception message.
        /// </summary>
        private static void LoadItem(FlpItem it)
        {
            try
            {
                var info = FlpParser.Parse(it.Path);
                it.Info = info;
                // A dash stands in when the project holds no worked time.
                it.TimeText = info.HasTime ? Exporter.FormatShort(info.TimeWorked) : "–";
                it.Status = ItemStatus.Ready;
            }
            catch (Exception ex)
            {
                it.Info = null;
                it.TimeText = "–";
                it.Message = ex.Message;
                it.Status = ItemStatus.Error;
            }
        }

        /// <summary>
        /// Directories are walked; explicit files are kept only with a .flp extension and converted
        /// to full paths. The backup filter is applied only inside Walk, so a backup file passed
        /// directly is still accepted.
        /// </summary>
        private static List<string> Collect(IEnumerable<string> paths, bool recurse, bool skipBackup)
        {
            var result = new List<string>();
            foreach (var p in paths)
            {
                try
                {
                    if (Directory.Exists(p)) Walk(p, recurse, skipBackup, result);
                    else if (File.Exists(p) && IsFlp(p)) result.Add(System.IO.Path.GetFullPath(p));
                }
                catch
                {
                    // Percorso non leggibile o troppo lungo: si salta senza far cadere tutto.
                }
            }
            return result;
        }

        /// <summary>
        /// Matches the extension ignoring case, so ".FLP" counts too.
        /// </summary>
        private static bool IsFlp(string file)
        {
            return string.Equals(System.IO.Path.GetExtension(file), ".flp", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsAutosave(string file)
        {
            // I backup si riconoscono dal nome: "(autosaved at ...)" oppure
            // "(overwritten at ...)". Stesso significato per noi.
            string n = System.IO.Path.GetFileNameWithoutExtension(file);
            return n.IndexOf("(autosaved at", StringComparison.OrdinalIgnoreCase) >= 0
                || n.IndexOf("(overwritten at", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Each folder's files are sorted and added before its subfolders are visited, giving a
        /// stable depth-first order. A folder that cannot be listed is dropped silently.
        /// </summary>
        private static void Walk(string dir, bool recurse, bool skipBackup, List<string> result)
        {
            string[] files;
            try { files = Directory.GetFiles(dir); } catch { return; }
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            foreach (var f in files)
            {
                if (!IsFlp(f)) continue;
                if (skipBackup && IsAutosave(f)) continue;
                result.Add(f);
            }

            if (!recurse) return;
            string[] dirs;
            try { dirs = Directory.GetDirectories(dir); } catch { return; }
            Array.Sort(dirs, StringComparer.OrdinalIgnoreCase);
            foreach (var d in dirs)
            {
                // When skipping backups, any subfolder named Backup is pruned entirely, not just
                // filtered file by file.
                if (skipBackup && string.Equals(System.IO.Path.GetFileName(d), "Backup", StringComparison.OrdinalIgnoreCase)) continue;
                Walk(d, recurse, skipBackup, result);
            }
        }

        // ===================================================================
        // Coda e dettaglio
        // ===================================================================
        private void Queue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateDetail();
        }

        private void Queue_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && !_busy)
            {
                // SelectedItems is copied first, because removing items changes the live selection
                // while iterating.
                foreach (var it in Queue.SelectedItems.Cast<FlpItem>().ToList())
                    _items.Remove(it);
                UpdateDetail();
            }
        }

        private void Queue_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            var it = Queue.SelectedItem as FlpItem;
            if (it == null) return;
            try
            {
                // Reveals the exported file in Explorer if it still exists, otherwise the source
                // project.
                string target = it.OutputPath != null && File.Exists(it.OutputPath) ? it.OutputPath : it.Path;
                // The target is quoted so paths with spaces reach Explorer as one argument.
                Process.Start("explorer.exe", "/select,\"" + target + "\"");
            }
            catch { }
        }

        private void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            if (_busy) return;
            // The remove button sits inside a row template, so its DataContext is the row's item.
            var it = (sender as FrameworkElement)?.DataContext as FlpItem;
            if (it != null) _items.Remove(it);
            UpdateDetail();
            e.Handled = true;
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            if (_busy) return;
            _items.Clear();
            UpdateDetail();
            SetStatus(Loc.T("msg_cleared"));
        }

        private void Info_Click(object sender, RoutedEventArgs e)
        {
            var w = new AboutWindow { Owner = this };
            w.ShowDialog();
        }

        private void Min_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        internal void SelectFirst()
        {
            if (_items.Count > 0) Queue.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills the detail panel for one of three cases: nothing selected, item not yet read or
        /// unreadable, or a parsed item with its time, metadata and notes.
        /// </summary>
        private void UpdateDetail()
        {
            var it = Queue.SelectedItem as FlpItem;
            if (it == null)
            {
                TimeBig.Text = "--:--:--";
                TimeSub.Text = Loc.T(_items.Count == 0 ? "lcd_none" : "lcd_select");
                TimeSub2.Text = "";
                InfoBox.Text = "";
                InfoMeta.Text = "";
                return;
            }
            if (it.Info == null)
            {
                TimeBig.Text = "--:--:--";
                // With no Info and no error, the item is still being read.
                TimeSub.Text = it.Status == ItemStatus.Error ? it.Message : Loc.T("lcd_reading");
                TimeSub2.Text = "";
                InfoBox.Text = "";
                InfoMeta.Text = "";
                return;
            }

            var info = it.Info;
            if (info.HasTime)
            {
                TimeBig.Text = Exporter.FormatClock(info.TimeWorked);
                // Hours are shown with two decimals in the UI culture; for example, 90 minutes
                // becomes 1.50.
                TimeSub.Text = Loc.F("lcd_hours", info.TimeWorked.TotalHours.ToString("0.00", Loc.Culture));
            }
            else
            {
                TimeBig.Text = "--:--:--";
                TimeSub.Text = Loc.T("lcd_notime");
            }

            var meta = new List<string>();
            if (info.Started.HasValue) meta.Add(Loc.F("lcd_started", info.Started.Value.ToString("g", Loc.Culture)));
            if (info.FlVersion.Length > 0) meta.Add("FL " + info.FlVersion);
            TimeSub2.Text = string.Join("  ·  ", meta);

            if (info.InfoText.Length > 0)
            {
                // Bare newlines in the notes become platform newlines for the text box.
                InfoBox.Text = info.InfoText.Replace("\n", Environment.NewLine);
                InfoMeta.Text = Loc.F("lcd_chars", info.InfoText.Length);
            }
            else
            {
                InfoBox.Text = Loc.T("lcd_noinfo");
                InfoMeta.Text = "";
            }
        }

        /// <summary>
        /// The total counts hours only from items with a parsed time, and the notes count only
        /// items with non-empty info text.
        /// </summary>
        private void RefreshSummary()
        {
            CountText.Text = _items.Count.ToString();
            EmptyHint.Visibility = _items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            BtnClear.Visibility = _items.Count == 0 ? Visibility.Collapsed : Visibility.Visible;

            var with = _items.Where(i => i.Info != null && i.Info.HasTime).ToList();
            int infos = _items.Count(i => i.Info != null && i.Info.InfoText.Length > 0);

            if (_items.Count == 0) { StatusSub.Text = Loc.T("sum_tip"); return; }

            double total = with.Sum(i => i.Info.TimeWorked.TotalHours);
            StatusSub.Text = Loc.F("sum_line", _items.Count, total.ToString("0.0", Loc.Culture), infos);
        }

        /// <summary>
        /// Null gives the normal text colour, true mint and false amber, all looked up as
        /// resources.
        /// </summary>
        private void SetStatus(string text, bool? good = null)
        {
            StatusMain.Text = text;
            StatusMain.Foreground = good == null
                ? (Brush)FindResource("TextBrush")
                : (good == true ? (Brush)FindResource("MintBrush") : (Brush)FindResource("AmberBrush"));
        }

        /// <summary>
        /// Ricostruisce ciò che non si aggiorna da solo: gli stati degli
        /// elementi e le scritte calcolate in codice non sono bindati, quindi
        /// alla cambio lingua vanno riscritti.
        /// </summary>
        private void OnLanguageChanged()
        {
            // Item labels and time strings are rebuilt because they are formatted in code, not
            // bound to the language.
            foreach (var it in _items)
            {
                it.RefreshLabels();
                if (it.Info != null && it.Info.HasTime) it.TimeText = Exporter.FormatShort(it.Info.TimeWorked);
            }
            ApplyMode();
            UpdateDetail();
            RefreshSummary();
            // While work is running, the current progress message is left in place.
            if (!_busy) SetStatus(Loc.T("status_ready"));
        }

        // ===================================================================
        // Licenza e modalita'
        // ===================================================================
        private static Brush Hex(string c)
        {
            // Parses strings such as "#1F37F6A4", where the first byte is alpha, and returns a new
            // unfrozen brush on each call.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(c));
        }

        private void ApplyMode()
        {
            string text;
            string dot, bg, border, glow;

            // The three states (licensed, trial still usable, expired) differ only in text,
            // tooltip and colour set. The bg and border colours reuse the dot colour with a low
            // alpha prefix.
            if (AppMode.Licensed)
            {
                text = Loc.T("lic_ok");
                dot = "#37F6A4"; bg = "#1F37F6A4"; border = "#5537F6A4"; glow = "#37F6A4";
                LicPill.ToolTip = null;
            }
            else if (AppMode.Trial.CanUse)
            {
                int d = AppMode.Trial.DaysLeft;
                // Uses a separate singular message for exactly one day left.
                text = d == 1 ? Loc.T("lic_trial1") : Loc.F("lic_trialN", d);
                dot = "#FFC15E"; bg = "#1FFFC15E"; border = "#66FFC15E"; glow = "#FFA42B";
                LicPill.ToolTip = Loc.T("lic_tip");
            }
            else
            {
                text = Loc.T("lic_expired");
                dot = "#FF4B5C"; bg = "#1FFF4B5C"; border = "#66FF4B5C"; glow = "#FF4B5C";
                LicPill.ToolTip = Loc.T("lic_tip");
            }

            LicText.Text = text;
            LicText.Foreground = Hex(dot);
            LicDot.Fill = Hex(dot);
            LicGlow.Color = (Color)ColorConverter.ConvertFromString(glow);
            LicPill.Background = Hex(bg);
            LicPill.BorderBrush = Hex(border);

            // Prova: niente campi extra.
            bool trial = AppMode.IsTrial || (!AppMode.Licensed && !AppMode.CanExport);
            // Extra fields are disabled and unchecked whenever this trial test is true, and
            // Extract_Click also forces them off for a trial.
            ChkExtra.IsEnabled = !trial;
            if (trial) ChkExtra.IsChecked = false;
            ChkExtra.ToolTip = Loc.T(trial ? "opt_extra_locked" : "opt_extra_tip");
        }

        private void LicPill_Click(object sender, MouseButtonEventArgs e)
        {
            // Ignored once licensed or during work. After the dialog closes, the mode is re-read
            // so the pill reflects any activation.
            if (AppMode.Licensed || _busy) return;
            var w = new ActivationWindow(ActivationReason.Upgrade) { Owner = this };
            w.ShowDialog();
            AppMode.Refresh();
            ApplyMode();
        }

        private async void Extract_Click(object sender, RoutedEventArgs e)
        {
            if (_busy) return;

            // Con un debugger agganciato si esce prima di scrivere qualunque cosa.
            if (AppGuard.DebuggerAttached())
            {
                Application.Current.Shutdown();
                return;
            }

            // Licence state is re-read on every click, so a trial that ran out meanwhile is caught
            // before any writing.
            AppMode.Refresh();
            if (!AppMode.CanExport)
            {
                // A trial that has never started asks for a first activation; otherwise the trial
                // is treated as expired.
                var reason = AppMode.Trial.State == TrialState.NotStarted
                    ? ActivationReason.First : ActivationReason.Expired;
                var w = new ActivationWindow(reason) { Owner = this };
                w.ShowDialog();
                AppMode.Refresh();
                ApplyMode();
                // If the dialog did not enable exporting, the click ends with nothing changed.
                if (!AppMode.CanExport) return;
            }
            ApplyMode();

            bool trial = AppMode.IsTrial;
            // Already exported and unreadable items are left out, so running again retries only
            // skipped or pending ones.
            var work = _items.Where(
                i => i.Status != ItemStatus.Exported && i.Status != ItemStatus.Error).ToList();
            if (work.Count == 0)
            {
                SetStatus(Loc.T(_items.Count == 0 ? "msg_dropfirst" : "msg_nonereadable"), false);
                return;
            }

            // Buttons are disabled as well as _busy being set, so the UI shows the lock.
            _busy = true;
            BtnExtract.IsEnabled = false;
            BtnClear.IsEnabled = false;
            _energyTarget = 1.0;
            _progress = 0;

            var opt = new ExportOptions
            {
                ExtraFields = ChkExtra.IsChecked == true && !trial,
                OverwriteForeign = ChkOverwrite.IsChecked == true,
                Trial = trial,
            };

            // La prova lavora sui primi cinque; gli altri vengono saltati.
            var over = trial ? System.Linq.Enumerable.ToList(System.Linq.Enumerable.Skip(work, 5)) : new System.Collections.Generic.List<FlpItem>();
            // With 8 pending items in trial, the last 3 are marked Skipped with the limit message,
            // and the skipped counter starts at 3.
            if (over.Count > 0)
            {
                work = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Take(work, 5));
                foreach (var i in over) { i.Message = Loc.F("item_triallimit", 5); i.Status = ItemStatus.Skipped; }
            }

            int written = 0, skipped = over.Count, errors = 0;
            // Pause per item is 1500 ms spread over the batch, capped at 140. Five items give 140,
            // 20 give 75, and 1501 or more give 0, so no pause. work.Count is at least 1 here.
            int delay = Math.Min(140, 1500 / work.Count);

            // Items are exported strictly one after another, each awaited before the next starts.
            for (int idx = 0; idx < work.Count; idx++)
            {
                var it = work[idx];
                it.Status = ItemStatus.Working;
                SetStatus(Loc.F("msg_extracting", it.Name));

                // These locals are written inside the worker lambda and read after the await on
                // the UI thread.
                ExportResult result = ExportResult.NothingToWrite;
                string outPath = null;
                string error = null;
                await Task.Run(() =>
                {
                    try
                    {
                        // The file is parsed again, so the export uses its current contents rather
                        // than the copy read when it was queued.
                        var info = FlpParser.Parse(it.Path);
                        it.Info = info;
                        result = Exporter.Export(it.Path, info, opt, out outPath);
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                    }
                });

                // Anche su file piccoli una barra piena tutta insieme non si capisce:
                // un attimo di fermo si vede, e resta comunque praticamente istantaneo.
                if (delay > 0) await Task.Delay(delay);

                // An exception from parsing or exporting marks only this item and the loop moves
                // on.
                if (error != null)
                {
                    it.Message = error;
                    it.Status = ItemStatus.Error;
                    errors++;
                }
                else if (result == ExportResult.Written)
                {
                    it.OutputPath = outPath;
                    it.Message = outPath;
                    it.Status = ItemStatus.Exported;
                    written++;
                    // The time label is refreshed from the fresh parse.
                    it.TimeText = it.Info.HasTime ? Exporter.FormatShort(it.Info.TimeWorked) : "–";
                }
                else if (result == ExportResult.SkippedForeign)
                {
                    it.Message = Loc.T("item_foreign");
                    it.Status = ItemStatus.Skipped;
                    skipped++;
                }
                else
                {
                    it.Message = Loc.T("item_nothing");
                    it.Status = ItemStatus.Skipped;
                    skipped++;
                }

                // UpdatePads reads this on the next frame; after the last item it reaches exactly
                // 1.
                _progress = (idx + 1) / (double)work.Count;
            }

            _busy = false;
            BtnExtract.IsEnabled = true;
            BtnClear.IsEnabled = true;
            _energyTarget = 0;
            // The pads stay in the done colour for 4.5 seconds after the run.
            _doneUntil = _clock.Elapsed.TotalSeconds + 4.5;
            UpdateDetail();

            string line = Loc.F(written == 1 ? "msg_saved1" : "msg_savedN", written);
            // When the trial limit cut the batch, the limit message is used, and its count also
            // includes items skipped for other reasons.
            if (skipped > 0) line += "  ·  " + Loc.F(over.Count > 0 ? "msg_skipped_limit" : "msg_skipped", skipped);
            if (errors > 0) line += "  ·  " + Loc.F("msg_errors", errors);
            // The summary shows mint only when everything was written, and amber otherwise.
            SetStatus(line, errors == 0 && skipped == 0);
        }

        /// <summary>
        /// Cuciture per i test di regressione.
        /// </summary>
        internal ObservableCollection<FlpItem> TestItems { get { return _items; } }

        /// <summary>
        /// Sets busy state and progress directly so the visualiser can be driven without real
        /// files.
        /// </summary>
        internal void TestSetProgress(double p, bool busy)
        {
            _busy = busy;
            _progress = p;
            _energyTarget = busy ? 1.0 : 0.0;
        }

        internal bool TestBusy { get { return _busy; } }

        internal void TestExtract()
        {
            // Extract_Click is async void, so this returns at its first await; TestBusy shows
            // whether the run is still going.
            Extract_Click(this, new RoutedEventArgs());
        }

        internal string TestStatus { get { return StatusMain.Text; } }
    }
}
