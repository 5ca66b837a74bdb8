// Stand-in for the card reader and its SDK (Bbpos.BBDeviceOTA.ClassicDesktop): over-the-air firmware and
// config updates of the reader. There is no OTA server: an update reports its progress, then success.
using System;
using System.Collections.Generic;
using System.Threading;
using Bbpos.BBDevice.ClassicDesktop;

namespace Bbpos.BBDeviceOTA.ClassicDesktop
{
    public enum BBDeviceOTAControllerState { IDLE, UPDATING }

    public enum OTAResult { OTAResultSuccess, OTAResultChargingRequired }

    public enum FirmwareType { TYPE_LIGHT }

    public interface BBDeviceOTAControllerListener
    {
        void onReturnOTAProgress(double percentage);
        void onReturnRemoteConfigUpdateResult(OTAResult otaResult, string message);
        void onReturnRemoteFirmwareUpdateResult(OTAResult otaResult, string message);
        void onReturnRemoteKeyInjectionResult(OTAResult otaResult, string message);
        void onReturnLocalFirmwareUpdateResult(OTAResult otaResult, string message);
        void onReturnLocalConfigUpdateResult(OTAResult otaResult, string message);
        void onReturnTargetVersionResult(OTAResult otaResult, Dictionary<string, object> data);
    }

    public class BBDeviceOTAController
    {
        private static BBDeviceOTAController instance;

        private BBDeviceOTAControllerListener listener;
        private BBDeviceController deviceController;
        private string serverUrl;
        private BBDeviceOTAControllerState state = BBDeviceOTAControllerState.IDLE;

        public static BBDeviceOTAController getInstance(BBDeviceOTAControllerListener listener)
        {
            if (instance == null)
            {
                instance = new BBDeviceOTAController();
            }
            instance.listener = listener;
            return instance;
        }

        public void setBBDeviceController(BBDeviceController deviceController)
        {
            this.deviceController = deviceController;
        }

        public void setOTAServerURL(string url)
        {
            serverUrl = url;
        }

        public BBDeviceOTAControllerState getBBDeviceOTAControllerState()
        {
            return state;
        }

        /// <summary>Ends a running update; it then reports no result.</summary>
        public void stop()
        {
            state = BBDeviceOTAControllerState.IDLE;
        }

        public void startRemoteFirmwareUpdate(Dictionary<string, object> options)
        {
            // The options and server URL are ignored: unlike the SDK, which updates the reader
            // through the OTA server and may fail, this always ends in OTAResultSuccess with an
            // empty message.
            Update(l => l.onReturnRemoteFirmwareUpdateResult(OTAResult.OTAResultSuccess, ""));
        }

        public void startRemoteConfigUpdate(Dictionary<string, object> options)
        {
            Update(l => l.onReturnRemoteConfigUpdateResult(OTAResult.OTAResultSuccess, ""));
        }

        private void Update(Action<BBDeviceOTAControllerListener> result)
        {
            state = BBDeviceOTAControllerState.UPDATING;
            BBDeviceOTAControllerListener updateListener = listener;
            ThreadPool.QueueUserWorkItem(o =>
            {
                // Progress is reported as 10, 20 ... 100 percent, one step every 300 ms, so an
                // update takes about three seconds.
                for (int percentage = 10; percentage <= 100; percentage += 10)
                {
                    Thread.Sleep(300);
                    if (state != BBDeviceOTAControllerState.UPDATING)
                    {
                        return;
                    }
                    updateListener.onReturnOTAProgress(percentage);
                }
                state = BBDeviceOTAControllerState.IDLE;
                result(updateListener);
            });
        }
    }
}
