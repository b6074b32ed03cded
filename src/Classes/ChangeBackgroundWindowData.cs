/*
 * Holds a transparency value and a blur amount as bindable properties. Each setter stores the new
 * value and then raises PropertyChanged with that property's name, so a bound view refreshes on
 * every assignment, even one that repeats the current value.
 */
using System;
using System.ComponentModel;

namespace BGR.classes
{
    class ChangeBackgroundWindowData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void notifyPropertyChanged(String name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private double m_fTransparency;
        private int m_nBlur;

        public double Transparency
        {
            get { return m_fTransparency; }
            set
            {
                m_fTransparency = value;
                notifyPropertyChanged("Transparency");
            }
        }

        public int Blur
        {
            get { return m_nBlur; }
            set
            {
                m_nBlur = value;
                notifyPropertyChanged("Blur");
            }
        }
    }
}
