/*
 * Named date ranges, from today back to last month, as enum values.
 */
namespace CroplandWpf.Helpers
{
  public enum DateIntervalType
  {
    Today,
    Yesterday,
    Last7Days,
    Last14Days,
    Last30Days,
    ThisWeek,
    LastWeek,
    ThisMonth,
    LastMonth
  }
}
