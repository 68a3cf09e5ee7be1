/*
 * Holds one IP camera model's settings as plain get/set properties: brand and model names,
 * per-format command strings and default command lists, movement and zoom command lists, dimension
 * and camera-number maps, and capability flags. Clone makes a shallow copy, and the equality
 * methods decide whether two model records carry identical settings. Both public Equals overloads
 * funnel into one private overload that compares against the IIPCameraModelData interface, so any
 * implementation of that interface can match. Strings are compared exactly, lists in order, and
 * dictionaries by key and value regardless of entry order.
 */
namespace Camera.Settings2.IPCameraModels
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using SettingsContract;

	[Serializable]
	public class IPCameraModelData : IIPCameraModelData
	{
		#region Properties

		public string BrandName { get; set; }

		public string ModelName { get; set; }

		/// <summary>
		/// Declared only as a sequence, so Equals copies it to a list before comparing it in order
		/// like the other lists.
		/// </summary>
		public IEnumerable<string> DeprecatedNames { get; set; }

		public string JpegCustomCmd { get; set; }

		/// <summary>
		/// Compared element by element in order by Equals, so reordering the same commands makes
		/// two models unequal.
		/// </summary>
		public List<string> JpegDefaultCmd { get; set; }

		public string JpegWithCustomCameraIdCmd { get; set; }

		public string JpegWithCustomDimensionCmd { get; set; }

		public string MjpegCustomCmd { get; set; }

		public List<string> MjpegDefaultCmd { get; set; }

		public string MjpegWithCustomCameraIdCmd { get; set; }

		public string MjpegWithCustomDimensionCmd { get; set; }

		public string Mpeg4CustomCmd { get; set; }

		public List<string> Mpeg4DefaultCmd { get; set; }

		public string Mpeg4WithCustomCameraIdCmd { get; set; }

		public string Mpeg4WithCustomDimensionCmd { get; set; }

		public string H264CustomCmd { get; set; }

		public List<string> H264DefaultCmd { get; set; }

		public string H264WithCustomCameraIdCmd { get; set; }

		public string H264WithCustomDimensionCmd { get; set; }

		public string StopPanTiltCmd { get; set; }

		public IList<string> PanLeftCmds { get; set; }

		public IList<string> PanRightCmds { get; set; }

		public IList<string> TiltUpCmds { get; set; }

		public IList<string> TiltDownCmds { get; set; }

		public IList<string> HomeCmds { get; set; }

		public IList<string> MoveUpLeftCmds { get; set; }

		public IList<string> MoveDownLeftCmds { get; set; }

		public IList<string> MoveUpRightCmds { get; set; }

		public IList<string> MoveDownRightCmds { get; set; }

		public string DimensionCmd { get; set; }

		/// <summary>
		/// Compared by key and value by Equals, with the order of entries ignored.
		/// </summary>
		public IDictionary<string, string> SupportedDimensions { get; set; }

		public IList<string> ZoomInCmds { get; set; }

		public IList<string> ZoomOutCmds { get; set; }

		public Dictionary<string, string> SupportedCameraNumbers { get; set; }

		public string ChannelCmd { get; set; }

		public string StreamInfoRetrievalCmd { get; set; }

		public bool SupportsONVIF { get; set; }

		public bool PreventCaching { get; set; }

		public bool SupportsAudio { get; set; }

		#endregion

		#region ICloneable Implementation

		/// <summary>
		/// MemberwiseClone copies field values only, so the clone shares the same list and
		/// dictionary instances as this object; adding a command to the clone's PanLeftCmds also
		/// changes the original's list.
		/// </summary>
		public object Clone()
		{
			var model = (IPCameraModelData)this.MemberwiseClone();
			return model;
		}

		#endregion

		#region IEquatable Implementation

		/// <summary>
		/// An argument that does not implement IIPCameraModelData becomes null through the cast and
		/// so compares unequal.
		/// </summary>
		public bool Equals(ISettings other)
		{
			return this.Equals(other as IIPCameraModelData);
		}

		/// <summary>
		/// Null gives false and the same reference gives true before any property is read;
		/// otherwise every string, list, dictionary and flag below must match.
		/// </summary>
		private bool Equals(IIPCameraModelData other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// string.Equals on two strings is ordinal and case-sensitive, and two nulls count as
			// equal, so a null BrandName matches only another null.
			bool areTwoBrandNamesSame = string.Equals(other.BrandName, this.BrandName);
			bool areTwoModelNamesSame = string.Equals(other.ModelName, this.ModelName);
			bool areTwoDimensionCmdsSame = string.Equals(other.DimensionCmd, this.DimensionCmd);
			bool areTwoChannelCmdsSame = string.Equals(other.ChannelCmd, this.ChannelCmd);
			bool areTwoJpegCustomCmdsSame = string.Equals(other.JpegCustomCmd, this.JpegCustomCmd);
			bool areTwoJpegWithCustomDimensionCmdsSame = string.Equals(other.JpegWithCustomDimensionCmd, this.JpegWithCustomDimensionCmd);
			bool areTwoJpegWithCustomCameraIdCmdsSame = string.Equals(other.JpegWithCustomCameraIdCmd, this.JpegWithCustomCameraIdCmd);
			bool areTwoMjpegCustomCmdsSame = string.Equals(other.MjpegCustomCmd, this.MjpegCustomCmd);
			bool areTwoMjpegWithCustomDimensionCmdsSame = string.Equals(other.MjpegWithCustomDimensionCmd, this.MjpegWithCustomDimensionCmd);

			bool areTwoMjpegWithCustomCameraIdCmdsSame = string.Equals(
				other.MjpegWithCustomCameraIdCmd,
				this.MjpegWithCustomCameraIdCmd);

			bool areTwoMpeg4CustomCmdsSame = string.Equals(other.Mpeg4CustomCmd, this.Mpeg4CustomCmd);

			bool areTwoMpeg4WithCustomDimensionCmdsSame = string.Equals(
				other.Mpeg4WithCustomDimensionCmd,
				this.Mpeg4WithCustomDimensionCmd);

			bool areTwoMpeg4WithCustomCameraIdCmdsSame = string.Equals(
				other.Mpeg4WithCustomCameraIdCmd,
				this.Mpeg4WithCustomCameraIdCmd);

			bool areTwoH264CustomCmdsSame = string.Equals(other.H264CustomCmd, this.H264CustomCmd);

			bool areTwoH264WithCustomDimensionCmdsSame = string.Equals(
				other.H264WithCustomDimensionCmd,
				this.H264WithCustomDimensionCmd);

			bool areTwoH264WithCustomCameraIdCmdsSame = string.Equals(
				other.H264WithCustomCameraIdCmd,
				this.H264WithCustomCameraIdCmd);

			bool areTwoStreamInfoRetrievalCmdsSame = string.Equals(
				other.StreamInfoRetrievalCmd,
				this.StreamInfoRetrievalCmd);

			bool areTwoStopPanTiltCmdsSame = string.Equals(other.StopPanTiltCmd, this.StopPanTiltCmd);

			bool areTwoStreamInfoRetrievalCmdsTheSame = string.Equals(
				other.StreamInfoRetrievalCmd,
				this.StreamInfoRetrievalCmd);

			// List properties are compared position by position: ["a","b"] and ["b","a"] are
			// unequal even though they hold the same items.
			bool areTwoJpegDefaultCmdsSame = AreTwoListEquals(other.JpegDefaultCmd, this.JpegDefaultCmd);
			bool areTwoMjpegDefaultCmdsSame = AreTwoListEquals(other.MjpegDefaultCmd, this.MjpegDefaultCmd);
			bool areTwoMpeg4DefaultCmdsSame = AreTwoListEquals(other.Mpeg4DefaultCmd, this.Mpeg4DefaultCmd);
			bool areTwoH264DefaultCmdsSame = AreTwoListEquals(other.H264DefaultCmd, this.H264DefaultCmd);
			bool areTwoPanLeftCmdsSame = AreTwoListEquals(other.PanLeftCmds, this.PanLeftCmds);
			bool areTwoPanRightCmdsSame = AreTwoListEquals(other.PanRightCmds, this.PanRightCmds);
			bool areTwoTiltUpCmdsSame = AreTwoListEquals(other.TiltUpCmds, this.TiltUpCmds);
			bool areTwoTiltDownCmdsSame = AreTwoListEquals(other.TiltDownCmds, this.TiltDownCmds);
			bool areTwoHomeCmdsSame = AreTwoListEquals(other.HomeCmds, this.HomeCmds);
			bool areTwoZoomInCmdsSame = AreTwoListEquals(other.ZoomInCmds, this.ZoomInCmds);
			bool areTwoZoomOutCmdsSame = AreTwoListEquals(other.ZoomOutCmds, this.ZoomOutCmds);
			bool areTwoMoveUpLeftCmdsSame = AreTwoListEquals(other.MoveUpLeftCmds, this.MoveUpLeftCmds);
			bool areTwoMoveUpRightCmdsSame = AreTwoListEquals(other.MoveUpRightCmds, this.MoveUpRightCmds);
			bool areTwoMoveDownLeftCmdsSame = AreTwoListEquals(other.MoveDownLeftCmds, this.MoveDownLeftCmds);
			bool areTwoMoveDownRightCmdsSame = AreTwoListEquals(other.MoveDownRightCmds, this.MoveDownRightCmds);
			// Each side is copied with ToList to fit the helper's parameters; the null-conditional
			// keeps a null sequence null, so two null sequences still count as equal.
			bool areTwoDeprecatedNamesSame = AreTwoListEquals(other.DeprecatedNames?.ToList(), this.DeprecatedNames?.ToList());

			// Dictionary entry order is ignored here, unlike the list comparisons above.
			bool areTwoSupportedCameraNumbersSame = AreDictionariesSame(
				other.SupportedCameraNumbers,
				this.SupportedCameraNumbers);

			bool areTwoSupportedDimensionsSame = AreDictionariesSame(other.SupportedDimensions, this.SupportedDimensions);

			// All partial results are computed before this expression, so every helper runs even
			// when an earlier check has already failed.
			return areTwoJpegDefaultCmdsSame && areTwoMjpegDefaultCmdsSame && areTwoMpeg4DefaultCmdsSame
				   && areTwoH264DefaultCmdsSame && areTwoPanLeftCmdsSame && areTwoPanRightCmdsSame
				   && areTwoTiltUpCmdsSame && areTwoTiltDownCmdsSame && areTwoHomeCmdsSame && areTwoZoomInCmdsSame
				   && areTwoZoomOutCmdsSame && areTwoMoveUpLeftCmdsSame && areTwoMoveUpRightCmdsSame
				   && areTwoMoveDownLeftCmdsSame && areTwoMoveDownRightCmdsSame && areTwoSupportedCameraNumbersSame
				   && areTwoSupportedDimensionsSame && areTwoDimensionCmdsSame && areTwoChannelCmdsSame
				   && areTwoJpegCustomCmdsSame && areTwoJpegWithCustomDimensionCmdsSame
				   && areTwoJpegWithCustomCameraIdCmdsSame && areTwoMjpegCustomCmdsSame
				   && areTwoMjpegWithCustomDimensionCmdsSame && areTwoMjpegWithCustomCameraIdCmdsSame
				   && areTwoMpeg4CustomCmdsSame && areTwoMpeg4WithCustomDimensionCmdsSame
				   && areTwoMpeg4WithCustomCameraIdCmdsSame && areTwoH264CustomCmdsSame
				   && areTwoH264WithCustomDimensionCmdsSame && areTwoH264WithCustomCameraIdCmdsSame
				   && areTwoStreamInfoRetrievalCmdsSame && areTwoStopPanTiltCmdsSame
				   && areTwoStreamInfoRetrievalCmdsTheSame && areTwoBrandNamesSame && areTwoModelNamesSame
				   && areTwoDeprecatedNamesSame && other.SupportsAudio == this.SupportsAudio
				   && other.PreventCaching == this.PreventCaching && other.SupportsONVIF == this.SupportsONVIF;
		}

		/// <summary>
		///     Method to check if the two given lists are the same.
		/// </summary>
		/// <param name="firstList">First list to compare.</param>
		/// <param name="secondList">Second list to compare.</param>
		/// <returns>Returns true if the two lists are the same; otherwise false.</returns>
		private static bool AreTwoListEquals(ICollection<string> firstList, IList<string> secondList)
		{
			// Two null lists count as equal, one null against a list does not, and lists of
			// different length are rejected before any item is read, which also keeps
			// secondList[i] in range in the index count below.
			if (firstList == null && secondList == null)
			{
				return true;
			}

			if (firstList == null || secondList == null)
			{
				return false;
			}

			if (firstList.Count != secondList.Count)
			{
				return false;
			}

			// Index count to compare two lists 
			// Number of positions at which both lists hold equal items.
			int indexCount = firstList.Where((t, i) => t.Equals(secondList[i])).Count();

			// Example: first ["x","y","z"] and second ["x","q","z"] give an index count of 2, not
			// 3, so the result is false.
			return indexCount == firstList.Count;
		}

		/// <summary>
		///     Method to check if the two given dictionaries are the same.
		/// </summary>
		/// <param name="firstDictionary">First dictionary to compare.</param>
		/// <param name="secondDictionary">Second dictionary to compare.</param>
		/// <returns>Returns true if the two dictionaries are the same; otherwise false.</returns>
		private static bool AreDictionariesSame(
			ICollection<KeyValuePair<string, string>> firstDictionary,
			IDictionary<string, string> secondDictionary)
		{
			// Null handling mirrors the list helper: both null is equal, exactly one null is not.
			if (secondDictionary == null && firstDictionary == null)
			{
				return true;
			}

			if (firstDictionary == null || secondDictionary == null)
			{
				return false;
			}

			// With equal counts, finding every key of the first in the second with an equal value
			// is enough; since dictionary keys are distinct, the second cannot hold an extra key
			// without also missing one of the first's.
			if (firstDictionary.Count != secondDictionary.Count)
			{
				return false;
			}

			var valueComparer = EqualityComparer<string>.Default;

			foreach (var kvp in firstDictionary)
			{
				string value;
				// The lookup uses secondDictionary's own key comparer. Example: {"1":"a","2":"b"}
				// against {"2":"b","1":"a"} passes every lookup and value check and returns true,
				// while {"1":"a"} against {"1":"c"} finds the key but fails the value check.
				if (!secondDictionary.TryGetValue(kvp.Key, out value))
				{
					return false;
				}

				// Check the value
				if (!valueComparer.Equals(kvp.Value, value))
				{
					return false;
				}
			}

			// Dictionaries are same
			return true;
		}

		/// <summary>
		/// Routes through the same interface comparison, so null or an object that is not an
		/// IIPCameraModelData yields false.
		/// </summary>
		public override bool Equals(object obj)
		{
			return this.Equals(obj as IIPCameraModelData);
		}

		#endregion

		#region Public Methods

		public void SetDefaults()
		{
		}

		#endregion
	}
}
