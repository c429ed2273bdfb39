namespace Galvetix.Base.Command
{
    /// <summary>
    /// Marks a type as the arguments of a command.
    /// </summary>
    public interface ICommandArgs
    {
    }
}
