namespace GarsaLio.GalvoNix
{
    using System;

    /// <summary>
    /// Class that store start and end date for some schedule type
    /// </summary>
    public class DateStartEndSettings : ICloneable
    {
        #region member fields

        /// <summary>
        /// Member field for <see cref="StartDate"/>
        /// </summary>
        private DateTime startDate = DateTime.Now.Date;

        /// <summary>
        /// Member field for <see cref="EndDate"/>
        /// </summary>
        private DateTime endDate = DateTime.Now.Date.AddMonths(1);

        /// <summary>
        /// Member field for <see cref="IsEndless"/>
        /// </summary>
        private bool isEndless = true;
        #endregion

        #region public properties

        /// <summary>
        /// Start schedule date
        /// </summary>
        public DateTime StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }

        /// <summary>
        /// End schedule date
        /// </summary>
        public DateTime EndDate
        {
            get { return endDate; }
            set { endDate = value; }
        }

        /// <summary>
        /// Specify if the schedule is endless (in this case <see cref="EndDate"/> property is unused)
        /// </summary>
        public bool IsEndless
        {
            get { return isEndless; }
            set { isEndless = value; }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Clones this object
        /// </summary>
        /// <returns>cloned object</returns>
        public DateStartEndSettings Clone()
        {
            // A memberwise copy is enough here because every field is a value type.
            return (DateStartEndSettings)this.MemberwiseClone();
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// The explicit interface version forwards to the typed Clone, so both return the same kind
        /// of copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        #endregion
    }
}
