/*
 * Position of a day within a schedule, from First (0) to Last (4).
 */
namespace GarsaLio.GalvoNix
{
    public enum WeeklyScheduleDayIndex
    {
        First = 0,
        Second = 1,
        Third = 2,
        Fourth = 3,
        Last = 4
    }
}
