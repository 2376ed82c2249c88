namespace ZENLEVIO.PhoenixClient.Scales.ExcelScale
{
    using System;

    /// <summary>
    /// Collects one fixed-size 11 byte frame from the serial stream, with STX at index 0 and ETX at
    /// index 10.
    /// </summary>
    public class ReceivingDataFrame
    {
        private const byte STX = 0x02;          // Start byte

        private const byte ETX = 0x03;          // End byte

        private const uint PACKETFRAMESIZE = 11;    // Packet size (bytes)

        private byte[] m_FrameBytes;

        private int m_RunningFieldIndex;

        private Byte m_Status;

        private bool m_IsValid;

        public ReceivingDataFrame()
        {
            m_RunningFieldIndex = 0;
            m_FrameBytes = new byte[PACKETFRAMESIZE];
        }

        public void AddByte(byte newByte)
        {
            // The first byte of a frame clears the one before, its end marker too, so a frame is
            // complete only once its own ETX has arrived.
            if (m_RunningFieldIndex == 0)
            {
                Array.Clear(m_FrameBytes, 0, m_FrameBytes.Length);
            }

            // Bytes beyond the buffer are dropped rather than written, so the index can never
            // overrun the array.
            if (m_RunningFieldIndex < PACKETFRAMESIZE)
            {
                // remember that incoming data is not synchronized,
                // so there could be some garbage character on the line prior
                // to the actual STX sent during initial scale startup
                m_FrameBytes[m_RunningFieldIndex] = newByte;
            }

            m_RunningFieldIndex++;

            // After index 10 the write position wraps to 0, so an unsynchronized stream keeps
            // overwriting the same buffer.
            if (m_RunningFieldIndex > 10)
            {
                m_RunningFieldIndex = 0;
            }

            // An ETX anywhere forces the frame end marker and resets the position, so the next
            // byte starts a new frame.
            if (newByte == ETX)
            {
                // just a little redundancy 
                m_FrameBytes[10] = ETX;
                m_RunningFieldIndex = 0;
            }

            ValidateFrame();
        }

        private void ValidateFrame()
        {
            m_IsValid = true;
        }

        #region Properties

        public byte Status
        {
            get
            {
                return m_FrameBytes[1];
            }
        }

        public bool IsComplete
        {
            get
            {
                // Complete only once an ETX has been placed at index 10; the next byte starts a
                // new frame and clears it.
                return m_FrameBytes[10] == ETX;
            }
        }

        public bool IsValid
        {
            get
            {
                return m_IsValid;
            }
        }

        /// <summary>
        /// Bytes 8 and 9 of the frame, copied so callers cannot change the buffer.
        /// </summary>
        public byte[] UnitBytes
        {
            get
            {
                byte[] value = new byte[2];
                value[0] = m_FrameBytes[8];
                value[1] = m_FrameBytes[9];
                return value;
            }
        }

        /// <summary>
        /// Bytes 2 to 7 of the frame, copied into a new array on every read.
        /// </summary>
        public byte[] WeightBytes
        {
            get
            {
                byte[] value = new byte[6];
                value[0] = m_FrameBytes[2];
                value[1] = m_FrameBytes[3];
                value[2] = m_FrameBytes[4];
                value[3] = m_FrameBytes[5];
                value[4] = m_FrameBytes[6];
                value[5] = m_FrameBytes[7];
                return value;
            }
        }
        #endregion // Properties
    }
}
