/// <summary>
/// Pairs the per-request static context with the dynamic list of events.
/// </summary>
public class AnalyticsRequestDto
{
   public StaticContextDto StaticContext { get; set; }
        public DynamicPayloadDto DynamicPayload { get; set; }
}
