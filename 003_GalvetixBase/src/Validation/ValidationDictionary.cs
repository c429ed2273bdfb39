/*
 * Collects error messages under string keys, joining repeated messages for the same key with ", ",
 * and counts as valid only while no key has been added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvetix.Base.Validation
{
    public class ValidationDictionary : IValidationDictionary
    {

        private readonly Dictionary<string, string> _errors;

        public ValidationDictionary()
        {
            _errors = new Dictionary<string, string>();
        }

        public void AddError(string key, string errorMessage)
        {
            // AddError("Name", "required") then AddError("Name", "too long") leaves "required, too
            // long" under Name; a null key throws from ContainsKey.
            if (!_errors.ContainsKey(key))
                _errors.Add(key, errorMessage);
            else
            {
                string error = _errors[key];
                error += ", " + errorMessage;
                _errors[key] = error;
            }
        }

        public bool IsValid
        {
            get { return _errors.Count <= 0; }
        }

        public Dictionary<string, string> GetValidationDictionary()
        {
            // Returns the live dictionary, not a copy, so changes made through it affect IsValid.
            return _errors;
        }
    }
}
