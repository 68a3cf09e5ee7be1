/*
 * A plain value type that bundles a control's visibility, text and tooltip text so they travel
 * together; its default values are false and null.
 */
namespace AudioUtilities.AudioControl
{
    public struct ControlState
    {
        private bool _Visible;
        private string _Text;
        private string _ToolTipText;

        public bool Visible
        {
            get => _Visible;

            set => _Visible = value;
        }

        public string Text
        {
            get => _Text;

            set => _Text = value;
        }

        public string ToolTipText
        {
            get => _ToolTipText;

            set => _ToolTipText = value;
        }
    }
}
