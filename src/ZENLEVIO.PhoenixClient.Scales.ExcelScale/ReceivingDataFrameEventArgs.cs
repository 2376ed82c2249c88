/*
 * Wraps one ReceivingDataFrame in EventArgs so an event handler can receive it. The constructor
 * does not check the frame, so it may be null.
 */
namespace ZENLEVIO.PhoenixClient.Scales.ExcelScale
{
    using System;

    class ReceivingDataFrameEventArgs : EventArgs
    {
        #region Members
        ReceivingDataFrame m_ReceivingDataFrame;
        #endregion Members

        #region Constructors
        public ReceivingDataFrameEventArgs(ReceivingDataFrame receivedDataFrame)
        {
            m_ReceivingDataFrame = receivedDataFrame;
        }
        #endregion // Constructors

        #region Properties
        /// <summary>
        /// Returns the same frame instance given to the constructor, so later AddByte calls on that
        /// frame show through.
        /// </summary>
        public ReceivingDataFrame ReceivedDataFrame
        {
            get
            {
                return m_ReceivingDataFrame;
            }
        }
        #endregion // Properties
    }
}
