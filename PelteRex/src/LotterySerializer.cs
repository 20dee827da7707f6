/*
 * Wraps Json.NET with one shared settings object: compact output, camelCase property names, null
 * values omitted when writing and unknown JSON members ignored when reading.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

public static class LotterySerializer
  {
    private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
    {
      NullValueHandling = NullValueHandling.Ignore,
      MissingMemberHandling = MissingMemberHandling.Ignore,
      ContractResolver = new DefaultContractResolver
      {
        NamingStrategy = new CamelCaseNamingStrategy()
      }
    };

    public static string Serialize<TType>(TType obj)
    {
      return JsonConvert.SerializeObject(obj, Formatting.None, _settings);
    }

    public static TType Deserialize<TType>(string serializedObj)
    {
      return JsonConvert.DeserializeObject<TType>(serializedObj, _settings);
    }
  }
