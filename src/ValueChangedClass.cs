/*
 * Stores one string and raises MyVariableChanged with the new value only when an assignment
 * changes it.
 */
using System;

namespace Solviren.App.Desktop
{
    public class ValueChangedClass
    {
        private string _myVariable;
        public event EventHandler<string> MyVariableChanged;

        public string MyVariable
        {
            get { return _myVariable; }
            set
            {
                // String equality compares contents, so reassigning equal text, or null again,
                // raises no event.
                if (_myVariable != value)
                {
                    _myVariable = value;
                    OnMyVariableChanged(value);
                }
            }
        }

        protected virtual void OnMyVariableChanged(string newValue)
        {
            MyVariableChanged?.Invoke(this, newValue);
        }
    }
}
