/*
 * Stores four kinds of unsent agent data, each as a JSON list in its own file in the working
 * folder. Every kind has a load, a save and a remove method that go through the shared generic
 * Load and Save. Load gives an empty list when the file is missing or holds null, Save overwrites
 * the whole file, and remove deletes it.
 */
using Newtonsoft.Json;
using ServerMonitoring.Common;
using System.Collections.Generic;
using System.IO;

namespace ServerMonitoringAgent.Linux;

/// <summary>
/// Keeps the data that could not be sent in files of the working folder, so that the next probe
/// sends it again; each save replaces the file's list.
/// </summary>
internal static class FailedDataHandler
{
    internal const string PerformanceFile = "failedPerformanceData.json";
    internal const string UseOfProcessFile = "failedUseOfProcessData.json";
    internal const string NetworkUsageFile = "failedNetworkUsageData.json";
    internal const string DiskUsageFile = "failedDiskUsageData.json";

    internal static List<PerformanceMeasure> LoadPerformanceData() => Load<PerformanceMeasure>(PerformanceFile);
    internal static void SavePerformanceFailedData(List<PerformanceMeasure> data) => Save(PerformanceFile, data);
    /// <summary>
    /// File.Delete does not throw when the file does not exist, so removing with nothing pending is
    /// not an error.
    /// </summary>
    internal static void RemoveFailedPerformanceData() => File.Delete(PerformanceFile);

    internal static List<UserSessionData> LoadUseOfProcessData() => Load<UserSessionData>(UseOfProcessFile);
    internal static void SaveUseOfProcessFailedData(List<UserSessionData> data) => Save(UseOfProcessFile, data);
    internal static void RemoveFailedUseOfProcessData() => File.Delete(UseOfProcessFile);

    internal static List<NetworkMeasure> LoadNetworkUsageData() => Load<NetworkMeasure>(NetworkUsageFile);
    internal static void SaveNetworkUsageFailedData(List<NetworkMeasure> data) => Save(NetworkUsageFile, data);
    internal static void RemoveFailedNetworkUsageData() => File.Delete(NetworkUsageFile);

    internal static List<DiskUsageMeasure> LoadFailedDiskUsageData() => Load<DiskUsageMeasure>(DiskUsageFile);
    internal static void SaveDiskUsageFailedData(List<DiskUsageMeasure> data) => Save(DiskUsageFile, data);
    internal static void RemoveFailedDiskUsageData() => File.Delete(DiskUsageFile);

    private static List<T> Load<T>(string path)
    {
        // A file holding JSON null deserializes to null, which the ?? turns into an empty list;
        // malformed JSON throws.
        return File.Exists(path) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path)) ?? new List<T>() : new List<T>();
    }

    private static void Save<T>(string path, List<T> data)
    {
        // A caller that wants to keep older failures must load them, append the new data and save
        // the combined list.
        File.WriteAllText(path, JsonConvert.SerializeObject(data));
    }
}
