namespace Galvetix.Base.Singleton
{
    /// <summary>
    /// Singleton Provider Interface for a <typeparamref name="T"/> Object
    /// </summary>
    /// <typeparam name="T">The singleton type/interface</typeparam>
    public interface IObjectProvider<T>
    {
        /// <summary>
        /// Returns the single instance of the provided type.
        /// </summary>
        T Instance { get; }
    }
}
