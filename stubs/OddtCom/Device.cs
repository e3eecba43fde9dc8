// Stand-in for the handset's device object OddtCom.dll, one COM object with a backlight, a registry
// and an ambient light sensor interface. Under Mono a [ComImport] class cannot be created, and
// another assembly cannot implement the page's internal interfaces, so the object that the App
// stores is this proxy's transparent proxy: a cast to an interface whose GUID the device knows
// succeeds, and each call runs the device's method of the same name.
namespace OddtCom
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;

    public class Device : RealProxy, IRemotingTypeInfo
    {
        public const string MaxBrightnessEntry = "HKEY_LOCAL_MACHINE\\Drivers\\BuiltIn\\Backlight\\MaxBrightness";
        public const string MinBrightnessEntry = "HKEY_LOCAL_MACHINE\\Drivers\\BuiltIn\\Backlight\\MinBrightness";

        private static readonly string[] InterfaceGuids =
        {
            "2DF80FED-2429-4BD5-8FCE-E65DB2E08862", // backlight
            "AC135540-71A4-494F-ADE5-5C2BF803E405", // registry
            "6E37758B-6767-4182-870A-F4E00985432E", // ambient light sensor
        };

        private uint alsReading;

        public Device()
            : base(typeof(IDisposable))
        {
            Registry[MaxBrightnessEntry] = 100;
            Registry[MinBrightnessEntry] = 10;
        }

        /// <summary>Integer values by full entry path, the value name being the last segment.</summary>
        public Dictionary<string, uint> Registry { get; } = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);

        public bool AlsCompensationMode { get; set; }

        public int ExPowerBrightness { get; set; } = 50;

        public bool ExPowerEnabled { get; set; } = true;

        public int BatteryBrightness { get; set; } = 50;

        public bool BatteryEnabled { get; set; } = true;

        public int LedKeyLevel { get; set; }

        public bool SensorOpen { get; private set; }

        /// <summary>The light that the sensor sees; with compensation on the driver follows it.</summary>
        public uint AlsReading
        {
            get
            {
                return alsReading;
            }
            set
            {
                alsReading = value;
                Compensate();
            }
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInterface && Array.IndexOf(InterfaceGuids, fromType.GUID.ToString().ToUpperInvariant()) >= 0;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            MethodInfo method = GetType().GetMethod(call.MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
            try
            {
                if (method == null)
                {
                    throw new COMException(call.MethodName + " is not implemented.", unchecked((int)0x80004001));
                }
                object result = method.Invoke(this, args);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e is TargetInvocationException ? e.InnerException : e, call);
            }
        }

        // Backlight interface.
        public void GetALSCompensationMode(out bool bAlsCompMode)
        {
            bAlsCompMode = AlsCompensationMode;
        }

        public void SetALSCompensationMode(bool bAlsCompMode)
        {
            AlsCompensationMode = bAlsCompMode;
            Compensate();
        }

        public void GetCurrentLevel(out int dwBrightness_ExPower, out bool fEnable_ExPower, out int dwBrightness_Battery, out bool fEnable_Battery)
        {
            dwBrightness_ExPower = ExPowerBrightness;
            fEnable_ExPower = ExPowerEnabled;
            dwBrightness_Battery = BatteryBrightness;
            fEnable_Battery = BatteryEnabled;
        }

        public void SetCurrentLevel(int dwBrightness_ExPower, bool fEnable_ExPower, int dwBrightness_Battery, bool fEnable_Battery)
        {
            ExPowerBrightness = dwBrightness_ExPower;
            ExPowerEnabled = fEnable_ExPower;
            BatteryBrightness = dwBrightness_Battery;
            BatteryEnabled = fEnable_Battery;
            Compensate();
        }

        public void SetLEDKeyLevel(int dwBrightness)
        {
            LedKeyLevel = dwBrightness;
        }

        // Registry interface.
        public void GetIntValue(string szRegistryEntry, out uint dwRegistryValue)
        {
            if (!Registry.TryGetValue(szRegistryEntry, out dwRegistryValue))
            {
                // HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND), as the registry answers for a missing value.
                throw new COMException(szRegistryEntry + " not found.", unchecked((int)0x80070002));
            }
        }

        // Ambient light sensor interface.
        public void Open()
        {
            SensorOpen = true;
        }

        public void Close()
        {
            SensorOpen = false;
        }

        public void Read(out uint alsValue)
        {
            if (!SensorOpen)
            {
                // HRESULT_FROM_WIN32(ERROR_NOT_READY)
                throw new COMException("The sensor is not open.", unchecked((int)0x80070015));
            }
            alsValue = AlsReading;
        }

        /// <summary>With compensation on, the driver sets both levels from the reading, within the limits.</summary>
        private void Compensate()
        {
            if (!AlsCompensationMode)
            {
                return;
            }
            long level = AlsReading;
            if (Registry.TryGetValue(MaxBrightnessEntry, out uint max))
            {
                level = Math.Min(level, max);
            }
            if (Registry.TryGetValue(MinBrightnessEntry, out uint min))
            {
                level = Math.Max(level, min);
            }
            ExPowerBrightness = BatteryBrightness = (int)level;
        }
    }
}
