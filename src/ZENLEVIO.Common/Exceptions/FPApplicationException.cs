namespace ZENLEVIO.Common.Exceptions
{
    using System;

    /// <summary>
    /// An error of the application's own rules, with a text meant for the user.
    /// </summary>
    public class FPApplicationException : ApplicationException
    {
        public FPApplicationException(string message) : base(message)
        {
        }
    }
}
