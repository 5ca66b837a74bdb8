using System;
using System.Windows;

namespace FirstFloor.ModernUI.App
{
    public partial class MainWindow
    {
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// How the card reader is connected.
        /// </summary>
        public enum ConnectType
        {
            Bluetooth,
            USB
        }

        /// <summary>
        /// A serial port and the Bluetooth device behind it. Kept in LastConnectedDevice.dat.
        /// </summary>
        [Serializable]
        public class PortInfo : IComparable<PortInfo>
        {
            public PortInfo(string portName, string deviceName)
            {
                this.portName = portName;
                this.deviceName = deviceName;
            }

            public string portName { get; set; }

            public string deviceName { get; set; }

            public int CompareTo(PortInfo other)
            {
                return string.Compare(portName, other.portName, StringComparison.Ordinal);
            }
        }
    }
}
