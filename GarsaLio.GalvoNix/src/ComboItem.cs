using System.ComponentModel;

namespace GarsaLio.GalvoNix
{
    /// <summary>
    /// A simple class for <see cref="DisplayText" />/<see cref="Value" /> pairs.  These can be used with combo boxes and drop down lists
    /// where you want to know some storage value associated with the text the user sees. 
    /// <para>The class overrides <see cref="ToString" />.
    /// It implements <see cref="INotifyPropertyChanged" /> so will work
    /// in a <see cref="BindingList" /> for GUI data binding.</para>  
    /// </summary>
    public class ComboItem<T> : INotifyPropertyChanged
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ComboItem()
            : this(null)
        {}

        /// <summary>
        /// Constructor with display text.
        /// </summary>
        /// <param name="displayText">Text that will be displayed for the item.</param>
        public ComboItem(string displayText)
        {
            // Assigning through the property raises PropertyChanged, though no handler can be
            // attached yet.
            DisplayText = displayText;
        }

        /// <summary>
        /// Constructor with display text and a storage value.
        /// </summary>
        /// <param name="displayText">Text that will be displayed for the item.</param>
        /// <param name="value">Value stored for the item.</param>
        public ComboItem(string displayText, T value)
        {
            DisplayText = displayText;
            Value = value;
        }

        /// <summary>
        /// The text that is displayed in a combo box or drop down for this item.
        /// </summary>
        [NotifyParentProperty(true)]
        public string DisplayText
        {
            get
            {
                return displayText;
            }

            set
            {
                displayText = value;
                // Raised on every assignment, even when the text is unchanged.
                OnPropertyChanged(new PropertyChangedEventArgs("DisplayText"));
            }
        }

        /// <summary>
        /// A storage value that will not be displayed to the user unless you decide you want them to see it.
        /// </summary>
        public T Value
        {
            get
            {
                return value;
            }

            set
            {
                this.value = value;
                // Raised on every assignment, even when the value is unchanged.
                OnPropertyChanged(new PropertyChangedEventArgs("Value"));
            }
        }

        /// <summary>
        /// Returns <see cref="DisplayText"/>
        /// </summary>
        /// <returns>A string representation of the object.</returns>
        public override string ToString()
        {
            // Returns null when no display text was given.
            return DisplayText;
        }

        /// <summary>
        /// This method is invoked when <see cref="DisplayText"/> or <see cref="Value"/> is changed.
        /// </summary>
        /// <param name="e">A <see cref="PropertyChangedEventArgs"/> that contains the property.</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The null check avoids a NullReferenceException when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        private string displayText;
        private T value;

        #region INotifyPropertyChanged Members

        /// <summary>
        /// This event is executed when the <see cref="DisplayText"/> or <see cref="Value"/> properties are modified.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    };
}
