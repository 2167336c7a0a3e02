// The messages of mailbox.proto (proto2, package Dell), as held in MailboxProtobufWrapper's descriptor: field
// numbers, required fields, defaults and packing as declared there. Each message is a protobuf-net contract whose
// optional fields are absent while null (a field read while absent gives its default, a message field an empty
// message); its Builder sets the fields that the mailbox writes.
using System.Collections.Generic;
using ProtoBuf;
using pb = global::Google.ProtocolBuffers;

namespace MailboxProtobuf {

  [ProtoContract]
  public sealed partial class IPV4Configuration : pb::GeneratedMessage<IPV4Configuration, IPV4Configuration.Builder> {
    [ProtoMember(1, IsRequired = true)] private bool? shouldUseDHCP_;
    [ProtoMember(2)] private uint? iP_;
    [ProtoMember(3)] private uint? mask_;
    [ProtoMember(4)] private uint? gateway_;
    [ProtoMember(5)] private ulong? macAddress_;
    [ProtoMember(6, IsPacked = true)] private List<uint> dNS_ = new List<uint>();
    [ProtoMember(7)] private ProxyConfig wiredProxy_;

    public bool ShouldUseDHCP => shouldUseDHCP_ ?? false;
    public uint IP => iP_ ?? 0;
    public uint Mask => mask_ ?? 0;
    public uint Gateway => gateway_ ?? 0;
    public ulong MacAddress => macAddress_ ?? 0;
    public IList<uint> DNSList => dNS_.AsReadOnly();
    public ProxyConfig WiredProxy => wiredProxy_ ?? new ProxyConfig();

    public override bool IsInitialized =>
        shouldUseDHCP_.HasValue && (wiredProxy_ == null || wiredProxy_.IsInitialized);

    public sealed partial class Builder : pb::GeneratedBuilder<IPV4Configuration, Builder> {
      private readonly IPV4Configuration result = new IPV4Configuration();
      protected override IPV4Configuration MessageBeingBuilt => result;

      public Builder SetShouldUseDHCP(bool value) { result.shouldUseDHCP_ = value; return this; }
      public Builder SetIP(uint value) { result.iP_ = value; return this; }
      public Builder SetMask(uint value) { result.mask_ = value; return this; }
      public Builder SetGateway(uint value) { result.gateway_ = value; return this; }
      public Builder SetMacAddress(ulong value) { result.macAddress_ = value; return this; }
      public Builder AddRangeDNS(IEnumerable<uint> values) { result.dNS_.AddRange(values); return this; }
      public Builder SetWiredProxy(ProxyConfig value) { result.wiredProxy_ = value; return this; }
    }
  }

  [ProtoContract]
  public sealed partial class IPv6IP : pb::GeneratedMessage<IPv6IP, IPv6IP.Builder> {
    [ProtoMember(1, IsRequired = true)] private uint? s12_;
    [ProtoMember(2, IsRequired = true)] private uint? s34_;
    [ProtoMember(3, IsRequired = true)] private uint? s56_;
    [ProtoMember(4, IsRequired = true)] private uint? s78_;

    public override bool IsInitialized => s12_.HasValue && s34_.HasValue && s56_.HasValue && s78_.HasValue;

    public sealed partial class Builder : pb::GeneratedBuilder<IPv6IP, Builder> {
      private readonly IPv6IP result = new IPv6IP();
      protected override IPv6IP MessageBeingBuilt => result;
    }
  }

  [ProtoContract]
  public sealed partial class IPV6Configuration : pb::GeneratedMessage<IPV6Configuration, IPV6Configuration.Builder> {
    [ProtoMember(1, IsRequired = true)] private bool? shouldUseDHCP_;
    [ProtoMember(2)] private IPv6IP iP_;
    [ProtoMember(3)] private uint? subnetPrefixLength_;
    [ProtoMember(4)] private IPv6IP gateway_;
    [ProtoMember(5)] private List<IPv6IP> dNS_ = new List<IPv6IP>();

    public override bool IsInitialized =>
        shouldUseDHCP_.HasValue && (iP_ == null || iP_.IsInitialized) && (gateway_ == null || gateway_.IsInitialized)
        && dNS_.TrueForAll(dns => dns.IsInitialized);

    public sealed partial class Builder : pb::GeneratedBuilder<IPV6Configuration, Builder> {
      private readonly IPV6Configuration result = new IPV6Configuration();
      protected override IPV6Configuration MessageBeingBuilt => result;
    }
  }

  [ProtoContract]
  public sealed partial class WifiNetwork : pb::GeneratedMessage<WifiNetwork, WifiNetwork.Builder> {
    [ProtoMember(1, IsRequired = true)] private string sSID_;
    [ProtoMember(2)] private byte[] password_;
    [ProtoMember(3)] private string userName_;
    [ProtoMember(4)] private bool? autoConnect_;
    [ProtoMember(5)] private WifiSecurity? security_;
    [ProtoMember(6)] private ProxyConfig wifiProxy_;
    [ProtoMember(7)] private bool? isHidden_;

    public string SSID => sSID_ ?? "";
    public pb::ByteString Password => pb::ByteString.CopyFrom(password_ ?? new byte[0]);
    public string UserName => userName_ ?? "";
    public bool AutoConnect => autoConnect_ ?? true;
    public WifiSecurity Security => security_ ?? WifiSecurity.None;
    public ProxyConfig WifiProxy => wifiProxy_ ?? new ProxyConfig();
    public bool IsHidden => isHidden_ ?? false;

    public override bool IsInitialized => sSID_ != null && (wifiProxy_ == null || wifiProxy_.IsInitialized);

    public sealed partial class Builder : pb::GeneratedBuilder<WifiNetwork, Builder> {
      private readonly WifiNetwork result = new WifiNetwork();
      protected override WifiNetwork MessageBeingBuilt => result;

      public Builder SetSSID(string value) { result.sSID_ = value; return this; }
      public Builder SetPassword(pb::ByteString value) { result.password_ = value.ToByteArray(); return this; }
      public Builder SetUserName(string value) { result.userName_ = value; return this; }
      public Builder SetAutoConnect(bool value) { result.autoConnect_ = value; return this; }
      public Builder SetSecurity(WifiSecurity value) { result.security_ = value; return this; }
      public Builder SetWifiProxy(ProxyConfig value) { result.wifiProxy_ = value; return this; }
      public Builder SetIsHidden(bool value) { result.isHidden_ = value; return this; }
    }
  }

  [ProtoContract]
  public sealed partial class ProxyConfig : pb::GeneratedMessage<ProxyConfig, ProxyConfig.Builder> {
    [ProtoMember(1, IsRequired = true)] private string proxyServer_;
    [ProtoMember(2, IsRequired = true)] private int? portNum_;
    [ProtoMember(3)] private bool? authFlag_;
    [ProtoMember(4)] private string userName_;
    [ProtoMember(5)] private string passwd_;
    [ProtoMember(6)] private string bondSSID_;
    [ProtoMember(7)] private bool? enableProxy_;

    public string ProxyServer => proxyServer_ ?? "";
    public int PortNum => portNum_ ?? 0;
    public bool AuthFlag => authFlag_ ?? false;
    public string UserName => userName_ ?? "";
    public string Passwd => passwd_ ?? "";
    public bool EnableProxy => enableProxy_ ?? false;

    public override bool IsInitialized => proxyServer_ != null && portNum_.HasValue;

    public sealed partial class Builder : pb::GeneratedBuilder<ProxyConfig, Builder> {
      private readonly ProxyConfig result = new ProxyConfig();
      protected override ProxyConfig MessageBeingBuilt => result;

      public Builder SetProxyServer(string value) { result.proxyServer_ = value; return this; }
      public Builder SetPortNum(int value) { result.portNum_ = value; return this; }
      public Builder SetAuthFlag(bool value) { result.authFlag_ = value; return this; }
      public Builder SetUserName(string value) { result.userName_ = value; return this; }
      public Builder SetPasswd(string value) { result.passwd_ = value; return this; }
      public Builder SetEnableProxy(bool value) { result.enableProxy_ = value; return this; }
    }
  }

  [ProtoContract]
  public sealed partial class NetworkConfig : pb::GeneratedMessage<NetworkConfig, NetworkConfig.Builder> {
    [ProtoMember(1)] private List<IPV4Configuration> wiredIPv4_ = new List<IPV4Configuration>();
    [ProtoMember(2)] private List<IPV6Configuration> wiredIPv6_ = new List<IPV6Configuration>();
    [ProtoMember(3)] private List<WifiNetwork> wIFIConnection_ = new List<WifiNetwork>();

    public IList<IPV4Configuration> WiredIPv4List => wiredIPv4_.AsReadOnly();
    public IList<WifiNetwork> WIFIConnectionList => wIFIConnection_.AsReadOnly();

    public override bool IsInitialized =>
        wiredIPv4_.TrueForAll(ip => ip.IsInitialized) && wiredIPv6_.TrueForAll(ip => ip.IsInitialized)
        && wIFIConnection_.TrueForAll(wifi => wifi.IsInitialized);

    public sealed partial class Builder : pb::GeneratedBuilder<NetworkConfig, Builder> {
      private readonly NetworkConfig result = new NetworkConfig();
      protected override NetworkConfig MessageBeingBuilt => result;

      public Builder AddWiredIPv4(IPV4Configuration value) { result.wiredIPv4_.Add(value); return this; }
      public Builder AddWIFIConnection(WifiNetwork value) { result.wIFIConnection_.Add(value); return this; }
    }
  }

  [ProtoContract]
  public sealed partial class SosRepairSessionInfo : pb::GeneratedMessage<SosRepairSessionInfo, SosRepairSessionInfo.Builder> {
    [ProtoMember(1)] private uint? repairsessionid_;
    [ProtoMember(2)] private long? repairtimestamp_;
    [ProtoMember(3)] private uint? repairattempts_;
    [ProtoMember(4)] private SosRepairStatus? repairstatus_;
    [ProtoMember(5)] private uint? lastpassedrepairid_;

    public uint Repairsessionid => repairsessionid_ ?? 0;
    public long Repairtimestamp => repairtimestamp_ ?? 0;
    public uint Repairattempts => repairattempts_ ?? 0;
    public SosRepairStatus Repairstatus => repairstatus_ ?? SosRepairStatus.Notstarted;
    public uint Lastpassedrepairid => lastpassedrepairid_ ?? 0;

    public override bool IsInitialized => true;

    public sealed partial class Builder : pb::GeneratedBuilder<SosRepairSessionInfo, Builder> {
      private readonly SosRepairSessionInfo result = new SosRepairSessionInfo();
      protected override SosRepairSessionInfo MessageBeingBuilt => result;

      public uint Repairsessionid { get => result.Repairsessionid; set => result.repairsessionid_ = value; }
      public long Repairtimestamp { get => result.Repairtimestamp; set => result.repairtimestamp_ = value; }
      public uint Repairattempts { get => result.Repairattempts; set => result.repairattempts_ = value; }
      public SosRepairStatus Repairstatus { get => result.Repairstatus; set => result.repairstatus_ = value; }
      public uint Lastpassedrepairid { get => result.Lastpassedrepairid; set => result.lastpassedrepairid_ = value; }
    }
  }

  [ProtoContract]
  public sealed partial class AcctLocal : pb::GeneratedMessage<AcctLocal, AcctLocal.Builder> {
    [ProtoMember(1, IsRequired = true)] private string credHashCode_;

    public string CredHashCode => credHashCode_ ?? "";

    public override bool IsInitialized => credHashCode_ != null;

    public sealed partial class Builder : pb::GeneratedBuilder<AcctLocal, Builder> {
      private readonly AcctLocal result = new AcctLocal();
      protected override AcctLocal MessageBeingBuilt => result;

      public Builder SetCredHashCode(string value) { result.credHashCode_ = value; return this; }
    }
  }

  [ProtoContract]
  public sealed partial class AcctMSA : pb::GeneratedMessage<AcctMSA, AcctMSA.Builder> {
    [ProtoMember(1, IsRequired = true)] private string email_;
    [ProtoMember(2)] private string iD_;

    public string Email => email_ ?? "";
    public string ID => iD_ ?? "";

    public override bool IsInitialized => email_ != null;

    public sealed partial class Builder : pb::GeneratedBuilder<AcctMSA, Builder> {
      private readonly AcctMSA result = new AcctMSA();
      protected override AcctMSA MessageBeingBuilt => result;

      public Builder SetEmail(string value) { result.email_ = value; return this; }
      public Builder SetID(string value) { result.iD_ = value; return this; }
    }
  }

  [ProtoContract]
  public sealed partial class UserPreference : pb::GeneratedMessage<UserPreference, UserPreference.Builder> {
    [ProtoMember(1, IsRequired = true)] private string sID_;
    [ProtoMember(2, IsRequired = true)] private string localUserName_;
    [ProtoMember(3, IsRequired = true)] private UserRole? role_;
    [ProtoMember(4, IsRequired = true)] private AcctType? acctType_;
    [ProtoMember(5)] private int? keyboard_;
    [ProtoMember(6)] private AcctLocal acctLocal_;
    [ProtoMember(7)] private AcctMSA acctMSA_;
    [ProtoMember(8)] private string displayName_;
    [ProtoMember(9)] private int? language_;
    [ProtoMember(10)] private ulong? lastSOSLoginTime_;

    public string SID => sID_ ?? "";
    public string LocalUserName => localUserName_ ?? "";
    public UserRole Role => role_ ?? UserRole.Admin;
    public AcctType AcctType => acctType_ ?? AcctType.Unknown;
    public int Keyboard => keyboard_ ?? 1033;
    public AcctLocal AcctLocal => acctLocal_ ?? new AcctLocal();
    public AcctMSA AcctMSA => acctMSA_ ?? new AcctMSA();
    public string DisplayName => displayName_ ?? "";
    public int Language => language_ ?? 1033;

    public override bool IsInitialized =>
        sID_ != null && localUserName_ != null && role_.HasValue && acctType_.HasValue
        && (acctLocal_ == null || acctLocal_.IsInitialized) && (acctMSA_ == null || acctMSA_.IsInitialized);

    public sealed partial class Builder : pb::GeneratedBuilder<UserPreference, Builder> {
      private readonly UserPreference result = new UserPreference();
      protected override UserPreference MessageBeingBuilt => result;

      public Builder SetSID(string value) { result.sID_ = value; return this; }
      public Builder SetLocalUserName(string value) { result.localUserName_ = value; return this; }
      public Builder SetRole(UserRole value) { result.role_ = value; return this; }
      public Builder SetAcctType(AcctType value) { result.acctType_ = value; return this; }
      public Builder SetKeyboard(int value) { result.keyboard_ = value; return this; }
      public Builder SetAcctLocal(AcctLocal value) { result.acctLocal_ = value; return this; }
      public Builder SetAcctMSA(AcctMSA value) { result.acctMSA_ = value; return this; }
      public Builder SetDisplayName(string value) { result.displayName_ = value; return this; }
      public Builder SetLanguage(int value) { result.language_ = value; return this; }
    }
  }

  [ProtoContract]
  public sealed partial class MiscFlags : pb::GeneratedMessage<MiscFlags, MiscFlags.Builder> {
    [ProtoMember(1)] private bool? isRaidActivated_;
    [ProtoMember(2)] private bool? isSoftBasedEncryptionUsed_;
    [ProtoMember(3)] private uint? dBarStatusCode_;

    public override bool IsInitialized => true;

    public sealed partial class Builder : pb::GeneratedBuilder<MiscFlags, Builder> {
      private readonly MiscFlags result = new MiscFlags();
      protected override MiscFlags MessageBeingBuilt => result;
    }
  }

  [ProtoContract]
  public sealed partial class TimeZoneInformation : pb::GeneratedMessage<TimeZoneInformation, TimeZoneInformation.Builder> {
    [ProtoMember(1, IsRequired = true)] private string serializedData_;

    public string SerializedData => serializedData_ ?? "";

    public override bool IsInitialized => serializedData_ != null;

    public sealed partial class Builder : pb::GeneratedBuilder<TimeZoneInformation, Builder> {
      private readonly TimeZoneInformation result = new TimeZoneInformation();
      protected override TimeZoneInformation MessageBeingBuilt => result;

      public Builder SetSerializedData(string value) { result.serializedData_ = value; return this; }
    }
  }

  [ProtoContract]
  public sealed partial class WindowsVersion : pb::GeneratedMessage<WindowsVersion, WindowsVersion.Builder> {
    [ProtoMember(1, IsRequired = true)] private string productName_;
    [ProtoMember(2, IsRequired = true)] private string currentVersion_;
    [ProtoMember(3, IsRequired = true)] private string currentBuildNumber_;
    [ProtoMember(4)] private string editionID_;
    [ProtoMember(5)] private string pathName_;
    [ProtoMember(6)] private string systemRoot_;
    [ProtoMember(7)] private string currentMajorVersion_;
    [ProtoMember(8)] private string currentMinorVersion_;
    [ProtoMember(9)] private string osName_;

    public string ProductName => productName_ ?? "";
    public string CurrentVersion => currentVersion_ ?? "";
    public string CurrentBuildNumber => currentBuildNumber_ ?? "";
    public string EditionID => editionID_ ?? "";
    public string PathName => pathName_ ?? "";
    public string SystemRoot => systemRoot_ ?? "";
    public string CurrentMajorVersion => currentMajorVersion_ ?? "";
    public string CurrentMinorVersion => currentMinorVersion_ ?? "";
    public string OsName => osName_ ?? "";

    public override bool IsInitialized => productName_ != null && currentVersion_ != null && currentBuildNumber_ != null;

    public sealed partial class Builder : pb::GeneratedBuilder<WindowsVersion, Builder> {
      private readonly WindowsVersion result = new WindowsVersion();
      protected override WindowsVersion MessageBeingBuilt => result;

      public string ProductName { get => result.ProductName; set => result.productName_ = value; }
      public string CurrentVersion { get => result.CurrentVersion; set => result.currentVersion_ = value; }
      public string CurrentBuildNumber { get => result.CurrentBuildNumber; set => result.currentBuildNumber_ = value; }
      public string EditionID { get => result.EditionID; set => result.editionID_ = value; }
      public string PathName { get => result.PathName; set => result.pathName_ = value; }
      public string SystemRoot { get => result.SystemRoot; set => result.systemRoot_ = value; }
      public string CurrentMajorVersion { get => result.CurrentMajorVersion; set => result.currentMajorVersion_ = value; }
      public string CurrentMinorVersion { get => result.CurrentMinorVersion; set => result.currentMinorVersion_ = value; }
      public string OsName { get => result.OsName; set => result.osName_ = value; }
    }
  }

  [ProtoContract]
  public sealed partial class MainOSProfile : pb::GeneratedMessage<MainOSProfile, MainOSProfile.Builder> {
    [ProtoMember(1, IsRequired = true)] private WindowsVersion winVersion_;
    [ProtoMember(2, IsRequired = true)] private TimeZoneInformation timeZone_;
    [ProtoMember(3)] private int? locale_;
    [ProtoMember(4)] private string hostName_;
    [ProtoMember(5)] private bool? isWinREDisabledByRepair_;

    public WindowsVersion WinVersion => winVersion_ ?? new WindowsVersion();
    public TimeZoneInformation TimeZone => timeZone_ ?? new TimeZoneInformation();
    public int Locale => locale_ ?? 1033;
    public string HostName => hostName_ ?? "";
    public bool IsWinREDisabledByRepair => isWinREDisabledByRepair_ ?? false;

    public override bool IsInitialized =>
        winVersion_ != null && winVersion_.IsInitialized && timeZone_ != null && timeZone_.IsInitialized;

    public sealed partial class Builder : pb::GeneratedBuilder<MainOSProfile, Builder> {
      private readonly MainOSProfile result = new MainOSProfile();
      protected override MainOSProfile MessageBeingBuilt => result;

      public WindowsVersion WinVersion { get => result.winVersion_; set => result.winVersion_ = value; }
      public TimeZoneInformation TimeZone { get => result.timeZone_; set => result.timeZone_ = value; }
      public Builder SetLocale(int value) { result.locale_ = value; return this; }
      public Builder SetHostName(string value) { result.hostName_ = value; return this; }
      public Builder SetIsWinREDisabledByRepair(bool value) { result.isWinREDisabledByRepair_ = value; return this; }
    }
  }

  [ProtoContract]
  public sealed partial class Mailbox : pb::GeneratedMessage<Mailbox, Mailbox.Builder> {
    [ProtoMember(1, IsRequired = true)] private MainOSProfile mainOSProfile_;
    [ProtoMember(2, IsRequired = true)] private NetworkConfig netConfig_;
    [ProtoMember(5)] private string webportalURL_;
    [ProtoMember(10)] private bool? hasUserAcceptedEULA_;
    [ProtoMember(15)] private SosRepairSessionInfo sosRepairSessionInfo_;
    [ProtoMember(17)] private string remoteLogRequestID_;
    [ProtoMember(18)] private bool? isSAEulaAccepted_;
    [ProtoMember(19)] private string warrantyEndDate_;
    [ProtoMember(20)] private string lastWarrantyCallDate_;

    public MainOSProfile MainOSProfile => mainOSProfile_ ?? new MainOSProfile();
    public NetworkConfig NetConfig => netConfig_ ?? new NetworkConfig();
    public string WebportalURL => webportalURL_ ?? "https://support.dell.com/supportassist/webconsole";
    public bool HasUserAcceptedEULA => hasUserAcceptedEULA_ ?? false;
    public SosRepairSessionInfo SosRepairSessionInfo => sosRepairSessionInfo_ ?? new SosRepairSessionInfo();
    public string RemoteLogRequestID => remoteLogRequestID_ ?? "";
    public bool IsSAEulaAccepted => isSAEulaAccepted_ ?? true;
    public string WarrantyEndDate => warrantyEndDate_ ?? "";
    public string LastWarrantyCallDate => lastWarrantyCallDate_ ?? "";

    public override bool IsInitialized =>
        mainOSProfile_ != null && mainOSProfile_.IsInitialized && netConfig_ != null && netConfig_.IsInitialized;

    public sealed partial class Builder : pb::GeneratedBuilder<Mailbox, Builder> {
      private readonly Mailbox result = new Mailbox();
      protected override Mailbox MessageBeingBuilt => result;

      public MainOSProfile MainOSProfile { get => result.mainOSProfile_; set => result.mainOSProfile_ = value; }
      public Builder SetNetConfig(NetworkConfig value) { result.netConfig_ = value; return this; }
      public Builder SetWebportalURL(string value) { result.webportalURL_ = value; return this; }
      public Builder SetHasUserAcceptedEULA(bool value) { result.hasUserAcceptedEULA_ = value; return this; }
      public Builder SetSosRepairSessionInfo(SosRepairSessionInfo value) { result.sosRepairSessionInfo_ = value; return this; }
      public Builder SetRemoteLogRequestID(string value) { result.remoteLogRequestID_ = value; return this; }
      public Builder SetIsSAEulaAccepted(bool value) { result.isSAEulaAccepted_ = value; return this; }
      public Builder SetWarrantyEndDate(string value) { result.warrantyEndDate_ = value; return this; }
      public Builder SetLastWarrantyCallDate(string value) { result.lastWarrantyCallDate_ = value; return this; }
    }
  }
}
