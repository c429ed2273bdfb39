namespace Galvetix.Base
{
    /// <summary>
    /// Common base of the library's components (validators).
    /// </summary>
    public abstract class ComponentBase
    {
    }
}
