/*
 * Provides binding converters for tag lists. TagsCountLimitConverter shortens a collection of more
 * than MaxTags items to non-private entries plus a "+N Tags" summary. TagsIsFilterConverter maps a
 * bool to a red or black brush.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using Profiler.Data;

namespace Profiler
{
	public class TagsCountLimitConverter : IValueConverter
	{
		private const int MaxTags = 8;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is IEnumerable<object>)
			{
				IEnumerable<object> collection = (IEnumerable<object>)value;
				if (collection.Count() > MaxTags)
				{
					List<object> newCollection = new List<object>(MaxTags);
					int count = 0;
					// While the list has room, private items are skipped without using a slot.
					// Items met after the list is full are only counted. Example: 12 public tags
					// keep 8 and add "+4 Tags", giving 9 items. Collections of 8 or fewer are
					// returned unchanged, private items included.
					foreach (object item in collection)
					{
						if (newCollection.Count < MaxTags)
						{
							TagDescription desc = (item is TagDescription) ?
								item as TagDescription : (item as Tag).Description;
							if (!desc.IsPrivate)
							{
								newCollection.Add(item);
							}
						}
						else
						{
							++count;
						}
					}

					if (count > 0)
					{
						string text = String.Format("+{0} Tags", count);
						newCollection.Add(new TagDescription() { ID = 0, Name = text, GroupName = String.Empty, FullName = text, IsPrivate = false });
					}
					return newCollection;
				}
			}
			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	public class TagsIsFilterConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is bool)
			{
				return (bool)value ? Brushes.Red : Brushes.Black;
			}

			// Any non-bool value yields null instead of a brush.
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
