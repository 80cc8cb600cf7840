// Replacement for the maker's logging library: the domains log lines are filed under.
namespace LANNOLIX.Logging
{
    public enum LoggingDomain
    {
        General
    }
}
