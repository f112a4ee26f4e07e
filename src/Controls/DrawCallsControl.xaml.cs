/*
 * Shows the draw calls recorded in a frame interval, grouped by render phase and by model
 * description, with summaries and a map of the selected calls. Load collects draw-call tags from
 * every thread within the range, keeps the types whose filter is active, and fills the
 * render-phase combo. Choosing a phase runs Build, which groups the calls into entries and selects
 * the first one; that selection fills the per-call grid, the instance summary and the map. The
 * text filter narrows the entry grid's view, and the model summary is recomputed from the rows
 * that stay visible. Filter changes take effect only when ApplyFilters_Click reloads.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using RSG.Transport;
using Profiler.Data;
using Profiler.Network;

namespace Profiler.Controls
{
	public partial class DrawCallsControl : UserControl
	{
		/// <summary>
		/// Draw calls kept by the last Load after type filtering; null until Load runs, and Build
		/// returns early while it is null.
		/// </summary>
		List < TagDrawcall > DrawCalls;

		/// <summary>
		/// Per-description entries for the current phase selection, rebuilt by each Build call; the
		/// summary totals are summed from it without the text filter applied.
		/// </summary>
		ObservableCollection < DrawCallEntry > Entries;
		ObservableCollection < RenderPhaseEntry > RenderPhases;
		ObservableCollection < DrawCallFilterGroup > DrawCallFilterGroups;
		/// <summary>
		/// Holds one filter for each DrawCallType value, in the order Enum.GetValues returns them;
		/// Load looks a filter up by casting the draw type to int, so this relies on the enum
		/// values running 0..n-1.
		/// </summary>
		ObservableCollection < DrawCallFilter > DrawCallFilters;

		/// <summary>
		/// Draws the weighted map of the selected entry's calls; its chart is placed in
		/// MapContainer by the constructor.
		/// </summary>
		FunctionMapMode < DrawCallMapFilter > map = new FunctionMapMode < DrawCallMapFilter > ( EFunctionMapType.Satellite );

		/// <summary>
		/// Both are set by Load and reused by ApplyFilters_Click for reloading and by the map
		/// build.
		/// </summary>
		public IDurable Range { get; set; }
		public FrameGroup Group { get; set; }

		/// <summary>
		/// ModelSummary covers the entry grid and InstanceSummary covers the single or merged entry
		/// that is selected.
		/// </summary>
		DrawCallSummaryEntry ModelSummary = new DrawCallSummaryEntry ( "Models" );
		DrawCallSummaryEntry InstanceSummary = new DrawCallSummaryEntry ( "Instances" );

		//////////////////////////////////////////////////////////////////////////////////////////////////
		public DrawCallsControl ()
		{
			InitializeComponent ();

			DrawCallsEntryGrid.SelectionChanged += DrawCallsEntryGrid_SelectionChanged;
			RenderPhaseSelector.SelectionChanged += RenderPhaseSelector_SelectionChanged;
			// These handlers must be attached before InitFilters, because setting SelectedIndex
			// there raises this event, which activates the first group's filters.
			DrawCallFilterGroupsCombo.SelectionChanged += DrawCallFilterGroupsCombo_SelectionChanged;
			FilterText.DelayedTextChanged += FilterText_DelayedTextChanged;

			ModelSummaryPanel.DataContext = ModelSummary;
			InstanceSummaryPanel.DataContext = InstanceSummary;

			MapContainer.Child = map.Chart;

			DrawCallsEntryGrid.SetDefaultSorting ( ListSortDirection.Descending );
			DrawCallsDataGrid.SetDefaultSorting ( ListSortDirection.Descending );

			// filter panel setup
			InitFilters ();
		}
		//////////////////////////////////////////////////////////////////////////////////////////////////
		void InitFilters ()
		{
			DrawCallFilters = new ObservableCollection < DrawCallFilter > ();
			foreach ( var type in Enum.GetValues ( typeof ( TagDrawcall.DrawCallType ) ) )
			{
				DrawCallFilters.Add ( new DrawCallFilter () { Type = ( TagDrawcall.DrawCallType ) type } );
			}

			DrawCallFilterGroups = new ObservableCollection < DrawCallFilterGroup > ();
			DrawCallFilterGroups.Add ( new DrawCallFilterGroup ()
			{
				Name = "DrawCalls",
				Types = new TagDrawcall.DrawCallType []
				{
					TagDrawcall.DrawCallType.Draw,
					TagDrawcall.DrawCallType.Indexed,
					TagDrawcall.DrawCallType.Instanced,
					TagDrawcall.DrawCallType.IndexedInstanced,
					TagDrawcall.DrawCallType.InstancedIndirect,
					TagDrawcall.DrawCallType.IndexedInstancedIndirect,
					TagDrawcall.DrawCallType.Dispatch,
					TagDrawcall.DrawCallType.DispatchIndirect
				}
			} );
			DrawCallFilterGroups.Add ( new DrawCallFilterGroup ()
			{
				Name = "Dynamic Uploads",
				Types = new TagDrawcall.DrawCallType []
				{
					TagDrawcall.DrawCallType.BeginVertices,
					TagDrawcall.DrawCallType.BufferUpload,
					TagDrawcall.DrawCallType.TextureUpload,
					TagDrawcall.DrawCallType.SetConstantBufferByValue,
					TagDrawcall.DrawCallType.SetShaderResourceByValue,
					TagDrawcall.DrawCallType.SetConstantBufferByReference,
					TagDrawcall.DrawCallType.SetShaderResourceByReference
				}
			} );

			DrawCallFilterGroupsCombo.ItemsSource = DrawCallFilterGroups;
			DrawCallFilterGroupsCombo.SelectedIndex = 0;
		}
		//////////////////////////////////////////////////////////////////////////////////////////////////
		void FilterText_DelayedTextChanged ( string text )
		{
			ICollectionView view = CollectionViewSource.GetDefaultView ( DrawCallsEntryGrid.ItemsSource );
			if ( view == null ) return;

			if ( String.IsNullOrWhiteSpace ( text ) )
			{
				view.Filter = null;
			}
			else
			{
				string regex = Utils.WildcardToRegex ( text );
				view.Filter = delegate ( object item )
				{
					if ( item is DrawCallEntry ) return Utils.RegexMatch ( ( item as DrawCallEntry ).Description.FullName, regex );
					return true;
				};
			}

			UpdateSummary_Models ();
		}
		//////////////////////////////////////////////////////////////////////////////////////////////////
		void UpdateSummary_Models ()
		{
			ModelSummary.Reset ();

			ICollectionView view = CollectionViewSource.GetDefaultView ( DrawCallsEntryGrid.ItemsSource );
			if ( view != null )
			{
				foreach ( DrawCallEntry entry in view )
				{
					ModelSummary.SelectedDrawCallCount += entry.DrawCallCount;
					ModelSummary.SelectedPrimitiveCount += entry.PrimitiveCount;
				}
			}

			ModelSummary.Update ();
		}
		//////////////////////////////////////////////////////////////////////////////////////////////////
		List < RenderPhaseEntry > ActiveEntries = new List < RenderPhaseEntry > ();

		void RenderPhaseSelector_SelectionChanged ( object sender, SelectionChangedEventArgs e )
		{
			RenderPhaseEntry rp = RenderPhaseSelector.SelectedItem as RenderPhaseEntry;
			if ( rp == null ) return;

			// Without Shift the selection starts over; with Shift held, the new phase is added to
			// the earlier ones so their calls are shown together.
			if ( !Keyboard.IsKeyDown ( Key.LeftShift ) && !Keyboard.IsKeyDown ( Key.RightShift ) ) ActiveEntries.Clear ();
			ActiveEntries.Add ( rp );

			if ( ActiveEntries.Count > 0 )
			{
				// A set removes descriptions shared by overlapping entries, so for example ALL
				// plus a single phase does not count that phase twice.
				HashSet < EventDescription > phases = new HashSet < EventDescription > ();
				foreach ( var entry in ActiveEntries ) foreach ( var desc in entry.Descriptions ) phases.Add ( desc );

				Build ( phases );
				// Build replaced the grid's ItemsSource, so the new default view has no filter,
				// and the current text has to be applied again.
				if ( FilterText.IsFiltering ) FilterText_DelayedTextChanged ( FilterText.Text );

				// With more than one entry the title shows the number of distinct phase
				// descriptions, not the number of entries picked.
				ModelSummary.Title = ( ActiveEntries.Count == 1 ) ? ActiveEntries [ 0 ].Name : String.Format ( "{0} RENDER PHASES", phases.Count );

				// The totals cover all built entries while the selected counts follow the filtered
				// view, so the summary shows how much of the phase survives the text filter.
				InstanceSummary.TotalDrawCallCount = ModelSummary.TotalDrawCallCount = ( uint ) Entries.Sum ( entry => entry.DrawCallCount );
				InstanceSummary.TotalPrimitiveCount = ModelSummary.TotalPrimitiveCount = ( uint ) Entries.Sum ( entry => entry.PrimitiveCount );
				InstanceSummary.Update ();
				UpdateSummary_Models ();
			}
		}
		//////////////////////////////////////////////////////////////////////////////////////////////////
		void DrawCallFilterGroupsCombo_SelectionChanged ( object sender, SelectionChangedEventArgs e )
		{
			// Detaching and then reattaching the source makes the panel re-read each filter after
			// the IsActive values change.
			DrawCallFiltersPanel.ItemsSource = null;

			DrawCallFilterGroup filter = DrawCallFilterGroupsCombo.SelectedItem as DrawCallFilterGroup;
			if ( filter != null )
			{
				foreach ( var draw_call_filter in DrawCallFilters )
				{
					// Only the IsActive flags change here; the loaded calls stay as they are until
					// ApplyFilters_Click runs Load again.
					draw_call_filter.IsActive = filter.Types.Contains ( draw_call_filter.Type );
				}
			}
			DrawCallFiltersPanel.ItemsSource = DrawCallFilters;
		}
		//////////////////////////////////////////////////////////////////////////////////////////////////
		void DrawCallsEntryGrid_SelectionChanged ( object sender, SelectionChangedEventArgs e )
		{
			DrawCallEntry SelectedEntry = null;

			// When several rows are selected, their calls are merged into a temporary entry with a
			// null description, which makes the title below read "N Entities".
			if ( DrawCallsEntryGrid.SelectedItems.Count > 1 )
			{
				SelectedEntry = new DrawCallEntry ( null );

				foreach ( var item in DrawCallsEntryGrid.SelectedItems )
				{
					foreach ( var entry in ( ( DrawCallEntry ) item ).DrawCalls )
					{
						SelectedEntry.Add ( entry );
					}

				}
			}
			else
			{
				SelectedEntry = DrawCallsEntryGrid.SelectedItem as DrawCallEntry;
			}

			// change datagrid source to selected entry
			if ( SelectedEntry != null )
			{
				DrawCallsDataGrid.ItemsSource = SelectedEntry.DrawCalls;

				InstanceSummary.Reset ();
				InstanceSummary.Title = SelectedEntry.Description != null ? SelectedEntry.Description.FullName : String.Format ( "{0} Entities", DrawCallsEntryGrid.SelectedItems.Count );
				InstanceSummary.SelectedDrawCallCount = SelectedEntry.DrawCallCount;
				InstanceSummary.SelectedPrimitiveCount = SelectedEntry.PrimitiveCount;
				InstanceSummary.Update ();

				List < IMapEntry > entries = new List < IMapEntry > ();

				// The divisor is doubled, so weights fall in 0..0.5. For example, if the largest
				// call has 100 primitives, the divisor is 200 and a 50-primitive call gets weight
				// 0.25. Calls without primitives all get weight 0.
				uint maxPrimCount = Math.Max ( 2 * SelectedEntry.DrawCalls.Max ( tag => tag.PrimitiveCount ), 1u );
				foreach ( var dc in SelectedEntry.DrawCalls )
				{
					var entry = new DrawcallMapEntry ( dc ) { Weight = ( double ) dc.PrimitiveCount / ( double ) maxPrimCount };
					entries.Add ( entry );
				}

				map.Build ( entries, Group, Range );

			}
		}
		//////////////////////////////////////////////////////////////////////////////////////////////////
		public void WarpToLocationButton_Click ( object sender, RoutedEventArgs e )
		{
			if ( sender is FrameworkElement )
			{
				var ctx = ( sender as FrameworkElement ).DataContext;
				if ( ctx is TagDrawcall )
				{
					// Uses the button's data context, a single draw-call row, and sends that
					// call's position to the connected client's address.
					RSG.Rocky.Utils.WarpToLocationInGame ( Client.Get ().IPAddress, ( ctx as TagDrawcall ).Position );
				}
			}
		}
		//////////////////////////////////////////////////////////////////////////////////////////////////
		private void EntityID_Click ( object sender, RoutedEventArgs e )
		{
			// The click comes from a hyperlink inside a row, so the row's draw call is read from
			// the hyperlink's DataContext.
			var ctx = ( e.OriginalSource as System.Windows.Documents.Hyperlink ).DataContext as TagDrawcall;
			if ( ctx != null )
			{
				RSG.Rocky.Utils.GamePickerEntitySelect ( Client.Get ().IPAddress, ctx.EntityID );
			}
		}
		//////////////////////////////////////////////////////////////////////////////////////////////////
		private void Callstack_Click ( object sender, RoutedEventArgs e )
		{
			var ctx = ( e.OriginalSource as System.Windows.Documents.Hyperlink ).DataContext as TagDrawcall;
			if ( ctx != null )
			{
				string txtStack = ctx.Callstack.ToString ();
				// The same callstack text is passed as both arguments of the clipboard call.
				RSG.Rocky.Clipboard.Set ( txtStack, txtStack );
			}
		}
		//////////////////////////////////////////////////////////////////////////////////////////////////
		public void Load ( FrameGroup group, IDurable interval )
		{
			Group = group;
			Range = interval;

			// The screenshot comes from the last frame of the group.
			Screenshot.Source = group.Frames.Last ().Screenshot;

			DrawCalls = new List < TagDrawcall > ();
			foreach ( ThreadData thread in Group.Threads )
			{
				if ( thread.Tags != null )
				{
					// Only tags within the Range interval are visited, on every thread that has
					// tags.
					thread.Tags.Tags.ForEachStrict ( Range.Start, Range.Finish, delegate ( Tag tag )
					{
						if ( tag is TagDrawcall )
						{
							TagDrawcall dc = tag as TagDrawcall;

							// The callstack is looked up by the tag's tick in the same thread's
							// callstacks and stored on the tag, so later reloads skip the search.
							if ( dc.Callstack == null ) dc.Callstack = thread.Callstacks.Callstacks.BinarySearchTimestamp ( tag.Tick );

							// Type filtering happens here during loading, which is why a filter
							// change needs a full reload.
							if ( DrawCallFilters [ ( int ) dc.DrawType ].IsActive ) DrawCalls.Add ( dc );
						}
					} );
				}
			}

			// Each distinct render phase becomes its own combo entry that collects its own calls.
			Dictionary < EventDescription, RenderPhaseEntry > RenderPhasesDict = new Dictionary < EventDescription, RenderPhaseEntry > ();
			foreach ( TagDrawcall tag in DrawCalls )
			{
				RenderPhaseEntry entry = null;
				if ( RenderPhasesDict.TryGetValue ( tag.RenderPhase, out entry ) == false )
				{
					entry = new RenderPhaseEntry ( tag.RenderPhase.Name, new List < EventDescription > () { tag.RenderPhase } );
					RenderPhasesDict.Add ( tag.RenderPhase, entry );
				}

				entry.Add ( tag );
			}

			var allRenders = RenderPhasesDict.Keys;

			// The aggregate entries choose phases by substring of the full name; a phase whose
			// name contains both markers appears in both groups.
			var renderPhases = new List < RenderPhaseEntry > ()
			{
				new RenderPhaseEntry ( "ALL RENDER PHASES", allRenders),
				new RenderPhaseEntry ( "SHADOWS RENDER PHASES",  allRenders.Where ( desc => desc.FullName.Contains ( "SHADOWS" ) ) ),
				new RenderPhaseEntry ( "GBUF RENDER PHASES",  allRenders.Where ( desc => desc.FullName.Contains ( "GBUF" ) ) ),
			};

			foreach ( var phase in renderPhases )
			{
				foreach ( var dc in DrawCalls )
				{
					if ( phase.Descriptions.Contains ( dc.RenderPhase ) ) phase.Add ( dc );
				}
			}

			List < RenderPhaseEntry > ComboEntries = new List < RenderPhaseEntry > ();
			// Negating the count sorts in descending order; the aggregates come first, then the
			// single phases, each sorted by draw-call count.
			ComboEntries.AddRange ( renderPhases.OrderBy ( phase => -phase.DrawCallCount ) );
			ComboEntries.AddRange ( RenderPhasesDict.Values.OrderBy ( phase => -phase.DrawCallCount ) );

			RenderPhases = new ObservableCollection < RenderPhaseEntry > ( ComboEntries );
			RenderPhaseSelector.ItemsSource = RenderPhases;
			// Selecting the first item, the largest aggregate, raises the phase selection handler,
			// which builds the entry grid.
			RenderPhaseSelector.SelectedIndex = 0;
		}
		//////////////////////////////////////////////////////////////////////////////////////////////////
		public void Build ( HashSet < EventDescription > phases )
		{
			if ( DrawCalls == null ) return;

			// Keeps only the calls whose render phase is in the given set; calls with the same
			// description are then grouped into one entry.
			var drawcalls = DrawCalls.FindAll ( tag => phases.Contains ( tag.RenderPhase ) );

			Dictionary < TagDescription, DrawCallEntry > EntryDict = new Dictionary < TagDescription, DrawCallEntry > ();
			foreach ( var drawcall in drawcalls )
			{
				DrawCallEntry entry = null;
				if ( EntryDict.TryGetValue ( drawcall.Description, out entry ) == false )
				{
					entry = new DrawCallEntry ( drawcall.Description );
					EntryDict.Add ( drawcall.Description, entry );
				}

				entry.Add ( drawcall );
			}

			var ordered = EntryDict.Values.OrderBy ( entry => -entry.DrawCallCount );
			Entries = new ObservableCollection < DrawCallEntry > ( ordered );
			DrawCallsEntryGrid.ItemsSource = Entries;
			// Selecting the first (largest) entry raises the entry selection handler, which fills
			// the call grid, the instance summary and the map.
			DrawCallsEntryGrid.SelectedIndex = 0;
		}
		//////////////////////////////////////////////////////////////////////////////////////////////////
		private void ApplyFilters_Click ( object sender, RoutedEventArgs e )
		{
			// The popup closes before the reload, which reads the new IsActive flags for the same
			// group and range.
			FilterModePopup.IsOpen = false;
			Load ( Group, Range );
		}
	}
 }
