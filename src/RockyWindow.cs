/*
 * Binds the profiler's command set to handlers and builds bug reports from the current capture, as
 * a base window for profiler views. Each handler takes its target from the command parameter and
 * works on the frame group from CurrentGroup, which is null here and is supplied by derived
 * windows. Results open in new windows or go out as routed events for ancestor elements to handle.
 * Reporting runs CreateRockyBugAsync, which fills a PendingBug with defaults, the app log and a
 * window screenshot. It then awaits CustomiseApplicationBugAsync to add the capture file,
 * description, run arguments and game screenshot, and submits the bug.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Profiler.Controls;
using Profiler.Data;
using RSG.Base.Extensions;
using RSG.Base.Logging;
using RSG.Editor;
using RSG.Editor.Controls;
using RSG.Editor.Controls.Resources;
using RSG.Interop.Bugstar.Application;
using System.IO;
using System.Windows.Media.Imaging;
using Application = System.Windows.Application;

namespace Profiler
{
	public class RockyWindow : RsMainWindow
	{
		#region Constants

		/// <summary>
		/// Bitmask to use when sampling callstacks for functions
		/// </summary>
		private const uint CallstackCaptureMask = 0x04000013u;

		/// <summary>
		/// Passed to Data.Tag.Find to locate the mission tag in the last frame; the mission id is
		/// the part of the tag's FullName after the first occurrence of this text.
		/// </summary>
		private const string MissionNamePattern = @"Mission\Name - ";

		#endregion

		#region Member Data
		/// <summary>
		/// True while CreateRockyBugAsync is composing a bug; CanExecuteReportBug returns its
		/// negation, so the report command cannot start a second bug meanwhile. It is cleared
		/// before submission and again in finally, so a failure does not leave the command
		/// disabled.
		/// </summary>
		private bool _isComposingBug;
		#endregion // Member Data

		#region Controller
		/// <summary>
		/// Hides the base window's chrome and turns off the bug entry dialog, so
		/// CreateRockyBugAsync submits without asking while that stays false.
		/// SampleFunctionDetailedCmd and ShowFunctionSummaryCmd reuse CanSampleFunctionCapture, so
		/// they are also enabled only for an EventDescription parameter.
		/// </summary>
		public RockyWindow()
			: base()
		{
			base.ShowProjectIdentifier = false;
			base.ShowMainMenu = false;
			base.ShowStatusBar = false;
			base.ShowToolBarTray = false;
			base.ShowBugstarEntryDialog = false;

			CommandBindings.Add(new CommandBinding(Controls.Commands.ShowSourceCodeCmd, OnShowSourceCode, CanShowSourceCode));
			CommandBindings.Add(new CommandBinding(Controls.Commands.SampleFunctionBlockCmd, OnSampleFunctionBlock, CanSampleFunctionBlock));
			CommandBindings.Add(new CommandBinding(Controls.Commands.SampleFunctionCaptureCmd, OnSampleFunctionCapture, CanSampleFunctionCapture));
			CommandBindings.Add(new CommandBinding(Controls.Commands.SampleFunctionDetailedCmd, OnSampleFunctionDetailed, CanSampleFunctionCapture));
			CommandBindings.Add(new CommandBinding(Controls.Commands.ShowFunctionSummaryCmd, OnShowDetailedFunction, CanSampleFunctionCapture));
			CommandBindings.Add(new CommandBinding(Controls.Commands.AnalyzeFunctionCmd, OnAnalyzeFunction, CanAnalyzeFunction));
			CommandBindings.Add(new CommandBinding(Controls.Commands.ShowLiveCmd, OnShowLiveFunction, CanShowLiveFunction));
			CommandBindings.Add(new CommandBinding(Controls.Commands.ZoomSelectedScope, OnZoomSelectedScope, CanZoomSelectedScope));
			CommandBindings.Add(new CommandBinding(Controls.Commands.ZoomToEvent, OnZoomToEvent, CanZoomToEvent));
		}
		#endregion

		#region Command Overrides

		/// <summary>
		/// Builds the source view on the application dispatcher from the description's Path; a
		/// SourceWindow owned by the main window opens non-modally only when Create returns a view.
		/// </summary>
		private void OnShowSourceCode(object s, ExecutedRoutedEventArgs e)
		{
			EventDescription desc = e.Parameter as EventDescription;
			Application.Current.Dispatcher.Invoke(() =>
			{
				SourceView<EventBoardItem, EventDescription, EventNode> view = SourceView<EventBoardItem, EventDescription, EventNode>.Create(null, desc.Path);
				if (view != null)
				{
					new SourceWindow { DataContext = view, Owner = Application.Current.MainWindow }.Show();
				}
			});
		}

		private void CanShowSourceCode(object s, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (e.Parameter != null) && (e.Parameter is EventDescription);
		}

		private void OnSampleFunctionBlock(object s, ExecutedRoutedEventArgs e)
		{
			EventNode node = e.Parameter as EventNode;
			// A single node is wrapped in a list so the shared sampling path handles it.
			SampleFunctions(CurrentGroup, new List<EventNode> { node });
		}

		private void CanSampleFunctionBlock(object s, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (e.Parameter != null) && (e.Parameter is EventNode);
		}

		private void OnSampleFunctionCapture(object s, ExecutedRoutedEventArgs e)
		{
			EventDescription desc = e.Parameter as EventDescription;
			// The overload taking descriptions expands them to the group's nodes before sampling.
			SampleFunctions(CurrentGroup, new List<EventDescription> { desc });
		}

		private void CanSampleFunctionCapture(object s, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (e.Parameter != null) && (e.Parameter is EventDescription);
		}

		private void OnSampleFunctionDetailed(object s, ExecutedRoutedEventArgs e)
		{
			EventDescription desc = e.Parameter as EventDescription;
			SampleDetailed(CurrentGroup, new List<EventDescription> { desc });
		}

		/// <summary>
		/// The FunctionDetails window is shown first and then loaded with the current group and the
		/// description.
		/// </summary>
		private void OnShowDetailedFunction(object s, ExecutedRoutedEventArgs e)
		{
			EventDescription desc = e.Parameter as EventDescription;
			FrameGroup group = CurrentGroup;
			FunctionDetails fnViewer = new FunctionDetails();
			fnViewer.Show();
			fnViewer.Load(group, desc);
		}

		/// <summary>
		/// Opens a FrameSearch over the group limited to interval and preselects the descriptions;
		/// the caller does not use the returned window.
		/// </summary>
		private FrameSearch AnalyzeFunctions(FrameGroup group, List<EventDescription> descriptions, Durable interval)
		{
			FrameSearch frameSearch = new FrameSearch(group);
			frameSearch.Range = interval;
			frameSearch.Show();
			frameSearch.Select(descriptions);
			return frameSearch;
		}

		/// <summary>
		/// Collects callstacks for the nodes using CallstackCaptureMask. When any are found, it
		/// wraps them in a SamplingFrame and raises a FocusFrame routed event for an ancestor to
		/// display. An empty result raises nothing.
		/// </summary>
		public void SampleFunctions(FrameGroup group, List<EventNode> items)
		{
			List<CallstackPack.Callstack> stacks = group.GetCallstacks(items, CallstackCaptureMask);
			if (stacks.Count > 0)
			{
				FrameLine.FocusFrameEventArgs args = new FrameLine.FocusFrameEventArgs(new SamplingFrame(group, stacks), null, false);
				RaiseEvent(args);
			}
		}

		public void SampleFunctions(FrameGroup group, List<EventDescription> descriptions)
		{
			List<EventNode> items = group.GetNodes(descriptions);
			SampleFunctions(group, items);
		}

		/// <summary>
		/// Loads the group and descriptions into a new HWSummaryWindow before showing it.
		/// </summary>
		public void SampleDetailed(FrameGroup group, List<EventDescription> descriptions)
		{
			HWSummaryWindow hwWindow = new HWSummaryWindow();
			hwWindow.Load(group, descriptions);
			hwWindow.Show();
		}

		/// <summary>
		/// Chooses the frame whose header becomes the search range: the main frame of an EventNode,
		/// or of an EventBoardItem's first node. For a description or a null parameter it falls
		/// back to the group's first frame. Example: an EventBoardItem with no nodes adds its
		/// description but leaves focusFrame null, so Frames[0].Header is used. A null parameter
		/// opens the search with nothing preselected.
		/// </summary>
		private void OnAnalyzeFunction(object s, ExecutedRoutedEventArgs e)
		{
			if (CurrentGroup == null)
			{
				return;
			}

			List<EventDescription> descriptions = new List<EventDescription>();
			EventFrame focusFrame = null;

			if (e.Parameter != null)
			{
				if (e.Parameter is EventDescription)
				{
					descriptions.Add((EventDescription)e.Parameter);
				}
				if (e.Parameter is EventNode)
				{
					EventNode node = (EventNode)e.Parameter;
					descriptions.Add(node.Description);
					focusFrame = CurrentGroup.GetMainFrame(node);
				}
				if (e.Parameter is EventBoardItem)
				{
					EventBoardItem item = (EventBoardItem)e.Parameter;
					descriptions.Add(item.Description);
					if (item.Nodes.Count > 0)
					{
						focusFrame = CurrentGroup.GetMainFrame(item.Nodes.First());
					}
				}
			}

			if (focusFrame == null)
			{
				// This fallback needs the group to hold at least one frame.
				focusFrame = CurrentGroup.Frames[0];
			}

			AnalyzeFunctions(CurrentGroup, descriptions, focusFrame.Header);
		}

		private void CanAnalyzeFunction(object s, CanExecuteRoutedEventArgs e)
		{
			// Unlike the other predicates, a null parameter is allowed, meaning a search without a
			// preselected function.
			e.CanExecute = ((e.Parameter == null) || (e.Parameter is EventDescription) || (e.Parameter is EventNode) || (e.Parameter is EventBoardItem));
		}

		private void OnShowLiveFunction(object s, ExecutedRoutedEventArgs e)
		{
			// Any ancestor handling GoLiveEvent receives the description, or null when the
			// parameter is not an EventDescription.
			FrameLine.GoLiveEventArgs args = new FrameLine.GoLiveEventArgs(FrameLine.GoLiveEvent, e.Parameter as EventDescription);
			RaiseEvent(args);
		}

		private void CanShowLiveFunction(object s, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (e.Parameter != null) && (e.Parameter is EventDescription);
		}

		private void OnZoomSelectedScope(object s, ExecutedRoutedEventArgs e)
		{
			// Both zoom handlers reach the timeline through Application.Current.MainWindow cast to
			// MainWindow, so they act on the main window's timeline rather than on this window.
			TimeLineGrid timeLine = (Application.Current.MainWindow as MainWindow).TimeLine;
			if (timeLine != null)
			{
				timeLine.FocusZoom(timeLine.Window.SelectionScope, true);
			}
		}

		private void CanZoomSelectedScope(object s, CanExecuteRoutedEventArgs e)
		{
			TimeLineGrid timeLine = (Application.Current.MainWindow as MainWindow).TimeLine;
			// Enabled only when the timeline exists and has a selection scope to zoom to.
			e.CanExecute = ((timeLine != null) && (timeLine.Window.SelectionScope != null));
		}

		private void OnZoomToEvent(object s, ExecutedRoutedEventArgs e)
		{
			EventNode n = e.Parameter as EventNode;
			TimeLineGrid timeLine = (Application.Current.MainWindow as MainWindow).TimeLine;
			if (timeLine != null)
			{
				timeLine.FocusZoom(n, true);
			}
		}

		private void CanZoomToEvent(object s, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (e.Parameter != null) && (e.Parameter is EventNode);
		}

		#endregion

		#region Properties

		/// <summary>
		/// The frame group that commands and bug reports act on; null in this class, and StatsFrame
		/// returns its Group. OnAnalyzeFunction returns early when it is null.
		/// </summary>
		protected virtual FrameGroup CurrentGroup => null;

		/// <summary>
		/// Creates a new toolbar item collection for ToolBarTrayId on each read; StatsFrame uses it
		/// as its grid's toolbar source.
		/// </summary>
		public CommandBarItemViewModelCollection BugstarToolBarCollection => CommandBarItemViewModel.Create(ToolBarTrayId);

		#endregion

		#region Bugstar Features

		/// <summary>
		/// Fills project, tags, description, found-in version, position and mission from the
		/// group's run board and last frame. Tags are cleared and replaced by two fixed ones, and
		/// the summary is reset to empty. This drops the tags and product-name summary prefix that
		/// CreateRockyBugAsync set earlier.
		/// </summary>
		private static void GenerateDescriptionAndSummary(
			PendingBug bug,
			FrameGroup group,
			EventFrame frame, EventNode node)
		{
			// Project is set only when an entry is named exactly "Bugstar Project Name"; otherwise
			// it keeps its prior value, null from CreateRockyBugAsync.
			RunDescriptionBoard.Entry assetEntry =
					group.Board.RunBoard.Entries.Find(
							delegate (RunDescriptionBoard.Entry entry)
							{
								return entry.Name == "Bugstar Project Name";
							});
			if (assetEntry != null)
			{
				bug.Project = assetEntry.Value;
			}

			bug.Tags.Clear();
			bug.Tags.Add("performance");
			bug.Tags.Add("rocky");

			bug.Summary = String.Empty;
			StringBuilder desc = new StringBuilder();

			// A board name starting with X: in any case is cut to its file name, e.g.
			// X:\caps\run.prof becomes run.prof; other names are written in full.
			string filename = group.Board.Name.StartsWith("X:", StringComparison.OrdinalIgnoreCase) ?
				Path.GetFileName(group.Board.Name) : group.Board.Name;
			desc.AppendLine(String.Format("Rocky capture is attached - {0}.", filename));
			bug.Description = desc.ToString();

			RunDescriptionBoard.Entry version =
					group.Board.RunBoard.Entries.Find(
							delegate (RunDescriptionBoard.Entry entry)
							{
								return entry.Name == "Version";
							});
			if (version != null)
			{
				// FoundIn is taken from the run board's "Version" entry when present.
				bug.FoundIn = version.Value;
			}

			// Get camera position from last frame
			if (group.Frames.Count > 0)
			{
				// Camera position and mission tag are both read from the last frame's tags; each
				// is skipped when not found.
				TagVec3 position = Data.Tag.Find<TagVec3>(group.Frames.Last().Tags, "Camera Position");
				if (position != null)
				{
					bug.Position = position.Value;
				}

				// Get mission name
				Data.Tag missionTag = Data.Tag.Find<Data.Tag>(group.Frames.Last().Tags, MissionNamePattern);
				if (missionTag != null)
				{
					// Example: FullName "Stats\Mission\Name - M1" yields mission id "M1".
					string missionId = missionTag.FullName.Substring(missionTag.FullName.IndexOf(MissionNamePattern) + MissionNamePattern.Length);
					bug.MissionId = missionId;
				}
			}
		}

		/// <summary>
		/// Writes each run board entry as a hash-ruled header with its name, then its value with
		/// every space turned into a line break. Example: value "-a -b" gives lines "-a", "-b" and
		/// a blank line. The writer is flushed and the stream rewound before attaching; otherwise
		/// buffered text would be missing or the read would start at the end.
		/// </summary>
		private static void GenerateArgsFile(PendingBug bug, FrameGroup group)
		{
			MemoryStream memStream = new MemoryStream();
			StreamWriter writer = new StreamWriter(memStream);

			foreach (RunDescriptionBoard.Entry entry in group.Board.RunBoard.Entries)
			{
				writer.WriteLine(String.Format("############## {0} ##############\r\n{1}\r\n", entry.Name, entry.Value.Replace(" ", "\r\n")));
			}
			writer.Flush();
			memStream.Position = 0;
			bug.AddStreamedAttachment("Args.txt", memStream);
		}

		/// <summary>
		/// Attaches the last frame's screenshot as a JPEG only when frames exist and that frame has
		/// one; the stream is rewound after Utils.SaveImageJPG writes it.
		/// </summary>
		private static void GenerateScreenshot(PendingBug bug, FrameGroup group)
		{
			if (group.Frames.Count > 0)
			{
				BitmapSource screenshot = group.Frames[group.Frames.Count - 1].Screenshot;
				if (screenshot != null)
				{
					MemoryStream imgStream = new MemoryStream();
					Utils.SaveImageJPG(screenshot, imgStream);
					imgStream.Position = 0;
					bug.AddStreamedAttachment("GameScreenshot.jpg", imgStream);
				}
			}
		}

		/// <summary>
		/// async void matches the overridden handler's signature; CreateRockyBugAsync catches its
		/// own exceptions.
		/// </summary>
		protected override async void OnReportBug(ExecuteCommandData data)
		{
			await CreateRockyBugAsync();
		}

		protected override bool CanExecuteReportBug(CanExecuteCommandData canExecuteCommandData)
		{
			return !_isComposingBug;
		}

		/// <summary>
		/// Creates a bugstar bug which captures the state of Rocky.
		/// </summary>
		protected async Task CreateRockyBugAsync()
		{
			// Returns silently when the application is not an ITypedServiceProvider, since both
			// info providers come from it.
			if (!(Application.Current is RSG.Base.ITypedServiceProvider serviceProvider))
			{
				return;
			}

			BugstarApplication app = new BugstarApplication();
			// The running check comes before any bug state is built, so nothing is composed when
			// the tracker is down.
			if (!app.IsBugstarRunning())
			{
				RsMessageBox.Show(WindowResources.BugstarNotRunningMessage,
						WindowResources.BugstarNotRunningCaption);
				return;
			}

			IBugstarInfoProvider info = serviceProvider.GetService<IBugstarInfoProvider>();
			var appInfoProvider = serviceProvider.GetService<IBasicApplicationInfoProvider>();
			try
			{
				_isComposingBug = true;
				bool createBug = true;

				// Build up a new bug to enter.
				PendingBug bug = new PendingBug();
				bug.Project = null;

				// Set up some default values
				bug.Summary = String.Format("{0} - ", appInfoProvider.ProductName);
				// CC list, tags, owner and component come from the info provider; the later
				// customisation step replaces these tags.
				info.DefaultBugCCList.ForEach(cc => bug.CCList.Add(cc));
				info.BugstarTags.ForEach(cc => bug.Tags.Add(cc));
				bug.Owner = info.DefaultBugOwner;
				bug.ComponentId = info.BugstarComponentId;

				// Always flush and attach the app log.
				LogFactory.FlushApplicationLog();
				// The log file is attached by name after the flush above, so its buffered entries
				// are already on disk.
				bug.FileAttachments.Add(LogFactory.ApplicationLogFilename);
				MemoryStream screenshotStream = null;
				// A failed window screenshot is only logged, and the bug is still built without
				// it.
				try
				{
					// Capture a screenshot to attach to the bug.
					BitmapSource mainWindowScreenshot = this.CaptureScreenshot();
					screenshotStream = new MemoryStream();
					PngBitmapEncoder encoder = new PngBitmapEncoder();
					encoder.Frames.Add(BitmapFrame.Create(mainWindowScreenshot));
					encoder.Save(screenshotStream);

					// We have to seek the stream to zero, or nothing will be
					// output to the bug.
					screenshotStream.Position = 0;
					bug.AddStreamedAttachment("MainWindowScreenshot.png", screenshotStream);
				}
				catch (Exception ex)
				{
					LogFactory.ApplicationLog.ToolException(ex, "An exception occurred while attempting to capture a screen shot to attach to the bug.");
				}

				// Awaits the capture-specific additions before the dialog, so a dialog can still
				// override summary and description.
				await CustomiseApplicationBugAsync(bug);

				if (ShowBugstarEntryDialog)
				{
					RsBugstarEntryDialog dialog = new RsBugstarEntryDialog(appInfoProvider.ProductName);
					// Cancelling the dialog sets createBug to false, so no bug is created.
					createBug = dialog.ShowDialog() == true;
					if (createBug)
					{
						bug.Summary = dialog.Summary;
						bug.Description = dialog.Description;
					}
				}

				// Cleared before CreateBug so the report command is enabled again as soon as
				// composition ends.
				_isComposingBug = false;
				if (createBug)
				{
					app.CreateBug(bug);
				}

				screenshotStream?.Dispose();
			}
			catch (Exception)
			{
				// Any failure while composing or creating the bug shows one generic message.
				RsMessageBox.Show(WindowResources.CreateBugFailedMsg);
			}
			finally
			{
				_isComposingBug = false;
			}
		}

		/// <summary>
		/// Reads the main window's frame line and timeline on the calling thread, then does the
		/// file and bug work on a thread-pool task. A capture with no existing file is first saved
		/// to the fixed path x:\Capture.prof. The file is attached only when it exists and is
		/// non-empty. Exceptions inside the task are caught and dropped, so a failure part-way
		/// keeps whatever was already added to the bug.
		/// </summary>
		protected override Task CustomiseApplicationBugAsync(PendingBug bug)
		{
			Window window = Application.Current.MainWindow;
			FrameLine frameLine = (window as MainWindow).FrameLine;
			TimeLineGrid timeLine = (window as MainWindow).TimeLine;
			return Task.Run(() =>
			{
				try
				{
					string path = CurrentGroup.Board.Name;
					if (String.IsNullOrEmpty(path) || !File.Exists(path))
					{
						// Try to save a file first
						path = @"x:\Capture.prof";
						using (Stream file = new FileStream(path, FileMode.Create))
						{
							frameLine.SaveCapture(path, file);
						}
					}
					FrameGroup group = CurrentGroup;
					if (File.Exists(path) && (new FileInfo(path).Length > 0))
					{
						bug.FileAttachments.Add(path);
					}
					// The timeline's focus frame and node are read here, inside the task.
					GenerateDescriptionAndSummary(bug, group, timeLine.Window.Focus.Frame, timeLine.Window.Focus.Node);
					GenerateArgsFile(bug, group);
					GenerateScreenshot(bug, group);
				}
				catch (Exception)
				{
				}
			});
		}

		#endregion
	}
}
