using Newtonsoft.Json;

namespace Network
{
    /// <summary>
    /// Serializes and deserializes ObjectForSend using Newtonsoft.Json.
    /// </summary>
    public class JsonMessageSerializer
    {
        /// <summary>
        /// Serializes a message object to a JSON string ready to send over the socket.
        /// </summary>
        public string Serialize(ObjectForSend objectForSend)
        {
            // Failures are logged and turned into null; callers must treat null as nothing to
            // send.
            try
            {
                if (objectForSend == null)
                {
                    SelvoroLog.Warning(
                        $"[JsonMessageSerializer] Attempted to serialize null message."
                    );
                    return null;
                }

                return JsonConvert.SerializeObject(objectForSend);
            }
            catch (System.Exception ex)
            {
                SelvoroLog.Error($"[JsonMessageSerializer] Serialize failed: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Deserializes a raw JSON string received from the socket into an ObjectForSend.
        /// </summary>
        public ObjectForSend Deserialize(string json)
        {
            try
            {
                // Empty or null input returns null without a parse attempt; malformed JSON also
                // returns null through the catch.
                if (string.IsNullOrEmpty(json))
                {
                    SelvoroLog.Warning(
                        $"[JsonMessageSerializer] Attempted to deserialize null or empty json."
                    );
                    return null;
                }

                return JsonConvert.DeserializeObject<ObjectForSend>(json);
            }
            catch (System.Exception ex)
            {
                SelvoroLog.Error($"[JsonMessageSerializer] Deserialize failed: {ex.Message}");
                return null;
            }
        }
    }
}
