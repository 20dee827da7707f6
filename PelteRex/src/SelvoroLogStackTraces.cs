/// <summary>
/// Which logs carry their stack trace into the daily file.
/// </summary>
public enum SelvoroLogStackTraces
{
    None = 0,
    ErrorsOnly = 1,
    All = 2,
}
