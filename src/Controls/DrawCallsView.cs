/*
 * Aggregates draw call tags for display. DrawCallEntry gathers the draw calls under one tag
 * description, with a primitive total and a distinct entity count. RenderPhaseEntry sums draw
 * calls and primitives for a named set of event descriptions. Both grow only through Add and never
 * raise their change events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Profiler.Data;


namespace Profiler.Controls
{
    using WindowsColour = System.Windows.Media.Color;

    class DrawCallEntry : INotifyPropertyChanged
    {
        public TagDescription Description { get; set; }
        public uint DrawCallCount { get { return (uint)DrawCalls.Count; } }
        public uint PrimitiveCount { get; set; }
        public int EntityCount { get { return EntityIDs.Count; } }
        public ObservableCollection<TagDrawcall> DrawCalls { get; set; }
        public HashSet<ulong> EntityIDs { get; set; }

        public DrawCallEntry(TagDescription desc)
        {
            Description = desc;
            DrawCalls = new ObservableCollection<TagDrawcall>();
            EntityIDs = new HashSet<ulong>();
        }

        public void Add(TagDrawcall drawcall)
        {
            PrimitiveCount += drawcall.PrimitiveCount;
            DrawCalls.Add(drawcall);
            // Draw calls with no valid entity still count toward calls and primitives but add no
            // entity. The set keeps EntityCount distinct, so two calls on one entity count once.
            if (drawcall.EntityID != TagDrawcall.InvalidEntityID)
                EntityIDs.Add(drawcall.EntityID);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    class RenderPhaseEntry : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public RenderPhaseEntry(string name, IEnumerable<EventDescription> descs)
        {
            Name = name;
            Descriptions = new HashSet<EventDescription>(descs);
        }
        /// <summary>
        /// A phase is compound when more than one distinct description remains after the set drops
        /// duplicates.
        /// </summary>
        public bool IsCompound { get { return Descriptions.Count > 1; } }
        public HashSet<EventDescription> Descriptions { get; set; }

        public uint DrawCallCount { get; set; }
        public uint PrimitiveCount { get; set; }

        public void Add(TagDrawcall tag)
        {
            DrawCallCount += 1;
            PrimitiveCount += tag.PrimitiveCount;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            // Under a culture that groups digits with commas, 12 calls named Shadows with 34567
            // primitives gives "[12] Shadows - △34 567". The Replace also changes any comma in the
            // name.
            return String.Format("[{0}] {1} - △{2:N0}", DrawCallCount, Name, PrimitiveCount).Replace(",", " ");
        }
    }
}
