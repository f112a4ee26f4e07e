/*
 * Draws profiler entries as circles on a 2D map, together with a background image, player squares,
 * the camera's view cone, a dashed radius circle around the camera and a rectangle around the
 * selected entry. The constructor creates every graph and the five filter buckets. Build then
 * reads the camera position, rotation and FOV tags from the group's main frame, keeps the entries
 * and fills the data sources. UpdateSettings sorts the kept entries into the buckets, and it runs
 * again whenever the radius slider moves, so Build must have stored CurrentEntries before that
 * happens. The map image loads on a worker thread and is added to the chart later through the UI
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;

using Profiler.Data;

namespace Profiler.Controls
{
	/// <summary>
	/// Receives entries sorted by FunctionMapMode. Reset clears a bucket, Add fills it, and Refresh
	/// runs once after a full pass; SetName is called once, right after construction.
	/// </summary>
	public abstract class IFunctionMapFilter
	{
		public abstract void SetName(string name);
		public abstract void Reset();
		public abstract void Add(IMapEntry entry);
		public abstract void Refresh();
	}

	public class FunctionMapMode<TFunctionFilter> : FunctionMode, INotifyPropertyChanged where TFunctionFilter : IFunctionMapFilter, new()
	{
		//-----------------------------------------------------------------------
		public class FrustumMarker : ShapePointMarker
		{
			public double Heading { get; set; }
			public double FOV { get; set; }

			private Vector ToScreen(Vector vec)
			{
				// Flips Y because data Y points up while screen Y points down.
				return new Vector(vec.X, -vec.Y);
			}

			public Vector Target
			{
				// Unit vector for the heading: 0 gives (0,1), straight up on the map, and positive
				// angles turn toward -X.
				get => new Vector(-Math.Sin(Heading), Math.Cos(Heading));
			}

			public override void Render(DrawingContext dc, Point screenPoint)
			{
				// With heading 0, Size 100 and FOV 90, target is (0,100). Rotating it by -45 and
				// +45 degrees gives about (70.7,70.7) and (-70.7,70.7), which are the two edges of
				// the cone.
				Vector target = Target * this.Size;

				Matrix matrix = new Matrix();
				matrix.SetIdentity();
				matrix.Rotate(-FOV / 2);
				dc.DrawLine(this.Pen, screenPoint, screenPoint + ToScreen(matrix.Transform(target)));

				matrix.SetIdentity();
				matrix.Rotate(FOV / 2);
				dc.DrawLine(this.Pen, screenPoint, screenPoint + ToScreen(matrix.Transform(target)));
			}
		}

		//-----------------------------------------------------------------------
		private MapSettings settings;
		private bool isLoaded = false;

		//-----------------------------------------------------------------------
		public class ImageGraph : MarkerPointsGraph
		{
			//-----------------------------------------------------------------------
			private class ImageMarker : ShapePointMarker
			{
				public ImageGraph Parent { get; set; }

				public override void Render(DrawingContext dc, Point screenPoint)
				{
					// Box is converted to screen space on every render, so the image follows the
					// current viewport rather than the point passed in.
					var screenRect = Parent.Box.DataToScreen(Parent.GetTransform());
					dc.DrawImage(Parent.Image, screenRect);
				}
			}

			//-----------------------------------------------------------------------
			public ImageSource Image { get; set; }

			public Rect Box { get; set; }

			public ImageGraph()
			{
				IsEnabled = false;

				var marker = new ImageMarker();
				marker.Parent = this;
				Marker = marker;
			}
		}

		//-----------------------------------------------------------------------
		public class FilterGraph : MarkerPointsGraph
		{
			//-----------------------------------------------------------------------
			private class FilterMarker : ShapePointMarker
			{
				public FilterGraph Parent { get; set; }

				public override void Render(DrawingContext dc, Point screenPoint)
				{
					CoordinateTransform cf = Parent.GetTransform();
					// Moving Size data units along both axes and converting back gives the screen
					// radii. These differ on X and Y when the axes scale differently.
					Point point = cf.ScreenToData(screenPoint) + new Vector(this.Size, this.Size);
					Vector sDiff = cf.DataToScreen(point) - screenPoint;
					dc.DrawEllipse(this.Fill, this.Pen, screenPoint, sDiff.X, sDiff.Y);
				}
			}

			//-----------------------------------------------------------------------
			public FilterGraph()
			{
				var marker = new FilterMarker();
				marker.Parent = this;
				marker.Fill = Brushes.Transparent;
				marker.Pen = new Pen(Brushes.Black, 2.0) { DashStyle = DashStyles.Dot };
				Marker = marker;
			}

			public void Refresh()
			{
				OnDataChanged();
			}

			//-----------------------------------------------------------------------
			public override Rect ContentBounds
			{
				get
				{
					return base.ContentBounds;
				}
				set
				{
					// Grows the bounds by Size on each side so that fitting the view to content
					// keeps the whole circle visible, not just its centre.
					Rect rect = value;
					double size = (this.Marker as ShapePointMarker).Size;
					rect.Inflate(new Size(size, size));
					base.ContentBounds = rect;
				}
			}
		}

		//-----------------------------------------------------------------------
		public abstract class FunctionMarker : ShapeElementPointMarker
		{
			//-----------------------------------------------------------------------
			public delegate void MarkerClickedHandler(IMapEntry item);            

			//-----------------------------------------------------------------------
			public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(IMapEntry), typeof(FunctionMarker));

			/// <summary>
			/// Dependency property so the data source can assign each created marker its own entry
			/// through AddMapping.
			/// </summary>
			public IMapEntry DataContext
			{
				get { return (IMapEntry)GetValue(DataContextProperty); }
				set { SetValue(DataContextProperty, value); }
			}

			protected void result_PreviewMouseDown(object sender, MouseButtonEventArgs e)
			{
				// The clicked Ellipse carries the entry copied from DataContext in CreateMarker,
				// which is how a click reports which entry was hit.
				if (sender is Ellipse && MarkerClicked != null)
					MarkerClicked((sender as Ellipse).DataContext as IMapEntry);
			}

			public event MarkerClickedHandler MarkerClicked;
		}

		//-----------------------------------------------------------------------
		public class CircleFunctionMarker : FunctionMarker
		{
			//-----------------------------------------------------------------------
			public override UIElement CreateMarker()
			{
				Shape result = null;
				result = new Ellipse();

				result.Width = Size;
				result.Height = Size;
				result.Stroke = Brush;
				result.Fill = Fill;
				result.Margin = new System.Windows.Thickness(0);

				if (!string.IsNullOrEmpty(this.ToolTipText))
				{
					ToolTip tt = new ToolTip();
					tt.Content = this.ToolTipText;
					result.ToolTip = tt;
				}

				// Copies the entry onto the shape, where result_PreviewMouseDown reads it back on
				// click.
				result.DataContext = DataContext;
				result.PreviewMouseDown += result_PreviewMouseDown;
				return result;
			}

			public override void SetPosition(UIElement marker, Point screenPoint)
			{
				Ellipse el = marker as Ellipse;
				// Centres the shape on the point, since Canvas.SetLeft and SetTop position its
				// top-left corner.
				Canvas.SetLeft(marker, screenPoint.X - el.Width / 2);
				Canvas.SetTop(marker, screenPoint.Y - el.Height / 2);
			}
		}

		//-----------------------------------------------------------------------
		public class RectangleFunctionMarker : ShapeElementPointMarker
		{
			//-----------------------------------------------------------------------
			public override UIElement CreateMarker()
			{
				Shape result = null;
				result = new Rectangle();

				result.Width = Size;
				result.Height = Size;
				result.Stroke = Brush;
				result.Fill = Fill;
				result.Margin = new System.Windows.Thickness(0);

				if (!string.IsNullOrEmpty(this.ToolTipText))
				{
					ToolTip tt = new ToolTip();
					tt.Content = this.ToolTipText;
					result.ToolTip = tt;
				}

				return result;
			}

			public override void SetPosition(UIElement marker, Point screenPoint)
			{
				Rectangle el = marker as Rectangle;
				Canvas.SetLeft(marker, screenPoint.X - el.Width / 2);
				Canvas.SetTop(marker, screenPoint.Y - el.Height / 2);
			}
		}

		//-----------------------------------------------------------------------
		public class SelectionGraph : MarkerPointsGraph
		{
			//-----------------------------------------------------------------------
			public class SelectionMarker : ShapePointMarker
			{
				public IMapEntry Entry { get; set; }

				public SelectionGraph Parent { get; set; }

				public override void Render(DrawingContext dc, Point screenPoint)
				{
					var chart = Parent.GetChartTransform();

					var position = Entry.Position;
					var extents = Entry.Extents;

					if (position.HasValue && extents.HasValue)
					{
						// Position (10,20) with extents (2,3) gives the corner (12,23). Its screen
						// offset from the centre is half the rectangle's size, and the rectangle
						// is that offset doubled around the centre.
						Point rightPos = position.Value + extents.Value;

						var size = chart.DataToScreen(rightPos) - screenPoint;
						// Screen Y is flipped relative to data Y, so the offset's Y would be
						// negative without Abs.
						size.Y = Math.Abs(size.Y);

						dc.DrawRectangle(this.Fill, this.Pen, new Rect(screenPoint - size, size * 2.0));
					}
				}
			}

			public CoordinateTransform GetChartTransform()
			{
				return GetTransform();
			}

			public SelectionGraph()
			{
				var marker = new SelectionMarker();
				marker.Parent = this;
				marker.Fill = null;
				marker.Pen = new Pen(Brushes.Red, 1.0);
				Marker = marker;
			}

			public void Refresh()
			{
				OnDataChanged();
			}
		}

		//-----------------------------------------------------------------------
		public EFunctionMapType MapType { get; set; }

		public override string Name => string.Format("Function Map - {0}", MapType.ToString());

		public MarkerPointsGraph MapGraph { get; set; }

		public ElementMarkerPointsGraph Graph { get; set; }
		public ElementMarkerPointsGraph PlayersGraph { get; set; }

		public MarkerPointsGraph Frustum { get; set; }

		public MarkerPointsGraph CurrentSelectionGraph { get; set; }

		public FilterGraph MapFilterGraph { get; set; }

		///////////////////////////////////////////////////////////////////////////
		private static double ToRadians(double angle)
		{
			return (angle * Math.PI) / 180.0;
		}

		private bool IsInsideFrustum(Vector dir, Vector heading, double FOV)
		{
			// Points within 0.1 units of the camera count as inside, because a zero-length vector
			// cannot be normalized.
			if (dir.Length < 0.1)
				return true; // Point on the camera

			Vector p = dir;
			p.Normalize();

			double cosA = Math.Cos(FOV / 2);
			// Dot product of two unit vectors, which is the cosine of the angle between them. With
			// an FOV of pi/2, cosA is about 0.707, and a direction (0.5,1) normalized to about
			// (0.447,0.894) against heading (0,1) gives 0.894, so it is inside. The test is
			// strict, so points exactly on the edge count as outside.
			double cosB = Vector.Multiply(p, heading);

			return cosB > cosA;
		}

		public Rect GetFunctionMapRect(EFunctionMapType mapType)
		{
			// Fixed data-space bounds of each map image. Any other map type gets an empty Rect.
			switch (mapType)
			{
				case EFunctionMapType.Default:
					return new Rect(new Point(-13312, -18944), new Size(28672, 45056));
				case EFunctionMapType.Satellite:
					return new Rect(new Point(-12974, -18179), new Size(27311, 39742));
			}
			return new Rect();
		}

		//-----------------------------------------------------------------------
		public void LoadMap()
		{
			// The flag is set before the load starts, so later Build calls never start a second
			// load, even when this one fails.
			if (isLoaded)
				return;
			isLoaded = true;

			System.Threading.Tasks.Task.Run(() =>
			{
				BitmapImage image = new BitmapImage();
				try
				{
					image.BeginInit();
					// OnLoad reads the whole file at EndInit, and Freeze makes the bitmap usable
					// from the UI thread that receives it below.
					image.CacheOption = BitmapCacheOption.OnLoad;
					image.UriSource = new Uri(string.Format("file://{0}{1}.jpg", AppSettings.ApplicationDirectory, MapType.ToString()));
					image.EndInit();
					image.Freeze();
				}
				catch (Exception)
				{
					// On a load error the map simply shows no background image.
					return;
				}
			
				// Chart children are UI objects, so the image graph is created and added on the
				// dispatcher thread rather than the worker.
				Application.Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					MapGraph = new ImageGraph()
					{
						Image = image,
						Box = GetFunctionMapRect(MapType),
						ZIndex = -1
					};
					MapGraph.DataSource = new EnumerableDataSource<Point>(new[] { new Point(0,0) });
					Chart.Children.Add(MapGraph);
				}));
			});
		}

		public FunctionMapMode(EFunctionMapType type)
		{
			settings = new MapSettings()
			{
				Margin = new Thickness(10)
			};

			Chart = new RockyPlotter();

			MapType = type;

			// Keeps one data unit the same screen size on both axes, so the map, circles and view
			// cone are not distorted.
			Chart.Viewport.Restrictions.Add(new FixedAspectRatioRestriction());

			Graph = new ElementMarkerPointsGraph();
			Graph.Marker = new CircleFunctionMarker()
			{
				Brush = Brushes.Black,
				Fill = Brushes.Tomato,
				Pen = new Pen(Brushes.Black, 1)
			};
			(Graph.Marker as CircleFunctionMarker).MarkerClicked += OnSelectionChanged;

			PlayersGraph = new ElementMarkerPointsGraph();
			PlayersGraph.Marker = new RectangleFunctionMarker()
			{
				Brush = Brushes.Black,
				Fill = Brushes.CadetBlue,
				Pen = new Pen(Brushes.Black, 1)
			};

			CurrentSelectionGraph = new SelectionGraph();

			MapFilterGraph = new FilterGraph();

			Frustum = new MarkerPointsGraph();
			Frustum.Marker = new FrustumMarker()
			{
				Pen = new Pen(Brushes.Black, 2.0),
				Size = 100,
			};

			Chart.Children.Add(MapFilterGraph);
			Chart.Children.Add(Graph);
			Chart.Children.Add(PlayersGraph);
			Chart.Children.Add(CurrentSelectionGraph);
			Chart.Children.Add(Frustum);

			Chart.MainCanvas.Children.Add(settings);

			// Has to run here, because UpdateSettings and the settings panel's DataContext both
			// rely on the filter fields existing.
			InitFilter();
		}

		public void InitFilter()
		{
			TotalCost = CreateFilterFunction("Total");
			RadiusCost = CreateFilterFunction("Inside Radius");
			FrustumCost = CreateFilterFunction("Inside Frustum");
			OutsideFrustumCost = CreateFilterFunction("Outside Frustum");
			OutsideRadiusCost = CreateFilterFunction("Outside Radius");

			// UpdateSettings resets and refreshes the buckets in this list's order, which pairs
			// each inside bucket with its outside one.
			FunctionCost = new List<TFunctionFilter>
			{
				TotalCost,
				RadiusCost,
				OutsideRadiusCost,
				FrustumCost,
				OutsideFrustumCost,

			};

			settings.DataContext = this;
			// Each slider move re-sorts CurrentEntries from the last Build against the new radius.
			settings.RadiusFilterSlider.ValueChanged += RadiusFilterSlider_ValueChanged;
		}

		public override void OnSelectionChanged(IMapEntry entry)
		{
			base.OnSelectionChanged(entry);

			var entryPosition = entry.Position;
			if (entryPosition.HasValue)
			{
				(CurrentSelectionGraph.Marker as SelectionGraph.SelectionMarker).Entry = entry;
				CurrentSelectionGraph.DataSource = new EnumerableDataSource<Point>(new[] { entryPosition.Value })
				{
					XYMapping = (x) => x
				};
            }
			else
				CurrentSelectionGraph.DataSource = null;
        }

		private void RadiusFilterSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			UpdateSettings();
		}

		public List<TFunctionFilter> FunctionCost { get; set; }

		public TFunctionFilter TotalCost;
		public TFunctionFilter RadiusCost;
		public TFunctionFilter FrustumCost;
		public TFunctionFilter OutsideFrustumCost;
		public TFunctionFilter OutsideRadiusCost;

		private Point CameraPosition { get; set; }

		private List<IMapEntry> CurrentEntries { get; set; }

		public TFunctionFilter CreateFilterFunction(string name)
		{
			// The new() constraint on TFunctionFilter allows direct construction here; each bucket
			// is named once, right after it is created.
			TFunctionFilter result = new TFunctionFilter();
			result.SetName(name);
			return result;
		}

		public override void Build(List<IMapEntry> entries, FrameGroup group, IDurable range)
		{
			LoadMap();
			CurrentEntries = entries;

			// Camera data comes only from the main frame's tags. A missing tag falls back to the
			// origin, heading 0 or an FOV of 90.
			EventFrame frame = group.GetMainFrame(range);
			var cameraPosition = Tag.Find<TagVec3>(frame.Tags, "Camera Position");
			var cameraRotation = Tag.Find<TagVec3>(frame.Tags, "Camera Rotation");
			var cameraFOV = Tag.Find<TagFloat>(frame.Tags, "Camera FOV");

			CameraPosition = (cameraPosition != null) ? new Point(cameraPosition.Value.X, cameraPosition.Value.Y) : new Point();
			var cameraData = new[] {
				CameraPosition
			};

			var frustumMarker = Frustum.Marker as FrustumMarker;
			// The X component of the rotation tag is used as the heading, in the radians that
			// FrustumMarker.Target expects.
			frustumMarker.Heading = (cameraRotation != null) ? cameraRotation.Value.X : 0;
			frustumMarker.FOV = (cameraFOV != null) ? cameraFOV.Value : 90;

			Frustum.DataSource = new EnumerableDataSource<Point>(cameraData)
			{
				XYMapping = (x) => x
			};

			// The same one-point source as the view cone, so the radius circle is centred on the
			// camera.
			MapFilterGraph.DataSource = new EnumerableDataSource<Point>(cameraData)
			{
				XYMapping = (x) => x
			};

			var entriesSource = new EnumerableDataSource<IMapEntry>(entries);
			// Entries without a position are still plotted, at (0,0).
			entriesSource.XYMapping = (x) => x.Position != null ? (Point)x.Position : new Point();
			entriesSource.AddMapping(ShapeElementPointMarker.ToolTipTextProperty, x => x.Tooltip);
			// Marker size grows with weight: weight 0 gives 5 and weight 0.4 gives 15.
			entriesSource.AddMapping(ShapeElementPointMarker.SizeProperty, x => x.Weight * 25 + 5);
			entriesSource.AddMapping(FunctionMarker.DataContextProperty, x => x);

			var playersSource = new EnumerableDataSource<TagVec3>(Tag.FindAll<TagVec3>(frame.Tags, "MP Player"));
			playersSource.XYMapping = (x) => new Point(x.Value.X, x.Value.Y);
			playersSource.AddMapping(ShapeElementPointMarker.ToolTipTextProperty, x => x.Name);
			playersSource.AddMapping(ShapeElementPointMarker.SizeProperty, x => 10d);

			// Runs before the entry graph gets its new source, using the camera values and
			// CurrentEntries already set above.
			UpdateSettings();

			Graph.DataSource = entriesSource;
			PlayersGraph.DataSource = playersSource;
		}

		public void UpdateSettings()
		{
			// Every bucket is cleared first, so repeated calls do not count entries twice.
			FunctionCost.ForEach((TFunctionFilter func) => func.Reset());

			var frustumMarker = Frustum.Marker as FrustumMarker;
			Vector heading = frustumMarker.Target;
			double FOV = ToRadians(frustumMarker.FOV);

			foreach (var entry in CurrentEntries)
			{
				var entryPosition = entry.Position;
				if (!entryPosition.HasValue)
					continue;

				// Each entry with a position goes into Total and into exactly one bucket of each
				// pair: radius and frustum.
				TotalCost.Add(entry);

				// The distance test is strict, so an entry exactly at the slider radius counts as
				// outside.
				if (Point.Subtract(entryPosition.Value, CameraPosition).Length < settings.RadiusFilterSlider.Value)
					RadiusCost.Add(entry);
				else
					OutsideRadiusCost.Add(entry);

				if (IsInsideFrustum(Point.Subtract(entryPosition.Value, CameraPosition), heading, FOV))
					FrustumCost.Add(entry);
				else
					OutsideFrustumCost.Add(entry);
			}

			(MapFilterGraph.Marker as ShapePointMarker).Size = settings.RadiusFilterSlider.Value;
			MapFilterGraph.Refresh();

			// Buckets are refreshed only after the full pass, so each one sees its complete set of
			// entries.
			FunctionCost.ForEach((TFunctionFilter func) => func.Refresh());
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		public event PropertyChangedEventHandler PropertyChanged;
    }
}
