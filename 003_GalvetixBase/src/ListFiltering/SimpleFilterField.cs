using System;
using System.Linq.Expressions;


namespace Galvetix.Base.ListFiltering
{
    /// <summary>
    /// Замена поля фильтрации на другое
    /// </summary>
    /// <param name="T">Сущность на основе которой реализуется фильтрация</param>
    public class SimpleFilterField<T> : FilterField<T>
    {
        /// <summary>
        /// fieldName is the key the field is known by; newFilterFieldName is the property path
        /// actually used.
        /// </summary>
        public SimpleFilterField(string fieldName, string newFilterFieldName)
        {
            this.FieldName = fieldName;
            this.NewFilterFieldName = newFilterFieldName;
        }

        /// <summary>
        /// Поле для фильтрации
        /// </summary>
        public string NewFilterFieldName { get; set; }

        /// <summary>
        /// Sorting uses the same substituted path as filtering, so both stay consistent.
        /// </summary>
        protected override string GetOrderStringInt()
        {
            return GetFilterStringInt();
        }

        protected override string GetFilterStringInt()
        {
            // Fails early with a clear message instead of a null reference inside the path split.
            if (this.NewFilterFieldName == null)
                throw new Exception("NewFilterFieldName == null");
            
            return this.NewFilterFieldName;
        }
    }
}
