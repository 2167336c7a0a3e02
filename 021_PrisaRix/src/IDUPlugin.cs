using System;
using System.Collections.Generic;
using Torritix.Asimov.Update.Custom;

namespace PrisaRix
{
	/// <summary>
	/// result returned after an update operation 
	/// </summary>
	public class UpdateResult
	{
        public bool shouldRestartSystem;
        public List<InstallResult> installResults;

        public UpdateResult() { }
    }

    public class InstallResult 
    {
        public string status;
        public string appName;
        public string version;
        public string logPath;

        public InstallResult() { }
    }

	/// <summary>
	/// a resource is described as a 3-tuple (resource Location, local file path, signature)
	/// </summary>
	public class ResourceInfo  
	{
		public string resourceLocation;
		public string absolutePath;
		public string signature;
        public long resourceSize;
	    /// <summary>
	    /// Resources default to SHA256 unless the caller sets a different hash algorithm.
	    /// </summary>
	    public HashAlgorithmName hashAlgorithmType = HashAlgorithmName.SHA256;

        public ResourceInfo() { }
    }

    /// <summary>
    /// comprised of component information and a list of resources to download
    /// </summary>
    public class DownloadInfo 
	{
		public string applicationName;
		public List<ResourceInfo> listResources;
		public System.Net.NetworkCredential credentials;
        public Dictionary<string, string> options;

        public DownloadInfo()
        {
            // Options starts as an empty dictionary, so a new DownloadInfo can be enumerated
            // before any option is added.
            options = new Dictionary<string, string>();
        }

        /// <summary>
        /// Builds a one-line log summary with one extra line per resource. For app "A", one
        /// resource and no options the result is "DownloadInfo:{AppName:A} {listResources: count:1
        /// \n{loc, path, sig}} {options:null}".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder("DownloadInfo:");
            if (!String.IsNullOrEmpty(applicationName))
            {
                s.Append("{AppName:").Append(applicationName).Append("}");
            }
            else
            {
                // An empty application name prints the same as a null one.
                s.Append("{AppName:null}");
            }            
            s.Append(" {listResources:");
            if (listResources == null)
            {
                s.Append("null}");
            }
            else
            {
                s.Append(" count:" + listResources.Count.ToString() + " ");
                foreach (ResourceInfo ri in listResources)
                {
                    // Only location, path and signature are printed. Size and hash algorithm are
                    // left out.
                    s.Append("\n{").Append(ri.resourceLocation).Append(", ").
                        Append(ri.absolutePath).Append(", ").
                        Append(ri.signature).Append("}");
                }
                s.Append("}");
            }
            s.Append(" {options:");
            // An empty options dictionary prints as "null}", the same text as a missing resource
            // list.
            if (options?.Count < 1)
            {
                s.Append("null}");
            }
            else
            {
                s.Append(" count:" + options.Count.ToString() + " ");
                foreach (KeyValuePair<string, string> kp in options)
                {
                    s.Append("\n{").Append(kp.Key).Append(":").Append(kp.Value==null? "null" : kp.Value.ToString()).Append(" }");
                }
                s.Append("}");
            }

            return s.ToString();
        }
    }

    /// <summary>
    /// component specific configuration to be included in the update package, as a whole
    /// </summary>
    public class LaunchConfig 
	{
		public string config;

        public LaunchConfig() { }
    }

	/// <summary>
	/// The error codes that could be sent to the plugin
	/// </summary>
	public enum DUPluginError
	{
		/// <summary>
		/// The members take the implicit values 0 to 4 in this order, so reordering or inserting
		/// members changes their numeric values.
		/// </summary>
		ERR_SIGNATURE_MISMATCH,
		ERR_NETWORK_DOWN,
		ERR_AUTHENTICATION_FAILURE,
		ERR_DOWNLOADS,
		ERR_UNKNOWN
	}

	/// <summary>
	/// interface implemented by the DUP vendor
	/// </summary>
	public interface IDUPlugin
	{
		/// <summary>
		/// performs any pre-update tasks as appropriate. A download directory is indicated 
		/// </summary>
		bool Initialize(string downloadDir);

		/// <summary>
		/// perform any pre-update check operations (optional)
		/// </summary>
		DownloadInfo PreUpdateCheck();

		/// <summary>
		/// perform manifest file signature verification and returns resource file list
		/// if failed to validate or manifest file does not exist, return value is null
		/// if no resource file to download or install, return resource list size is 0
		/// </summary>
		DownloadInfo DoUpdateCheck(DownloadInfo manifestsSuccessful, DownloadInfo manifestsFailed);

		/// <summary>
		/// initiate an update operation through the plugin (mandantory)
		/// </summary>
        UpdateResult InitiateUpdate(DownloadInfo packages, LaunchConfig cfg);

        /// <summary>
		/// called if an update as part of the plugin fails
		/// </summary>
		void OnError(DUPluginError error, DownloadInfo packages);

		/// <summary>
		/// sets a default DUP download server if none was specified in the DB (optional)
		/// </summary>
		void SetDownloadServerURL(string url);

		/// <summary>
		/// gets the current DUP download server
		/// </summary>
		string GetDownloadServerURL();

		/// <summary>
		/// try to find the relevant update packages to download
		/// </summary>
		DownloadInfo RefreshDownloadList(DownloadInfo packages);

		/// <summary>
		/// perform any cleanup as required
		/// </summary>
		void Cleanup();
	}
}
