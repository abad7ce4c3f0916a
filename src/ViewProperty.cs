/*
 * Holds a value and calls the PropertyChanged callback on every set, even when the value is
 * unchanged; the constructors assign without calling it.
 */
using System;

namespace Zensaro.AnalysisApplication.QCResults
{
    internal class ViewProperty<T>
    {
        private T _value;
        public Action PropertyChanged;

        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                if (PropertyChanged != null) PropertyChanged();
            }
        }

        public ViewProperty()
        {
            _value = default(T);
        }

        public ViewProperty(T initialValue)
        {
            _value = initialValue;
        }
    }
}
