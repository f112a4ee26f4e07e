/*
 * Accumulates a draw call count and a primitive total from map entries, then exposes them as
 * formatted strings for binding. Callers reset, add each entry, then call Refresh so bound views
 * read the new totals.
 */
using System.ComponentModel;


namespace Profiler.Controls
{
    public class DrawCallMapFilter : IFunctionMapFilter, INotifyPropertyChanged
    {
        private int drawcalls = 0;
        private int primitives = 0;

        public string Name { get; set; }

        public string Drawcalls { get { return Utils.ToString(drawcalls); } }
        public string Primitives { get { return Utils.ToString(primitives); } }

        public override void Reset()
        {
            drawcalls = 0;
            primitives = 0;
        }

        /// <summary>
        /// Each entry counts as one draw call, and its Value, cast to int, is added to the
        /// primitive total.
        /// </summary>
        public override void Add(IMapEntry entry)
        {
            ++drawcalls;
            primitives += (int)entry.Value;
        }

        /// <summary>
        /// Add and Reset change the totals without notifying, so bindings only pick up new values
        /// once this raises a change for both properties.
        /// </summary>
        public override void Refresh()
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("Drawcalls"));
                this.PropertyChanged(this, new PropertyChangedEventArgs("Primitives"));
            }
        }

        public override void SetName(string name)
        {
            this.Name = name;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
