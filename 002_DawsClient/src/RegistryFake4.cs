namespace DawsClient
{
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Opens registry keys by full path through RegOpenKeyEx so the caller can choose the 32- or
    /// 64-bit registry view explicitly.
    /// </summary>
    public class RegistryFake4
    {
        /// <summary>
        /// Only picks the WOW64 flag in the access mask: Registry32 maps to KeyWow6432Key and any
        /// other value to KeyWow6464Key.
        /// </summary>
        public enum RegistryView
        {
            Registry64,
            Registry32,
        }

        /// <summary>
        /// Access mask for opening registry sub keys.
        /// </summary>
        /// <seealso cref="http://msdn.microsoft.com/en-us/library/windows/desktop/ms724878(v=vs.85).aspx"/>
        [Flags]
        private enum KeyAccess : uint
        {
            KeyRead = 131097,
            KeyWrite = 131078,
            KeyWow6464Key = 256,
            KeyWow6432Key = 512,
        }

        [DllImport("Advapi32.dll", EntryPoint = "RegOpenKeyEx", SetLastError = true)]
        static extern int RegOpenKeyEx(UIntPtr hkey, string lpSubKey, uint ulOptions, KeyAccess samDesired, ref IntPtr phkResult);

        /// <summary>
        /// Obtains a registry key from its fully qualified name.
        /// </summary>
        /// <param name="keyName">Fully qualified registry key name e.g. HKEY_CURRENT_USER\Software\MyKey</param>
        /// <param name="view">Required view. E.g. <see cref="RegistryView.Registry32"/></param>
        /// <param name="isWritable">True if write access is needed.</param>
        /// <returns>Instance of <see cref="RegistryKey"/>. This method will return null if the key is not found. The calling method should release key itself</returns>
        /// <remarks>This method is required, in case we want to open a registry key as 32 bit, of from a 64 bit application. This is not possible using the CLR.
        /// <see cref="http://stackoverflow.com/questions/727626/why-cant-regkey-setvalue-write-to-the-prefs-area-of-the-hklm-tree"/></remarks>
        public static RegistryKey GetKeyFromKeyName(string keyName, RegistryView view, bool isWritable)
        {
            if (keyName == null)
            {
                return null;
            }

            int slashIndex = keyName.IndexOf('\\');
            // Only the root name is upper-cased, with the invariant culture, so
            // "hkey_local_machine\..." still matches; the rest of the path is passed on unchanged.
            string subKeyRoot = slashIndex != -1 ? keyName.Substring(0, slashIndex).ToUpper(CultureInfo.InvariantCulture) : keyName.ToUpper(CultureInfo.InvariantCulture);

            UIntPtr hkey = UIntPtr.Zero;
            switch (subKeyRoot)
            {
                case "HKEY_CURRENT_USER":
                    // Each case maps the root name to the Win32 predefined handle of the same
                    // name.
                    hkey = new UIntPtr(0x80000001u);
                    break;
                case "HKEY_LOCAL_MACHINE":
                    hkey = new UIntPtr(0x80000002u);
                    break;
                case "HKEY_CLASSES_ROOT":
                    hkey = new UIntPtr(0x80000000u);
                    break;
                case "HKEY_USERS":
                    hkey = new UIntPtr(0x80000003u);
                    break;
                case "HKEY_PERFORMANCE_DATA":
                    hkey = new UIntPtr(0x80000004u);
                    break;
                case "HKEY_CURRENT_CONFIG":
                    hkey = new UIntPtr(0x80000005u);
                    break;
                case "HKEY_DYN_DATA":
                    hkey = new UIntPtr(0x80000006u);
                    break;
            }

            // An unrecognised root leaves hkey at zero.
            if (hkey == UIntPtr.Zero)
            {
                // key have not  been specified
                return null;
            }

            // A bare root name with no backslash is rejected; this method opens only subkeys.
            if (slashIndex == -1 || slashIndex == keyName.Length)
            {
                // subkey is empty
                return null;
            }

            // Everything after the first backslash is the subkey, e.g.
            // "HKEY_LOCAL_MACHINE\Software\X" gives "Software\X".
            string sAm = keyName.Substring(slashIndex + 1, keyName.Length - slashIndex - 1);

            // Read or write rights are OR-ed with exactly one view flag. They are separate bits,
            // so the result carries both.
            KeyAccess samDesired = (KeyAccess)(Convert.ToUInt32(isWritable ? KeyAccess.KeyWrite : KeyAccess.KeyRead) | Convert.ToUInt32(view == RegistryView.Registry32 ? KeyAccess.KeyWow6432Key : KeyAccess.KeyWow6464Key));

            IntPtr lphKey = IntPtr.Zero;

            // Zero means success; any other Win32 error code is dropped and reported as a missing
            // key.
            int error = RegOpenKeyEx(hkey, sAm, 0, samDesired, ref lphKey);
            if (error == 0)
            {
                // ownsHandle is true, so disposing the returned RegistryKey closes the native
                // handle.
                return RegistryKey.FromHandle(new SafeRegistryHandle(lphKey, true));
            }

            return null;
        }

        /// <summary>
        /// Gets a value from Registry
        /// </summary>
        /// <param name="path">Registry path. This will be a fully qualified path such as HKEY_CURRENT_USER\SOFTWARE\MyValue</param>
        /// <param name="view">Registry view to open this value from. e.g. <see cref="RegistryView.Registry32"/></param>
        /// <param name="isWritable">True if writable access is needed</param>
        /// <returns>The value of the queried key, or null if the key cound not be found.</returns>
        public static object GetValue(string path, RegistryView view, bool isWritable)
        {
            // Splits at the last backslash: "HKEY_CURRENT_USER\SOFTWARE\MyValue" gives key
            // "HKEY_CURRENT_USER\SOFTWARE" and value name "MyValue". A null path throws here.
            int indexOfSlash = path.LastIndexOf('\\');

            // A path with no backslash has no key part and yields null.
            if (indexOfSlash != -1)
            {
                string keyName = path.Substring(0, indexOfSlash);
                string valueName = path.Substring(indexOfSlash + 1);
                var registryKey = GetKeyFromKeyName(keyName, view, isWritable);

                if (registryKey != null)
                {
                    return registryKey.GetValue(valueName);
                }
            }

            return null;
        }
    }
}
