/*
 * Declares SimpleTask as an empty class deriving from ITaskWork, adding nothing.
 */
using SOLVALIN;

namespace SOLVALIN.TaskWork
{
    public class SimpleTask : ITaskWork
    {
    }
}
