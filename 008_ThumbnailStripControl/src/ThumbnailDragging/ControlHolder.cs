using System.Windows.Forms;

namespace ThumbnailDragging
{
    /// <summary>
    /// Holds a reference to a hosted control
    /// </summary>
    internal sealed class ControlHolder
    {
        /// <summary>
        /// Wraps a hosted control.
        /// </summary>
        public ControlHolder(Control control)
        {
            HostedControl = control;
        }

        public Control HostedControl { get; private set; }
    }
}
