/*
 * An API client with no endpoints of its own; it only inherits WebApiBase.
 */
using System.Net.Http;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine.Networking;

public class AdverticeApi : WebApiBase
{
    public AdverticeApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }
}
