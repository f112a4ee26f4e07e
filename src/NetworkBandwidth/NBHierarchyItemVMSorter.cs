/*
 * Orders hierarchy view models by CurrentBits, largest first, by comparing the second item against
 * the first: 500 bits sorts before 200.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;

namespace Profiler.NetworkBandwidth
{
    public class NBHierarchyItemVMSorter : IComparer
    {
        public int Compare(Object item1, Object item2)
        {
            NBHierarchyItemViewModel item1VM = item1 as NBHierarchyItemViewModel;
            NBHierarchyItemViewModel item2VM = item2 as NBHierarchyItemViewModel;
            return item2VM.CurrentBits.CompareTo(item1VM.CurrentBits);
        }
    }
}
