// Stand-in for Managed DirectX 1.1's DirectInput (a device): it reports the game controllers that a
// caller has attached with Manager.Attach (none by default), with the state that caller set.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
    public enum DeviceClass { GameControl = 4 }

    public enum EnumDevicesFlags { AttachedOnly = 1 }

    [Flags]
    public enum CooperativeLevelFlags { NonExclusive = 0x2, Background = 0x8 }

    public enum DeviceDataFormat { Joystick = 3 }

    public enum ParameterHow { ByDevice = 0 }

    public struct InputRange
    {
        public int Min;
        public int Max;

        public InputRange(int min, int max)
        {
            Min = min;
            Max = max;
        }
    }

    public struct DeviceInstance
    {
        public Guid InstanceGuid;
    }

    public struct JoystickState
    {
        public int X;
        public int Y;
        private byte[] _buttons;

        public JoystickState(int x, int y, byte[] buttons)
        {
            X = x;
            Y = y;
            _buttons = buttons;
        }

        public byte[] GetButtons()
        {
            return _buttons ?? new byte[128];
        }
    }

    public static class Manager
    {
        private static readonly Dictionary<Guid, JoystickState> _attached = new Dictionary<Guid, JoystickState>();

        /// <summary>Attaches a controller, or sets the state of one already attached.</summary>
        public static void Attach(Guid instanceGuid, JoystickState state)
        {
            _attached[instanceGuid] = state;
        }

        public static void Detach(Guid instanceGuid)
        {
            _attached.Remove(instanceGuid);
        }

        /// <summary>
        /// Both arguments are ignored and every device attached through Manager.Attach is listed,
        /// whereas DirectInput filters by device class and flags.
        /// </summary>
        public static List<DeviceInstance> GetDevices(DeviceClass deviceClass, EnumDevicesFlags flags)
        {
            List<DeviceInstance> result = new List<DeviceInstance>();
            foreach (Guid g in _attached.Keys)
                result.Add(new DeviceInstance { InstanceGuid = g });
            return result;
        }

        internal static JoystickState GetState(Guid instanceGuid)
        {
            JoystickState state;
            if (!_attached.TryGetValue(instanceGuid, out state))
                throw new InvalidOperationException("The device is not attached.");
            return state;
        }
    }

    public sealed class DeviceProperties
    {
        /// <summary>
        /// Ignored in this stub, so axes read back exactly as attached, whereas DirectInput
        /// rescales reported axis values into the given range.
        /// </summary>
        public void SetRange(ParameterHow parameterHow, int objectId, InputRange range) { }
    }

    public class Device : IDisposable
    {
        private readonly Guid _instance;
        public readonly DeviceProperties Properties = new DeviceProperties();

        public Device(Guid deviceGuid)
        {
            _instance = deviceGuid;
        }

        public void SetDataFormat(DeviceDataFormat df) { }

        public void SetCooperativeLevel(Control control, CooperativeLevelFlags flags) { }

        public void Acquire() { }

        public void Poll() { }

        public JoystickState CurrentJoystickState
        {
            get { return Manager.GetState(_instance); }
        }

        public void Dispose() { }
    }
}
