/*
 * Chooses between the control's two display modes, Compact or Normal.
 */
namespace PtzProviderControl
{
	public enum PtzDisplayMode
	{
		Compact,
		Normal
	}
}
