/*
 * Static helpers for the adapter: they turn DownloadInfo resources and NetworkCredential into the
 * host's request objects, pick a RequestItemInfo constructor by reflection, decide from the
 * installed version whether a legacy application blocks initialization, and switch the plugin's
 * registry group from local to global. Each helper is stateless and logs its failures, returning
 * null or false rather than throwing, except ExtractRequestInfo, which can throw on a bad resource
 * URI.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using LogWrapper;
using utilities;
using DorviNor;
using Torritix.Asimov.Update.Custom;
using System.Net;

namespace PrisaRix
{
    public class UpdateHelper
    {
        /// <summary>
        /// Installed versions at or above this value are not treated as legacy by
        /// HasLegacyPrisaRixInstalled.
        /// </summary>
        private const string BradburyDUVersion = "3.0.0";

        /// <summary>
        ///     Convert download information to request info
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static RequestInfo ExtractRequestInfo(DownloadInfo info)
        {
            // Empty or missing resources give null, so the caller cannot tell an empty check from
            // a failed one.
            if (null == info || null == info.listResources || info.listResources.Count() == 0)
            {
                return null;
            }

            List<RequestItemInfo> requestList = new List<RequestItemInfo>();

            foreach (ResourceInfo file in info.listResources)
            {
                // These first-stage requests carry the location, path, credential and size but no
                // hash or metadata; those are added later by the adapter's
                // CreatReqinfoFromDowloadInfo.
                RequestItemInfo request = CreateRequestInfoObject(new Uri(file.resourceLocation), file.absolutePath, ConvertToWebCredential(info.credentials), null, null, file.resourceSize);
                requestList.Add(request);
            }

            RequestInfo requestInfo = new RequestInfo(requestList.AsReadOnly(), ConvertToWebCredential(info.credentials));

            return requestInfo;
        }

        //Manages the backward compatibility of the Request Item Info object
        public static RequestItemInfo CreateRequestInfoObject(Uri requestUri, string filePathName, WebCredential credential = null, Hash hash = null, IRequestMetadata metadata = null, long fileSize = 0)
        {
            // This function creates and returns the RequestItemInfo object with or without the fileSize parameter.
            // RequestItemInfo object has (uri, fielPathName, WebCredential, Hash, metadata, fieSize)
            RequestItemInfo requestItem = null;
            // The constructor is chosen at run time so the same code works whether or not the
            // loaded RequestItemInfo has a fileSize parameter.
            ConstructorInfo[] constructors = typeof(RequestItemInfo).GetConstructors();
            Logger.Info($"Total Constructors found {constructors.Length}");
            bool isFileSizeAvail = false;

            // Check if fileSize parameter is available 
            foreach (ConstructorInfo constructor in constructors)
            {
                // The search stops at the first constructor with a parameter named fileSize,
                // ignoring case; if none has one, the five-argument form is used and fileSize is
                // dropped.
                isFileSizeAvail = constructor.GetParameters().Any(p => p.Name.Equals("fileSize", StringComparison.InvariantCultureIgnoreCase));
                if(isFileSizeAvail)
                {
                    Logger.Debug($"File Size parameter found in {nameof(RequestItemInfo)}");
                    break;
                }
            }
            
            try
            {
                //if fileSize not available, the provides an interim fix to the version issue. Use it once all dependents have updated.
                if (!isFileSizeAvail)  //older version of RequestItemInfo will not have a fileSize parameter.
                {
                    requestItem = (RequestItemInfo)Activator.CreateInstance(typeof(RequestItemInfo),
                                requestUri,
                                filePathName,
                                credential,
                                hash,
                                metadata);

                    Logger.Debug("Older version of RequestItemInfo object without file size encountered");
                }
                else  //newer version of RequestItemInfo has fileSize as a property
                {

                    requestItem = (RequestItemInfo)Activator.CreateInstance(typeof(RequestItemInfo),
                                requestUri,
                                filePathName,
                                credential,
                                hash,
                                metadata,
                                fileSize);

                    Logger.Debug("A new version of RequestItemInfo object with file size property encountered");
                }
            }
            catch (Exception ex)
            {
                // Any construction failure is logged with its stack trace only, and null is
                // returned to the caller.
                Logger.Error("Unable to create RequestItemInfo object in CreateRequestInfoObject(): " + ex.StackTrace);
            }
                        
            return requestItem;
        }

        //convert network credential to webCredential
        public static WebCredential ConvertToWebCredential(NetworkCredential netCredential)
        {
            // A credential is made only when both user name and password are non-empty; otherwise
            // null is returned, including for a null input.
            WebCredential credential = null;
            //null will cause exception
            if (!string.IsNullOrEmpty(netCredential?.UserName))
            {
                if (!string.IsNullOrEmpty(netCredential?.Password))
                {
                    credential = new WebCredential(netCredential.UserName, netCredential.Password);
                }
            }

            return credential;
        }

        // 1. PrisaRix(legacy) is installed
        // 2. Branding name: Cyberel
        public static bool HasLegacyPrisaRixInstalled()
        {
            string installedVersion = null;

            // The registry app name depends on Utils.IsCyberel() and is looked up in the 32-bit
            // registry view.
            bool bIsInstalled = ProgramInfo.IsAppInstalled(Utils.IsCyberel() ? "Cyberel" : "PrisaRix", out installedVersion, RegistryView.Registry32);

            if (!string.IsNullOrEmpty(installedVersion) && bIsInstalled)
            {
                try
                {
                    Version dcuVersion = new Version(UpdateHelper.BradburyDUVersion);
                    Version installed = new Version(installedVersion);
                    // An installed version at or above the constant clears the flag. For example,
                    // "2.4.0" stays legacy (true) while "3.1" returns false. An empty version, or
                    // one that fails to parse, leaves the installed flag as it was.
                    if (dcuVersion.CompareTo(installed) <= 0)
                    {
                        bIsInstalled = false;
                    }
                }
                catch (Exception ex)
                {
                    LogWrapper.Logger.Error("HasLegacyPrisaRixInstalled() Error: " + ex);
                }
            }
            return bIsInstalled;
        }

        // Change plug-in group to Global from Local
        public static bool UpdatePluginGroup()
        {
            // The 64-bit view is opened explicitly so a 32-bit process still reaches the 64-bit
            // HKLM hive.
            using (RegistryKey HKLM = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                // Opened writable because the group value may be rewritten; a missing key makes
                // the method return false.
                using (RegistryKey Excalibur = HKLM.OpenSubKey(MainOSContents.RegistryKeyPlugin, true))
                {
                    if (!(null == Excalibur))
                    {
                        try
                        {
                            // Only a value equal to the local setting, ignoring case, is changed,
                            // so an already global or other value is left alone and still counts
                            // as success.
                            if (String.Equals((string)Excalibur.GetValue(MainOSContents.RegistryGroup), MainOSContents.RegistryLocal, StringComparison.OrdinalIgnoreCase))
                            {
                                Excalibur.SetValue(MainOSContents.RegistryGroup, MainOSContents.RegistryGlobal, RegistryValueKind.String);
                                Logger.Info("UpdatePluginGroup to Global.");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("UpdatePluginGroup fail: " + ex.Message);
                            // A value that is not a string fails the cast and lands here as well.
                            return false;
                        }
                        finally
                        {
                            if (null != Excalibur)
                            {
                                Excalibur.Close();
                            }
                        }
                    }
                    else { return false; }
                    // Reached when the key exists and no exception occurred, whether or not the
                    // value had to change.
                    return true;
                }
            }
        }
    }
}
