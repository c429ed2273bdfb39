/*
 * Gets and sets a value on an object instance, both untyped.
 */
namespace Galvetix.Base.Mappers.CSharpRWSelector
{
    public interface IPropertySelector
    {
        object GetValue(object instance);
        void SetValue(object instance, object value);
    }
}
