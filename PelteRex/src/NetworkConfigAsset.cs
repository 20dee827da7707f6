/*
 * Stores the list of server environments in a ScriptableObject asset, together with the index of
 * the active one. It exposes that environment's endpoint addresses, ports and joined URLs as
 * strings that fall back to "" when no environment is available. Each ServerEnvironmentConfig
 * groups four ServerEndpoint values; ServerEndpoint.FullUrl joins address and port, and
 * TryBuildWebSocketUrl checks a socket URL and appends a path. Switching is done by name through
 * SetEnvironment, which the ChangeTo helpers call with the three names InitializeDefaults seeds.
 * Reading ActiveEnvironment can itself write ActiveEnvironmentIndex, so callers should read the
 * index after the property.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NetworkConfig", menuName = "Config/Network Config")]
public class NetworkConfigAsset : ScriptableObject
{
    public List<ServerEnvironmentConfig> Environments = new List<ServerEnvironmentConfig>();
    /// <summary>
    /// Not checked when written; out-of-range values are corrected lazily by the ActiveEnvironment
    /// getter.
    /// </summary>
    public int ActiveEnvironmentIndex = 0;

    public ServerEnvironmentConfig ActiveEnvironment
    {
        get
        {
            if (Environments == null || Environments.Count == 0)
                return null;

            // This getter has a side effect: with three environments, an index of 5 or -1 is reset
            // to 0 and stays 0 afterwards.
            if (ActiveEnvironmentIndex < 0 || ActiveEnvironmentIndex >= Environments.Count)
                ActiveEnvironmentIndex = 0;

            return Environments[ActiveEnvironmentIndex];
        }
    }

    /// <summary>
    /// Each shortcut yields "" when there is no active environment; only the analytics pair also
    /// guards a null endpoint.
    /// </summary>
    public string WebApiServerAddress => ActiveEnvironment?.WebApi.Address ?? "";
    public string WebApiServerPort => ActiveEnvironment?.WebApi.Port ?? "";

    public string SocketServerAddress => ActiveEnvironment?.Socket.Address ?? "";
    public string SocketServerPort => ActiveEnvironment?.Socket.Port ?? "";

    public string AssetServerAddress => ActiveEnvironment?.Asset.Address ?? "";
    public string AssetServerPort => ActiveEnvironment?.Asset.Port ?? "";

    public string AnalyticsServerAddress => ActiveEnvironment?.Analytics?.Address ?? "";
    public string AnalyticsServerPort => ActiveEnvironment?.Analytics?.Port ?? "";

    public string FullWebApiUrl => ActiveEnvironment?.WebApi.FullUrl ?? "";
    public string FullSocketUrl => ActiveEnvironment?.Socket.FullUrl ?? "";
    public string FullAssetUrl => ActiveEnvironment?.Asset.FullUrl ?? "";
    public string FullAnalyticsUrl => ActiveEnvironment?.Analytics?.FullUrl ?? "";

    /// <summary>
    /// Linear search with an exact, case-sensitive comparison. The first matching name wins, and a
    /// miss returns false and leaves the index unchanged.
    /// </summary>
    public bool SetEnvironment(string name)
    {
        for (int i = 0; i < Environments.Count; i++)
        {
            if (Environments[i].Name == name)
            {
                ActiveEnvironmentIndex = i;
                return true;
            }
        }

        return false;
    }

    public void ChangeToOnlineServer()
    {
        if (!SetEnvironment("Online"))
        {
            SelvoroLog.Warning("[NetworkConfig] No environment named \"Online\". The active environment was not changed.");
        }
    }

    public void ChangeToStagingServer()
    {
        // Unlike the Online and Local helpers, a miss here is not logged.
        SetEnvironment("Staging");
    }

    public void ChangeToLocalServer()
    {
        if (!SetEnvironment("Local"))
        {
            SelvoroLog.Warning("[NetworkConfig] No environment named \"Local\". The active environment was not changed.");
        }
    }

    /// <summary>
    /// Populates the environments list with defaults if it's empty and
    /// fills in a missing analytics endpoint for every environment.
    /// </summary>
    public void InitializeDefaults()
    {
        if (Environments == null)
            Environments = new List<ServerEnvironmentConfig>();

        // Defaults are added only to an empty list, so an asset that already has entries keeps
        // them and gains no Online, Staging or Local entries.
        if (Environments.Count == 0)
        {
            Environments.Add(new ServerEnvironmentConfig
            {
                Name = "Online",
                Color = Color.green,
                WebApi = new ServerEndpoint { Address = "https://api.example.com", Port = "" },
                Socket = new ServerEndpoint { Address = "wss://socket.example.com", Port = "443" },
                Asset = new ServerEndpoint { Address = "https://assets.example.com", Port = "" },
                Analytics = new ServerEndpoint { Address = "https://analytics-api.example", Port = "" },
            });

            Environments.Add(new ServerEnvironmentConfig
            {
                Name = "Staging",
                Color = Color.yellow,
                WebApi = new ServerEndpoint { Address = "https://staging-api.example.com", Port = "" },
                Socket = new ServerEndpoint { Address = "wss://staging-socket.example.com", Port = "443" },
                Asset = new ServerEndpoint { Address = "https://staging-assets.example.com", Port = "" },
                Analytics = new ServerEndpoint { Address = "https://analytics-api.example", Port = "" },
            });

            Environments.Add(new ServerEnvironmentConfig
            {
                Name = "Local",
                Color = Color.cyan,
                WebApi = new ServerEndpoint { Address = "http://localhost", Port = "8080" },
                Socket = new ServerEndpoint { Address = "ws://localhost", Port = "9090" },
                Asset = new ServerEndpoint { Address = "http://localhost", Port = "8081" },
                Analytics = new ServerEndpoint { Address = "https://analytics-api.example", Port = "" },
            });
        }

        // Applies to every entry, seeded or pre-existing, so environments saved without analytics
        // data get the default address.
        foreach (var env in Environments)
        {
            if (env.Analytics == null)
                env.Analytics = new ServerEndpoint();

            if (string.IsNullOrWhiteSpace(env.Analytics.Address))
                env.Analytics.Address = "https://analytics-api.example";
        }
    }
}

[Serializable]
public class ServerEndpoint
{
    public string Address = "";
    public string Port = "";

    public string FullUrl
    {
        get
        {
            string address = string.IsNullOrWhiteSpace(Address) ? "" : Address.Trim().TrimEnd('/');
            if (string.IsNullOrEmpty(address))
                return "";

            if (string.IsNullOrWhiteSpace(Port))
                return address;

            return $"{address}:{Port.Trim()}";
        }
    }

    /// <summary>
    /// On failure it returns false with a message in error and url left null; on success error
    /// stays null.
    /// </summary>
    public static bool TryBuildWebSocketUrl(string fullUrl, string relativePath, out string url, out string error)
    {
        url = null;
        error = null;

        if (string.IsNullOrWhiteSpace(fullUrl))
        {
            error = "Socket URL is empty.";
            return false;
        }

        // Trailing slashes are removed first so the path join below never doubles them.
        string trimmed = fullUrl.Trim().TrimEnd('/');
        bool isPlainWs = trimmed.StartsWith("ws://", StringComparison.OrdinalIgnoreCase);
        bool isSecureWs = trimmed.StartsWith("wss://", StringComparison.OrdinalIgnoreCase);

        if (!isPlainWs && !isSecureWs)
        {
            error = "Socket URL must start with ws:// or wss://.";
            return false;
        }

        int schemeLength = isSecureWs ? "wss://".Length : "ws://".Length;
        string authority = trimmed.Substring(schemeLength);

        if (string.IsNullOrEmpty(authority) || authority.StartsWith(":") || authority.StartsWith("/"))
        {
            error = "Socket URL is missing a host.";
            return false;
        }

        string path = string.IsNullOrWhiteSpace(relativePath) ? "" : "/" + relativePath.Trim().Trim('/');
        url = trimmed + path;
        return true;
    }
}

[Serializable]
public class ServerEnvironmentConfig
{
    public string Name = "New Environment";
    public Color Color = Color.gray;
    public ServerEndpoint WebApi = new ServerEndpoint();
    public ServerEndpoint Socket = new ServerEndpoint();
    public ServerEndpoint Asset = new ServerEndpoint();
    /// <summary>
    /// New environments start with the default analytics address, while the other three endpoints
    /// start empty.
    /// </summary>
    public ServerEndpoint Analytics = new ServerEndpoint { Address = "https://analytics-api.example" };
}
