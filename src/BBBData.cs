/*
 * Holds breath-by-breath readings for binding, each a double that raises PropertyChanged with its
 * own name through SetField. The constructor sets all ten readings to 0, which raises nothing
 * because the fields already hold 0. The view model writes only BreathNumber, once per
 * breath-by-breath event.
 */
using System;
using Syncfusion.UI.Xaml.Charts;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace Plugin_ASLEquationOfMotion
{
    // Class to store BBB data in ViewModel
    public class BBBData : INotifyPropertyChanged
    {
        private double _pip;
        private double _pplat;
        private double _peep;
        private double _minuteVentillation;
        private double _breathNumber;
        private double _breathRate;
        private double _tidalVolume;
        private double _pif;
        private double _pef;
        private double _itoeratio;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public BBBData()
        {
            PIP = 0;
            PPLAT = 0;
            PEEP = 0;
            PIF = 0;
            PEF = 0;
            TidalVolume = 0;
            BreathRate = 0;
            MinuteVentillation = 0;
            BreathNumber = 0;
            IToERatio = 0;
        }

        /// <summary>
        /// Returns false and raises nothing when the new value equals the stored one under the
        /// default comparer. Setting BreathNumber from 3 to 3 is silent, while 3 to 4 stores 4,
        /// raises BreathNumber and returns true. Two NaN values count as equal, so a repeated NaN
        /// stays silent.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Every setter ignores SetField's result; the name string passed must match the property
        /// name for bindings to refresh.
        /// </summary>
        public double PIP
        {
            get { return _pip; }
            set
            {
                SetField(ref _pip, value, "PIP");
            }
        }
        public double PPLAT
        {
            get { return _pplat; }
            set
            {
                SetField(ref _pplat, value, "PPLAT");
            }
        }
        public double PEEP
        {
            get { return _peep; }
            set
            {
                SetField(ref _peep, value, "PEEP");
            }
        }
        public double PIF
        {
            get { return _pif; }
            set
            {
                SetField(ref _pif, value, "PIF");
            }
        }
        public double PEF
        {
            get { return _pef; }
            set
            {
                SetField(ref _pef, value, "PEF");
            }
        }
        public double MinuteVentillation
        {
            get { return _minuteVentillation; }
            set
            {
                SetField(ref _minuteVentillation, value, "MinuteVentillation");
            }
        }
        public double BreathNumber
        {
            get { return _breathNumber; }
            set
            {
                SetField(ref _breathNumber, value, "BreathNumber");
            }
        }
        public double BreathRate
        {
            get { return _breathRate; }
            set
            {
                SetField(ref _breathRate, value, "BreathRate");
            }
        }
        public double TidalVolume
        {
            get { return _tidalVolume; }
            set
            {
                SetField(ref _tidalVolume, value, "TidalVolume");
            }
        }
        public double IToERatio
        {
            get { return _itoeratio; }
            set
            {
                SetField(ref _itoeratio, value, "IToERatio");
            }
        }
    }
}
