/*
 * Serves as the entry point for typed validators: each Check overload only constructs the
 * validator class for its argument's type and hands the argument over, doing no checking of its
 * own. Overloads come in two forms, one taking an expression that selects the value and one taking
 * the value together with a property name string. C# overload resolution picks the overload from
 * the lambda's return type, so a string property binds to the StringValidator overload rather than
 * the object one.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.IO;

namespace Galvetix.Base.Validation
{
    public class NsValidator
    {
        /// <summary>
        /// Only the Stream, object and string-expression overloads are virtual, so a subclass can
        /// substitute its own validators for those four alone.
        /// </summary>
        public virtual StreamValidator Check(Expression<Func<Stream>> exp)
        {
            return new StreamValidator(exp);
        }

        public virtual StreamValidator Check(Stream exp, string propertyName)
        {
            return new StreamValidator(exp, propertyName);
        }

        /// <summary>
        /// Catch-all for expressions whose type has no overload of its own, such as Guid or a class
        /// type; a value-type result is boxed to object.
        /// </summary>
        public virtual ObjectValidator Check(Expression<Func<object>> exp)
        {
            return new ObjectValidator(exp);
        }

        public virtual StringValidator Check(Expression<Func<string>> exp)
        {
            return new StringValidator(exp);
        }

        public IntValidator Check(Expression<Func<int>> exp)
        {
            return new IntValidator(exp);
        }

        public BoolValidator Check(Expression<Func<bool>> exp)
        {
            return new BoolValidator(exp);
        }

        public NullableIntValidator Check(Expression<Func<int?>> exp)
        {
            return new NullableIntValidator(exp);
        }

        public NullableDateTimeValidator Check(Expression<Func<DateTime?>> exp)
        {
            return new NullableDateTimeValidator(exp);
        }

        public DoubleValidator Check(Expression<Func<double>> exp)
        {
            return new DoubleValidator(exp);
        }

        public DateTimeValidator Check(Expression<Func<DateTime>> exp)
        {
            return new DateTimeValidator(exp);
        }
        
        /// <summary>
        /// For a selector returning List&lt;T&gt; both generic overloads apply; the
        /// ICollection&lt;T&gt; one is chosen because ICollection&lt;T&gt; converts to
        /// IEnumerable&lt;T&gt; and not the reverse.
        /// </summary>
        public CollectionValidator<CollectionType> Check<CollectionType>(Expression<Func<ICollection<CollectionType>>> exp)
        {
            return new CollectionValidator<CollectionType>(exp);
        }

        public EnumerableValidator<TEnumerable> Check<TEnumerable>(Expression<Func<IEnumerable<TEnumerable>>> exp)
        {
            return new EnumerableValidator<TEnumerable>(exp);
        }
        // decimal

        public DecimalValidator Check(Expression<Func<decimal>> exp)
        {
            return new DecimalValidator(exp);
        }

        public NullableDecimalValidator Check(Expression<Func<decimal?>> exp)
        {
            return new NullableDecimalValidator(exp);
        }

        // long

        public LongValidator Check(Expression<Func<long>> exp)
        {
            return new LongValidator(exp);
        }

        public NullableLongValidator Check(Expression<Func<long?>> exp)
        {
            return new NullableLongValidator(exp);
        }

        // no exp

        public StringValidator Check(string value, string propertyName)
        {
            return new StringValidator(value, propertyName);
        }

        public IntValidator Check(int value, string propertyName)
        {
            return new IntValidator(value, propertyName);
        }

        public BoolValidator Check(bool value, string propertyName)
        {
            return new BoolValidator(value, propertyName);
        }

        public NullableIntValidator Check(int? value, string propertyName)
        {
            return new NullableIntValidator(value, propertyName);
        }

        public DoubleValidator Check(double value, string propertyName)
        {
            return new DoubleValidator(value, propertyName);
        }

        public DecimalValidator Check(decimal value, string propertyName)
        {
            return new DecimalValidator(value, propertyName);
        }

        public DateTimeValidator Check(DateTime value, string propertyName)
        {
            return new DateTimeValidator(value, propertyName);
        }

        public CollectionValidator<CollectionType> Check<CollectionType>(ICollection<CollectionType> value, string propertyName)
        {
            return new CollectionValidator<CollectionType>(value, propertyName);
        }

        public EnumerableValidator<TEnumerable> Check<TEnumerable>(IEnumerable<TEnumerable> value, string propertyName)
        {
            return new EnumerableValidator<TEnumerable>(value, propertyName);
        }
    }
}
