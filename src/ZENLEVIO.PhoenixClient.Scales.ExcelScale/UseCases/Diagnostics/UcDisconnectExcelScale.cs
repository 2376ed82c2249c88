using ZENLEVIO.Common.UseCases;
using ZENLEVIO.PhoenixClient.Scales.ExcelScale;

namespace ZENLEVIO.PhoenixClient.Scales.ExcelScale.UseCases.Diagnostics
{
    /// <summary>
    /// This use case disconnects the USB Excel scale from the PC
    /// </summary>
    public class UcDisconnectExcelScale : UseCaseSync<UcDisconnectExcelScale.Args>
    {
        #region Constructors

        public static UcDisconnectExcelScale New
        {
            get { return new UcDisconnectExcelScale(); }
        }

        #endregion // Constructors

        #region Methods
 
        /// <summary>
        /// Uses the shared proxy, so it disconnects the scale for every user in the process.
        /// </summary>
        protected override void Execute(UcDisconnectExcelScale.Args args)
        {
            ExcelScaleProxy.Instance.Disconnect();

            // mark it as successful
            args.DisconnectSucceeded = true;
        }

        #endregion // Methods

        #region Nested Classes

        public class Args
        {
            /// <summary>
            /// Determines if the disconnect was successful
            /// </summary>
            public bool DisconnectSucceeded { get; set; }

            public Args()
            {
                // Initialize the result value with false
                DisconnectSucceeded = false;
            }
        }

        #endregion // Nested Classes
    }   // end of class
} // end of namespace
