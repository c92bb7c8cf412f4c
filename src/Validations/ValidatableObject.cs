/*
 * Holds a bindable value together with its rules. Validate checks every rule against the current
 * Value, collects the messages of the rules that fail and sets IsValid. Each setter raises a
 * property change so that bound views update. Setting Value does not validate; Validate must be
 * called.
 */
using System.Collections.Generic;
using System.Linq;
using ralnelia.ViewModels.Base;

namespace ralnelia.Validations
{
    /// <summary>
    /// A value with its validation rules; Validate fills Errors with the messages of the rules
    /// that fail, in the order the rules were added.
    /// </summary>
    public class ValidatableObject<T> : ExtendedBindableObject, IValidity
    {
        private List<string> _errors = new List<string>();
        private T _value;
        /// <summary>
        /// Starts true, so a field shows as valid until Validate is first called.
        /// </summary>
        private bool _isValid = true;

        public List<IValidationRule<T>> Validations { get; } = new List<IValidationRule<T>>();

        public List<string> Errors
        {
            get { return _errors; }
            set
            {
                _errors = value;
                OnPropertyChanged(nameof(Errors));
            }
        }

        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                _isValid = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        public bool Validate()
        {
            // Errors gets a new list so that its setter raises the change. For example, with two
            // rules where only the second fails, Errors holds that one message and IsValid becomes
            // false.
            Errors = Validations.Where(rule => !rule.Check(Value)).Select(rule => rule.ValidationMessage).ToList();
            IsValid = Errors.Count == 0;
            return IsValid;
        }
    }
}
