/*
 * Event data naming the scale whose connection changed and whether it is now connected; both
 * values are fixed at construction, and UsbScaleProxy can pass a null scale on shutdown.
 */
namespace ZENLEVIO.PhoenixClient.UsbScales
{
    using ZENLEVIO.PhoenixClient.Scales.Interfaces;
    using System;

    public class UsbScaleProxyConnectionEventArgs : EventArgs
    {
        private IScale m_Scale;
        private bool m_IsConnected;

        public UsbScaleProxyConnectionEventArgs(IScale scale, bool isConnected)
        {
            m_Scale = scale;
            m_IsConnected = isConnected;
        }

        public IScale Scale
        {
            get { return m_Scale; }
        }

        public bool IsConnected
        {
            get { return m_IsConnected; }
        }
    }
}
