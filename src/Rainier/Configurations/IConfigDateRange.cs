namespace Rainier.Configurations
{
    /// <summary>A value with an id and the dates it is valid between, so values can be grouped by date range.</summary>
    public interface IConfigDateRange
    {
        string id { get; }
        string fromDate { get; }
        string toDate { get; }
    }
}
