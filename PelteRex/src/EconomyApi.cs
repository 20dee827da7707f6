/*
 * Declares no requests; it only passes the manager to WebApiBase.
 */
using Selvoro;

public class EconomyApi : WebApiBase
{
    public EconomyApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

}
