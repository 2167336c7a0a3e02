/*
 * Manipulates XPath expressions purely as strings: expands a "//" shorthand into a full path, adds
 * a namespace prefix to every step, splits off the parent path or last step, and reads a quoted
 * predicate value. No XML document is consulted, so every '/' is treated as a step separator, even
 * inside a quoted predicate value. Each method logs and falls back to the input, an empty string
 * or false on bad input or a caught exception.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnattendUtils.Helper
{
    public class XPathHelper
    {
        /// <summary>
        /// String constants for path syntax; the methods below split and search on these.
        /// </summary>
        public const string SingleSlash = "/";

        public const string DoubleSlash = "//";

        public const string BackSlash = "\\";

        public const string Colon = ":";

        public const string SingleQuotation = "'";

        public const string LeftBracket = "[";

        public const string RightBracket = "]";

        public const string Hyphen = "-";

        /// <summary>
        /// replace double slash to xml path
        /// </summary>
        /// <param name="xPath"></param>
        /// <param name="entireXPath">xpath for get schema which contain ns</param>
        /// <param name="rootXPaths"></param>
        /// <returns></returns>
        public static string ParseToXmlXPath(string xPath, string entireXPath, List<string> rootXPaths)
        {
            // Without "//" in xPath, a blank entireXPath or no roots, xPath comes back unchanged.
            int index = -1;
            if (string.IsNullOrEmpty(xPath) || (index = xPath.IndexOf(DoubleSlash)) < 0 || string.IsNullOrWhiteSpace(entireXPath)
                || rootXPaths == null || rootXPaths.Count <= 0)
            {
                LogWrapper.Logger.Warn("XPathHelper ParseToXmlXPath, retun xPath!");
                return xPath;
            }

            var parsedXPath = xPath;

            try
            {
                // Roots are applied in list order, each to the result of the previous ones, and
                // Replace rewrites every occurrence of a root.
                foreach (var rootXPath in rootXPaths)
                {
                    index = parsedXPath.IndexOf(rootXPath);
                    if (index >= 0)
                    {
                        // exclude slash for input root xpath
                        var sRoot = rootXPath.Substring(1);
                        // Example: root "//Reseal", entireXPath
                        // "/unattend/settings/component/Reseal": sRoot "/Reseal" is at 28, so
                        // "//Reseal/Mode" becomes "/unattend/settings/component/Reseal/Mode". If
                        // sRoot is absent, IndexOf gives -1, Substring throws and the catch
                        // returns the original xPath.
                        index = entireXPath.IndexOf(sRoot);
                        parsedXPath = parsedXPath.Replace(rootXPath, entireXPath.Substring(0, index) + sRoot);
                    }
                }

                LogWrapper.Logger.Info("XPathHelper ParseToXmlXPath, entire xPath is " + parsedXPath);
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Warn("XPathHelper ParseToXmlXPath error, message is " + e.Message);
                parsedXPath = xPath;
            }

            return parsedXPath;
        }

        /// <summary>
        /// replace double slash to xml path
        /// </summary>
        /// <param name="xPath"></param>
        /// <param name="defaultNS">default ns</param>
        /// <returns></returns>
        public static string ParseToXElement(string xPath, string defaultNS)
        {
            // A blank defaultNS returns xPath unprefixed instead of adding an empty prefix.
            if (string.IsNullOrWhiteSpace(xPath) || string.IsNullOrWhiteSpace(defaultNS))
            {
                LogWrapper.Logger.Warn("XPathHelper ParseToXElement, xPath or defaultNS is empty!");
                return xPath;
            }

            var parsedXPath = xPath;

            try
            {
                // Hides each "//" as "\/" so the next step prefixes only the single slash inside
                // it.
                parsedXPath = parsedXPath.Replace(DoubleSlash, "\\/");
                parsedXPath = parsedXPath.Replace("/", "/" + defaultNS + ":");
                // Example with defaultNS "d": "//Reseal/Mode" goes to "\/Reseal/Mode", then
                // "\/d:Reseal/d:Mode", then "//d:Reseal/d:Mode"; any backslash already in xPath
                // also ends up as '/'.
                return parsedXPath.Replace("\\", "/");
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Warn("XPathHelper ParseToXElement error, message is " + e.Message);
                // Unlike the input checks, a caught exception returns an empty string rather than
                // xPath.
                return string.Empty;
            }
        }

        /// <summary>
        /// get one level parent xpath
        /// </summary>
        /// <param name="xPath"></param>
        /// <param name="parentXPath"></param>
        /// <returns></returns>
        public static bool ParseToParent(string xPath, out string parentXPath)
        {
            parentXPath = string.Empty;
            if (string.IsNullOrWhiteSpace(xPath))
            {
                LogWrapper.Logger.Warn("XPathHelper ParseToParent, xPath is empty!");
                return false;
            }

            int index = -1;
            try
            {
                // The last '/' anywhere counts, including one inside a predicate value, so the cut
                // can land mid-predicate.
                index = xPath.LastIndexOf(SingleSlash);
                // A last slash at index 0 or 1, as in "/unattend" or "//unattend", leaves no
                // parent; "/unattend/settings" gives "/unattend".
                if (index <= 1)
                {
                    LogWrapper.Logger.Warn($"{nameof(XPathHelper)} {nameof(ParseToParent)}, xml schema is empty!");
                    return false;
                }

                parentXPath = xPath.Substring(0, index);
                if (string.IsNullOrWhiteSpace(parentXPath))
                {
                    LogWrapper.Logger.Warn("XPathHelper ParseToParent, parentXPath is empty!");
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Warn("XPathHelper ParseToParent error, message is " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// go to end node
        /// </summary>
        /// <param name="xPath"></param>
        /// <param name="nodeName">node name</param>
        /// <returns></returns>
        public static bool GetNodeName(string xPath, out string nodeName)
        {
            nodeName = string.Empty;
            if (string.IsNullOrWhiteSpace(xPath))
            {
                LogWrapper.Logger.Warn($"XPathHelper GetNodeName, xPath is empty!");
                return false;
            }

            int index = -1;
            try
            {
                index = xPath.LastIndexOf(SingleSlash);
                // A path with no slash at all is rejected rather than treated as a single node
                // name.
                if (index < 0)
                {
                    LogWrapper.Logger.Warn($"XPathHelper GetNodeName, xml schema is empty!");
                    return false;
                }

                // Keeps any predicate, so "/a/b[@x='1']" yields "b[@x='1']"; a trailing slash
                // yields empty and false.
                nodeName = xPath.Substring(index + 1);
                if (string.IsNullOrWhiteSpace(nodeName))
                {
                    LogWrapper.Logger.Warn($"XPathHelper GetNodeName, nodeName is empty!");
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Warn("XPathHelper GetNodeName error, message is " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// get end node name without property
        /// </summary>
        /// <param name="xPath"></param>
        /// <param name="nodeName">node name</param>
        /// <returns></returns>
        public static bool GetNodeNameWithoutProperty(string xPath, out string nodeName)
        {
            nodeName = string.Empty;
            if (string.IsNullOrWhiteSpace(xPath))
            {
                LogWrapper.Logger.Warn("XPathHelper GetNodeNameWithoutProperty, xPath is empty!");
                return false;
            }

            int index = -1;
            try
            {
                // get end node
                index = xPath.LastIndexOf(SingleSlash);
                if (index < 0)
                {
                    LogWrapper.Logger.Warn("XPathHelper GetNodeNameWithoutProperty, xml schema is empty!");
                    return false;
                }

                // get string from last single slash
                nodeName = xPath.Substring(index + 1);
                if (string.IsNullOrWhiteSpace(nodeName))
                {
                    LogWrapper.Logger.Warn("XPathHelper GetNodeNameWithoutProperty, nodeName is empty!");
                    return false;
                }

                // get first left bracket
                index = nodeName.IndexOf(LeftBracket);
                // Cuts at the first '[', so "b[@x='1'][2]" becomes "b"; a name with no bracket is
                // kept whole.
                if (index >= 0)
                {
                    nodeName = nodeName.Substring(0, index);
                }
                return true;
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Warn("XPathHelper GetNodeNameWithoutProperty error, message is " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// get xpath property value
        /// </summary>
        /// <param name="xPath"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static bool GetXPathPropertyValue(string xPath, string propertyName, out string propertyValue)
        {
            propertyValue = string.Empty;
            if (string.IsNullOrWhiteSpace(xPath) || string.IsNullOrWhiteSpace(propertyName))
            {
                LogWrapper.Logger.Warn("XPathHelper GetXPathPropertyValue, xPath or propertyName is empty!");
                return false;
            }

            // startswith TextAfterText @DisplayName='(.+)']
            var pattern = $@"@{propertyName}='(.+)']";
            try
            {
                // Each slash-separated segment is searched on its own, so a value containing '/'
                // cannot be found, and the first matching segment wins.
                var classArray = xPath.Split(SingleSlash.ToCharArray());
                foreach (var codes in classArray)
                {
                    // Empty segments from leading or doubled slashes are skipped.
                    if (string.IsNullOrWhiteSpace(codes))
                    {
                        continue;
                    }

                    // The match ignores case, and propertyName is inserted into the pattern as is,
                    // so any regex characters in it act as pattern syntax.
                    foreach (Match match in Regex.Matches(codes, pattern, RegexOptions.IgnoreCase))
                    {
                        var firstQuotationIndex = match.Value.IndexOf(SingleQuotation);
                        firstQuotationIndex++;
                        // Takes the text between the first quote and the next one; the greedy (.+)
                        // may run on to a later "']", but the value stops at its first closing
                        // quote. Example: segment
                        // "component[@name='Microsoft-Windows-Shell-Setup']" with propertyName
                        // "name" gives Microsoft-Windows-Shell-Setup.
                        propertyValue = match.Value.Substring(firstQuotationIndex, match.Value.Substring(firstQuotationIndex).IndexOf(SingleQuotation));
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                LogWrapper.Logger.Warn("XPathHelper GetXPathPropertyValue error, message is " + e.Message);

            }

            // Reached when no segment matches or an exception was caught; propertyValue is then
            // empty.
            return false;
        }
    }
}
