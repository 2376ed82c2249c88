/*
 * A use case that, when run asynchronously, asks the shared ExcelScaleProxy to connect to a serial
 * port. Only the configuration's port name is read; the baud rate set by the caller is not used
 * here. The constructor is private, so instances come from New, and each read of New returns a
 * fresh instance.
 */
namespace ZENLEVIO.PhoenixClient.Scales.ExcelScale.UseCases.Diagnostics
{
    using Common;
    using ZENLEVIO.Common.UseCases;
    using Common.Interfaces;

    public class UcaSerialConfiguration : UseCaseAsync<UcaSerialConfiguration.UcaConfigurationArgs>
    {
        #region Members
        #endregion // Members

        #region Constructors
        private UcaSerialConfiguration()
        {
        }
        #endregion // Constructors

        #region Private Methods

        /// <summary>
        /// Runs when the use case is processed through ProcessAsync, which UsbDeviceManager calls
        /// on a New instance.
        /// </summary>
        protected override void ExecuteAsync(UcaConfigurationArgs args)
        {
            ExcelScaleProxy.Instance.TryConnect(args.SerialConfiguration.PortName);
        }
        #endregion // Private Methods

        #region Nested classes

        public class UcaConfigurationArgs
        {
            #region Members
            ISerialConfigurationInfo m_SerialConfiguration;
            #endregion Members

            #region Constructors
            /// <summary>
            /// Stores the configuration as given, with no null check. ExecuteAsync reads it later.
            /// </summary>
            public UcaConfigurationArgs(ISerialConfigurationInfo serialConfiguration)
            {
                m_SerialConfiguration = serialConfiguration;
            }
            #endregion // Constructors

            #region Properties
            public ISerialConfigurationInfo SerialConfiguration
            {
                get
                {
                    return m_SerialConfiguration;
                }
            }
            #endregion // Properties
        }


        #endregion // Nested classes

        #region Properties
        public static UcaSerialConfiguration New
        {
            get
            {
                return new UcaSerialConfiguration();
            }
        }
        #endregion // Properties
    }
}
