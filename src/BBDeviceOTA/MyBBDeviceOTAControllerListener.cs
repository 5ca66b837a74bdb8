/*
 * Receives BBDevice OTA controller callbacks and reports them on the FirmWareUpdate page passed to
 * the constructor, which is the only state the class holds. Every callback writes a timestamped
 * line to the page through setStatus. The progress callback also sets the busy indicator's text.
 * Remote config and remote firmware results hide the busy indicator and show a dialog, except when
 * the result is OTAResultChargingRequired. Page controls are touched inside
 * Application.Current.Dispatcher.Invoke, which runs the delegate on the UI dispatcher and waits
 * for it to finish.
 */
using System;
using System.Windows;
using BBDeviceOTAControllerListener = Bbpos.BBDeviceOTA.ClassicDesktop.BBDeviceOTAControllerListener;
using OTAResult = Bbpos.BBDeviceOTA.ClassicDesktop.OTAResult;
using System.Collections.Generic;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.App.PagesFlow;

namespace FirstFloor.ModernUI.App.BBDeviceOTA
{
    public class MyBBDeviceOTAControllerListener : BBDeviceOTAControllerListener
    {
        /// <summary>
        /// Assigned once in the constructor and used by every callback, so it must be non-null
        /// before any callback arrives.
        /// </summary>
        FirmWareUpdate firmwareUpdatePage;
        /// <summary>
        /// Formats the time month first, with a 12-hour hour, milliseconds and an AM/PM designator
        /// supplied by the it-IT culture.
        /// </summary>
        internal string getCurrentTime()
        {
            return DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt", new System.Globalization.CultureInfo("it-IT"));
        }

        internal void dismissDialog()
        {

        }
        internal void setStatus(string s)
        {
            firmwareUpdatePage.appendStatus(s);
        }

        public MyBBDeviceOTAControllerListener(FirmWareUpdate firmwareUpdatePage)
        {
            this.firmwareUpdatePage = firmwareUpdatePage;
        }
        void BBDeviceOTAControllerListener.onReturnOTAProgress(double percentage)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The "0.##" format keeps at most two decimals: 42 shows "42%", and 42.567 shows
                // "42.57%". The log line below writes the unrounded double.
                firmwareUpdatePage.BusyIndicatorFullTransparent.Text = percentage.ToString("0.##") + "%";
            });
            setStatus("(" + getCurrentTime() + ") [onReturnOTAProgress] percentage : " + percentage);
        }

        void BBDeviceOTAControllerListener.onReturnRemoteConfigUpdateResult(OTAResult otaResult, string message)
        {
            // A charging-required result leaves the busy indicator running and shows no dialog,
            // but it is still logged below.
            if (otaResult != OTAResult.OTAResultChargingRequired)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    firmwareUpdatePage.BusyIndicatorFullTransparent.IsBusy = false;
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();

                    // A non-blank message adds a second, smaller, colored line under the result
                    // name. A null or whitespace message shows the result name alone.
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        sb.AppendLine("[size=27]" + otaResult + "[/size]");
                        sb.Append("[color=#ff4500][size=20]" + message + "[/size][/color]");
                    }
                    else
                    {
                        sb.Append("[size=27]" + otaResult + "[/size]");
                    }
                    // Because Invoke waits for this delegate, the status line below is written
                    // only after the dialog call returns.
                    ModernDialog.ShowMessage(sb.ToString(), "", MessageBoxButton.OK);
                });
            }
            setStatus("(" + getCurrentTime() + ") [onReturnRemoteConfigUpdateResult] otaResult : " + otaResult + ", message : " + message);
        }

        void BBDeviceOTAControllerListener.onReturnRemoteFirmwareUpdateResult(OTAResult otaResult, string message)
        {
            // This follows the same rules as the remote config result: charging-required skips the
            // dialog, and every result is logged.
            if (otaResult != OTAResult.OTAResultChargingRequired)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    firmwareUpdatePage.BusyIndicatorFullTransparent.IsBusy = false;
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();

                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        sb.AppendLine("[size=27]" + otaResult + "[/size]");
                        sb.Append("[color=#ff4500][size=20]" + message + "[/size][/color]");
                    }
                    else
                    {
                        sb.Append("[size=27]" + otaResult + "[/size]");
                    }
                    ModernDialog.ShowMessage(sb.ToString(), "", MessageBoxButton.OK);
                });
            }
            setStatus("(" + getCurrentTime() + ") [onReturnRemoteFirmwareUpdateResult] otaResult : " + otaResult + ", message : " + message);
        }

        void BBDeviceOTAControllerListener.onReturnRemoteKeyInjectionResult(OTAResult otaResult, String message)
        {
            // Key-injection and local update results are only logged. They neither stop the busy
            // indicator nor show a dialog.
            setStatus("(" + getCurrentTime() + ") [onReturnRemoteKeyInjectionResult] otaResult : " + otaResult + ", message : " + message);
        }

        void BBDeviceOTAControllerListener.onReturnLocalFirmwareUpdateResult(OTAResult otaResult, String message)
        {
            setStatus("(" + getCurrentTime() + ") [onReturnLocalFirmwareUpdateResult] otaResult : " + otaResult + ", message : " + message);
        }

        void BBDeviceOTAControllerListener.onReturnLocalConfigUpdateResult(OTAResult otaResult, String message)
        {
            setStatus("(" + getCurrentTime() + ") [onReturnLocalConfigUpdateResult] otaResult : " + otaResult + ", message : " + message);
        }

        void BBDeviceOTAControllerListener.onReturnTargetVersionResult(OTAResult otaResult, Dictionary<string, object> data)
        {
            // string.Join formats each KeyValuePair as "[key, value]", so a dictionary holding a=1
            // and b=2 logs "[a, 1], [b, 2]".
            setStatus("(" + getCurrentTime() + ") [onReturnTargetVersionResult] otaResult : " + otaResult + ", data : " + string.Join(", ", data));
        }
    }
}
