namespace ZENLEVIO.Common.UseCases
{
    /// <summary>
    /// A use case that runs on the caller's thread; results come back through the arguments.
    /// </summary>
    public abstract class UseCaseSync<TArgs> : UseCase
    {
        public void Process(TArgs args)
        {
            Execute(args);
        }

        protected abstract void Execute(TArgs args);
    }
}
