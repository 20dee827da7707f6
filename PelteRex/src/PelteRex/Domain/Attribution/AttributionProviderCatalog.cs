using System;
using System.Collections.Generic;
using System.Text;

namespace PelteRex.Domain.Attribution
{
  /// <summary>
  /// Maps a provider name string to an adapter AND makes provider availability explicit.
  ///
  /// Why this is more than a switch: a configured provider that cannot be compiled into the
  /// current build must fail LOUDLY. Silently skipping it hides the most expensive mistake this
  /// system can make — the shipping app reporting ZERO user data while every log looks healthy.
  ///
  /// Adapters are resolved via compilation defines. This keeps provider code out of builds that
  /// do not ship the provider's SDK and avoids "type not found" compile errors, which are worse
  /// than a clear missing-adapter log.
  ///
  /// To add a provider: add its symbol to the platform defines (Player Settings > Scripting Define
  /// Symbols) AND wire the adapter below.
  /// </summary>
  public static class AttributionProviderCatalog
  {
    /// <summary>
    /// Builds the provider list from a sanitized config. Every configured name the build cannot
    /// satisfy is reported through the logger rather than crashing or vanishing.
    /// </summary>
    public static List<IAttributionProvider> Create(AttributionConfig config, IAttributionLogger logger = null)
    {
      List<IAttributionProvider> result = new List<IAttributionProvider>();
      if (config == null || config.providers == null)
        return result;

      IAttributionLogger log = logger ?? new UnityAttributionLogger(config.debugLogging);
      HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

      for (int i = 0; i < config.providers.Count; i++)
      {
        AttributionProviderConfig provider = config.providers[i];
        if (provider == null || string.IsNullOrWhiteSpace(provider.providerName))
          continue;
        if (!provider.enabled)
          continue;

        string key = provider.providerName.Trim();
        if (!seen.Add(key))
          continue;

        AttributionProviderSettings settings = new AttributionProviderSettings(provider);
        switch (key.ToLowerInvariant())
        {
          case "adtrace":
            AddAdTrace(result, settings, log);
            break;

          case "gameanalytics":
            result.Add(new Adapters.GameAnalyticsProvider());
            break;

          case "appsflyer":
            AddAppsFlyer(result, settings, log, key);
            break;

          case "adjust":
            AddAdjust(result, settings, log, key);
            break;

          case "bytebrew":
            AddByteBrew(result, settings, log, key);
            break;

          default:
            log.Log(AttributionLogLevel.Warning,
              "Provider=" + key + " is configured but no adapter is registered for that name. " +
              "Add it to AttributionProviderCatalog once its SDK is integrated.");
            break;
        }
      }

      return result;
    }

    /// <summary>
    /// Describes which providers were compiled in, and why others were not. Surfaced at startup
    /// so a QA build answers "is ByteBrew actually wired?" without reading the source.
    /// </summary>
    public static string DescribeAvailability()
    {
      StringBuilder builder = new StringBuilder();

      builder.Append("AdTrace=compiled");
      builder.Append(",GameAnalytics=compiled");

      builder.Append(",AppsFlyer=");
      builder.Append(SelvoroAttributionFeatures.AppsFlyer ? "compiled" : "compiled-out (define SELVORO_ATTRIBUTION_APPSFLYER)");

      builder.Append(",Adjust=");
      builder.Append(SelvoroAttributionFeatures.Adjust ? "compiled" : "compiled-out (define SELVORO_ATTRIBUTION_ADJUST)");

      builder.Append(",ByteBrew=");
      builder.Append(SelvoroAttributionFeatures.ByteBrew ? "compiled" : "compiled-out (define SELVORO_ATTRIBUTION_BYTEBREW)");

      return builder.ToString();
    }

    private static void AddAdTrace(List<IAttributionProvider> result, AttributionProviderSettings settings,
      IAttributionLogger log)
    {
      if (string.IsNullOrEmpty(settings.Get("adtraceAppToken")))
      {
        log.Log(AttributionLogLevel.Error, "Provider=AdTrace is configured without 'adtraceAppToken'; it will fail to initialize.");
      }

      if (string.IsNullOrEmpty(settings.Get("adtraceEnvironment")))
      {
        // A Debug Sandbox-sandbox assumption is convenient locally and WRONG in a release: the
        // panel then shows no production traffic at all while every device reports successfully.
        log.Log(AttributionLogLevel.Warning,
          "Provider=AdTrace has no 'adtraceEnvironment'; defaulting to Sandbox. Set it to 'production' in release builds or the panel will not show production traffic.");
      }

      result.Add(new Adapters.AdTraceAttributionProvider(settings, log));
    }

    private static void AddAppsFlyer(List<IAttributionProvider> result, AttributionProviderSettings settings,
      IAttributionLogger log, string name)
    {
      if (!SelvoroAttributionFeatures.AppsFlyer)
      {
        log.Log(AttributionLogLevel.Warning,
          "Provider=" + name + " is configured but this build has no AppsFlyer integration. " +
          "Install the AppsFlyer Unity 6.18.x plugin and define SELVORO_ATTRIBUTION_APPSFLYER to enable it.");
        return;
      }

      result.Add(new Adapters.AppsFlyerAttributionProvider(settings, log));
    }

    private static void AddAdjust(List<IAttributionProvider> result, AttributionProviderSettings settings,
      IAttributionLogger log, string name)
    {
      if (!SelvoroAttributionFeatures.Adjust)
      {
        log.Log(AttributionLogLevel.Warning,
          "Provider=" + name + " is configured but this build has no Adjust integration. " +
          "Install the Adjust Unity 5.8.x plugin and define SELVORO_ATTRIBUTION_ADJUST to enable it.");
        return;
      }

      result.Add(new Adapters.AdjustAttributionProvider(settings, log));
    }

    private static void AddByteBrew(List<IAttributionProvider> result, AttributionProviderSettings settings,
      IAttributionLogger log, string name)
    {
#if SELVORO_ATTRIBUTION_BYTEBREW
      result.Add(new Adapters.ByteBrewAttributionProvider(settings, log));
#else
      log.Log(AttributionLogLevel.Warning,
        "Provider=" + name + " is configured but this build has no ByteBrew integration. " +
        "Import the ByteBrew Unity 0.2.x SDK and define SELVORO_ATTRIBUTION_BYTEBREW to enable it.");
#endif
    }
  }
}
