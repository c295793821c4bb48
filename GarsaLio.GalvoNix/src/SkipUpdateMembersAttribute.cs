using System;

namespace GarsaLio.GalvoNix
{
    ///
    /// This attribute may be set on a SyncConfig Member containing data
    /// that should not be update by the timer routines or after the 
    /// HibneateEvent notification.
    /// 
    [AttributeUsage(AttributeTargets.Field)]
    public class SkipUpdateMembersAttribute : Attribute
    {
        /// <summary>
        /// Marker only; it carries no data.
        /// </summary>
        public SkipUpdateMembersAttribute()
        { }

    }
}
