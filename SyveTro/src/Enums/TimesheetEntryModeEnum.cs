/*
 * Timesheet entry modes, with Hours at zero as the default value.
 */
namespace SyveTro.Enums
{
	public enum TimesheetEntryModeEnum
	{
		Hours = 0,
		StartStop = 1,
		Timeclock = 2
	}
}
