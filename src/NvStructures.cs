namespace GraphicsCard
{
    using System.Runtime.InteropServices;

    internal static class NvAPI_CONST
    {
        /// <summary>
        /// Version tags sit in the upper 16 bits, e.g. VERSION2 = 0x20000 = 2 &lt;&lt; 16; a caller
        /// combines one with a structure's byte size in the low bits.
        /// </summary>
        public const int VERSION1 = (int)0x10000;
        public const int VERSION2 = (int)0x20000;
        public const int VERSION3 = (int)0x30000;

        public const int MAX_PHYSICAL_GPUS = 64;
        public const int SHORT_STRING_MAX = 64;
        public const int MAX_THERMAL_SENSORS_PER_GPU = 3;
        public const int MAX_CLOCK_FREQUENCIES = 3;
        public const int MAX_GPU_CLOCKS = 32;
        public const int MAX_GPU_PUBLIC_CLOCKS = 32;
        public const int MAX_GPU_PERF_CLOCKS = 32;
        public const int MAX_GPU_PERF_VOLTAGES = 16;
        public const int MAX_GPU_PERF_PSTATES = 16;
        public const int MAX_GPU_PSTATE20_PSTATES = 8;
        public const int MAX_GPU_PSTATE20_CLOCKS = 8;
        public const int MAX_GPU_PSTATE20_BASE_VOLTAGES = 4;
        public const int MAX_COOLER_PER_GPU = 3;
        public const int MAX_POWER_ENTRIES_PER_GPU = 4;
        public const int MAX_THERMAL_ENTRIES_PER_GPU = 4;
        public const int MAX_FAN_COOLER_ENTRIES_PER_GPU = 32;
    }
    
    internal static class NvAPI_STATUS
    {
        public const int OK = 0;
    }
    
    /// <summary>
    /// Sequential layout, so field order must not change: the unmanaged side reads these fields by
    /// position.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_PERF_PSTATE
    {
        public NV_GPU_PERF_PSTATE_ID pstate_id;
        public uint is_editable;
        
        /// <summary>
        /// ByValArray marshals exactly SizeConst elements inline, so the array must hold 8 clock
        /// entries or marshalling fails; unused slots are still sent.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_GPU_PSTATE20_CLOCKS)]
        public NV_GPU_PSTATE20_CLOCK_ENTRY[] clocks;

        /// <summary>
        /// Must hold exactly 4 entries for the same inline layout reason.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_GPU_PSTATE20_BASE_VOLTAGES)]
        public NV_GPU_PSTATE20_BASE_VOLTAGE_ENTRY[] base_voltages;
    }

    internal enum NV_GPU_PERF_PSTATE20_CLOCK_TYPE_ID
    {
        SINGLE = 0,
        RANGE = 1
    }

    internal enum NV_GPU_PERF_VOLTAGE_INFO_DOMAIN_ID
    {
        CORE = 0,
        UNDEFINED = 16
    }

    /// <summary>
    /// Fields named unknown keep the unmanaged offsets of min_power, default_power and max_power;
    /// removing any shifts every later field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_POWER_INFO_ENTRY
    {
        public uint pstate;
        public uint unknown1;
        public uint unknown2;
        public uint min_power;
        public uint unknown3;
        public uint unknown4;
        public uint default_power;
        public uint unknown5;
        public uint unknown6;
        public uint max_power;
        public uint unknown7;
    }
    
    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_POWER_STATUS_ENTRY
    {
        public uint unknown1;
        public uint unknown2;
        public uint power;
        public uint unknown3;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_PSTATE20_BASE_VOLTAGE_ENTRY
    {
        public NV_GPU_PERF_VOLTAGE_INFO_DOMAIN_ID domain_id;
        public uint is_editable;
        public uint voltage;
        public uint voltage_delta;
        public uint voltage_delta_min;
        public uint voltage_delta_max;
    }
    
    /// <summary>
    /// Explicit offsets let freq and freq_min share offset 24: a SINGLE clock uses freq, a RANGE
    /// clock uses freq_min with freq_max at 28.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct NV_GPU_PSTATE20_CLOCK_ENTRY
    {
        [FieldOffset(0)]
        public NV_GPU_PUBLIC_CLOCK_ID clock_id;

        [FieldOffset(4)]
        public NV_GPU_PERF_PSTATE20_CLOCK_TYPE_ID type_id;

        [FieldOffset(8)]
        public uint is_editable;

        [FieldOffset(12)]
        public int freq_delta;

        [FieldOffset(16)]
        public int freq_delta_min;

        [FieldOffset(20)]
        public int freq_delta_max;

        /// <summary>
        /// Same storage as freq_min; writing either field overwrites the other.
        /// </summary>
        [FieldOffset(24)]
        public uint freq;
        
        [FieldOffset(24)]
        public uint freq_min;

        [FieldOffset(28)]
        public uint freq_max;

        /// <summary>
        /// Offsets 32 to 40 carry the voltage domain and bounds, read when type_id is RANGE; the
        /// entry spans 44 bytes.
        /// </summary>
        [FieldOffset(32)]
        public NV_GPU_PERF_VOLTAGE_INFO_DOMAIN_ID domain_id;

        [FieldOffset(36)]
        public uint voltage_min;

        [FieldOffset(40)]
        public uint voltage_max;
    }

    internal enum NV_GPU_PUBLIC_CLOCK_ID
    {
        GRAPHICS = 0,
        MEMORY = 4,
        PROCESSOR = 7,
        VIDEO = 8,
        UNDEFINED = 32
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_PUBLIC_CLOCK_INFO
    {
        public uint is_present;
        public uint frequency;
    }
    
    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_THERMAL_INFO_ENTRY
    {
        public uint controller;
        public uint unknown;
        public uint min_temperature;
        public uint default_temperature;
        public uint max_temperature;
        public uint default_flags;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_THERMAL_LIMIT_ENTRY
    {
        public uint controller;
        public uint value;
        public uint flags;
    }
    
    /// <summary>
    /// Temperatures are signed int, unlike the uint fields of the thermal entry structures.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_THERMAL_SENSOR
    {
        public NV_THERMAL_CONTROLLER controller;
        public int default_min_temperature;
        public int default_max_temperature;
        public int current_temperature;
        public NV_THERMAL_TARGET target;
    }
    
    internal enum NV_THERMAL_CONTROLLER
    {
        NONE = 0,
        GPU_INTERNAL = 1,
        ADM1032 = 2,
        MAX6649 = 3,
        MAX1617 = 4,
        LM99 = 5,
        LM89 = 6,
        LM64 = 7,
        ADT7473 = 8,
        SBMAX6649 = 9,
        VBIOSEVT = 10,
        OS = 11,
        /// <summary>
        /// -1 needs the enum's signed int base type.
        /// </summary>
        UNKNOWN = -1
    }

    internal enum NvCoolerActivityLevel
    {
        NVAPI_INACTIVE = 0,
        NVAPI_ACTIVE = 1
    }

}
