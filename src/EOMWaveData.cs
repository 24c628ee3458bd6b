/*
 * One chart sample: a time plus muscle pressure, airway pressure, volume and flow. The constructor
 * writes the backing fields directly, so building a sample raises no notifications. Later writes
 * through the four value setters raise PropertyChanged every time, which is how in-place ring
 * updates reach the charts. Time has no notification, so changing it after construction would not
 * refresh bindings.
 */
using System;
using System.ComponentModel;

namespace Plugin_ASLEquationOfMotion
{
    // Data class
    public class EOMWaveData : INotifyPropertyChanged
    {
        private double _flow;
        private double _volume;
        private double _musclepressue;
        private double _airwaypressure;
        /// <summary>
        /// The arguments run time, muscle pressure, airway pressure, volume, flow, an order that
        /// differs from the property declarations.
        /// </summary>
        public EOMWaveData(double time, double musclepressure, double airwaypressure, double volume, double flow)
        {
            Time = time;
            _musclepressue = musclepressure;
            _airwaypressure = airwaypressure;
            _volume = volume;
            _flow = flow;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String PropertyName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }
        public double Time { get; set; }
        public double Flow
        {
            get { return _flow; }
            set
            {
                _flow = value;
                OnPropertyChanged("Flow");
            }
        }
        public double Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                OnPropertyChanged("Volume");
            }
        }
        public double MusclePressure
        {
            get { return _musclepressue; }
            set
            {
                _musclepressue = value;
                OnPropertyChanged("MusclePressure");
            }
        }
        public double AirwayPressure
        {
            get { return _airwaypressure; }
            set
            {
                _airwaypressure = value;
                OnPropertyChanged("AirwayPressure");
            }
        }

    }
}
