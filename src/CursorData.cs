/*
 * Holds the X and Y position of the chart cursor. Each setter stores its value and raises
 * PropertyChanged on every write, even when unchanged. The view model sets both from the newest
 * written ring sample.
 */
using System;
using System.ComponentModel;

namespace Plugin_ASLEquationOfMotion
{
    public class CursorData : INotifyPropertyChanged
    {
        //Constructor
        public CursorData()
        {
            _xvalue = 0;
            _yvalue = 0;
        }

        //Properties
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String PropertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
        double _xvalue, _yvalue;
        public double XValue
        {
            get { return _xvalue; }
            set { _xvalue = value; OnPropertyChanged("XValue"); }
        }
        public double YValue
        {
            get { return _yvalue; }
            set { _yvalue = value; OnPropertyChanged("YValue"); }
        }
    }
}
