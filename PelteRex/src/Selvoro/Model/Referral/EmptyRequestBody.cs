/*
 * Serializes to an empty JSON object for requests that send no fields.
 */
namespace Selvoro.Model.Referral
{
    [System.Serializable]
    public class EmptyRequestBody
    {
    }
}
