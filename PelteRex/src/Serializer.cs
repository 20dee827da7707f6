/*
 * Wraps Json.NET to turn objects into compact JSON and back. It can also read one top-level field
 * of a JSON object without binding the whole document to a type.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class Serializer
{
    public static string Serialize<TType>(TType obj)
    {
        var settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };
        // Null members are left out of the output, so they come back as defaults on Deserialize.
        return JsonConvert.SerializeObject(obj, Formatting.None, settings);
    }

    public static TType Deserialize<TType>(string serializedObj)
    {
        return JsonConvert.DeserializeObject<TType>(serializedObj);
    }

    public static object DeserializeObject(string serializedObj)
    {
        return JsonConvert.DeserializeObject(serializedObj);
    }

    public static bool TryPeekValue<TValue>(string serializedObj, string key, out TValue value)
    {
        // Parse requires the text to be a JSON object; a top-level array or plain value makes it
        // throw.
        var tempObj = JObject.Parse(serializedObj);
        if (!tempObj.ContainsKey(key))
        {
            value = default;
            return false;
        }

        var valueObj = tempObj[key];

        if (valueObj is JObject jObject)
        {
            value = jObject.ToObject<TValue>();
            return true;
        }

        if (valueObj != null)
        {
            // Scalar values, including a JSON null, are converted here with Value<TValue>.
            if (valueObj is JToken jToken)
            {
                value = jToken.Value<TValue>();
                return true;
            }
        }

        throw new Exception("Unhandled object type: " + valueObj.GetType());
    }
}
