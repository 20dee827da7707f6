/// <summary>
/// Log levels in ascending order; Verbose (0) keeps everything.
/// </summary>
public enum SelvoroLogLevel
{
    Verbose = 0,
    Info = 1,
    Warning = 2,
    Error = 3,
}
