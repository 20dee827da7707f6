/*
 * Declares no requests; it only passes the manager to WebApiBase.
 */
using Selvoro;

public class PresentApi : WebApiBase
{
    public PresentApi(SelvoroManager selvoroManager) : base(selvoroManager)
    {
    }

}
