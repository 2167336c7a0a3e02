namespace DawsClient
{
    public enum EventType
    {
        DownloadStarted = 0,
        DownloadCompleted = 1,
        DownloadFailed = 2,
        InstallationStarted = 3,
        InstallationCompleted = 4,
        InstallationFailed = 5,
        ApplicationHeartbeat = 6,
        ApplicationStarted = 7,
        ApplicationExited = 8,
        ApplicationCrashed = 9,
        SystemShutdown = 10,
        SystemReboot = 11,
        SystemSleep = 12,
        SystemHibernate = 13,
        SystemResume = 14,
        BandwidthTested = 15,
        DeviceInfoChanged = 16,
        ClientReset = 17,
        ButtonClicked = 18,
        OneTimePing = 19,
        NavigationAction = 20,
        ClickAction = 21,
        LoginAction = 22,
        NotificationAction = 23,
        YellowBangFound = 24,
        MenuItemClicked = 25,
        CustomEvent = 26,
        UPDATER_MISSING_MANIFEST = 27,
        DDRE_RESTORE = 28,
        DiagnosticAction = 29,
        RepairAction = 30
    }
}
