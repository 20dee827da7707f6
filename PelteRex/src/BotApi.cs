using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine.Networking;

public class BotApi : WebApiBase
{
    public BotApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

    /// <summary>
    /// Loads the full bot list. The response is deserialized off the main thread.
    /// </summary>
    public Task<List<Bot>> GetAllBot()
    {
        // A failed request and an empty body both return null, not an empty list.
        return GetOffThread<List<Bot>>("/api/v2/bots");
    }
}
