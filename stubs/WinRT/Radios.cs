// Stands in for Windows.Devices.Radios (Radio, RadioKind, RadioState), as the BLE bridge (001) calls it:
// the stand-in adapter has one Bluetooth radio, and it is on.
// Plain stand-in, part of the simulated adapter (see StandInDevices.cs).
using System.Collections.Generic;
using Windows.Foundation;

namespace Windows.Devices.Radios
{
    public enum RadioKind
    {
        Bluetooth
    }

    public enum RadioState
    {
        Unknown,
        On,
        Off,
        Disabled
    }

    public class Radio
    {
        private static readonly Radio BluetoothRadio = new Radio();

        public RadioKind Kind => RadioKind.Bluetooth;

        public RadioState State => RadioState.On;

        /// <summary>The stand-in radio never changes state, so this never fires.</summary>
#pragma warning disable CS0067 // never raised by the stand-in
        public event TypedEventHandler<Radio, object> StateChanged;
#pragma warning restore CS0067

        public static IAsyncOperation<IReadOnlyList<Radio>> GetRadiosAsync()
        {
            return new StandInOperation<IReadOnlyList<Radio>>(() => new List<Radio> { BluetoothRadio });
        }
    }
}
