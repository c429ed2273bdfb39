/*
 * Fluent validators that each wrap one value and its property name, run checks that can clear a
 * shared validity flag, and write at most one error into an IValidationDictionary through Output.
 * The value and property name come either straight from the caller or from a lambda read by
 * expression helpers. Each check returns the validator so calls chain. The first failing check
 * that carries a message sets the error text and later failures keep it, while WithErrorMessage
 * always overwrites it. Nullable validators hand over to non-nullable ones through IsNotNull,
 * which builds a fresh validator rather than changing the current one. Output goes last in a
 * chain, because it is the only step that reports the result.
 */
using Galvetix.Base.Utils;
using Galvetix.Base.Validation.ValidationErrors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace Galvetix.Base.Validation
{
    /// <summary>
    /// Holds the state every check shares. Check and Fail only ever clear isValid, while SetIsValid
    /// can set it either way, so a chain reports failure if any single check in it failed.
    /// </summary>
    public abstract class BasicTypeValidatorBase<T> : ComponentBase
    {
        /// <summary>
        /// Error text written by Output. While it is empty, the next failing Check with a message
        /// fills it; once set, later checks leave it alone.
        /// </summary>
        protected string message;
        protected bool isValid;
        protected T value;
        protected string propertyName;
        /// <summary>
        /// When set, Output files the error under this key instead of propertyName and puts the
        /// property name in front of the message.
        /// </summary>
        protected string baseColumn = null;

        public BasicTypeValidatorBase(Expression<Func<T>> exp)
        {
            // The value is read once here and kept in the field; every check works on this stored
            // value.
            value = exp.GetPropertyValue<T>();
            propertyName = exp.GetFullPropertyName<T>();
            isValid = true;
        }

        public BasicTypeValidatorBase(T value, string propertyName)
        {
            this.value = value;
            this.propertyName = propertyName;
            isValid = true;
        }

        /// <summary>
        /// Returns this cast to BType so the chain keeps the caller's concrete type. BType must
        /// match the runtime type or the cast throws InvalidCastException. The selector's property
        /// path becomes the key Output uses.
        /// </summary>
        public virtual BType SetBaseColumnName<BType, T1>(Expression<Func<T1, object>> baseColumnSelector) where BType : BasicTypeValidatorBase<T>
        {
            baseColumn = baseColumnSelector.GetFullPropertyName<T1, object>();
            return (BType)this;
        }

        /// <summary>
        /// Marks failure without a message. A failing check of this kind therefore needs
        /// WithErrorMessage before Output, which throws when the message is empty.
        /// </summary>
        protected virtual BasicTypeValidatorBase<T> Check(bool isValidField)
        {
            if (!isValidField)
            {
                isValid = false;
            }
            return this;
        }

        protected virtual BasicTypeValidatorBase<T> Check(bool isValidField, string message)
        {
            if (!isValidField)
            {
                isValid = false;
                // Keeps only the first failing message. For example, if IsNotEmpty fails and then
                // LengthIsNotGreater also fails, Output reports the required-field text.
                if (string.IsNullOrEmpty(this.message))
                    this.message = message;
            }
            return this;
        }

        /// <summary>
        /// Lets subclasses that do not hide the two-argument Check still return their own type. The
        /// cast holds because the base call returns this.
        /// </summary>
        protected virtual BType Check<BType>(bool isValidField, string message) where BType : BasicTypeValidatorBase<T>
        {
            return (BType)Check(isValidField, message);
        }
        /// <summary>
        /// Internal so the nullable validators can mark a validator they have just created as
        /// failed.
        /// </summary>
        internal virtual void SetIsValid(bool value)
        {
            this.isValid = value;
        }

        /// <summary>
        /// The default message names the property.
        /// </summary>
        public virtual BasicTypeValidatorBase<T> IsValid(bool isValid)
        {
            // Returns the base type, so a subclass-only check can't be chained after this without
            // a cast. The same holds for WithErrorMessage and Fail.
            return Check(isValid, this.GetErrorMsg("WrongValueIn").FormatString(propertyName));
        }

        public virtual BasicTypeValidatorBase<T> WithErrorMessage(string message)
        {
            // Unlike Check, this overwrites the text. Called after a failing check it replaces
            // that check's message; called before any failure it stops later checks from setting
            // their own.
            this.message = message;
            return this;
        }

        public virtual BasicTypeValidatorBase<T> WithErrorMessage(string message, params object[] args)
        {
            // Formats immediately with string.Format, so the placeholders must match args or a
            // FormatException is thrown here.
            this.message = string.Format(message, args);
            return this;
        }

        public virtual BasicTypeValidatorBase<T> Fail()
        {
            // Fails without setting a message, so WithErrorMessage must follow before Output.
            this.isValid = false;
            return this;
        }

        /// <summary>
        /// Writes nothing when every check passed. An invalid validator that has no property name
        /// or no message throws instead of adding an incomplete entry.
        /// </summary>
        public virtual void Output(IValidationDictionary dictionary)
        {
            if (!isValid)
            {
                if (String.IsNullOrEmpty(propertyName)) throw new Exception(this.GetErrorMsg("ValidationPropertyNotSet"));
                if (String.IsNullOrEmpty(message)) throw new Exception(this.GetErrorMsg("ValidationMessageNotSet"));

                if(!baseColumn.IsNullOrEmpty())
                {
                    // Example: message "Field is required", propertyName "Name" and a base column
                    // set give "(Name) Field is required" under the base column key.
                    string fMessage = "({1}) {0}".FormatString(message, propertyName);
                    dictionary.AddError(baseColumn, fMessage);
                }else
                   dictionary.AddError(propertyName, message);
            }
        }

        protected String GetErrorMsg(string key)
        {
            // Looks the key up in the ErrorMessages resources. A missing or empty entry yields a
            // text naming the key instead of null, so later formatting still has a string to work
            // on.
            string msg = ErrorMessages.ResourceManager.GetString(key);
            if (msg.IsNullOrEmpty())
                return "Error key: {0}. No error message found for this key".FormatString(key);
            else
                return msg;
        }
    }

    /// <summary>
    /// Compares any object through object.Equals, which treats two nulls as equal. Neither check
    /// sets a message, so a failure needs WithErrorMessage before Output.
    /// </summary>
    public class ObjectValidator : BasicTypeValidatorBase<object>
    {
        public ObjectValidator(Expression<Func<object>> exp) : base(exp) { }

        public ObjectValidator(object value, string propertyName) : base(value, propertyName) { }

        /// <summary>
        /// Hides the base Check with a version that returns this subclass, so chained calls keep
        /// the concrete type. The other validators repeat this pattern. The cast holds because the
        /// base returns this.
        /// </summary>
        protected new ObjectValidator Check(bool isValidField)
        {
            return (ObjectValidator)base.Check(isValidField);
        }

        protected new ObjectValidator Check(bool isValidField, string message)
        {
            return (ObjectValidator)base.Check(isValidField, message);
        }

        public ObjectValidator IsEqualTo(Object objectToCompare)
        {
            return this.Check(object.Equals(value, objectToCompare));
        }

        public ObjectValidator IsNotEqual(Object objectToCompare)
        {
            return this.Check(!object.Equals(value, objectToCompare));
        }
    }

    public class StreamValidator : BasicTypeValidatorBase<Stream>
    {
        public StreamValidator(Expression<Func<Stream>> exp) : base(exp) { }

        public StreamValidator(Stream value, string propertyName) : base(value, propertyName) { }

        public StreamValidator IsValid(FileExtention[] fileTipes)
        {
            StringBuilder sb = new StringBuilder("");
            // Builds the list of allowed types for the error message only; the actual test is done
            // by ValidationRules.StreamIsValid.
            foreach (FileExtention item in fileTipes)
            {
                sb.Append(string.Format("{0}, ", item));
            }
            // Cuts the trailing ", ": for entries A and B, "A, B, " becomes "A, B". With no
            // entries the length is 0 and Substring throws ArgumentOutOfRangeException, so
            // fileTipes needs at least one entry.
            string allowedFiles = sb.ToString().Substring(0, sb.ToString().Length - 2);
            // Casts the base result because this class does not hide Check; the base returns this,
            // so the cast holds.
            return (StreamValidator)Check(ValidationRules.StreamIsValid(value, fileTipes), string.Format(this.GetErrorMsg("BadFileFormat"), allowedFiles));
        }
    }


    /// <summary>
    /// Only IsNotEmpty, IsNotModified, LengthIsNotGreater, IsNumeric, IsEmail and IsPhone pass a
    /// message. Every other string check passes only a bool and needs WithErrorMessage on failure.
    /// </summary>
    public class StringValidator : BasicTypeValidatorBase<String>
    {
        public StringValidator(Expression<Func<string>> exp) : base(exp) { }

        public StringValidator(string value, string propertyName) : base(value, propertyName) { }

        protected new StringValidator Check(bool isValidField)
        {
            return (StringValidator)base.Check(isValidField);
        }

        protected new StringValidator Check(bool isValidField, string message)
        {
            return (StringValidator)base.Check(isValidField, message);
        }

        public StringValidator IsNotEmpty()
        {
            return this.Check(ValidationRules.IsNotEmpty(this.value), this.GetErrorMsg("FieldIsRequired"));
        }

        public StringValidator IsNotModified(string oldValue)
        {
            // Passes only when the value equals oldValue, so any change to the field fails with
            // the can-not-update text.
            return this.Check(ValidationRules.AreEqual(this.value, oldValue), this.GetErrorMsg("CanNotUpdateField").FormatString(propertyName));
        }

        public StringValidator LengthIsNotGreater(int len)
        {
            // A null or empty string always passes. With len 5, "abcde" passes and "abcdef"
            // (length 6) fails. The message receives propertyName and len as its two arguments.
            return this.Check(string.IsNullOrEmpty(value) || !(value.Length > len), string.Format(this.GetErrorMsg("TextIsToLong"), propertyName, len));
        }

        public StringValidator IsDate()
        {
            return this.Check(ValidationRules.IsDate(this.value));
        }

        public StringValidator IsStringLengthMatch(bool allowNull, bool checkMinLength, bool checkMaxLength, int minLength, int maxLength)
        {
            return this.Check(ValidationRules.IsStringLengthMatch(this.value, allowNull, checkMinLength, checkMaxLength, minLength, maxLength));
        }

        public StringValidator IsStringRegExMatch(bool allowNull, string regEx)
        {
            return this.Check(ValidationRules.IsStringRegExMatch(this.value, allowNull, regEx));
        }

        public StringValidator IsNumeric(bool allowNull = false)
        {
            // With allowNull, a null or empty value passes without reaching the rule; without it,
            // the rule alone decides.
            if (allowNull && value.IsNullOrEmpty())
                return Check(true);

            // The message includes the rejected value itself.
            return this.Check(ValidationRules.IsNumeric(this.value), GetErrorMsg("StringNotNumeric").FormatString(value));
        }

        public StringValidator IsNumericWithinRange(bool checkMinBound, bool checkMaxBound, Double min, Double max)
        {
            return this.Check(ValidationRules.IsNumericWithinRange(this.value, checkMinBound, checkMaxBound, min, max));
        }

        public StringValidator IsAlpha(bool allowNull)
        {
            return this.Check(ValidationRules.IsAlpha(this.value, allowNull));
        }

        public StringValidator IsAlphaNumeric(bool allowNull)
        {
            return this.Check(ValidationRules.IsAlphaNumeric(this.value, allowNull));
        }

        public StringValidator IsDateWithinRange(bool checkMinBound, bool checkMaxBound, DateTime minDate, DateTime maxDate)
        {
            return this.Check(ValidationRules.IsDateWithinRange(this.value, checkMinBound, checkMaxBound, minDate, maxDate));
        }

        public StringValidator IsTimeOfDay()
        {
            return this.Check(ValidationRules.IsTimeOfDay(this.value));
        }

        public StringValidator IsTimeOfDayWithinRange(bool checkMinBound, bool checkMaxBound, TimeSpan min, TimeSpan max)
        {
            return this.Check(ValidationRules.IsTimeOfDayWithinRange(this.value, checkMinBound, checkMaxBound, min, max));
        }

        public StringValidator IsEmail(bool allowNull)
        {
            // The message includes the rejected value.
            return this.Check(ValidationRules.IsEmail(this.value, allowNull),GetErrorMsg("EmailNotValid").FormatString(value));
        }

        public StringValidator IsUrl(bool allowNull)
        {
            return this.Check(ValidationRules.IsUrl(this.value, allowNull));
        }

        public StringValidator IsEqualTo(String stringToCompare)
        {
            // object.Equals dispatches to string equality, so the comparison is ordinal and
            // case-sensitive, and two nulls count as equal.
            return this.Check(Object.Equals(value, stringToCompare));
        }

        public StringValidator AreNotEqual(String stringToCompare)
        {
            return this.Check(ValidationRules.AreNotEqual(this.value, stringToCompare));
        }

        public StringValidator IsMatchRegEx(bool allowNull, string regExPattern)
        {
            return this.Check(ValidationRules.IsMatchRegEx(this.value, allowNull, regExPattern));
        }

        public StringValidator IsPhone(bool allowNull)
        {
            // Accepts either "+370" or "8" followed by exactly eight digits and nothing else, such
            // as "+37061234567" or "861234567". Spaces, dashes or extra digits fail.
            return this.Check(ValidationRules.IsMatchRegEx(this.value, allowNull, @"^(([\+]370)(\d{8})|([8])(\d{8}))$"), GetErrorMsg("PhoneNotValid").FormatString(value));
        }
    }

    public class IntValidator : BasicTypeValidatorBase<int>
    {
        public IntValidator(Expression<Func<int>> exp) : base(exp) { }

        public IntValidator(int value, string propertyName) : base(value, propertyName) { }

        protected new IntValidator Check(bool isValidField)
        {
            return (IntValidator)base.Check(isValidField);
        }

        protected new IntValidator Check(bool isValidField, string message)
        {
            return (IntValidator)base.Check(isValidField, message);
        }

        public virtual IntValidator IsBetween(int minLength, int maxLength)
        {
            // Always checks both bounds; whether each bound is inclusive is decided by
            // ValidationRules.IsBetween.
            return this.Check(ValidationRules.IsBetween(this.value, true, true, minLength, maxLength), string.Format(GetErrorMsg("MustBeBetween"), propertyName,
                                minLength, maxLength));
        }

        public virtual IntValidator IsBetween(bool checkMinLength, bool checkMaxLength, int minLength, int maxLength)
        {
            // The message shows both bounds even when one of them is switched off.
            return this.Check(ValidationRules.IsBetween(this.value, checkMinLength, checkMaxLength, minLength, maxLength), string.Format(GetErrorMsg("MustBeBetween"), propertyName,
                                minLength, maxLength));
        }


        public IntValidator IsSizeBetween(bool checkMinLength, bool checkMaxLength, int minKilobytes, int maxKilobytes)
        {
            // Sets no message on failure.
            return this.Check(ValidationRules.IsSizeBetween(this.value, checkMinLength, checkMaxLength, minKilobytes, maxKilobytes));
        }

        public virtual IntValidator IsEqualTo(int value)
        {
            // Message arguments are the actual value first, then the expected one.
            return this.Check(this.value == value, GetErrorMsg("IsNotEqual").FormatString(this.value, value));
        }

        public virtual IntValidator IdHasValue()
        {
            // Delegates to the int IdHasValue extension and reports the required-field text.
            return this.Check(this.value.IdHasValue(), this.GetErrorMsg("FieldIsRequired"));
        }

        public IntValidator IsNotModified(int oldValue)
        {
            return this.Check(this.value == oldValue, this.GetErrorMsg("CanNotUpdateField").FormatString(propertyName));
        }

        public IntValidator Greater(Int32 i)
        {
            // Strictly greater: with i = 0, a value of 0 fails and 1 passes.
            return Check(this.value > i, String.Format(GetErrorMsg("MustBeGreater"), propertyName, i));
        }

        public IntValidator Greater(Int32 i, string valueName)
        {
            // Same test, but the message names the limit by valueName instead of printing the
            // number.
            return Check(this.value > i, String.Format(GetErrorMsg("MustBeGreater"), propertyName, valueName));
        }

        public IntValidator IsGreaterThan(int rightValue)
        {
            return Greater(rightValue);
        }

        public IntValidator IsGreaterThan(int rightValue, string valueName)
        {
            return Greater(rightValue, valueName);
        }

        public IntValidator IsNotEqualTo(int otherValue)
        {
            // Sets no message on failure.
            return Check(!(value == otherValue));
        }

        public IntValidator IsOneOf(Array valueList)
        {
            if (valueList == null || valueList.Length == 0)
            {
                // A null or empty list always fails, with a fixed text instead of a resource
                // message.
                return Check(false, "Value list is empty!");
            }
            else if (valueList.GetType().GetElementType().IsGenericType &&
                valueList.GetType().GetElementType().GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // Taken when the array's element type is a Nullable<>. The array is read as int?
                // and value is lifted to int? for Contains. The array must be int[] or int?[],
                // since for any other element type the as-cast yields null.
                return Check((valueList as IEnumerable<int?>).ToArray().Contains(value), "There is no such value in result set.");
            }
            else
                return Check((valueList as IEnumerable<int>).ToArray().Contains(value), "There is no such value in result set.");
        }
    }

    public class BoolValidator : BasicTypeValidatorBase<bool>
    {
        public BoolValidator(Expression<Func<Boolean>> exp) : base(exp) { }

        public BoolValidator(bool value, string propertyName) : base(value, propertyName) { }

        protected new BoolValidator Check(bool isValidField)
        {
            return (BoolValidator)base.Check(isValidField);
        }

        public virtual BoolValidator IsValid()
        {
            // Passes only when the wrapped bool is true. Neither bool check sets a message.
            return this.Check(value);
        }

        public virtual BoolValidator IsEqualTo(bool value)
        {
            return this.Check(this.value == value);
        }
    }

    public class DoubleValidator : BasicTypeValidatorBase<Double>
    {
        public DoubleValidator(Expression<Func<Double>> exp) : base(exp) { }

        public DoubleValidator(Double value, string propertyName) : base(value, propertyName) { }

        protected new DoubleValidator Check(bool isValidField)
        {
            return (DoubleValidator)base.Check(isValidField);
        }

        public DoubleValidator IsNumericWithinRange(bool checkMinBound, bool checkMaxBound, Double min, Double max)
        {
            return this.Check(ValidationRules.IsNumericWithinRange(this.value, checkMinBound, checkMaxBound, min, max));
        }

        public virtual DoubleValidator IsEqualTo(Double value)
        {
            // Exact floating-point equality, so a computed 0.1 + 0.2 does not equal 0.3 here.
            return this.Check(this.value == value);
        }

        public virtual DoubleValidator Greater(Double value)
        {
            // Uses the generic Check because this class hides only the one-argument Check.
            return Check<DoubleValidator>(this.value > value, String.Format(GetErrorMsg("MustBeGreater"), propertyName, value));
        }
    }

    public class DateTimeValidator : BasicTypeValidatorBase<DateTime>
    {
        public DateTimeValidator(Expression<Func<DateTime>> exp) : base(exp) { }

        public DateTimeValidator(DateTime value, string propertyName) : base(value, propertyName) { }

        protected new DateTimeValidator Check(bool isValidField)
        {
            return (DateTimeValidator)base.Check(isValidField);
        }

        public DateTimeValidator IsDateWithinRange(bool checkMinBound, bool checkMaxBound, DateTime minDate, DateTime maxDate)
        {
            return this.Check(ValidationRules.IsDateWithinRange(this.value, checkMinBound, checkMaxBound, minDate, maxDate));
        }

        public virtual DateTimeValidator Equal(DateTime value)
        {
            // Compares full timestamps, ticks included. The message shows the actual value, then
            // the expected one.
            return Check<DateTimeValidator>(this.value == value, GetErrorMsg("IsNotEqual").FormatString(this.value, value));
        }

        public virtual DateTimeValidator EqualDate(DateTime value)
        {
            // Compares only the date parts, so 10:00 and 23:59 on the same day pass.
            return Check<DateTimeValidator>(this.value.Date == value.Date, GetErrorMsg("IsNotEqual").FormatString(this.value.Date, value.Date));
        }


        public virtual DateTimeValidator GreaterOrEqual(DateTime datetime)
        {
            bool isValid = value >= datetime;
            // Inclusive, so equal timestamps pass. The message shows datetime after ToLocalIfNot.
            return Check<DateTimeValidator>(isValid, GetErrorMsg("MustBeGreater").FormatString(propertyName, datetime.ToLocalIfNot()));
        }

        public virtual DateTimeValidator GreaterOrEqualTime(DateTime datetime)
        {
            bool isValid = value >= datetime;
            // Compares full timestamps exactly like GreaterOrEqual; only the message differs,
            // showing the time of day alone.
            return Check<DateTimeValidator>(isValid, GetErrorMsg("MustBeGreater").FormatString(propertyName, datetime.ToLocalIfNot().TimeOfDay));
        }

        public virtual DateTimeValidator DateHasValue()
        {
            bool valOk = value.DateHasValue();
            return Check<DateTimeValidator>(valOk, this.GetErrorMsg("FieldIsRequired"));
        }

        public virtual DateTimeValidator IsGreaterThan(DateTime rightValue)
        {
            // Strict: an equal timestamp fails.
            return Check<DateTimeValidator>(value > rightValue, GetErrorMsg("MustBeGreater").FormatString(propertyName, rightValue.ToLocalIfNot()));
        }

        public virtual DateTimeValidator IsLessThan(DateTime rightVal)
        {
            // Strict: an equal timestamp fails, with the must-be-less text.
            return Check<DateTimeValidator>(value < rightVal, GetErrorMsg("MustBeLess").FormatString(propertyName, rightVal.ToLocalIfNot()));
        }

        public virtual DateTimeValidator IsToday()
        {
            bool isValidf = value.IsToday();
            // Delegates to the IsToday extension. The message takes no arguments.
            return Check<DateTimeValidator>(isValidf, GetErrorMsg("DateMustBeToday"));
        }
    }

    public class DecimalValidator : BasicTypeValidatorBase<Decimal>
    {
        public DecimalValidator(Expression<Func<Decimal>> exp) : base(exp) { }

        public DecimalValidator(Decimal value, string propertyName) : base(value, propertyName) { }

        protected new DecimalValidator Check(bool isValidField)
        {
            return (DecimalValidator)base.Check(isValidField);
        }

        public virtual DecimalValidator IsGreaterThan(decimal rightValue)
        {
            // Strict: an equal value fails.
            return Check<DecimalValidator>(value > rightValue, GetErrorMsg("MustBeGreater").FormatString(propertyName, rightValue));
        }

        public virtual DecimalValidator IsEqualOrGreater(decimal rightValue)
        {
            // Inclusive: an equal value passes.
            return Check<DecimalValidator>(value >= rightValue, GetErrorMsg("MustBeEqualOrGreater").FormatString(propertyName, rightValue));
        }

        public virtual DecimalValidator IsLessOrEqualThan(decimal rightValue)
        {
            return Check<DecimalValidator>(value <= rightValue, GetErrorMsg("MustBeLessOrEqual").FormatString(propertyName, rightValue));
        }

        public virtual DecimalValidator IsBetween(decimal minLength, decimal maxLength)
        {
            // Both bounds are inclusive: with 1 and 5, the values 1 and 5 pass and 5.01 fails.
            return Check<DecimalValidator>(value >= minLength && value <= maxLength, string.Format(GetErrorMsg("MustBeBetween"), propertyName,
                                minLength, maxLength));
        }

        public virtual DecimalValidator IsEqualTo(decimal value)
        {
            return Check<DecimalValidator>(this.value == value, GetErrorMsg("IsNotEqual").FormatString(this.value, value));
        }
    }

    public class NullableDecimalValidator : BasicTypeValidatorBase<Decimal?>
    {
        public NullableDecimalValidator(Expression<Func<Decimal?>> exp) : base(exp) { }

        public NullableDecimalValidator(Decimal? value, string propertyName) : base(value, propertyName) { }

        public virtual DecimalValidator IsNotNull()
        {
            // Returns a new DecimalValidator holding the value, or 0 when null, so non-nullable
            // checks can chain. No state from this validator is copied, including earlier
            // failures, message or base column, so results reach the dictionary only through the
            // returned one's Output.
            DecimalValidator res = new DecimalValidator(value.GetValueOrDefault(), propertyName);
            if (!value.HasValue)
            {
                res.SetIsValid(false);
                // Because the message is now set, later failing checks on the returned validator
                // keep the required-field text.
                res.WithErrorMessage(this.GetErrorMsg("FieldIsRequired"));
            }
            return res;
        }

        public virtual NullableDecimalValidator IsGreaterThan(decimal? rightValue)
        {
            // Also returns a fresh validator, which holds 0 when this value is null.
            NullableDecimalValidator resEnt = new NullableDecimalValidator(value.GetValueOrDefault(), propertyName);
            // Nullable.Compare puts null below every value: null against 0 fails, 5 against null
            // passes, and null against null compares equal and fails.
            if (!(Nullable.Compare(value, rightValue) > 0))
            {
                resEnt.SetIsValid(false);
                // The "0.##" format drops trailing zeros: 3 prints "3", 2.5 prints "2.5" and 1.234
                // prints "1.23". A null limit prints "0".
                resEnt.WithErrorMessage(string.Format(GetErrorMsg("MustBeGreater"), propertyName, rightValue.HasValue ? rightValue.Value.ToString("0.##") : "0"));
            }
            return resEnt;
        }
    }

    public class LongValidator : BasicTypeValidatorBase<Int64>
    {
        public LongValidator(Expression<Func<Int64>> exp) : base(exp) { }

        public LongValidator(Int64 value, string propertyName) : base(value, propertyName) { }

        protected new LongValidator Check(bool isValidField)
        {
            return (LongValidator)base.Check(isValidField);
        }

        public virtual LongValidator IsGreaterThan(long rightValue)
        {
            return Check<LongValidator>(value > rightValue, GetErrorMsg("MustBeGreater").FormatString(propertyName, rightValue));
        }

        public virtual LongValidator IsBetween(long minLength, long maxLength)
        {
            // Both bounds are inclusive.
            return Check<LongValidator>(value >= minLength && value <= maxLength, string.Format(GetErrorMsg("MustBeBetween"), propertyName,
                                minLength, maxLength));
        }
    }

    public class NullableLongValidator : BasicTypeValidatorBase<Int64?>
    {
        public NullableLongValidator(Expression<Func<Int64?>> exp) : base(exp) { }

        public NullableLongValidator(Int64? value, string propertyName) : base(value, propertyName) { }

        public virtual DecimalValidator IsNotNull()
        {
            // Widens the long into a DecimalValidator. A null value leaves it at 0, failed, with
            // the required-field text.
            DecimalValidator res = new DecimalValidator(value.GetValueOrDefault(), propertyName);
            if (!value.HasValue)
            {
                res.SetIsValid(false);
                res.WithErrorMessage(this.GetErrorMsg("FieldIsRequired"));
            }
            return res;
        }

        public virtual NullableLongValidator IsGreaterThan(Int64? rightValue)
        {
            // Same rules as the decimal version, including null ordering. The only difference is
            // that the limit prints with no decimals.
            NullableLongValidator resEnt = new NullableLongValidator(value.GetValueOrDefault(), propertyName);
            if (!(Nullable.Compare(value, rightValue) > 0))
            {
                resEnt.SetIsValid(false);
                resEnt.WithErrorMessage(string.Format(GetErrorMsg("MustBeGreater"), propertyName, rightValue.HasValue ? rightValue.Value.ToString("0") : "0"));
            }
            return resEnt;
        }
    }

    public class CollectionValidator<CollectionType> : BasicTypeValidatorBase<ICollection<CollectionType>>
    {
        public CollectionValidator(Expression<Func<ICollection<CollectionType>>> exp) : base(exp) { }

        public CollectionValidator(ICollection<CollectionType> value, string propertyName) : base(value, propertyName) { }

        protected new CollectionValidator<CollectionType> Check(bool isValidField)
        {
            return (CollectionValidator<CollectionType>)base.Check(isValidField);
        }

        public CollectionValidator<CollectionType> IsNotEmpty()
        {
            // Fails for a null collection as well as an empty one.
            return Check<CollectionValidator<CollectionType>>(value != null && value.Count > 0, GetErrorMsg("FieldIsRequired"));
        }
    }

    public class EnumerableValidator< TEnumerable > : BasicTypeValidatorBase< IEnumerable< TEnumerable > >
    {
        public EnumerableValidator( Expression< Func< IEnumerable< TEnumerable > > > exp ) : base( exp ) { }

        public EnumerableValidator(IEnumerable< TEnumerable > value, string propertyName) : base( value, propertyName ) { }

        protected new EnumerableValidator< TEnumerable > Check( bool isValidField )
        {
            return ( EnumerableValidator< TEnumerable > )base.Check( isValidField );
        }

        public EnumerableValidator< TEnumerable > IsNotEmpty()
        {
            // Delegates emptiness, null included, to the IsNullOrEmpty extension on IEnumerable.
            return Check< EnumerableValidator< TEnumerable > >( !value.IsNullOrEmpty(), GetErrorMsg("FieldIsRequired") );
        }
    }

    public class NullableIntValidator : BasicTypeValidatorBase<Int32?>
    {
        public NullableIntValidator(Expression<Func<Int32?>> exp): base(exp) { }

        public NullableIntValidator(Int32? value, string propertyName) : base(value, propertyName) { }

        public virtual IntValidator IsNotNull()
        {
            // Returns an IntValidator holding the value or 0, failed with the required-field text
            // when null. This validator's state is not copied.
            IntValidator res = new IntValidator(value.GetValueOrDefault(), propertyName);
            if (!value.HasValue)
            {
                res.SetIsValid(false);
                res.WithErrorMessage(this.GetErrorMsg("FieldIsRequired"));
            }
            return res;
        }

        public NullableIntValidator IsNotModified(Int32? oldValue) {
            // Both sides go through GetValueOrDefault, so null and 0 count as equal: null against
            // 0 passes, and 0 against 5 fails.
            return this.Check<NullableIntValidator>(ValidationRules.AreEqual(this.value.GetValueOrDefault(), oldValue.GetValueOrDefault()), this.GetErrorMsg("CanNotUpdateField").FormatString(propertyName));
        }

        public NullableIntValidator IsNull()
        {
            // Passes only when no value is present.
            return this.Check<NullableIntValidator>(!this.value.HasValue, this.GetErrorMsg("MustBeEmpty").FormatString(propertyName));
        }

        public IntValidator IsOneOf(Array valueList)
        {
            // Runs on the validator IsNotNull returns. A null value therefore fails with the
            // required-field text, which IsOneOf's own message then does not replace.
            return IsNotNull().IsOneOf(valueList);
        }

    }

    public class NullableDateTimeValidator : BasicTypeValidatorBase<DateTime?>
    {
        public NullableDateTimeValidator(Expression<Func<DateTime?>> exp) : base(exp) { }

        public NullableDateTimeValidator(DateTime? value, string propertyName) : base(value, propertyName) { }

        public virtual DateTimeValidator IsNotNull()
        {
            // Returns a DateTimeValidator holding the value or default(DateTime), failed with the
            // required-field text when null.
            DateTimeValidator res = new DateTimeValidator(value.GetValueOrDefault(), propertyName);
            if (!value.HasValue)
            {
                res.SetIsValid(false);
                res.WithErrorMessage(this.GetErrorMsg("FieldIsRequired"));
            }
            return res;
        }

        public virtual NullableDateTimeValidator GreaterOrEqual(DateTime? datetime) {
            bool isValid = true;
            // A null limit leaves the check passing. With a limit set, a null value fails;
            // otherwise the comparison is inclusive.
            if (datetime.HasValue)
                isValid = value.HasValue && datetime.HasValue && value.GetValueOrDefault() >= datetime.GetValueOrDefault() ;
            return Check<NullableDateTimeValidator>(isValid, GetErrorMsg("MustBeGreater").FormatString(propertyName, datetime.ToLocalIfNot()));
        }

        public virtual NullableDateTimeValidator GreaterOrEqualTime(DateTime? datetime)
        {
            bool isValid = true;
            if (datetime.HasValue)
                isValid = value.HasValue && datetime.HasValue && value.GetValueOrDefault() >= datetime.GetValueOrDefault();
            // Same test as GreaterOrEqual; the message shows only the limit's time of day.
            return Check<NullableDateTimeValidator>(isValid, GetErrorMsg("MustBeGreater").FormatString(propertyName, datetime.ToLocalIfNot().GetValueOrDefault().TimeOfDay));
        }


        public virtual NullableDateTimeValidator IsNotNullOrNotLessThanToday()
        {
            // A null value passes. Otherwise the value must be at or after midnight of
            // DateTimeExtension.Now's date, so any time today passes and any time yesterday fails.
            bool isValid = !value.HasValue || value.GetValueOrDefault() >= DateTimeExtension.Now.Date;
            return Check<NullableDateTimeValidator>(isValid, GetErrorMsg("MustBeGreater").FormatString(propertyName, DateTimeExtension.Now.Date));
        }

        public NullableDateTimeValidator IsNotModified(DateTime? oldValue)
        {
            // Both sides go through GetValueOrDefault, so null and default(DateTime) compare
            // equal.
            return this.Check<NullableDateTimeValidator>(ValidationRules.AreEqual(this.value.GetValueOrDefault(), oldValue.GetValueOrDefault()), this.GetErrorMsg("CanNotUpdateField").FormatString(propertyName));
        }

        public NullableDateTimeValidator IsNull()
        {
            // Passes only when no value is present.
            return this.Check<NullableDateTimeValidator>(!this.value.HasValue, this.GetErrorMsg("MustBeEmpty").FormatString(propertyName));
        }

    }
}
