/*
 * Lists the reset, pan, tilt and zoom buttons, plus None.
 */
namespace PtzProviderControl
{
	public enum ButtonRegion
	{
		None,
		Reset,
		TiltUp,
		PanRight,
		TiltDown,
		PanLeft,
		ZoomIn,
		ZoomOut
	}
}
