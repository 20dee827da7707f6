/*
 * Serializable market platform entry with its address, icon, and payment gateway id and address.
 */
using System;

[Serializable]
public class MarketPlatform
{
    
    public int Id;
    public string Name;
    public string Description;
    public string AddressUrl;
    public string IconImage;
    public string IdpPaymentGateway;
    public string AddressPaymentGateway;
    
}
