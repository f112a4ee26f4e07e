/*
 * Loads many .prof captures, from dropped or chosen paths, on a background task and lists one
 * CaptureStats row per loaded frame group. Directories are expanded to their top-level .prof
 * files. All UI updates go through the application dispatcher. Picking a function in the function
 * list recomputes that function's stats in every row. Export first waits for each row's budget
 * load, then writes all available budgets out together.
 */
using Microsoft.Win32;
using Profiler.Controls;
using Profiler.Data;
using RSG.Transport;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.IO;

namespace Profiler
{
    /// <summary>
    /// Interaction logic for CaptureBatcher.xaml
    /// </summary>
    public partial class CaptureBatcher : RockyWindow
    {
        /// <summary>
        /// One collection is reused for every file. Each file's groups are recorded and then the
        /// collection is flushed before the next file loads.
        /// </summary>
        private FrameCollection Frames = new FrameCollection();

        private ObservableCollection<CaptureStats> Stats = new ObservableCollection<CaptureStats>();

        public CaptureBatcher()
        {
            InitializeComponent();
            this.Captures.ItemsSource = this.Stats;
            this.Captures.SelectionChanged += Captures_SelectionChanged;

            this.FunctionList.DescriptionSelected += FunctionList_DescriptionSelected;

            // These bindings apply to the DataGrid class, so Ctrl+C copies and Delete removes rows
            // in every DataGrid of the application.
            CommandManager.RegisterClassInputBinding(typeof(DataGrid), new InputBinding(ApplicationCommands.Copy, new KeyGesture(Key.C, ModifierKeys.Control)));
            CommandManager.RegisterClassInputBinding(typeof(DataGrid), new InputBinding(DataGrid.DeleteCommand, new KeyGesture(Key.Delete)));
        }

        private void FunctionList_DescriptionSelected(EventDescription desc)
        {
            foreach (CaptureStats stat in this.Stats)
            {
                stat.Calc(desc.FullName, desc.Category.Name);
            }
        }

        private void UpdateFunctionList(CaptureStats stats)
        {
            // With no selection, the first row supplies the function list, if there is one.
            if (stats == null && this.Stats.Count > 0)
            {
                stats = this.Stats[0];
            }

            if (stats != null)
            {
                this.FunctionList.DataContext = stats.Group.Board.Board;
            }
        }

        private void Captures_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateFunctionList(this.Captures.SelectedItem as CaptureStats);
        }

        private void Captures_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
        }

        private void Load(string[] files)
        {
            Task.Run(() =>
            {
                Application.Current.Dispatcher.Invoke(() => { this.LoadingBar.Visibility = Visibility.Visible; });

                List<string> finalFiles = new List<string>();
                foreach (string path in files)
                {
                    if (File.Exists(path))
                    {
                       finalFiles.Add(path);
                    }
                    else if (Directory.Exists(path))
                    {
                        // Only the directory's own files are listed, not its subdirectories.
                        finalFiles.AddRange(Directory.GetFiles(path, "*.prof"));
                    }
                }

                foreach (string path in finalFiles)
                {
                    if (File.Exists(path))
                    {
                        // Load capture
                        using (FileStream stream = File.OpenRead(path))
                        {
                            // Progress only updates the loading text. Each queue of responses is
                            // added to Frames on the UI thread.
                            this.Frames.LoadCapture(path, stream, (string text, double progress) =>
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    this.LoadingBar.Text = text;
                                });
                            },
                            (List<DataResponse> queue) =>
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    queue.ForEach((DataResponse response) => { this.Frames.Add(response); });
                                });
                            });
                        }

                        foreach (FrameGroup group in this.Frames.Groups)
                        {
                            // Every group now in the collection is tagged with this file's path
                            // before its row is added.
                            group.Description = path;
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                CaptureStats stats = new CaptureStats() { Group = group };
                                this.Stats.Add(stats);
                                this.UpdateFunctionList(stats);
                            });
                        }

                        this.Frames.Flush();
                    }
                }

                Application.Current.Dispatcher.Invoke(() => { this.LoadingBar.Visibility = Visibility.Collapsed; });
            });
        }

        private void Captures_Drop(object sender, DragEventArgs e)
        {
            // The result is null when the drop holds no file list, and nothing is loaded.
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files != null)
            {
                this.Load(files);
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            this.Stats.Clear();
        }

        private void ExportToExcel_Click(object sender, RoutedEventArgs e)
        {
            List<Task> tasks = new List<Task>();
            for (int i = 0; i < Stats.Count; ++i)
            {
                CaptureStats stats = Stats[i];
                // Budget loads start for all rows before the background wait, so they can run
                // together.
                tasks.Add(stats.LoadBudgets());
            }

            Task.Run(() =>
            {
                Task.WaitAll(tasks.ToArray());

                // Export budgets to Excel
                List<BudgetsPack> budgets = new List<BudgetsPack>();
                foreach (CaptureStats stats in this.Stats)
                {
                    // Rows whose budgets did not load are left out of the export.
                    if (stats.Budgets != null)
                    {
                        budgets.Add(stats.Budgets);
                    }
                }

                BudgetsPack.ExportToExcel(budgets, null);
            });
        }

        private void OpenFiles_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Rocky Captures (*.prof)|*.prof";
            ofd.Title = "Open Rocky Captures";
            ofd.Multiselect = true;
            if (ofd.ShowDialog() == true)
            {
                Load(ofd.FileNames);
            }
        }
    }
}
