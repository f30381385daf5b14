/*
 * Holds one user input as a raw object, converts it to T and runs the DataAnnotations validators
 * on every change, reporting the results through INotifyDataErrorInfo. ValidatedValue keeps the
 * last value that passed, so a later invalid entry leaves it unchanged. A dirty flag hides errors
 * until the user edits or MarkAsDirty is called, while IsValid always reflects the latest check.
 * Setting InitialValue resets the dirty flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Caliburn.Micro;

namespace HibernatingRhinos.Profiler.Client.CaliburnInfrastructure
{
    public class ValidatableProperty<T> : PropertyChangedBase, INotifyDataErrorInfo, IValidatableProperty
    {
        private readonly string displayName;
        private object value;
        private object initialValue;
        private T validatedValue;
        private IList<ValidationAttribute> validators;
        private bool isDirty;
        private bool isSupported;
        public ValidatableProperty(string displayName, bool isSupported) : this(displayName)
        {
            this.isSupported = isSupported;
        }

        public ValidatableProperty(string displayName)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentException("displayName cannot be null or empty");
            }
            this.displayName = displayName;
        }


        public IList<ValidationAttribute> Validators
        {
            get { return validators ?? (validators = new List<ValidationAttribute>()); }
        }

        /// <summary>
        /// Messages from the latest validation. The list starts empty, so a property that was never
        /// validated reports itself valid.
        /// </summary>
        IList<string> errorMessages = new string[0];

        public object Value
        {
            get { return value; }
            set
            {
                // Set before the equality check, so entering the same value again still counts as
                // an edit.
                if (isDirty == false)
                    MarkAsDirty();
                if (Equals(value, this.value))
                {
                    return;
                }
                this.value = value;
                NotifyOfPropertyChange(() => Value);
                ValidateValue();
            }
        }

        public bool IsSupported
        {
            get { return isSupported; }
            set
            {
                isSupported = value;
                NotifyOfPropertyChange(() => IsSupported);
            }
        }

        public string DisplayName
        {
            get { return displayName; }
        }

        public object InitialValue
        {
            get { return initialValue; }
            set
            {
                initialValue = value;
                // Written to the field rather than through Value so that the dirty flag stays
                // cleared. Validation still runs, so IsValid is current.
                this.value = value;
                isDirty = false;
                NotifyOfPropertyChange(() => InitialValue);
                NotifyOfPropertyChange(() => Value);
                ValidateValue();
            }
        }

        public T ValidatedValue
        {
            get { return validatedValue; }
            private set
            {
                if (Equals(value, validatedValue))
                {
                    return;
                }
                validatedValue = value;
                NotifyOfPropertyChange(() => ValidatedValue);
            }
        }

        public void MarkAsDirty()
        {
            isDirty = true;
            OnErrorsChanged();
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // The property name is ignored because every error belongs to Value. No errors are
            // reported while the property is clean.
            return isDirty == false ? new string[0] : errorMessages;
        }
        private void ValidateValue()
        {
            var validationResults = new List<ValidationResult>();
            try
            {
                // Example: with T as int, the value "abc" makes ChangeType throw FormatException,
                // which is recorded as "Value 'abc' is not valid for this type of input"; the
                // value "42" converts and goes on to the validators. Other exceptions from the
                // conversion are not caught here.
                var convertedValue = (T)Convert.ChangeType(value, typeof(T));
                if (Validator.TryValidateValue(convertedValue, new ValidationContext(Value) { DisplayName = displayName }, validationResults, Validators))
                {
                    ValidatedValue = convertedValue;
                }
            }
            catch (FormatException)
            {
                validationResults.Add(
                    new ValidationResult(
                        string.Format("Value '{0}' is not valid for this type of input",
                    value.ToString())));
            }
            var errorMessagesFromLastValidation =
                validationResults
                .Select(r => r.ErrorMessage)
                .ToList();
            // ErrorsChanged is raised only when the message list differs from the previous one, so
            // the same failure repeated does not notify again.
            var errorMessagesChanged = !errorMessages.SequenceEqual(errorMessagesFromLastValidation);
            errorMessages = errorMessagesFromLastValidation;
            if (errorMessagesChanged)
            {
                OnErrorsChanged();
            }
        }
        public bool HasErrors
        {
            // True only for an edited value that fails validation. Callers that must block a
            // commit, such as CommitChangePassword, check IsValid instead.
            get { return isDirty && !IsValid; }
        }

        public bool IsValid
        {
            get { return errorMessages.Count == 0; }
        }

        /// <summary>
        /// One shared instance is enough because Value is the only property that ever has errors.
        /// </summary>
        private static readonly DataErrorsChangedEventArgs ChangedEventArgs = new DataErrorsChangedEventArgs("Value");
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected virtual void OnErrorsChanged()
        {
            var handler = ErrorsChanged;
            if (handler != null) handler(this, ChangedEventArgs);
        }
    }
}
