/*
 * Wraps a drop-down combo box whose pop-up is a DateSelector, exposing its Value as a DateTime and
 * turning the base ValueChanged event into DateChanged. The start and end bounds of the selected
 * day are derived from that value.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Bratetia.SimpleControls
{
    public class DateControl : FormComboBox
    {
        public event DateChangedEventHandler DateChanged = delegate { };

        protected virtual void RaiseDateChanged()
        {
            // The event starts with an empty delegate, so this call needs no null check; handlers
            // receive null event args.
            this.DateChanged(this, null);
        }

        DateSelector dateSelector = new DateSelector();
        public DateControl()
        {
            this.DropDownForm = dateSelector;
            this.dateSelector.Value = DateTime.Today;
            this.ValueChanged += new ValueChangedEventHandler(dateSelector_ValueChanged);
        }

        private void InitializeComponent()
        {
            ((ISupportInitialize)(this)).BeginInit();
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.CustomBorderStyle = CustomBorderStyle.None;
            this.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.TabStop = false;
            ((ISupportInitialize)(this)).EndInit();
        }

        public DateTime Date
        {
            // The cast throws if Value is null or not a DateTime.
            get { return (DateTime)this.Value; }
            set { this.Value = value; }
        }


        public bool UseSystemDate
        {
            // Depends on DropDownForm still being the DateSelector set in the constructor.
            get { return (this.DropDownForm as DateSelector).UseSystemDate; }
            set { (this.DropDownForm as DateSelector).UseSystemDate = value; }
        }

        void dateSelector_ValueChanged(object sender, EventArgs ea)
        {
            this.RaiseDateChanged();
        }

        public DateTime DateRoundUp
        {
            // Keeps the day and sets the time to 23:59:59.999, the last millisecond of that day.
            get { return new DateTime(this.Date.Year, this.Date.Month, this.Date.Day, 23, 59, 59, 999); }
        }

        public DateTime DateRoundDown
        {
            get { return new DateTime(this.Date.Year, this.Date.Month, this.Date.Day, 0, 0, 0, 0); }
        }


    }
}
