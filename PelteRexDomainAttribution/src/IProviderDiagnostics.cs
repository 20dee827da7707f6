namespace PelteRex.Domain.Attribution
{
    // Test/Release 점검에 필요한 제한된 공급자 상태 문자열을 제공하는 계약이다.
    public interface IProviderDiagnostics
    {
        /// <summary>
        /// Returns a limited state string for checks in Test and Release builds.
        /// </summary>
        string DescribeState();
    }
}
