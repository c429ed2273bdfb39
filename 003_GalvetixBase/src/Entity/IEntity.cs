/*
 * Gives an entity a settable integer identifier.
 */
namespace Galvetix.Base.Entity
{
    public interface IEntity
    {
        int Id { get; set; }
    }
}
