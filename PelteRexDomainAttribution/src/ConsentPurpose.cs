namespace PelteRex.Domain.Attribution
{
    // 동의가 허용하는 공급자 전송 목적이다.
    public enum ConsentPurpose
    {
        /// <summary>
        /// Each value is a separate purpose. Stored records can be suppressed per purpose.
        /// </summary>
        Analytics,
        Attribution,
        Advertising,
        Personalization
    }
}
