public class Report
{
    
}
