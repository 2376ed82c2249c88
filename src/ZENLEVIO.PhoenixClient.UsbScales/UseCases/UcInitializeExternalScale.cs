/*
 * Synchronous use case that readies the shared UsbScaleProxy: it stores the caller's window handle
 * and synchronization context, then creates a manager for each listed scale device.
 */
namespace ZENLEVIO.PhoenixClient.UsbScales.UseCases
{
    using ZENLEVIO.Common.UseCases;
    using ZENLEVIO.PhoenixClient.UsbScales;
    using ZENLEVIO.PhoenixClient.UsbDeviceDetection;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    public class UcInitializeExternalScale : UseCaseSync<UcInitializeExternalScale.Args>
    {
        public class Args
        {
            public IntPtr WindowsHandle { get; private set; }

            public List<SerialUsbDeviceInfo> ScaleDevices { get; private set; }

            public SynchronizationContext SynchronizationContext { get; private set; }

            public Args(IntPtr windowsHandle, SynchronizationContext synchronizationContext, List<SerialUsbDeviceInfo> scaleDevices)
            {
                WindowsHandle = windowsHandle;
                SynchronizationContext = synchronizationContext;
                ScaleDevices = scaleDevices;
            }
        }

        /// <summary>
        /// Returns a fresh use case on every read.
        /// </summary>
        public static UcInitializeExternalScale New
        {
            get { return new UcInitializeExternalScale(); }
        }

        protected override void Execute(UcInitializeExternalScale.Args args)
        {
            // Initialize has to run before AddUsbScaleRange because each new manager is
            // initialised with the handle it stores, and events arriving without a context would
            // be dropped.
            UsbScaleProxy.Instance.Initialize(args.SynchronizationContext, args.WindowsHandle);
            UsbScaleProxy.Instance.AddUsbScaleRange(args.ScaleDevices);
        }
    }
}
