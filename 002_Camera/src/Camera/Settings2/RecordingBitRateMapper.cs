/*
 * Converts a bitrate to one of seven current values by position: a current value maps to itself,
 * the obsolete value at index i maps to the current value at index i, and anything else maps to
 * 700. For example, 300 is obsolete index 3, so it becomes 850.
 */
namespace Camera.Settings2
{
    using System;
    using System.Collections.Generic;

    public class RecordingBitRateMapper
    {
        private readonly List<int> obsolete;
        private readonly List<int> current;

        public int MapToCurrentBitrate(int bitrate)
        {
            if (current.Contains(bitrate))
            {
                return bitrate;
            }
            int index = obsolete.IndexOf(bitrate);
            try
            {
                // An unknown bitrate gives IndexOf -1, and current[-1] throws, which is caught to
                // return 700.
                return current[index];
            }
            catch (ArgumentOutOfRangeException)
            {
                return 700;
            }
        }

        public int GetBitRateIndex(int bitrate)
        {
            return current.IndexOf(bitrate);
        }

        public int GetBitRateValue(int index)
        {
            // Throws ArgumentOutOfRangeException for an index outside 0 to 6.
            return current[index];
        }
        
        public RecordingBitRateMapper()
        {
            obsolete = new List<int>
                {
                    75, 150, 225, 300, 375, 450, 525
                };
            current = new List<int>
                {
                    500, 600, 700, 850, 1000, 1125, 1250
                };
        }
    }
}
