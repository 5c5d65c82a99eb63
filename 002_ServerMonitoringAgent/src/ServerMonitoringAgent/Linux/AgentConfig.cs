using Newtonsoft.Json;
using System.IO;

namespace ServerMonitoringAgent.Linux;

/// <summary>
/// The agent's own settings, kept in agentconfig.json in the working folder once the agent has
/// joined its monitoring server.
/// </summary>
internal class AgentConfig
{
    internal const string FileName = "agentconfig.json";

    internal static AgentConfig Current { get; set; } = FromFile(FileName);

    public string AgentName { get; set; }
    public string MonitoringServer { get; set; }

    /// <summary>
    /// Asked from the server at each start, so it is not kept in the file.
    /// </summary>
    [JsonIgnore]
    public short ServerId { get; set; }

    [JsonIgnore]
    public bool HasJoined => !string.IsNullOrEmpty(AgentName) && !string.IsNullOrEmpty(MonitoringServer);

    internal static AgentConfig FromFile(string path)
    {
        return File.Exists(path) ? JsonConvert.DeserializeObject<AgentConfig>(File.ReadAllText(path)) : new AgentConfig();
    }

    internal void ToFile(string path)
    {
        File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
    }
}
