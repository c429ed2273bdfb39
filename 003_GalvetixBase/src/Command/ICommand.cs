/*
 * Declares the basic command contract: one Execute call with no arguments and no result.
 */
namespace Galvetix.Base.Command
{
    public interface ICommand
    {
        void Execute();
    }
}
