/*
 * How a schedule repeats, from once through monthly.
 */
namespace GarsaLio.GalvoNix
{
    public enum ScheduleRepeatMode
    {
        Unknown = 0,
        Once = 1,
        MinuteHour = 2,
        Daily = 3,
        Weekly = 4,
        Monthly = 5
    }
}
