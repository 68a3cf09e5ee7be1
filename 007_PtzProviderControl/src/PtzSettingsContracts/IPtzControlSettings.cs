/*
 * Declares the settings a PTZ control exposes: which pan, tilt and zoom actions it supports, its
 * default, hover and symbol colors, and its size. Description attributes attach help text to most
 * members.
 */
using System.ComponentModel;
using System.Drawing;

namespace PtzSettingsContracts
{
	internal interface IPtzControlSettings
	{
		[Description("Gets or sets a value indicating whether or not the control supports the pan actions")]
		bool SupportsPan { get; set; }

		[Description("Gets or sets a value indicating whether or not the control supports the tilt actions")]
		bool SupportsTilt { get; set; }

		[Description("Gets or sets the default color of the control.")]
		Color DefaultColor { get; set; }

		[Description("Gets or sets the color of the hovered state of the control.")]
		Color HoverColor { get; set; }

		[Description("Gets or sets the color of the symbol of the control.")]
		Color SymbolColor { get; set; }

		/// <summary>
		/// Zoom in and zoom out are set separately, unlike the single pan and tilt flags.
		/// </summary>
		bool SupportsZoomIn { get; set; }

		bool SupportsZoomOut { get; set; }

		[Description("Gets or sets the Size representing the size of the control in the particular mode.")]
		Size Size { get; set; }
	}
}
