/*
 * Singleton provider contract with a single Initialize step.
 */
namespace Galvetix.Base.Singleton
{
    public interface ISingletonProvider
    {
        void Initialize();
    }
}
