/*
 * Shows an NBControl built over the given NBData as the window's child, and calls the control's
 * Clear when the window closes.
 */
using System;
using System.Windows;

namespace Profiler.NetworkBandwidth
{
    public partial class NetBandwidthWindow : RockyWindow
    {
        private NBControl m_NBControl;
        public NetBandwidthWindow(NBData data)
        {
            InitializeComponent();

            m_NBControl = new NBControl(data);
            AddChild(m_NBControl);
            Closed += NetBandwidthWindow_Closed;
        }

        void NetBandwidthWindow_Closed(object sender, EventArgs e)
        {
            m_NBControl.Clear();
        }
    }
}
