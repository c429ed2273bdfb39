/*
 * Extends the basic command with typed arguments and a typed result, run either synchronously or
 * with a completion callback.
 */
namespace Galvetix.Base.Command
{
    public interface ICommand<TResult, TArgs> : ICommand
        where TResult : ICommandResult
        where TArgs : ICommandArgs
    {
        TResult Result { get; }
        TArgs Arguments { get; set; }
        TResult Execute(TArgs args);
        /// <summary>
        /// The callback receives the command itself rather than a result, so Result and Arguments
        /// are read from the command it passes.
        /// </summary>
        void ExecuteAsync(TArgs args, OnCommandCompleted<TResult, TArgs> onCompletedEvent);
    }

    public delegate void OnCommandCompleted<TResult, TArgs>(ICommand<TResult, TArgs> command)
        where TResult : ICommandResult
        where TArgs : ICommandArgs;
}
