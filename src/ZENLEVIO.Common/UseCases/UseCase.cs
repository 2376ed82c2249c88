namespace ZENLEVIO.Common.UseCases
{
    /// <summary>
    /// Base of every use case: one unit of work that a caller runs with its own arguments.
    /// </summary>
    public abstract class UseCase
    {
        /// <summary>
        /// Arguments of a use case that takes none.
        /// </summary>
        public class NoArgs
        {
        }
    }
}
