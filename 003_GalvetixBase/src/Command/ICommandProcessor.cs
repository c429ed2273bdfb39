/*
 * Declares a processor that turns command arguments into a command result; TResult is covariant
 * and TArgs contravariant.
 */
namespace Galvetix.Base.Command
{
    public interface ICommandProcessor<out TResult, in TArgs>
        where TResult : ICommandResult
        where TArgs : ICommandArgs
    {
        TResult Process(TArgs args);
    }
}
