/*
 * Contract for board items that match search text and add their own entries into shared node or
 * description filter sets.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Profiler.Controls;

namespace Profiler.Data
{
    public interface IBoardItem
    {
        bool Match(string text);

        void CollectNodeFilter(HashSet<Object> filter);
        void CollectDescriptionFilter(HashSet<Object> filter);
    }
}
