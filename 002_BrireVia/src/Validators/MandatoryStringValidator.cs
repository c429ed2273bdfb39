/*
 * A WPF validation rule that fails for null, non-string, empty or whitespace-only values,
 * reporting ErrorMessage as the error content. Any other string passes.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows;
using System;

namespace BrireVia.Validators
{
   public class MandatoryStringValidator : ValidationRule
   {
      public string ErrorMessage
      {
         get { return _errorMessage; }
         set { _errorMessage = value; }
      }
      /// <summary>
      /// Starts empty, so a failure carries an empty message until one is assigned.
      /// </summary>
      private string _errorMessage = String.Empty;

      public override ValidationResult Validate(object value,
          CultureInfo cultureInfo)
      {

         ValidationResult result = new ValidationResult(true, null);
         // A non-string value becomes null here and is rejected like an empty string. For example,
         // "  " fails and "a" passes.
         string body = value as string;
         if (String.IsNullOrWhiteSpace(body))
         {
            result = new ValidationResult(false, _errorMessage);
         }
         else
         {
            result = new ValidationResult(true, null);
         }
         return result;
      }
   }
}
