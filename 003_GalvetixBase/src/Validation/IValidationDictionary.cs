using System.Collections.Generic;

namespace Galvetix.Base.Validation
{
    /// <summary>
    /// Collects error messages keyed by field.
    /// </summary>
    public interface IValidationDictionary
    {
        /// <summary>
        /// Add error to validation dictionary
        /// </summary>
        /// <param name="key">dictionary key</param>
        /// <param name="errorMessage">error message</param>
        void AddError(string key, string errorMessage);

        /// <summary>
        /// Get IsValid
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Get dictionary errors
        /// </summary>
        Dictionary<string, string> GetValidationDictionary();
    }
}
