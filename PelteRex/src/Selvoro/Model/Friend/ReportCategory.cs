namespace Selvoro.Model.Friend
{
    /// <summary>
    /// Report reason codes (ReportReasonDto.code) that the client sends without asking the catalog.
    /// </summary>
    public static class ReportCategory
    {
        public const byte Other = 0;
    }
}
