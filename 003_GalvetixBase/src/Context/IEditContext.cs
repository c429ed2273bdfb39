/*
 * Combines data access, validation errors and disposal into one edit context, adding a submit step
 * whose commit flag defaults to true, and error keys chosen by a typed expression.
 */
using System;
using System.Linq.Expressions;

using Galvetix.Base.Exceptions;
using Galvetix.Base.Validation;

namespace Galvetix.Base.Context
{
    public interface IEditContext : IDbContextExtension, IValidationDictionary, IDisposable
    {
        void SubmitContextOrFail(bool commit = true);

        bool IsAllValid { get; }

        bool ListProcessing { get; set; }

        int CurrentListItemNumber { get; set; }

        void AddError<T>(Expression<Func<T, object>> selector, string message);
    }
}
