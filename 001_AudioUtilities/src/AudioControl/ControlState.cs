using System.Runtime.CompilerServices;
namespace AudioUtilities.AudioControl
{
    /// <summary>
    /// Mutable value type: a copy taken from a field or collection must be written back for changes
    /// to stick.
    /// </summary>
    public struct ControlState
    {
        private bool _Visible;
        private string _Text;
        private string _ToolTipText;

        public bool Visible
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Visible;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _Visible = value;
        }

        public string Text
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _Text;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _Text = value;
        }

        public string ToolTipText
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _ToolTipText;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _ToolTipText = value;
        }
    }
}
