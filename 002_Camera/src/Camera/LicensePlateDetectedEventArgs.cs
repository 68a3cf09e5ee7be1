/*
 * An event payload holding the detected license plate details, stored as the caller's own list
 * reference.
 */
using System.Collections.Generic;

namespace Camera
{
	public class LicensePlateDetectedEventArgs : System.EventArgs
	{
		public List<LicensePlateDetails> LicensePlateDetails { get; private set; }

		public LicensePlateDetectedEventArgs(List<LicensePlateDetails> lisenseDetails)
		{
			LicensePlateDetails = lisenseDetails;
		}
	}
}
