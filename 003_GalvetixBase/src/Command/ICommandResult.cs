namespace Galvetix.Base.Command
{
    /// <summary>
    /// Marks a type as the result of a command.
    /// </summary>
    public interface ICommandResult
    {
    }
}
