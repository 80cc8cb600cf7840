using Rainier.Configurations;

/// <summary>A config value that exposes its date range as a DateRange.</summary>
public interface IConfigDates
{
    DateRange dates { get; }
}
