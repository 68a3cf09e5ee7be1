/*
 * Turns a camera's line-based "key=value" info text into a list of image commands. GetImageUrls
 * parses the text into a StringDictionary and then looks up two fixed key lists that the
 * constructor builds. Keys found from the HTTP list become JPEG commands, and keys found from the
 * RTSP list become RTSP commands. HTTP results always come before RTSP results. Within each group,
 * the order follows the key array, not the text.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Camera.ComponentContracts;
using Camera.Settings2;

namespace CameraComponents.FrameGrabber
{
    public class CgiImageUrlExtractor : ICgiImageUrlExtractor
    {
        /// <summary>
        /// Each array holds five string-table keys, set once in the constructor, and its order
        /// decides the output order.
        /// </summary>
        private readonly string[] _httpImageUrlKeys;
        private readonly string[] _rtspImageUrlKeys;

        public IEnumerable<ImageCommand> GetImageUrls(string cameraInfo)
        {
            var cameraInfoDictionary = ParseCameraInfo(cameraInfo);
            var o = new List<ImageCommand>();
            o.AddRange(GetHttpImageUrls(cameraInfoDictionary));
            o.AddRange(GetRtspImageUrls(cameraInfoDictionary));
            return o;
        }

        private static StringDictionary ParseCameraInfo(string e)
        {
            var o = new StringDictionary();
            var s = new StringReader(e);
            string t;
            while ((t = s.ReadLine()) != null)
            {
                // A line is kept only if it splits into exactly two parts, so a line without '='
                // or with a second '=' in its value is skipped.
                var af = t.Split('=');
                // Every occurrence of one string-table entry is removed from each kept value.
                // StringDictionary matches keys case-insensitively, and Add throws on a repeated
                // key.
                if (af.Count() == 2) o.Add(af[0], af[1].Replace(global::ResourceStrings.StringTable.wPxwHYFOg1(2020), ""));
            }
            return o;
        }

        private IEnumerable<ImageCommand> GetRtspImageUrls(StringDictionary cameraInfoDictionary)
        {
            // Each value found gets the same string-table prefix before it is wrapped as a
            // command, here with the RTSP format.
            return _rtspImageUrlKeys.Where(rtspImageUrlKey => cameraInfoDictionary.ContainsKey(rtspImageUrlKey))
                .Select(rtspImageUrlKey => new ImageCommand(global::ResourceStrings.StringTable.wPxwHYFOg1(3168) + cameraInfoDictionary[rtspImageUrlKey], VideoFormats.RTSP))
                .ToList();
        }

        private IEnumerable<ImageCommand> GetHttpImageUrls(StringDictionary cameraInfoDictionary)
        {
            return _httpImageUrlKeys.Where(httpImageUrlKey => cameraInfoDictionary.ContainsKey(httpImageUrlKey))
                .Select(httpImageUrlKey => new ImageCommand(global::ResourceStrings.StringTable.wPxwHYFOg1(3168) + cameraInfoDictionary[httpImageUrlKey], VideoFormats.JPEG))
                .ToList();
        }

        public CgiImageUrlExtractor()
        {
            _httpImageUrlKeys = new[] {global::ResourceStrings.StringTable.wPxwHYFOg1(2026), global::ResourceStrings.StringTable.wPxwHYFOg1(2082), global::ResourceStrings.StringTable.wPxwHYFOg1(2138), global::ResourceStrings.StringTable.wPxwHYFOg1(2194), global::ResourceStrings.StringTable.wPxwHYFOg1(2250)};
            _rtspImageUrlKeys = new[] {global::ResourceStrings.StringTable.wPxwHYFOg1(2306), global::ResourceStrings.StringTable.wPxwHYFOg1(2362), global::ResourceStrings.StringTable.wPxwHYFOg1(2418), global::ResourceStrings.StringTable.wPxwHYFOg1(2474), global::ResourceStrings.StringTable.wPxwHYFOg1(2530)};
        }
    }
}
