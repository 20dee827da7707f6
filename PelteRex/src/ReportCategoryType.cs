/// <summary>
/// Bug-report categories (ReportBug.IdReportBugCategory) that the client sends without a category
/// from the server's list.
/// </summary>
public enum ReportCategoryType
{
    NewComment = 1,
}
