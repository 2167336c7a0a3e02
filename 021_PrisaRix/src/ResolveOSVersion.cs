/*
 * Decides whether the running OS version falls inside a version range taken from a signed backend
 * manifest, where an UpdateRequirement may override either bound. The current version is read
 * first, then the manifest's signed content node is loaded and its max and min strings are pulled
 * out. Non-empty requirement values then replace those strings. Each bound is converted through
 * SystemBuildInfo.GetBuildVersion and compared with System.Version. The out flag parseError tells
 * a missing manifest, an unreadable manifest or a missing range apart from a version that is
 * merely out of range.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using utilities;
using xmlhelper;

namespace PrisaRix
{
    class ResolveOSVersion
    {
        /// <summary>
        /// Returns true only when a range exists and the current version lies within both bounds,
        /// inclusive at each end. For example, if the max bound converts to 10.0.22000 and the
        /// current version is 10.0.19045, CompareTo is positive and the bound passes; an equal
        /// version also passes.
        /// </summary>
        public static bool VerifyBackendOSRange(UpdateRequirement updateRequirment, string backendManifestFilePath, out bool parseError)
        {
            bool ret = false;
            parseError = false;
            //get current OS version
            string currentOSVersion = utilities.SystemInfo.GetOsVer();
            if (string.IsNullOrEmpty(currentOSVersion))
            {
                LogWrapper.Logger.Error("VerifyBackendOSRange() get system's version failed.");
                // parseError stays false here, so callers see this case as "not in range" rather
                // than as a manifest problem.
                return false;
            }
            else
            {
                LogWrapper.Logger.Debug("VerifyBackendOSRange() get current system's version:" + currentOSVersion);
            }

            try
            {
                // A string that System.Version cannot parse throws; the catch below turns that
                // into false with parseError left false.
                Version osOSVersion = new Version(currentOSVersion);

                if (File.Exists(backendManifestFilePath))
                {
                    XmlNode signedManifestContentNode = utilities.UpdateChecker.GetSignedManifestContentNode(backendManifestFilePath, false, false);
                    if (signedManifestContentNode == null)
                    {
                        LogWrapper.Logger.Error("backendManifestFilePath load failed! " + backendManifestFilePath);

                        parseError = true;
                        return false;
                    }
                    string maxValue, minValue;
                    // At this point ret only means that the manifest yielded a range; the bounds
                    // are checked further down.
                    ret = xmlhelper.OsversionRange.GetVersionRange(signedManifestContentNode, out maxValue, out minValue);

                    if (null != updateRequirment)
                    {
                        if (!string.IsNullOrEmpty(updateRequirment.OSMaxVersion))
                        {
                            LogWrapper.Logger.Debug("Required Max OS version is overrode, oldValue=" + (string.IsNullOrEmpty(maxValue)?"Empty":maxValue) + ", newValue=" + updateRequirment.OSMaxVersion);
                            maxValue = updateRequirment.OSMaxVersion;
                            // A supplied override makes the range usable even when the manifest
                            // gave none, so the later parse-error branch is skipped.
                            ret = true;
                        }
                        if (!string.IsNullOrEmpty(updateRequirment.OSMinVersion))
                        {
                            LogWrapper.Logger.Debug("Required Min OS version is overrode, oldValue=" + (string.IsNullOrEmpty(minValue) ? "Empty" : minValue) + ", newValue=" + updateRequirment.OSMinVersion);
                            minValue = updateRequirment.OSMinVersion;
                            ret = true;
                        }
                    }

                    //check os version
                    if (ret)
                    {
                        //to parse String to OS build Version
                        SystemBuildInfo buildInfo = SystemBuildInfo.GetInstace();

                        // A null bound or the literal "any" leaves that side of the range
                        // unchecked.
                        if (maxValue != null && !string.Equals(maxValue, "any"))
                        {
                            LogWrapper.Logger.Debug("maxValue " + maxValue);
                            SystemBuildInfo buildinfo = SystemBuildInfo.GetInstace();
                            Version maxOSVersion = buildInfo.GetBuildVersion(maxValue);
                            // A bound that GetBuildVersion cannot convert fails the whole check
                            // instead of being ignored.
                            if (maxOSVersion == null)
                            {
                                ret = false;
                            }
                            else
                            {
                                if (maxOSVersion.CompareTo(osOSVersion) < 0)
                                {
                                    ret = false;
                                }
                            }
                        }
                        //min value
                        if (ret && minValue != null && !string.Equals(minValue, "any"))
                        {
                            // This check runs only if the max check passed, so a failing max bound
                            // is never overturned here.
                            LogWrapper.Logger.Debug("minValue " + minValue);
                            Version minOSVersion = buildInfo.GetBuildVersion(minValue);
                            if (minOSVersion == null)
                            {
                                ret = false;
                            }
                            else
                            {
                                if (osOSVersion.CompareTo(minOSVersion) < 0)
                                {
                                    ret = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Neither the manifest nor the requirement supplied a range, so this is
                        // reported as a parse error.
                        parseError = true;
                        ret = false;
                    }
                }
                else
                {
                    LogWrapper.Logger.Fatal("backendManifestFilePath not exist! " + backendManifestFilePath);

                    parseError = true;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception yields false; parseError keeps whatever value it had when the
                // exception was thrown.
                LogWrapper.Logger.Error("VerifyBackendOSRange() error: " + ex);
                ret = false;
            }
            return ret;
        }

    }
}
