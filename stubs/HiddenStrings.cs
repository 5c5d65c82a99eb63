// Stand-in for the product's hidden strings. The real members hold encoded texts that are not
// decoded here: each member returns its own name, and the jobs that read them run on those names.

namespace b
{
    public static class z
    {
        public static string 롪() => nameof(롪);
        public static string 롿롃() => nameof(롿롃);
        public static string 롿롇() => nameof(롿롇);
        public static string 롿롊() => nameof(롿롊);
        public static string 롿롌() => nameof(롿롌);
        public static string 롿롎() => nameof(롿롎);
        public static string 롿롐() => nameof(롿롐);
        public static string 롿롓() => nameof(롿롓);
        public static string 롿롕() => nameof(롿롕);
        public static string 롿롘() => nameof(롿롘);
        public static string 롿롚() => nameof(롿롚);
        public static string 롿롛() => nameof(롿롛);
        public static string 롿로() => nameof(롿로);
        public static string 롿롞() => nameof(롿롞);
        public static string 롿롟() => nameof(롿롟);
        public static string 롿론() => nameof(롿론);
        public static string 롿롥() => nameof(롿롥);
        public static string 롿롧() => nameof(롿롧);
        public static string 롿롨() => nameof(롿롨);
        public static string 롿롪() => nameof(롿롪);
        public static string 롿롫() => nameof(롿롫);
        public static string 롿롮() => nameof(롿롮);
        public static string 롿롯() => nameof(롿롯);
        public static string 롿롱() => nameof(롿롱);
        public static string 롿롵() => nameof(롿롵);
        public static string 롿롶() => nameof(롿롶);
        public static string 롿롼() => nameof(롿롼);
        public static string 롿롽() => nameof(롿롽);
        public static string 롿뢀() => nameof(롿뢀);
        public static string 롿뢁() => nameof(롿뢁);
        public static string 롿뢄() => nameof(롿뢄);
        public static string 롿뢆() => nameof(롿뢆);
        public static string 롿뢊() => nameof(롿뢊);
        public static string 롿뢋() => nameof(롿뢋);
        public static string 롿뢌() => nameof(롿뢌);
        public static string 롿뢎() => nameof(롿뢎);
        public static string 롿뢒() => nameof(롿뢒);
        public static string 롿뢖() => nameof(롿뢖);
        public static string 롿뢗() => nameof(롿뢗);
        public static string 롿뢘() => nameof(롿뢘);
        public static string 롿뢙() => nameof(롿뢙);
        public static string 롿뢚() => nameof(롿뢚);
        public static string 롿뢛() => nameof(롿뢛);
        public static string 롿뢜() => nameof(롿뢜);
        public static string 롿뢝() => nameof(롿뢝);
        public static string 롿뢟() => nameof(롿뢟);
        public static string 롿뢣() => nameof(롿뢣);
        public static string 롿뢦() => nameof(롿뢦);
        public static string 롿뢧() => nameof(롿뢧);
        public static string 롿뢩() => nameof(롿뢩);
        public static string 롿뢮() => nameof(롿뢮);
        public static string 롿뢯() => nameof(롿뢯);
        public static string 롿뢲() => nameof(롿뢲);
        public static string 롿뢳() => nameof(롿뢳);
        public static string 롿뢴() => nameof(롿뢴);
        public static string 롿뢵() => nameof(롿뢵);
        public static string 롿뢸() => nameof(롿뢸);
        public static string 롿뢹() => nameof(롿뢹);
        public static string 뢇() => nameof(뢇);
        public static string 뢬롈() => nameof(뢬롈);
        public static string 뢬뢤() => nameof(뢬뢤);
        public static string 뢭() => nameof(뢭);
    }
}

namespace ServerMonitoring.Common
{
    public static class StringTable
    {
        public static string BringToFrontErrorMessage() => nameof(BringToFrontErrorMessage);
        public static string DaysAgoKey() => nameof(DaysAgoKey);
        public static string DaysPlaceholder() => nameof(DaysPlaceholder);
        public static string DefaultValue() => nameof(DefaultValue);
        public static string DriveNameSuffix() => nameof(DriveNameSuffix);
        public static string DriveNotReadyPrefix() => nameof(DriveNotReadyPrefix);
        public static string DriveNotReadySuffix() => nameof(DriveNotReadySuffix);
        public static string ExpectedEdition() => nameof(ExpectedEdition);
        public static string ExpressEditionMarker() => nameof(ExpressEditionMarker);
        public static string FallbackPublicIpServiceErrorMessage() => nameof(FallbackPublicIpServiceErrorMessage);
        public static string FallbackPublicIpServiceUrl() => nameof(FallbackPublicIpServiceUrl);
        public static string FutureTimeKey() => nameof(FutureTimeKey);
        public static string HoursAgoKey() => nameof(HoursAgoKey);
        public static string HoursPlaceholder() => nameof(HoursPlaceholder);
        public static string InvalidDriveNameMessage() => nameof(InvalidDriveNameMessage);
        public static string IsLatestVersionLogPrefix() => nameof(IsLatestVersionLogPrefix);
        public static string JustNowKey() => nameof(JustNowKey);
        public static string LatestVersionLogPrefix() => nameof(LatestVersionLogPrefix);
        public static string LicenseProductId() => nameof(LicenseProductId);
        public static string LocalInstancePrefix() => nameof(LocalInstancePrefix);
        public static string LoggerName() => nameof(LoggerName);
        public static string MinutesAgoKey() => nameof(MinutesAgoKey);
        public static string MinutesPlaceholder() => nameof(MinutesPlaceholder);
        public static string PublicIpServiceErrorMessage() => nameof(PublicIpServiceErrorMessage);
        public static string PublicIpServiceUrl() => nameof(PublicIpServiceUrl);
        public static string RegistryRootPrefix() => nameof(RegistryRootPrefix);
        public static string RestartArgumentsPrefix() => nameof(RestartArgumentsPrefix);
        public static string RestartArgumentsSuffix() => nameof(RestartArgumentsSuffix);
        public static string RestartShellFileName() => nameof(RestartShellFileName);
        public static string SecondsAgoKey() => nameof(SecondsAgoKey);
        public static string SecondsPlaceholder() => nameof(SecondsPlaceholder);
        public static string ServiceStartErrorPrefix() => nameof(ServiceStartErrorPrefix);
        public static string ServiceStartedLogPrefix() => nameof(ServiceStartedLogPrefix);
        public static string SetupRegistryKeyPath() => nameof(SetupRegistryKeyPath);
        public static string SetupRegistryValueName() => nameof(SetupRegistryValueName);
        public static string SqlServerRestartErrorPrefix() => nameof(SqlServerRestartErrorPrefix);
        public static string SqlServerServicePrefix() => nameof(SqlServerServicePrefix);
        public static string StartProcessArgumentsSeparator() => nameof(StartProcessArgumentsSeparator);
        public static string StartProcessErrorPrefix() => nameof(StartProcessErrorPrefix);
        public static string TranslationSection() => nameof(TranslationSection);
        public static string UpdateNotAllowedMessage() => nameof(UpdateNotAllowedMessage);
        public static string UpdateServerFoundLogPrefix() => nameof(UpdateServerFoundLogPrefix);
        public static string UpdateServerNotFoundMessage() => nameof(UpdateServerNotFoundMessage);
        public static string VersionNumberSeparator() => nameof(VersionNumberSeparator);
    }
}
