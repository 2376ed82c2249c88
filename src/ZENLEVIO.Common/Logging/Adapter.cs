namespace ZENLEVIO.Common.Logging
{
    using System;

    /// <summary>
    /// Holds the host's implementation of an adapter interface for the whole process.
    /// </summary>
    public static class Adapter<T>
    {
        public static T Instance { get; set; }
    }

    public interface ILogAdapter
    {
        void Log(EEventType eventType, string message);
    }

    public interface INotifyAdapter
    {
        void Notify(Exception exception);
    }
}
