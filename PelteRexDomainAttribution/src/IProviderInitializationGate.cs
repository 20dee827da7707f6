namespace PelteRex.Domain.Attribution
{
    // 현재 시점에 provider SDK 초기화를 시작할 수 있는지를 판단하는 계약이다.
    public interface IProviderInitializationGate
    {
        /// <summary>
        /// Read together with WaitingReason, which explains why initialization cannot start yet.
        /// </summary>
        bool CanInitialize { get; }

        string WaitingReason { get; }
    }
}
