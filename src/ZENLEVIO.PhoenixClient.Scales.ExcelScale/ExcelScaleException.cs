/*
 * An Exception subclass that only passes its message to the base.
 */
namespace ZENLEVIO.PhoenixClient.Scales.ExcelScale
{
    using System;

    class ExcelScaleException : Exception
    {
        public ExcelScaleException(String message) : base(message)
        {
        }
    }
}
