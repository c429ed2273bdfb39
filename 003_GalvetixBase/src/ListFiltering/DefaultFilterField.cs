using System.Linq.Expressions;


namespace Galvetix.Base.ListFiltering
{
    /// <summary>
    /// Поле по умолчанию для фильтрации
    /// </summary>
    /// <param name="T">Сущность на основе которой реализуется фильтрация</param>
    public class DefaultFilterField<T> : FilterField<T>
    {
        /// <summary>
        /// FieldName is used both for filtering and for sorting.
        /// </summary>
        public DefaultFilterField(string fieldName) {
            this.FieldName = fieldName;
        }
    }
}
