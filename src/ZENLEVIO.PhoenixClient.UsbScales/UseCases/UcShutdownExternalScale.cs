/*
 * Synchronous use case that stops each scale held by the shared UsbScaleProxy and raises a final
 * disconnect for it.
 */
namespace ZENLEVIO.PhoenixClient.UsbScales.UseCases
{
    using ZENLEVIO.Common.UseCases;
    using ZENLEVIO.PhoenixClient.UsbScales;

    public class UcShutdownExternalScale : UseCaseSync<UseCase.NoArgs>
    {
        public static UcShutdownExternalScale New
        {
            get { return new UcShutdownExternalScale(); }
        }

        protected override void Execute(UseCase.NoArgs args)
        {
            // The managers stay in the proxy's list afterwards; only ClearScales removes them.
            UsbScaleProxy.Instance.ShutDown();
        }
    }
}
