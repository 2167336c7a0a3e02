/*
 * Holds the reflection metadata for fifteen message types in the MailboxProtobuf namespace, such
 * as IPV4Configuration, WifiNetwork, UserPreference and Mailbox. The static constructor decodes an
 * embedded Base64 block of serialized file-descriptor bytes. It passes those bytes, with the
 * CSharpOptions descriptor as the one dependency, to
 * FileDescriptor.InternalBuildGeneratedFileFrom, and that call runs the assigner delegate. The
 * assigner stores the built root in descriptor and then fills each static pair of message
 * descriptor and FieldAccessorTable by position in Descriptor.MessageTypes. The message classes
 * read these statics, so they stay null until the static constructor has run, which the runtime
 * ensures before any static member is first used.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.ProtocolBuffers;
using pbc = global::Google.ProtocolBuffers.Collections;
using pbd = global::Google.ProtocolBuffers.Descriptors;
using scg = global::System.Collections.Generic;
namespace MailboxProtobuf {
  /// <summary>Holder for reflection information generated from mailbox.proto</summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  public static class MailboxProtobufWrapper {
    #region Static variables
    /// <summary>
    /// Each message type gets two statics, a descriptor and an accessor table, declared in the same
    /// order as the assigner fills them. Both stay null until the assigner runs, and both are
    /// assigned once there and never reassigned.
    /// </summary>
    internal static pbd::MessageDescriptor internal__static_Torritix_IPV4Configuration__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.IPV4Configuration, global::MailboxProtobuf.IPV4Configuration.Builder> internal__static_Torritix_IPV4Configuration__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_Torritix_IPv6IP__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.IPv6IP, global::MailboxProtobuf.IPv6IP.Builder> internal__static_Torritix_IPv6IP__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_Torritix_IPV6Configuration__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.IPV6Configuration, global::MailboxProtobuf.IPV6Configuration.Builder> internal__static_Torritix_IPV6Configuration__FieldAccessorTable;
    /// <summary>
    /// WifiNetwork's pair is filled from index 3 of MessageTypes, after the three address and
    /// configuration types.
    /// </summary>
    internal static pbd::MessageDescriptor internal__static_Torritix_WifiNetwork__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.WifiNetwork, global::MailboxProtobuf.WifiNetwork.Builder> internal__static_Torritix_WifiNetwork__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_Torritix_ProxyConfig__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.ProxyConfig, global::MailboxProtobuf.ProxyConfig.Builder> internal__static_Torritix_ProxyConfig__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_Torritix_NetworkConfig__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.NetworkConfig, global::MailboxProtobuf.NetworkConfig.Builder> internal__static_Torritix_NetworkConfig__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_Torritix_SosRepairSessionInfo__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.SosRepairSessionInfo, global::MailboxProtobuf.SosRepairSessionInfo.Builder> internal__static_Torritix_SosRepairSessionInfo__FieldAccessorTable;
    /// <summary>
    /// AcctLocal and AcctMSA come at indexes 7 and 8, just before UserPreference, whose accessor
    /// names include both.
    /// </summary>
    internal static pbd::MessageDescriptor internal__static_Torritix_AcctLocal__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.AcctLocal, global::MailboxProtobuf.AcctLocal.Builder> internal__static_Torritix_AcctLocal__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_Torritix_AcctMSA__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.AcctMSA, global::MailboxProtobuf.AcctMSA.Builder> internal__static_Torritix_AcctMSA__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_Torritix_UserPreference__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.UserPreference, global::MailboxProtobuf.UserPreference.Builder> internal__static_Torritix_UserPreference__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_Torritix_MiscFlags__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.MiscFlags, global::MailboxProtobuf.MiscFlags.Builder> internal__static_Torritix_MiscFlags__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_Torritix_TimeZoneInformation__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.TimeZoneInformation, global::MailboxProtobuf.TimeZoneInformation.Builder> internal__static_Torritix_TimeZoneInformation__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_Torritix_WindowsVersion__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.WindowsVersion, global::MailboxProtobuf.WindowsVersion.Builder> internal__static_Torritix_WindowsVersion__FieldAccessorTable;
    internal static pbd::MessageDescriptor internal__static_Torritix_MainOSProfile__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.MainOSProfile, global::MailboxProtobuf.MainOSProfile.Builder> internal__static_Torritix_MainOSProfile__FieldAccessorTable;
    /// <summary>
    /// Mailbox's pair is the last of the fifteen and is filled from index 14.
    /// </summary>
    internal static pbd::MessageDescriptor internal__static_Torritix_Mailbox__Descriptor;
    internal static pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.Mailbox, global::MailboxProtobuf.Mailbox.Builder> internal__static_Torritix_Mailbox__FieldAccessorTable;
    #endregion
    #region Descriptor
    /// <summary>
    /// The body is empty, so this call adds no extensions of this holder's own. The assigner still
    /// calls it on its fresh registry before adding the CSharpOptions extensions.
    /// </summary>
    public static void RegisterAllExtensions(pb::ExtensionRegistry registry) {
    }
    /// <summary>
    /// Set only by the assigner, from the root it receives, and read through Descriptor.
    /// </summary>
    private static pbd::FileDescriptor descriptor;
    /// <summary>
    /// This getter is what the assigner uses to reach MessageTypes, so it only returns a usable
    /// value once the assigner's first statement has run.
    /// </summary>
    public static pbd::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    #endregion
    /// <summary>
    /// The runtime runs this once, before the first use of any static member. It builds the file
    /// descriptor from the embedded bytes, and through the assigner callback it fills every static
    /// declared above.
    /// </summary>
    static MailboxProtobufWrapper() {
      // These bytes are a serialized file descriptor, which the build call below reads. The
      // message order inside them fixes the MessageTypes indexes used by the assigner, so the
      // bytes, the indexes and the name arrays must change together.
      byte[] descriptorData = global::System.Convert.FromBase64String(
      "Cg1tYWlsYm94LnByb3RvEgREZWxsGiRnb29nbGUvcHJvdG9idWYvY3NoYXJw" +
      "X29wdGlvbnMucHJvdG8ioQEKEUlQVjRDb25maWd1cmF0aW9uEhUKDXNob3Vs" +
      "ZFVzZURIQ1AYASACKAgSCgoCSVAYAiABKA0SDAoEbWFzaxgDIAEoDRIPCgdn" +
      "YXRld2F5GAQgASgNEhIKCm1hY0FkZHJlc3MYBSABKAQSDwoDRE5TGAYgAygN" +
      "QgIQARIlCgp3aXJlZFByb3h5GAcgASgLMhEuRGVsbC5Qcm94eUNvbmZpZyI8" +
      "CgZJUHY2SVASCwoDczEyGAEgAigNEgsKA3MzNBgCIAIoDRILCgNzNTYYAyAC" +
      "KA0SCwoDczc4GAQgAigNIpoBChFJUFY2Q29uZmlndXJhdGlvbhIVCg1zaG91" +
      "bGRVc2VESENQGAEgAigIEhgKAklQGAIgASgLMgwuRGVsbC5JUHY2SVASGgoS" +
      "c3VibmV0UHJlZml4TGVuZ3RoGAMgASgNEh0KB2dhdGV3YXkYBCABKAsyDC5E" +
      "ZWxsLklQdjZJUBIZCgNETlMYBSADKAsyDC5EZWxsLklQdjZJUCK/AQoLV2lm" +
      "aU5ldHdvcmsSDAoEU1NJRBgBIAIoCRIQCghwYXNzd29yZBgCIAEoDBIQCgh1" +
      "c2VyTmFtZRgDIAEoCRIZCgthdXRvQ29ubmVjdBgEIAEoCDoEdHJ1ZRIkCghT" +
      "ZWN1cml0eRgFIAEoDjISLkRlbGwuV2lmaVNlY3VyaXR5EiQKCXdpZmlQcm94" +
      "eRgGIAEoCzIRLkRlbGwuUHJveHlDb25maWcSFwoIaXNIaWRkZW4YByABKAg6" +
      "BWZhbHNlIpUBCgtQcm94eUNvbmZpZxITCgtwcm94eVNlcnZlchgBIAIoCRIP" +
      "Cgdwb3J0TnVtGAIgAigFEhcKCGF1dGhGbGFnGAMgASgIOgVmYWxzZRIQCgh1" +
      "c2VyTmFtZRgEIAEoCRIOCgZwYXNzd2QYBSABKAkSEAoIYm9uZFNTSUQYBiAB" +
      "KAkSEwoLZW5hYmxlUHJveHkYByABKAgikgEKDU5ldHdvcmtDb25maWcSKgoJ" +
      "d2lyZWRJUHY0GAEgAygLMhcuRGVsbC5JUFY0Q29uZmlndXJhdGlvbhIqCgl3" +
      "aXJlZElQdjYYAiADKAsyFy5EZWxsLklQVjZDb25maWd1cmF0aW9uEikKDldJ" +
      "RklDb25uZWN0aW9uGAMgAygLMhEuRGVsbC5XaWZpTmV0d29yayKpAQoUU29z" +
      "UmVwYWlyU2Vzc2lvbkluZm8SFwoPcmVwYWlyc2Vzc2lvbmlkGAEgASgNEhcK" +
      "D3JlcGFpcnRpbWVzdGFtcBgCIAEoAxIWCg5yZXBhaXJhdHRlbXB0cxgDIAEo" +
      "DRIrCgxyZXBhaXJzdGF0dXMYBCABKA4yFS5EZWxsLlNvc1JlcGFpclN0YXR1" +
      "cxIaChJsYXN0cGFzc2VkcmVwYWlyaWQYBSABKA0iIQoJQWNjdExvY2FsEhQK" +
      "DGNyZWRIYXNoQ29kZRgBIAIoCSIkCgdBY2N0TVNBEg0KBWVtYWlsGAEgAigJ" +
      "EgoKAklEGAIgASgJIpcCCg5Vc2VyUHJlZmVyZW5jZRILCgNTSUQYASACKAkS" +
      "FQoNbG9jYWxVc2VyTmFtZRgCIAIoCRIcCgRyb2xlGAMgAigOMg4uRGVsbC5V" +
      "c2VyUm9sZRIgCghhY2N0VHlwZRgEIAIoDjIOLkRlbGwuQWNjdFR5cGUSFgoI" +
      "a2V5Ym9hcmQYBSABKAU6BDEwMzMSIgoJYWNjdExvY2FsGAYgASgLMg8uRGVs" +
      "bC5BY2N0TG9jYWwSHgoHYWNjdE1TQRgHIAEoCzINLkRlbGwuQWNjdE1TQRIT" +
      "CgtkaXNwbGF5TmFtZRgIIAEoCRIWCghsYW5ndWFnZRgJIAEoBToEMTAzMxIY" +
      "ChBsYXN0U09TTG9naW5UaW1lGAogASgEIl8KCU1pc2NGbGFncxIXCg9pc1Jh" +
      "aWRBY3RpdmF0ZWQYASABKAgSIQoZaXNTb2Z0QmFzZWRFbmNyeXB0aW9uVXNl" +
      "ZBgCIAEoCBIWCg5EQmFyU3RhdHVzQ29kZRgDIAEoDSItChNUaW1lWm9uZUlu" +
      "Zm9ybWF0aW9uEhYKDnNlcmlhbGl6ZWREYXRhGAEgAigJItwBCg5XaW5kb3dz" +
      "VmVyc2lvbhITCgtwcm9kdWN0TmFtZRgBIAIoCRIWCg5jdXJyZW50VmVyc2lv" +
      "bhgCIAIoCRIaChJjdXJyZW50QnVpbGROdW1iZXIYAyACKAkSEQoJZWRpdGlv" +
      "bklEGAQgASgJEhAKCHBhdGhOYW1lGAUgASgJEhIKCnN5c3RlbVJvb3QYBiAB" +
      "KAkSGwoTY3VycmVudE1ham9yVmVyc2lvbhgHIAEoCRIbChNjdXJyZW50TWlu" +
      "b3JWZXJzaW9uGAggASgJEg4KBm9zTmFtZRgJIAEoCSK2AQoNTWFpbk9TUHJv" +
      "ZmlsZRIoCgp3aW5WZXJzaW9uGAEgAigLMhQuRGVsbC5XaW5kb3dzVmVyc2lv" +
      "bhIrCgh0aW1lWm9uZRgCIAIoCzIZLkRlbGwuVGltZVpvbmVJbmZvcm1hdGlv" +
      "bhIUCgZsb2NhbGUYAyABKAU6BDEwMzMSEAoIaG9zdE5hbWUYBCABKAkSJgoX" +
      "aXNXaW5SRURpc2FibGVkQnlSZXBhaXIYBSABKAg6BWZhbHNlIvACCgdNYWls" +
      "Ym94EioKDW1haW5PU1Byb2ZpbGUYASACKAsyEy5EZWxsLk1haW5PU1Byb2Zp" +
      "bGUSJgoJbmV0Q29uZmlnGAIgAigLMhMuRGVsbC5OZXR3b3JrQ29uZmlnEkcK" +
      "DHdlYnBvcnRhbFVSTBgFIAEoCToxaHR0cHM6Ly9zdXBwb3J0LmRlbGwuY29t" +
      "L3N1cHBvcnRhc3Npc3Qvd2ViY29uc29sZRIbChNoYXNVc2VyQWNjZXB0ZWRF" +
      "VUxBGAogASgIEjgKFHNvc1JlcGFpclNlc3Npb25JbmZvGA8gASgLMhouRGVs" +
      "bC5Tb3NSZXBhaXJTZXNzaW9uSW5mbxIaChJyZW1vdGVMb2dSZXF1ZXN0SUQY" +
      "ESABKAkSHgoQSXNTQUV1bGFBY2NlcHRlZBgSIAEoCDoEdHJ1ZRIXCg9XYXJy" +
      "YW50eUVuZERhdGUYEyABKAkSHAoUTGFzdFdhcnJhbnR5Q2FsbERhdGUYFCAB" +
      "KAkqOgoMV2lmaVNlY3VyaXR5EggKBE5vbmUQARIHCgNXRVAQAhIKCgZXUEFQ" +
      "U0sQAxILCgdXUEEyUFNLEAQqVwoPU29zUmVwYWlyU3RhdHVzEg4KCk5vdHN0" +
      "YXJ0ZWQQARIKCgZQYXNzZWQQAhIKCgZGYWlsZWQQAxIOCgpJbnByb2dyZXNz" +
      "EAQSDAoIQ2FuY2VsZWQQBSoqCghVc2VyUm9sZRIJCgVBZG1pbhAAEggKBFVz" +
      "ZXIQARIJCgVHdWVzdBACKisKCEFjY3RUeXBlEgsKB1Vua25vd24QABIJCgVM" +
      "b2NhbBABEgcKA01TQRACQizCPikKD01haWxib3hQcm90b2J1ZhIWTWFpbGJv" +
      "eFByb3RvYnVmV3JhcHBlcg==");
      // The library calls this delegate with the built root. It sets descriptor first, fills the
      // fifteen descriptor and accessor-table pairs by index, and then returns an extension
      // registry.
      pbd::FileDescriptor.InternalDescriptorAssigner assigner = delegate(pbd::FileDescriptor root) {
        // This must come first: every later line reads Descriptor.MessageTypes, and that getter
        // returns this field, so it would still be null without this assignment.
        descriptor = root;
        // Index 0 must be the IPV4Configuration message in the serialized data. A shifted index
        // would pair this class with another message's descriptor and field layout.
        internal__static_Torritix_IPV4Configuration__Descriptor = Descriptor.MessageTypes[0];
        // The string array gives the property names, in field order, that the accessor table uses
        // to find accessors on the message and its builder. Here seven names, from ShouldUseDHCP
        // to WiredProxy, must line up one to one with the seven fields of this descriptor.
        internal__static_Torritix_IPV4Configuration__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.IPV4Configuration, global::MailboxProtobuf.IPV4Configuration.Builder>(internal__static_Torritix_IPV4Configuration__Descriptor,
                new string[] { "ShouldUseDHCP", "IP", "Mask", "Gateway", "MacAddress", "DNS", "WiredProxy", });
        // Index 1. The four names S12, S34, S56 and S78 are used exactly as they stand and must
        // match the properties on IPv6IP and its builder.
        internal__static_Torritix_IPv6IP__Descriptor = Descriptor.MessageTypes[1];
        internal__static_Torritix_IPv6IP__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.IPv6IP, global::MailboxProtobuf.IPv6IP.Builder>(internal__static_Torritix_IPv6IP__Descriptor,
                new string[] { "S12", "S34", "S56", "S78", });
        // Index 2 takes five names, from ShouldUseDHCP to DNS, in descriptor field order.
        internal__static_Torritix_IPV6Configuration__Descriptor = Descriptor.MessageTypes[2];
        internal__static_Torritix_IPV6Configuration__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.IPV6Configuration, global::MailboxProtobuf.IPV6Configuration.Builder>(internal__static_Torritix_IPV6Configuration__Descriptor,
                new string[] { "ShouldUseDHCP", "IP", "SubnetPrefixLength", "Gateway", "DNS", });
        // Index 3: WifiNetwork, with seven accessor names ending in IsHidden.
        internal__static_Torritix_WifiNetwork__Descriptor = Descriptor.MessageTypes[3];
        internal__static_Torritix_WifiNetwork__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.WifiNetwork, global::MailboxProtobuf.WifiNetwork.Builder>(internal__static_Torritix_WifiNetwork__Descriptor,
                new string[] { "SSID", "Password", "UserName", "AutoConnect", "Security", "WifiProxy", "IsHidden", });
        // Index 4: ProxyConfig, with seven names from ProxyServer to EnableProxy.
        internal__static_Torritix_ProxyConfig__Descriptor = Descriptor.MessageTypes[4];
        internal__static_Torritix_ProxyConfig__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.ProxyConfig, global::MailboxProtobuf.ProxyConfig.Builder>(internal__static_Torritix_ProxyConfig__Descriptor,
                new string[] { "ProxyServer", "PortNum", "AuthFlag", "UserName", "Passwd", "BondSSID", "EnableProxy", });
        // Index 5 takes three names, WiredIPv4, WiredIPv6 and WIFIConnection, which must match
        // this descriptor's three fields.
        internal__static_Torritix_NetworkConfig__Descriptor = Descriptor.MessageTypes[5];
        internal__static_Torritix_NetworkConfig__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.NetworkConfig, global::MailboxProtobuf.NetworkConfig.Builder>(internal__static_Torritix_NetworkConfig__Descriptor,
                new string[] { "WiredIPv4", "WiredIPv6", "WIFIConnection", });
        // Index 6: SosRepairSessionInfo. Its names are capitalized only at the first letter, as in
        // Repairsessionid, so the properties they point to must be spelled the same way.
        internal__static_Torritix_SosRepairSessionInfo__Descriptor = Descriptor.MessageTypes[6];
        internal__static_Torritix_SosRepairSessionInfo__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.SosRepairSessionInfo, global::MailboxProtobuf.SosRepairSessionInfo.Builder>(internal__static_Torritix_SosRepairSessionInfo__Descriptor,
                new string[] { "Repairsessionid", "Repairtimestamp", "Repairattempts", "Repairstatus", "Lastpassedrepairid", });
        // Index 7 holds a single field, so its name array has one entry.
        internal__static_Torritix_AcctLocal__Descriptor = Descriptor.MessageTypes[7];
        internal__static_Torritix_AcctLocal__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.AcctLocal, global::MailboxProtobuf.AcctLocal.Builder>(internal__static_Torritix_AcctLocal__Descriptor,
                new string[] { "CredHashCode", });
        // Index 8: AcctMSA, with the two names Email and ID.
        internal__static_Torritix_AcctMSA__Descriptor = Descriptor.MessageTypes[8];
        internal__static_Torritix_AcctMSA__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.AcctMSA, global::MailboxProtobuf.AcctMSA.Builder>(internal__static_Torritix_AcctMSA__Descriptor,
                new string[] { "Email", "ID", });
        // Index 9 is the longest list here, ten names ending in LastSOSLoginTime. A missing or
        // reordered name would break the accessor table's lookup for that field.
        internal__static_Torritix_UserPreference__Descriptor = Descriptor.MessageTypes[9];
        internal__static_Torritix_UserPreference__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.UserPreference, global::MailboxProtobuf.UserPreference.Builder>(internal__static_Torritix_UserPreference__Descriptor,
                new string[] { "SID", "LocalUserName", "Role", "AcctType", "Keyboard", "AcctLocal", "AcctMSA", "DisplayName", "Language", "LastSOSLoginTime", });
        // Index 10: MiscFlags, with three names.
        internal__static_Torritix_MiscFlags__Descriptor = Descriptor.MessageTypes[10];
        internal__static_Torritix_MiscFlags__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.MiscFlags, global::MailboxProtobuf.MiscFlags.Builder>(internal__static_Torritix_MiscFlags__Descriptor,
                new string[] { "IsRaidActivated", "IsSoftBasedEncryptionUsed", "DBarStatusCode", });
        // Index 11 holds a single field, SerializedData.
        internal__static_Torritix_TimeZoneInformation__Descriptor = Descriptor.MessageTypes[11];
        internal__static_Torritix_TimeZoneInformation__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.TimeZoneInformation, global::MailboxProtobuf.TimeZoneInformation.Builder>(internal__static_Torritix_TimeZoneInformation__Descriptor,
                new string[] { "SerializedData", });
        // Index 12: WindowsVersion, with nine names from ProductName to OsName.
        internal__static_Torritix_WindowsVersion__Descriptor = Descriptor.MessageTypes[12];
        internal__static_Torritix_WindowsVersion__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.WindowsVersion, global::MailboxProtobuf.WindowsVersion.Builder>(internal__static_Torritix_WindowsVersion__Descriptor,
                new string[] { "ProductName", "CurrentVersion", "CurrentBuildNumber", "EditionID", "PathName", "SystemRoot", "CurrentMajorVersion", "CurrentMinorVersion", "OsName", });
        // Index 13: MainOSProfile, with five names ending in IsWinREDisabledByRepair.
        internal__static_Torritix_MainOSProfile__Descriptor = Descriptor.MessageTypes[13];
        internal__static_Torritix_MainOSProfile__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.MainOSProfile, global::MailboxProtobuf.MainOSProfile.Builder>(internal__static_Torritix_MainOSProfile__Descriptor,
                new string[] { "WinVersion", "TimeZone", "Locale", "HostName", "IsWinREDisabledByRepair", });
        // The last index is 14, so the descriptor must list at least fifteen message types. Each
        // index from 0 to 14 is used exactly once.
        internal__static_Torritix_Mailbox__Descriptor = Descriptor.MessageTypes[14];
        // Mailbox has nine accessor names, from MainOSProfile to LastWarrantyCallDate, in the
        // order of its descriptor fields.
        internal__static_Torritix_Mailbox__FieldAccessorTable =
            new pb::FieldAccess.FieldAccessorTable<global::MailboxProtobuf.Mailbox, global::MailboxProtobuf.Mailbox.Builder>(internal__static_Torritix_Mailbox__Descriptor,
                new string[] { "MainOSProfile", "NetConfig", "WebportalURL", "HasUserAcceptedEULA", "SosRepairSessionInfo", "RemoteLogRequestID", "IsSAEulaAccepted", "WarrantyEndDate", "LastWarrantyCallDate", });
        // A fresh registry is made on each assigner call. It is filled here and returned to the
        // build call, which uses it for the file's options.
        pb::ExtensionRegistry registry = pb::ExtensionRegistry.CreateInstance();
        RegisterAllExtensions(registry);
        // This adds the extensions of the one dependency passed to the build call below, so
        // options declared through that dependency can be recognized.
        global::Google.ProtocolBuffers.DescriptorProtos.CSharpOptions.RegisterAllExtensions(registry);
        return registry;
      };
      // The dependency array must hold every file the serialized descriptor imports, and here that
      // is only the CSharpOptions descriptor. The build call resolves references against this
      // array and then invokes the assigner.
      pbd::FileDescriptor.InternalBuildGeneratedFileFrom(descriptorData,
          new pbd::FileDescriptor[] { global::Google.ProtocolBuffers.DescriptorProtos.CSharpOptions.Descriptor, }, assigner);
    }
    #region Extensions
    #endregion
  }
}

#endregion Designer generated code
