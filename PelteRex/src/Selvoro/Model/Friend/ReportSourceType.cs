namespace Selvoro.Model.Friend
{
    /// <summary>
    /// Where a user report was made; sent as SubmitUserReportBody.sourceType.
    /// </summary>
    public enum ReportSourceType : byte
    {
        Profile = 1,
    }
}
