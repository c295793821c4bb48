using System;
using GarsaLio.GalvoNix;

namespace GarsaLio.Schedule
{
    /// <summary>
    /// A schedule panel whose schedule runs between a start and an end date.
    /// </summary>
    public interface ISupportDateStartEnd
    {
        DateStartEndSettings DateStartEndSettings { get; set; }
    }
}
