/*
 * Hit-tests a point to a button region and draws regions.
 */
using System.Drawing;
using PtzProviderControl;

namespace PtzButtonRendering
{
	internal interface IPtzButtonPainter
	{
		ButtonRegion HitTestButton(Point p);

		void DrawButton(Graphics g, ButtonRegion r);
	}
}
