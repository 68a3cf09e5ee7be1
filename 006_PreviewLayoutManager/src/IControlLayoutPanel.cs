/*
 * Declares the members a layout panel exposes for holding a control list, choosing a preview
 * layout and mode, tracking capacity and the current page, and moving between pages, along with
 * the two enums those members use. Page changes are reported through the CurrentPageChanged event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PreviewLayoutManager
{
    public interface IControlLayoutPanel
    {
        List<Control> ControlList { get; }
        void AddRange(IEnumerable<Control> controls);
        void SetPreviewLayout(PreviewLayout previewLayout, Control controlInView);
        PlmMode PlmMode { get; set; }
        PreviewLayout PreviewLayout { get; set; }
        int CurrentLayoutCapacity { get; }
        int CameraCount { get; }
        int PreviewLayoutCapacity { get; set; }
        int CurrentPageNumber { get; set; }
        Control FirstControlInView { get; }
        void MoveControlToLastIndex(Control control);
        void NavigateToNextPage();
        void NavigateToPreviousPage();
        void ShowPageContainingControl(Control control, bool setAsStartIndex);
        event EventHandler<CurrentPageChangedEventArgs> CurrentPageChanged;
    }
    public enum PlmMode
    {
        /// <summary>
        /// Normal is 0, so it is the value an unassigned PlmMode field holds.
        /// </summary>
        Normal,
        FullScreen,
        FullScreenOnlyOnPrimaryMonitor
    }
    public enum PreviewLayout
    {
        /// <summary>
        /// None is 0, so it is the value an unassigned PreviewLayout field holds.
        /// </summary>
        None = 0,
        OneCamera = 1,
        TwoCameras = 2,
        ThreeCameras = 3,
        FourCameras = 4,
        SixCameras = 6,
        /// <summary>
        /// The values are not consecutive and several exceed 32, so code that casts to or loops
        /// over this enum cannot assume a dense range.
        /// </summary>
        SixCamerasWithCenter = 61,
        SixCamerasWithTwoCenters = 62,
        EightCameras = 8,
        EightCamerasWithCenter = 81,
        EightCamerasWithFourCenters = 84,
        NineCameras = 9,
        TenCameras = 100,
        TwelveCameras = 12,
        ThirteenCameras = 130,
        FourteenCameras = 140,
        SixteenCameras = 16,
        TwentyWithCenter = 200,
        TwentyFour = 24,
        ThirtyTwo = 32,
    }
}
