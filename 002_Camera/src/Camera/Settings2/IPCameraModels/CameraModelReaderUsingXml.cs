/*
 * Reads IP camera brand and model definitions from a plain catalogue XML file and from per-model
 * detail XML files that are decrypted before parsing. Public calls first map deprecated brand and
 * model names to current ones, using the comma-separated "deprecated" attributes in the catalogue.
 * They then find the model's catalogue node, whose text names a detail file stored in a folder for
 * the brand. That detail document is walked section by section to fill an IIPCameraModelData with
 * camera numbers, dimensions, pan/tilt, zoom, channel and streaming commands. Only the brand list
 * and the deprecated-brand map are cached per instance; every other lookup reads the catalogue
 * file again.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;
using DSUtilities.Security;
using System.Globalization;
using System.Text;

namespace Camera.Settings2.IPCameraModels
{
    /// <summary>
    /// Unsupported brands or models surface as BrandNotSupportedException or
    /// ModelNameNotSupportedException, whose messages both come from one resource format string.
    /// </summary>
    public sealed class CameraModelReaderUsingXml : ICameraModelReader
    {
        private readonly string _brandAndModelXmlFileName;
        /// <summary>
        /// Root folder: the catalogue file sits directly in it, and each brand's detail files sit
        /// in a subfolder named after the brand.
        /// </summary>
        private readonly string _ipCameraModelXmlFilesFolderPath;
        /// <summary>
        /// Cached result of GetBrandNames; it is null until the first call and is never refreshed
        /// for this instance.
        /// </summary>
        private IEnumerable<string> _brands;
        /// <summary>
        /// Built on first access from the catalogue. The key is a brand's raw deprecated attribute,
        /// which may list several old names separated by commas, and the value is that brand's
        /// current name.
        /// </summary>
        private readonly Lazy<Dictionary<string,string>> _deprecatedBrands;

        /// <summary>
        /// Empty strings are rejected as well as null, both with ArgumentNullException; nothing is
        /// read from disk here.
        /// </summary>
        public CameraModelReaderUsingXml(string ipCameraModelXmlFilesFolderPath, string brandAndModelXmlFileName)
        {
            if (string.IsNullOrEmpty(ipCameraModelXmlFilesFolderPath))
                throw new ArgumentNullException("ipCameraModelXmlFilesFolderPath");

            if (string.IsNullOrEmpty(brandAndModelXmlFileName))
                throw new ArgumentNullException("brandAndModelXmlFileName");

            _ipCameraModelXmlFilesFolderPath = ipCameraModelXmlFilesFolderPath;
            _brandAndModelXmlFileName = brandAndModelXmlFileName;
            // The lambda reads the fields, so the catalogue is parsed only when IsBrandDeprecated
            // or GetNewBrandName first touches the value.
            _deprecatedBrands = new Lazy<Dictionary<string, string>>(() => GetBrandDictionary(_ipCameraModelXmlFilesFolderPath, _brandAndModelXmlFileName));
        }

        public IEnumerable<string> GetBrandNames()
        {
            // The first call reads the catalogue and stores a deferred query over its Brand nodes;
            // later calls return that same query without reading the file.
            return _brands ?? (_brands = ExtractBrandList(GetBrandNodeList()));
        }

        private XmlNodeList GetBrandNodeList()
        {
            // FirstChild.NextSibling skips the document's first top-level node and treats the next
            // one as the root; only its direct Brand children are selected.
            return GetBrandAndModelXmlDocument().FirstChild.NextSibling.SelectNodes("Brand");
        }

        public IEnumerable<string> GetAllModelNames(string brandName)
        {
            // A deprecated brand is swapped for its current name before the lookup; an unknown
            // name passes through unchanged.
            brandName = GetNewBrandName(brandName);

            // The XPath matches the name attribute exactly and case-sensitively; when no Brand
            // matches, the two-argument GetModelNodeListOfBrand throws BrandNotSupportedException.
            return GetModelNodeListOfBrand(GetBrandAndModelXmlDocument().FirstChild.NextSibling.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "//Brand[@name=\"{0}\"]", brandName)), brandName);
        }

        public IIPCameraModel GetModel(string brandName, string modelName)
        {
            // Only the brand is checked here.
            if (string.IsNullOrEmpty(brandName))
                throw new ArgumentNullException("brandName");

            // Resolving the brand first matters: GetNewModelName throws BrandNotSupportedException
            // for any name missing from the brand list, and that list holds only current names.
            brandName = GetNewBrandName(brandName);
            modelName = GetNewModelName(brandName, modelName);
            return new IPCameraModel(CreateIPCameraModelData(brandName, modelName));
        }

        private XmlNode GetModelNodeOfBrand(string branName, string modelName)
        {
            // Finds the brand anywhere in the catalogue by exact name, then hands it to the
            // three-argument overload, which throws for a missing brand or model.
            return GetModelNodeListOfBrand(GetBrandAndModelXmlDocument().FirstChild.NextSibling.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "//Brand[@name=\"{0}\"]", branName)), branName, modelName);
        }

        private static XmlNode GetModelNodeListOfBrand(XmlNode brandNode, string brandName, string modelName)
        {
            if (!IsBrandSupported(brandNode))
                ThrowBrandNotSupportedException(brandName, modelName);
            // Only direct Model children of the brand are searched, with an exact, case-sensitive
            // match on name.
            XmlNode modelNode = brandNode.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "Model[@name=\"{0}\"]", modelName));

            if (!IsModelSupported(modelNode))
                ThrowModelNameNotSupportedException(brandName, modelName);
            return modelNode;
        }

        private static bool IsModelSupported(XmlNode modelNode)
        {
            return modelNode != null;
        }

        private static bool IsBrandSupported(XmlNode brandNode)
        {
            return brandNode != null;
        }

        private static void ThrowModelNameNotSupportedException(string brandName, string modelName)
        {
            // Both throw helpers fill the same resource format with brand, application name, model
            // and document link, in that order; the resource string decides which of these appear.
            throw new ModelNameNotSupportedException(string.Format(
                CultureInfo.InvariantCulture, ResourceLoader.GetString("IPCameraModelNotSupportedException.Description"),
                brandName, Settings.Instance.AppName, modelName, Settings.Instance.CameraModelDocumentLink));
        }

        private static void ThrowBrandNotSupportedException(string brandName, string modelName)
        {
            // Differs from the model helper only in the exception type, so callers can tell which
            // part of the lookup failed.
            throw new BrandNotSupportedException(string.Format(
                CultureInfo.InvariantCulture, ResourceLoader.GetString("IPCameraModelNotSupportedException.Description"),
                brandName, Settings.Instance.AppName, modelName, Settings.Instance.CameraModelDocumentLink));
        }

        /// <summary>
        /// The catalogue model node provides the deprecated names and, as its inner text, the
        /// detail file name. That file is read from the subfolder named after brandName, which for
        /// GetModel is the resolved current brand.
        /// </summary>
        public IIPCameraModelData CreateIPCameraModelData(string brandName, string modelName)
        {
            XmlNode cameraModelNode = GetModelNodeOfBrand(brandName, modelName);

            IIPCameraModelData ipCameraModelData = Factory.Instance.CreateIPCameraModelData();
            ipCameraModelData.BrandName = brandName;
            ipCameraModelData.DeprecatedNames = DepreciatedNames(cameraModelNode);
            ipCameraModelData.ModelName = modelName;
            XmlDocument cameraDetailXmlDocument = GetCameraModelXml(brandName, cameraModelNode.InnerText);
            PopulateCameraModelData(ipCameraModelData, cameraDetailXmlDocument);
            
            return ipCameraModelData;
        }

        /// <summary>
        /// Only Left, Right, Up, Down, Home and Stop are copied out of the pan/tilt set; diagonal
        /// and patrol directions are parsed but not stored. When pan/tilt, zoom or dimension data
        /// is absent, the matching properties are left untouched rather than cleared.
        /// </summary>
        private static void PopulateCameraModelCommands(IIPCameraModelData ipCameraModelData, XmlNode cameraModelNode)
        {
            IEnumerable<KeyValuePair<MovementDirection, IList<string>>> panTiltCommands = ExtractPanTiltCommands(cameraModelNode);

            if (panTiltCommands != null)
            {
                foreach (var tilt in panTiltCommands)
                {
                    switch (tilt.Key)
                    {
                        case MovementDirection.Left:
                            ipCameraModelData.PanLeftCmds = tilt.Value.ToList();
                            break;
                        case MovementDirection.Right:
                            ipCameraModelData.PanRightCmds = tilt.Value.ToList();
                            break;
                        case MovementDirection.Up:
                            ipCameraModelData.TiltUpCmds = tilt.Value.ToList();
                            break;
                        case MovementDirection.Down:
                            ipCameraModelData.TiltDownCmds = tilt.Value.ToList();
                            break;
                        case MovementDirection.Home:
                            ipCameraModelData.HomeCmds = tilt.Value.ToList();
                            break;
                        case MovementDirection.Stop:
                            // Stop holds one command, so only the first entry is kept; an empty
                            // list clears it to null.
                            if (tilt.Value != null && tilt.Value.Count > 0)
                                ipCameraModelData.StopPanTiltCmd = tilt.Value[0];
                            else
                                ipCameraModelData.StopPanTiltCmd = null;
                            break;
                    }
                }
            }

            IDictionary<string, IList<string>> streamModes = ExtractStreamModes(cameraModelNode);

            if (streamModes != null)
            {
                foreach (var streamMode in streamModes)
                {
                    // Keys must match exactly, so a type that passed the codec filter but matches
                    // no case here is dropped. Plain codec entries keep every child command, while
                    // the Custom and WithCustom variants keep only their first.
                    switch (streamMode.Key)
                    {
                        case "JPEG":
                            ipCameraModelData.JpegDefaultCmd = streamMode.Value.ToList();
                            break;

                        case  "JPEGWithCustomResolution":
                            ipCameraModelData.JpegWithCustomDimensionCmd = streamMode.Value[0];
                            break;


                        case "JPEGWithCustomCameraId":
                            ipCameraModelData.JpegWithCustomCameraIdCmd = streamMode.Value[0];
                            break;


                        case "JPEGCustom":
                            ipCameraModelData.JpegCustomCmd = streamMode.Value[0];
                            break;


                        case "MJPEG":
                            ipCameraModelData.MjpegDefaultCmd = streamMode.Value.ToList();
                            break;

                        case "MJPEGCustom":
                            ipCameraModelData.MjpegCustomCmd = streamMode.Value[0];
                            break;

                        case "MJPEGWithCustomResolution":
                            ipCameraModelData.MjpegWithCustomDimensionCmd = streamMode.Value[0];
                            break;

                        case "MJPEGWithCustomCameraId":
                            ipCameraModelData.MjpegWithCustomCameraIdCmd = streamMode.Value[0];
                            break;

                        
                        case "MPEG4":
                            ipCameraModelData.Mpeg4DefaultCmd = streamMode.Value.ToList();
                            break;


                        case "MPEG4Custom":
                            ipCameraModelData.Mpeg4CustomCmd = streamMode.Value[0];
                            break;


                        case "MPEG4WithCustomCameraId":
                            ipCameraModelData.Mpeg4WithCustomCameraIdCmd = streamMode.Value[0];
                            break;


                        case "MPEG4WithCustomResolution":
                            ipCameraModelData.Mpeg4WithCustomDimensionCmd = streamMode.Value[0];
                            break;

                        case "H264":
                            ipCameraModelData.H264DefaultCmd = streamMode.Value.ToList();
                            break;

                        case "H264Custom":
                            ipCameraModelData.H264CustomCmd = streamMode.Value[0];
                            break;

                        case "H264WithCustomCameraId":
                            ipCameraModelData.H264WithCustomCameraIdCmd = streamMode.Value[0];
                            break;


                        case "H264WithCustomResolution":
                            ipCameraModelData.H264WithCustomDimensionCmd = streamMode.Value[0];
                            break;
                    }
                }
            }

            // Both zoom lists come from the Commands section; when it is absent the existing lists
            // are kept.
            IList<string> zoomInCommands = ExtractZoomInCommands(cameraModelNode);

            if (zoomInCommands != null)
            {
                ipCameraModelData.ZoomInCmds = zoomInCommands;
            }

            IList<string> zoomOutCommands = ExtractZoomOutCommands(cameraModelNode);
            if (zoomOutCommands != null)
            {
                ipCameraModelData.ZoomOutCmds = zoomOutCommands;
            }

            // An empty Cmd text is treated like a missing one and leaves DimensionCmd unchanged.
            string dimensionCommand = ExtractDimensionCmd(cameraModelNode);

            if (!string.IsNullOrEmpty(dimensionCommand))
            {
                ipCameraModelData.DimensionCmd = dimensionCommand;
            }
        }

        private static IList<String> ExtractZoomInCommands(XmlNode cameraModelNode)
        {
            XmlNode commandsNode = GetCommandsNode(cameraModelNode);
            // When Commands exists, each child of its ZoomIn element contributes its inner text,
            // in document order.
            return commandsNode != null
                       ? GetList(commandsNode.SelectSingleNode("ZoomIn").ChildNodes)
                       : null;
        }

        private static IList<String> ExtractZoomOutCommands(XmlNode cameraModelNode)
        {
            XmlNode commandsNode = GetCommandsNode(cameraModelNode);
            return commandsNode != null
                       ? GetList(commandsNode.SelectSingleNode("ZoomOut").ChildNodes)
                       : null;
        }

        private static XmlNode GetCommandsNode(XmlNode cameraModelNode)
        {
            // Every detail-section lookup starts from the document's second top-level node, the
            // same root convention used for the catalogue.
            return cameraModelNode.FirstChild.NextSibling.SelectSingleNode("Commands");
        }

        private static IDictionary<string, IList<string>> ExtractStreamModes(XmlNode cameraModelNode)
        {
            // Each child of StreamingCommands becomes one dictionary entry keyed by its type
            // attribute.
            return GetStreamModesDictionary(cameraModelNode.FirstChild.NextSibling.SelectSingleNode("StreamingCommands").ChildNodes);
        }

        private static IDictionary<string, IList<string>> GetStreamModesDictionary(XmlNodeList xmlNodeList)
        {
            Dictionary<string, IList<string>> streamModes = new Dictionary<string, IList<string>>();
            for (int i = 0; i < xmlNodeList.Count; i++)
            {
                // Every child must carry a type attribute, and two accepted children with the same
                // type make Add throw ArgumentException.
                string streamType = xmlNodeList[i].Attributes["type"].InnerText;
                IList<string> values = GetList(xmlNodeList[i].ChildNodes);

                if (CheckIfStreamTypeIsValid(streamType)) streamModes.Add(streamType, values);
            }
            return streamModes;
        }

        private static bool CheckIfStreamTypeIsValid(string streamType)
        {
            // Case-sensitive substring test, so variants such as JPEGCustom or
            // H264WithCustomResolution pass because they contain a codec name.
            return (streamType.Contains("JPEG") || streamType.Contains("MJPEG") ||
                    streamType.Contains("H264") || streamType.Contains("MPEG4"));
        }

        private static IEnumerable<KeyValuePair<MovementDirection, IList<string>>> ExtractPanTiltCommands(XmlNode cameraModelNode)
        {
            // Returns null when the detail document has no AbsolutePanTiltCommands section, which
            // lets the caller skip pan/tilt entirely.
            XmlNode panTiltCommandsNode = GetPanTiltCommandsNode(cameraModelNode);
            if (panTiltCommandsNode == null)
            {
                return null;
            }

            Dictionary<MovementDirection, IList<string>> panTiltCommands = new Dictionary<MovementDirection, IList<string>>();
            foreach (XmlNode commandTypeNode in panTiltCommandsNode.ChildNodes)
            {
                // Each child's type attribute picks the direction and its children give the
                // commands; a second entry for the same direction makes Add throw
                // ArgumentException.
                panTiltCommands.Add(ConvertToMovementDirection(commandTypeNode.Attributes["type"].InnerText),
                                    GetList(commandTypeNode.ChildNodes));
            }

            return panTiltCommandsNode != null ? panTiltCommands : null;
        }

        private static XmlNode GetPanTiltCommandsNode(XmlNode cameraModelNode)
        {
            return cameraModelNode.FirstChild.NextSibling.SelectSingleNode("AbsolutePanTiltCommands");
        }

        /// <summary>
        /// Works on any node sequence and keeps the nodes' order; an empty sequence gives an empty
        /// list, never null.
        /// </summary>
        private static IList<String> GetList(IEnumerable xmlNodeList)
        {
            List<String> values = new List<string>();

            foreach (XmlNode node in xmlNodeList)
            {
                values.Add(node.InnerText);
            }
            return values;
        }

        /// <summary>
        /// Compares ordinally and case-sensitively against each enum member's name. For example,
        /// "UpLeft" yields UpLeft, but "upleft" matches nothing, and any unmatched text yields
        /// Left.
        /// </summary>
        private static MovementDirection ConvertToMovementDirection(string movementDirection)
        {
            if (movementDirection.Equals(MovementDirection.Down.ToString()))
                return MovementDirection.Down;
            if (movementDirection.Equals(MovementDirection.Up.ToString()))
                return MovementDirection.Up;
            if (movementDirection.Equals(MovementDirection.DownLeft.ToString()))
                return MovementDirection.DownLeft;
            if (movementDirection.Equals(MovementDirection.DownRight.ToString()))
                return MovementDirection.DownRight;
            if (movementDirection.Equals(MovementDirection.Home.ToString()))
                return MovementDirection.Home;
            if (movementDirection.Equals(MovementDirection.Left.ToString()))
                return MovementDirection.Left;
            if (movementDirection.Equals(MovementDirection.Right.ToString()))
                return MovementDirection.Right;
            if (movementDirection.Equals(MovementDirection.UpLeft.ToString()))
                return MovementDirection.UpLeft;
            if (movementDirection.Equals(MovementDirection.UpRight.ToString()))
                return MovementDirection.UpRight;
            if (movementDirection.Equals(MovementDirection.Stop.ToString()))
                return MovementDirection.Stop;
            if (movementDirection.Equals(MovementDirection.RandomPatrol.ToString()))
                return MovementDirection.RandomPatrol;
            if (movementDirection.Equals(MovementDirection.StopRandomPatrol.ToString()))
                return MovementDirection.StopRandomPatrol;
            if (movementDirection.Equals(MovementDirection.HorizontalPatrol.ToString()))
                return MovementDirection.HorizontalPatrol;
            if (movementDirection.Equals(MovementDirection.StopHorizontalPatrol.ToString()))
                return MovementDirection.StopHorizontalPatrol;
            if (movementDirection.Equals(MovementDirection.VerticalPatrol.ToString()))
                return MovementDirection.VerticalPatrol;
            if (movementDirection.Equals(MovementDirection.StopVerticalPatrol.ToString()))
                return MovementDirection.StopVerticalPatrol;

            return movementDirection.Equals(MovementDirection.Left.ToString()) ? MovementDirection.Left : MovementDirection.Left;
        }

        /// <summary>
        /// The same parsed detail document is passed to every extractor, and each one reads its own
        /// section under the root.
        /// </summary>
        private static void PopulateCameraModelData(IIPCameraModelData ipCameraModelData, XmlNode cameraModelNode)
        {
            ipCameraModelData.SupportedCameraNumbers = ExtractSupportedCameraNumbers(cameraModelNode);
            ipCameraModelData.ChannelCmd = ExtractChannelCommand(cameraModelNode);
            ipCameraModelData.SupportedDimensions = ExtractSupportedDimensions(cameraModelNode);
            PopulateCameraModelCommands(ipCameraModelData, cameraModelNode);
            PopulateStreamInfoRetrievalCommand(ipCameraModelData, cameraModelNode);
        }

        private static void PopulateStreamInfoRetrievalCommand(IIPCameraModelData ipCameraModelData, XmlNode cameraModelNode)
        {
            // Optional section: when it is absent the command is set to null rather than keeping
            // an earlier value.
            XmlNode streamInfoRetrievalCmdNode = cameraModelNode.FirstChild.NextSibling.SelectSingleNode("StreamInfoRetrievalCmd");
            ipCameraModelData.StreamInfoRetrievalCmd = streamInfoRetrievalCmdNode == null
                                                           ? null
                                                           : streamInfoRetrievalCmdNode.InnerText;
        }

        private static Dictionary<string, string> ExtractSupportedDimensions(XmlNode cameraModelNode)
        {
            XmlNode dimensionsNode = cameraModelNode.FirstChild.NextSibling.SelectSingleNode("Dimensions");
            // Returns null when there is no Dimensions section.
            return dimensionsNode != null ? GetDictionary(dimensionsNode.ChildNodes) : null;
        }

        private static Dictionary<string, string> GetDictionary(IEnumerable xmlNodeList)
        {

            // Keys are the type attribute lowercased with the current culture, and values are the
            // name attribute. For example, type "VGA" with name "640x480" gives key "vga" mapped
            // to "640x480". Two children whose types lowercase to the same key make ToDictionary
            // throw.
            return xmlNodeList.Cast<XmlNode>().ToDictionary(dimensionNode => dimensionNode.Attributes["type"].InnerText.ToLower(), dimensionNode => dimensionNode.Attributes["name"].InnerText);
        }

        private static string ExtractDimensionCmd(XmlNode cameraModelNode)
        {
            // Reads the Cmd child of Dimensions; PopulateCameraModelCommands copies this value
            // into DimensionCmd only when it is non-empty.
            return cameraModelNode.FirstChild.NextSibling.SelectSingleNode("Dimensions") == null ? null : cameraModelNode.FirstChild.NextSibling.SelectSingleNode("Dimensions").SelectSingleNode("Cmd").InnerText;
        }

        private static string ExtractChannelCommand(XmlNode cameraModelNode)
        {
            XmlNode commandsNode = GetChannelCommandsNode(cameraModelNode);
            // Only the first child of SetChannel is used, so a model ends up with a single channel
            // command.
            return commandsNode != null ? commandsNode.SelectSingleNode("SetChannel").ChildNodes[0].InnerText : null;
        }

        private static XmlNode GetChannelCommandsNode(XmlNode cameraModelNode)
        {
            return cameraModelNode.FirstChild.NextSibling.SelectSingleNode("Commands");
        }

        private static Dictionary<string, string> ExtractSupportedCameraNumbers(XmlNode cameraModelNode)
        {
            XmlNode supportedCamerasNode = cameraModelNode.FirstChild.NextSibling.SelectSingleNode("SupportedCameras");
            return supportedCamerasNode != null ? GetSupportedCameraDictionary(supportedCamerasNode.ChildNodes) : null;
        }

        private static Dictionary<string, string> GetSupportedCameraDictionary(IEnumerable xmlNodeList)
        {
            
            // Unlike dimension types, camera-number types keep their original casing as keys.
            return xmlNodeList.Cast<XmlNode>().ToDictionary(t => t.Attributes["type"].InnerText, t => t.Attributes["name"].InnerText);
        }

        private XmlDocument GetCameraModelXml(string brandName, string xmlFileName)
        {
            XmlDocument doc = new XmlDocument();
            // Clearing the resolver stops the parser from fetching external DTDs or entities that
            // the file references.
            doc.XmlResolver = null;
            // Detail files live in a subfolder named after the brand; for example, brand BrandA
            // with file model.xml resolves to Root/BrandA/model.xml.
            string filePath = Path.Combine(_ipCameraModelXmlFilesFolderPath, brandName, xmlFileName);
            Encrypter dataEncrypter = new Encrypter("ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_SALT_PLACEHOLDER");
            // The detail file is decrypted into a stream first, so it is loaded from that stream
            // rather than by path like the catalogue.
            Stream decrytedDocument = dataEncrypter.DecryptFile(filePath);
            doc.Load(decrytedDocument);
            return doc;
        }

        private static IEnumerable<string> DepreciatedNames(XmlNode cameraModelNode)
        {
            // Null, not an empty list, signals that there are no deprecated names, and callers
            // filter on that.
            if (cameraModelNode.Attributes["deprecated"] == null) return null;
            // Example: deprecated "X100, X100A" gives ["X100", "X100A"] after trimming.
            return cameraModelNode.Attributes["deprecated"].InnerText.Split(',').Select(deprecatedModelName => deprecatedModelName.Trim()).ToList();
        }

        private static IEnumerable<string> ExtractBrandList(XmlNodeList brandNodeList)
        {
            // Reads the first attribute of each Brand rather than looking up name by key, so name
            // must come first in the catalogue. The query is deferred and re-runs over the same
            // node list each time the cached sequence is enumerated.
            var modelListOfBrands = from XmlNode brandNode in brandNodeList
                                    select brandNode.Attributes[0].InnerText;
            return modelListOfBrands;
        }

        private static IEnumerable<string> GetModelNodeListOfBrand(XmlNode modelListNode, string brandName)
        {
            // No model is known at this point, so the message uses the resource's default model
            // name.
            if (!IsBrandSupported(modelListNode))
                ThrowBrandNotSupportedException(brandName, ResourceLoader.GetString("Model.Default.Name"));

            return GetModelNames(modelListNode.SelectNodes("Model"));
        }

        private XmlDocument GetBrandAndModelXmlDocument()
        {
            return GetXmlDocument(_ipCameraModelXmlFilesFolderPath, _brandAndModelXmlFileName);
        }

        private static XmlDocument GetXmlDocument(string path, string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // The catalogue is plain XML loaded straight from disk, with external resolution
            // disabled.
            doc.Load(Path.Combine(path, fileName));
            return doc;
        }

        private static IEnumerable<string> GetModelNames(IEnumerable modelListNode)
        {
            // Materialized with ToList, unlike the brand query, and again relies on the first
            // attribute being the model name.
            return modelListNode.Cast<XmlNode>().Select(modelNode => modelNode.Attributes[0].InnerText).ToList();
        }

        private static IEnumerable<string> GetCorrectBrandNameListAndDeprecatedName(KeyValuePair<string, string> brandListAndNewNamePair)
        {
           // Splits a deprecated-brand key such as "OldA, OldB" into ["OldA", "OldB"] so each old
           // name can be compared on its own.
           return brandListAndNewNamePair.Key.Split(',').Select(brandName=>brandName.Trim()).ToList();
        }

        private static IEnumerable<XmlNode> GetMainNodeOfBrand(XmlNode brandNode)
        {
            // Yields every child node of the brand, not only Model elements.
            return brandNode.ChildNodes.Cast<XmlNode>();
        }

        private XmlNode GetBrandNode(string brandName)
        {
            return GetBrandAndModelXmlDocument().FirstChild.NextSibling.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "//Brand[@name=\"{0}\"]", brandName));
        }

        private static string GetCorrectCasting(XmlNode brandNode)
        {
            // Returns the current model name exactly as spelled in the catalogue.
            return brandNode.Attributes["name"].InnerText;
        }

        private static Dictionary<string, string> GetBrandDictionary(string path, string fileName)
        {
            Dictionary<string, string> deprecatedBrands = new Dictionary<string, string>();
            // Walks all children of the root, so every Brand with a deprecated attribute is
            // included.
            XmlNodeList nodeList = GetXmlDocument(path, fileName).FirstChild.NextSibling.ChildNodes;
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlAttribute depricatedNamesAttribute = nodeList[i].Attributes["deprecated"];
                // Only the first brand listing a given deprecated string is kept; a later
                // identical string is skipped rather than throwing.
                if (depricatedNamesAttribute != null && !deprecatedBrands.ContainsKey(depricatedNamesAttribute.Value))
                    deprecatedBrands.Add(depricatedNamesAttribute.Value, nodeList[i].Attributes["name"].Value);
            }
            return deprecatedBrands;
        }

        public bool IsBrandSupported(string brandName)
        {
            // Case-insensitive match against current brand names only; a deprecated name is not
            // supported until GetNewBrandName maps it.
            return GetBrandNames().Any(supportedBrandName => supportedBrandName.Equals(brandName, StringComparison.InvariantCultureIgnoreCase));
        }

        public bool IsBrandDeprecated(string brandName)
        {
            // Each cached key is split on commas, so any single old name that matches ordinally,
            // ignoring case, counts as deprecated.
            return _deprecatedBrands.Value.
                Select(GetCorrectBrandNameListAndDeprecatedName).Any(deprecatedBrandNameList => deprecatedBrandNameList.Any(deprecatedBrandName => string.Compare(deprecatedBrandName, brandName, StringComparison.OrdinalIgnoreCase) == 0));
        }

        public string GetBrandNameWithCorrectCasing(string brandName)
        {
            // First throws InvalidOperationException when no brand matches, so this needs a
            // supported brand name.
            return GetBrandNames().First(supportedBrandName => supportedBrandName.Equals(brandName, StringComparison.InvariantCultureIgnoreCase));
        }

        public string GetNewBrandName(string deprecatedBrandName)
        {
            // Trace: a brand named NewCam with deprecated "OldCam, OldCam2" gives the entry
            // "OldCam, OldCam2" mapped to NewCam, and passing "oldcam2" matches after splitting
            // and returns "NewCam". The first matching entry wins, and an unmatched name comes
            // back unchanged, casing included.
            foreach (KeyValuePair<string, string> deprecatedBrandNameListAndNewNamePair in _deprecatedBrands.Value.Where(deprecatedBrandNameListAndNewNamePair => GetCorrectBrandNameListAndDeprecatedName(deprecatedBrandNameListAndNewNamePair).Any(brandName => String.Compare(brandName, deprecatedBrandName, System.StringComparison.OrdinalIgnoreCase) == 0)))
                return deprecatedBrandNameListAndNewNamePair.Value;
            return deprecatedBrandName;
        }

        public bool IsModelSupported(string brandName, string modelName)
        {
            // Resolves a deprecated brand first through GetAllModelNames, which throws
            // BrandNotSupportedException when the brand has no catalogue node.
            return GetAllModelNames(brandName).Any(supportedModelName => supportedModelName.Equals(modelName, StringComparison.InvariantCultureIgnoreCase));
        }

        public bool IsModelDeprecated(string brandName, string modelName)
        {
           
            // The unresolved brand must itself be a current brand name, or this throws.
            if (!IsBrandSupported(brandName))
            {
                ThrowBrandNotSupportedException(brandName, modelName);
            }
            // A current model name is never reported as deprecated, even if another model lists
            // it.
            if (IsModelSupported(brandName, modelName))
            {
                return false;
            }
            // Checks the deprecated lists of every child of the brand node, after filtering out
            // children that have no such attribute.
            return GetMainNodeOfBrand(GetBrandNode(brandName))
                .Select(DepreciatedNames)
                .Where(deprecatedModels => deprecatedModels != null)
                .Any(deprecatedModels => deprecatedModels.Any(deprecatedModelName => String.Compare(deprecatedModelName.Trim(), modelName, System.StringComparison.OrdinalIgnoreCase) == 0));
        }

        public string GetNewModelName(string brandName, string modelName)
        {
            // Unlike GetAllModelNames, this does not resolve the brand; the caller supplies a
            // current name, as GetModel does.
            if (!IsBrandSupported(brandName))
            {
                ThrowBrandNotSupportedException(brandName, modelName);
            }
            // A model that is already current is returned with the catalogue's casing.
            string currentModelName = GetAllModelNames(brandName).FirstOrDefault(supportedModelName => supportedModelName.Equals(modelName, StringComparison.InvariantCultureIgnoreCase));
            if (currentModelName != null)
            {
                return currentModelName;
            }

            // Pairs each child node with its deprecated names, flattens those names, and keeps the
            // nodes where a trimmed old name equals modelName, ignoring case.
            var depricatedModelNodes = GetMainNodeOfBrand(GetBrandNode(brandName))
                .Select(modelXmlNode => new { modelXmlNode, depricatedModelNames = DepreciatedNames(modelXmlNode) })
                .Where(f => f.depricatedModelNames != null)
                .SelectMany(f => f.depricatedModelNames, (f, deprecatedModelName) => new { f, deprecatedModelName })
                .Where(f => String.Compare(f.deprecatedModelName.Trim(), modelName, System.StringComparison.OrdinalIgnoreCase) == 0)
                .Select(f => f.f.modelXmlNode);

            // The first matching node wins. For example, a model named "X200" with deprecated
            // "X100, X100A" and input "x100a" returns "X200".
            foreach (XmlNode xmlNode in depricatedModelNodes)
            {
                return GetCorrectCasting(xmlNode);
            }
            // An unknown model is returned unchanged, and the later catalogue lookup in
            // CreateIPCameraModelData then throws ModelNameNotSupportedException.
            return modelName;
        }
    }
}
