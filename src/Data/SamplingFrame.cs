using System.Collections.Generic;
using System.Linq;

namespace Profiler.Data
{
    /// <summary>
    /// A function of a sampling tree: the callstacks that pass through it along the same path of
    /// callers. Sampled callstacks carry no lengths, so the node's Duration counts samples, not
    /// milliseconds; SelfDuration is then the samples that stopped in the function itself.
    /// </summary>
    public class SamplingNode : BaseTreeNode
    {
        /// <summary>
        /// The function; null for the root, which holds every sample.
        /// </summary>
        public SamplingDescription Description { get; private set; }

        /// <summary>
        /// How many callstacks pass through this node.
        /// </summary>
        public int Passes { get; private set; }

        public string Name
        {
            get { return Description != null ? Description.Name : "[Root]"; }
        }

        public override double Duration
        {
            get { return Passes; }
        }

        /// <summary>
        /// Children by address, so that each callstack finds its path quickly.
        /// </summary>
        Dictionary<ulong, SamplingNode> childrenByAddress = new Dictionary<ulong, SamplingNode>();

        public SamplingNode(SamplingNode parent, SamplingDescription description)
        {
            Parent = parent;
            Description = description;
        }

        /// <summary>
        /// Builds the tree of a set of callstacks, each given innermost address first: the
        /// outermost caller hangs under the root, and every node's children are ordered by their
        /// number of samples, most first.
        /// </summary>
        public static SamplingNode Build(IEnumerable<List<SamplingDescription>> callstacks)
        {
            SamplingNode root = new SamplingNode(null, null);
            foreach (List<SamplingDescription> addresses in callstacks)
            {
                root.Passes += 1;
                SamplingNode node = root;
                for (int i = addresses.Count - 1; i >= 0; --i)
                {
                    node = node.GetChild(addresses[i]);
                    node.Passes += 1;
                }
            }
            root.Sort();
            return root;
        }

        SamplingNode GetChild(SamplingDescription description)
        {
            // Unknown addresses get a description of their own in every callstack, so children
            // are told apart by address rather than by description.
            SamplingNode child;
            if (!childrenByAddress.TryGetValue(description.Address, out child))
            {
                child = new SamplingNode(this, description);
                childrenByAddress.Add(description.Address, child);
                Children.Add(child);
            }
            return child;
        }

        void Sort()
        {
            Children.Sort((a, b) => b.Duration.CompareTo(a.Duration));
            Children.ForEach(child => (child as SamplingNode).Sort());
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The callstacks sampled while some functions ran, as a tree of callers and callees.
    /// </summary>
    public class SamplingFrame : Frame
    {
        SamplingNode root;

        public override BaseTreeNode Root
        {
            get { return root; }
        }

        public override string Description
        {
            get { return string.Format("Sampling: {0} samples", root.Passes); }
        }

        public SamplingFrame(FrameGroup group, List<CallstackPack.Callstack> callstacks)
        {
            Group = group;
            root = SamplingNode.Build(callstacks.Select(callstack => callstack.Addresses));
        }
    }
}
