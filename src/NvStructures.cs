/*
 * Defines managed mirrors of native driver structures for GPU clocks, performance states, power,
 * thermal, memory and cooler data, with layouts pinned by StructLayout and MarshalAs so they
 * marshal to and from native code byte for byte. Each versioned struct has a CreateObject factory
 * that builds its version word by OR-ing a VERSIONn constant with Marshal.SizeOf of the struct,
 * and allocates every inline array at its SizeConst length. A default-constructed struct has a
 * zero version word and null arrays, so instances meant for native calls should come from
 * CreateObject. NvAPI_STATUS.OK is the success code to compare returns against.
 */
namespace GraphicsCard
{
    using System.Runtime.InteropServices;

    internal static class NvAPI_CONST
    {
        /// <summary>
        /// The version number sits in the upper 16 bits, leaving the low 16 bits for the struct
        /// size that CreateObject ORs in; a struct of 0x10000 bytes or more would spill its size
        /// into the version bits.
        /// </summary>
        public const int VERSION1 = 0x10000;
        public const int VERSION2 = 0x20000;
        public const int VERSION3 = 0x30000;

        public const int MAX_PHYSICAL_GPUS = 64;
        public const int SHORT_STRING_MAX = 64;
        public const int MAX_THERMAL_SENSORS_PER_GPU = 3;
        public const int MAX_CLOCK_FREQUENCIES = 3;
        public const int MAX_GPU_CLOCKS = 32;
        /// <summary>
        /// Equals NV_GPU_PUBLIC_CLOCK_ID.UNDEFINED (32), so every defined clock id is a valid index
        /// into NV_GPU_CLOCK_FREQUENCIES_V1.domain.
        /// </summary>
        public const int MAX_GPU_PUBLIC_CLOCKS = 32;
        public const int MAX_GPU_PERF_CLOCKS = 32;
        public const int MAX_GPU_PERF_VOLTAGES = 16;
        public const int MAX_GPU_PERF_PSTATES = 16;
        /// <summary>
        /// These three limits set the fixed array lengths inside NV_GPU_PERF_PSTATE and
        /// NV_GPU_PERF_PSTATES20_INFO_V2, so changing one changes both structs' sizes and version
        /// words.
        /// </summary>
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
    /// Each pstate is 456 bytes: 4 for pstate_id, 4 for is_editable, 8 clock entries of 44 bytes
    /// and 4 base-voltage entries of 24 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_PERF_PSTATE
    {
        /// <summary>
        /// The enum is int-backed, so it takes 4 bytes in the layout.
        /// </summary>
        public NV_GPU_PERF_PSTATE_ID pstate_id;
        public uint is_editable;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_GPU_PSTATE20_CLOCKS)]
        public NV_GPU_PSTATE20_CLOCK_ENTRY[] clocks;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_GPU_PSTATE20_BASE_VOLTAGES)]
        public NV_GPU_PSTATE20_BASE_VOLTAGE_ENTRY[] base_voltages;
    }

    internal enum NV_GPU_PERF_PSTATE_ID
    {
        P0 = 0
    }

    /// <summary>
    /// Every pstate is sent at full size, so CreateObject fills each one's clocks and voltages too.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_PERF_PSTATES20_INFO_V2
    {
        /// <summary>
        /// Set by CreateObject to 0x20EB8, VERSION2 OR-ed with the 3768-byte struct size.
        /// </summary>
        public uint version;
        public uint flags;
        /// <summary>
        /// These counts are separate from the array lengths, which always stay at 8 pstates, 8
        /// clocks and 4 base voltages; the counts are whatever the fields hold.
        /// </summary>
        public uint num_pstates;
        public uint num_clocks;
        public uint num_base_voltages;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_GPU_PSTATE20_PSTATES)]
        public NV_GPU_PERF_PSTATE[] pstates;
        /// <summary>
        /// Sits after the 8-element pstates array at byte offset 3668, so its offset depends on the
        /// full pstate size above it.
        /// </summary>
        public uint num_ov_voltages;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_GPU_PSTATE20_BASE_VOLTAGES)]
        public NV_GPU_PSTATE20_BASE_VOLTAGE_ENTRY[] ov_voltages;

        public static NV_GPU_PERF_PSTATES20_INFO_V2 CreateObject()
        {
            NV_GPU_PERF_PSTATES20_INFO_V2 obj = new NV_GPU_PERF_PSTATES20_INFO_V2();
            // Size trace: 20 bytes of header fields, plus 8 × 456 for pstates, plus 4 for
            // num_ov_voltages, plus 4 × 24 for ov_voltages, gives 3768 = 0xEB8, so version becomes
            // 0x20EB8.
            obj.version = (uint)(NvAPI_CONST.VERSION2 | Marshal.SizeOf(typeof(NV_GPU_PERF_PSTATES20_INFO_V2)));
            obj.pstates = new NV_GPU_PERF_PSTATE[NvAPI_CONST.MAX_GPU_PSTATE20_PSTATES];
            for (int i = 0; i < obj.pstates.Length; ++i)
            {
                obj.pstates[i].clocks = new NV_GPU_PSTATE20_CLOCK_ENTRY[NvAPI_CONST.MAX_GPU_PSTATE20_CLOCKS];
                obj.pstates[i].base_voltages = new NV_GPU_PSTATE20_BASE_VOLTAGE_ENTRY[NvAPI_CONST.MAX_GPU_PSTATE20_BASE_VOLTAGES];
            }
            obj.ov_voltages = new NV_GPU_PSTATE20_BASE_VOLTAGE_ENTRY[NvAPI_CONST.MAX_GPU_PSTATE20_BASE_VOLTAGES];
            return obj;
        }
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

    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_POWER_INFO_ENTRY
    {
        /// <summary>
        /// The entry is eleven 4-byte fields, 44 bytes in all, and the unknown fields hold their
        /// places so that min_power, default_power and max_power land at offsets 12, 24 and 36.
        /// </summary>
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
    internal struct NV_GPU_POWER_INFO_V1
    {
        public uint version;
        /// <summary>
        /// The two flag bytes and two padding bytes fill one 4-byte slot, so entries begins at
        /// offset 8.
        /// </summary>
        public byte valid;
        public byte count;
        public byte padding1;
        public byte padding2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_POWER_ENTRIES_PER_GPU)]
        public NV_GPU_POWER_INFO_ENTRY[] entries;

        public static NV_GPU_POWER_INFO_V1 CreateObject()
        {
            NV_GPU_POWER_INFO_V1 obj = new NV_GPU_POWER_INFO_V1();
            // Size is 8 header bytes plus 4 × 44 for entries, 184 = 0xB8, so version becomes
            // 0x100B8.
            obj.version = (uint)(NvAPI_CONST.VERSION1 | Marshal.SizeOf(typeof(NV_GPU_POWER_INFO_V1)));
            obj.entries = new NV_GPU_POWER_INFO_ENTRY[NvAPI_CONST.MAX_POWER_ENTRIES_PER_GPU];
            return obj;
        }
    }
    
    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_POWER_STATUS_ENTRY
    {
        public uint unknown1;
        public uint unknown2;
        /// <summary>
        /// The power reading is at offset 8 within each 16-byte entry.
        /// </summary>
        public uint power;
        public uint unknown3;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_POWER_STATUS_V1
    {
        public uint version;
        public uint count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_POWER_ENTRIES_PER_GPU)]
        public NV_GPU_POWER_STATUS_ENTRY[] entries;

        public static NV_GPU_POWER_STATUS_V1 CreateObject()
        {
            NV_GPU_POWER_STATUS_V1 obj = new NV_GPU_POWER_STATUS_V1();
            // Size is 8 header bytes plus 4 × 16 for entries, 72 = 0x48, so version becomes
            // 0x10048.
            obj.version = (uint)(NvAPI_CONST.VERSION1 | Marshal.SizeOf(typeof(NV_GPU_POWER_STATUS_V1)));
            obj.entries = new NV_GPU_POWER_STATUS_ENTRY[NvAPI_CONST.MAX_POWER_ENTRIES_PER_GPU];
            return obj;
        }
    }

    /// <summary>
    /// The enum plus five uints make a 24-byte entry, the stride used by both base_voltages and
    /// ov_voltages.
    /// </summary>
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
    /// Explicit offsets let two views of the frequency share storage; the entry ends at byte 44,
    /// which is the stride used in the pstate clocks array.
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
        /// freq and freq_min share offset 24, so writing either one changes the other; read the one
        /// that matches the entry's use.
        /// </summary>
        [FieldOffset(24)]
        public uint freq;
        
        [FieldOffset(24)]
        public uint freq_min;

        /// <summary>
        /// freq_max has its own slot at 28, so it is only meaningful alongside the freq_min view of
        /// offset 24.
        /// </summary>
        [FieldOffset(28)]
        public uint freq_max;

        /// <summary>
        /// The voltage part starts at 32, after the two 4-byte frequency slots.
        /// </summary>
        [FieldOffset(32)]
        public NV_GPU_PERF_VOLTAGE_INFO_DOMAIN_ID domain_id;

        [FieldOffset(36)]
        public uint voltage_min;

        [FieldOffset(40)]
        public uint voltage_max;
    }

    /// <summary>
    /// Values are indices, not a dense sequence: MEMORY = 4 reads domain[4] and VIDEO = 8 reads
    /// domain[8].
    /// </summary>
    internal enum NV_GPU_PUBLIC_CLOCK_ID
    {
        GRAPHICS = 0,
        MEMORY = 4,
        PROCESSOR = 7,
        VIDEO = 8,
        /// <summary>
        /// 32 is one past the last valid index of the 32-element domain array.
        /// </summary>
        UNDEFINED = 32
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_PUBLIC_CLOCK_INFO
    {
        /// <summary>
        /// Each domain slot is 8 bytes, so the 32-slot array spans 256 bytes.
        /// </summary>
        public uint is_present;
        public uint frequency;
    }

    /// <summary>
    /// The domain array is indexed by NV_GPU_PUBLIC_CLOCK_ID; frequencies are in kHz.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_CLOCK_FREQUENCIES_V1
    {
        public uint version;
        public NV_GPU_CLOCK_FREQUENCIES_CLOCK_TYPE clock_type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_GPU_PUBLIC_CLOCKS)]
        public NV_GPU_PUBLIC_CLOCK_INFO[] domain;

        public static NV_GPU_CLOCK_FREQUENCIES_V1 CreateObject()
        {
            NV_GPU_CLOCK_FREQUENCIES_V1 obj = new NV_GPU_CLOCK_FREQUENCIES_V1();
            // Size is 4 for version, 4 for the int-backed clock_type and 32 × 8 for domain, 264 =
            // 0x108, so version becomes 0x10108.
            obj.version = (uint)(NvAPI_CONST.VERSION1 | Marshal.SizeOf(typeof(NV_GPU_CLOCK_FREQUENCIES_V1)));
            obj.domain = new NV_GPU_PUBLIC_CLOCK_INFO[NvAPI_CONST.MAX_GPU_PUBLIC_CLOCKS];
            return obj;
        }
    }
    
    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_THERMAL_INFO_ENTRY
    {
        /// <summary>
        /// Six uints make a 24-byte entry.
        /// </summary>
        public uint controller;
        public uint unknown;
        public uint min_temperature;
        public uint default_temperature;
        public uint max_temperature;
        public uint default_flags;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_THERMAL_INFO_V2
    {
        public uint version;
        /// <summary>
        /// As in the power info struct, the two bytes plus two padding bytes keep entries at offset
        /// 8.
        /// </summary>
        public byte count;
        public byte flags;
        public byte padding1;
        public byte padding2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_THERMAL_ENTRIES_PER_GPU)]
        public NV_GPU_THERMAL_INFO_ENTRY[] entries;

        public static NV_GPU_THERMAL_INFO_V2 CreateObject()
        {
            NV_GPU_THERMAL_INFO_V2 obj = new NV_GPU_THERMAL_INFO_V2();
            // Size is 8 header bytes plus 4 × 24, 104 = 0x68, so version becomes 0x20068.
            obj.version = (uint)(NvAPI_CONST.VERSION2 | Marshal.SizeOf(typeof(NV_GPU_THERMAL_INFO_V2)));
            obj.entries = new NV_GPU_THERMAL_INFO_ENTRY[NvAPI_CONST.MAX_THERMAL_ENTRIES_PER_GPU];
            return obj;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_THERMAL_LIMIT_ENTRY
    {
        /// <summary>
        /// Three uints make a 12-byte entry.
        /// </summary>
        public uint controller;
        public uint value;
        public uint flags;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_THERMAL_LIMIT_V2
    {
        public uint version;
        public uint flags;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_THERMAL_ENTRIES_PER_GPU)]
        public NV_GPU_THERMAL_LIMIT_ENTRY[] entries;

        public static NV_GPU_THERMAL_LIMIT_V2 CreateObject()
        {
            NV_GPU_THERMAL_LIMIT_V2 obj = new NV_GPU_THERMAL_LIMIT_V2();
            // Size is 8 header bytes plus 4 × 12, 56 = 0x38, so version becomes 0x20038.
            obj.version = (uint)(NvAPI_CONST.VERSION2 | Marshal.SizeOf(typeof(NV_GPU_THERMAL_LIMIT_V2)));
            obj.entries = new NV_GPU_THERMAL_LIMIT_ENTRY[NvAPI_CONST.MAX_THERMAL_ENTRIES_PER_GPU];
            return obj;
        }
    }
    
    /// <summary>
    /// The sensor is five 4-byte fields, 20 bytes, and its temperatures are signed ints, unlike the
    /// uint temperatures in NV_GPU_THERMAL_INFO_ENTRY.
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

    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_THERMAL_SETTINGS_V2
    {
        public uint version;
        public uint count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_THERMAL_SENSORS_PER_GPU)]
        public NV_GPU_THERMAL_SENSOR[] sensors;

        public static NV_GPU_THERMAL_SETTINGS_V2 CreateObject()
        {
            NV_GPU_THERMAL_SETTINGS_V2 obj = new NV_GPU_THERMAL_SETTINGS_V2();
            // Size is 8 header bytes plus 3 × 20 for sensors, 68 = 0x44, so version becomes
            // 0x20044.
            obj.version = (uint)(NvAPI_CONST.VERSION2 | Marshal.SizeOf(typeof(NV_GPU_THERMAL_SETTINGS_V2)));
            obj.sensors = new NV_GPU_THERMAL_SENSOR[NvAPI_CONST.MAX_THERMAL_SENSORS_PER_GPU];
            return obj;
        }
    }

    internal enum NV_THERMAL_TARGET
    {
        /// <summary>
        /// GPU (1) and MEMORY (2) are single bits, and ALL (15) has all four low bits set, so these
        /// values can be tested as flags.
        /// </summary>
        GPU = 1,
        MEMORY = 2,
        ALL = 15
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
        /// The enum is int-backed, so -1 is stored as 0xFFFFFFFF in the marshalled field.
        /// </summary>
        UNKNOWN = -1
    }

    internal enum NvCoolerActivityLevel
    {
        NVAPI_INACTIVE = 0,
        NVAPI_ACTIVE = 1
    }

    /// <summary>
    /// Sizes in KB.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_DISPLAY_DRIVER_MEMORY_INFO_V3
    {
        public uint version;
        public uint dedicated_video_memory;
        public uint available_dedicated_video_memory;
        public uint system_video_memory;
        public uint shared_system_memory;
        public uint cur_available_dedicated_video_memory;
        public uint dedicated_video_memory_evictions_size;
        public uint dedicated_video_memory_eviction_count;

        public static NV_DISPLAY_DRIVER_MEMORY_INFO_V3 CreateObject()
        {
            NV_DISPLAY_DRIVER_MEMORY_INFO_V3 obj = new NV_DISPLAY_DRIVER_MEMORY_INFO_V3();
            // No arrays here; eight uints make 32 = 0x20 bytes, so version becomes 0x30020.
            obj.version = (uint)(NvAPI_CONST.VERSION3 | Marshal.SizeOf(typeof(NV_DISPLAY_DRIVER_MEMORY_INFO_V3)));
            return obj;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_COOLER_SETTINGS_V1
    {
        public uint version;
        /// <summary>
        /// count is its own field; the coolers array stays at its fixed length of 3 regardless of
        /// its value.
        /// </summary>
        public uint count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_COOLER_PER_GPU)]
        public NV_GPU_COOLER_SETTINGS_ITEM[] coolers;

        public static NV_GPU_COOLER_SETTINGS_V1 CreateObject()
        {
            NV_GPU_COOLER_SETTINGS_V1 obj = new NV_GPU_COOLER_SETTINGS_V1();
            obj.version = (uint)(NvAPI_CONST.VERSION1 | Marshal.SizeOf(typeof(NV_GPU_COOLER_SETTINGS_V1)));
            obj.coolers = new NV_GPU_COOLER_SETTINGS_ITEM[NvAPI_CONST.MAX_COOLER_PER_GPU];
            return obj;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_COOLER_LEVELS_V1
    {
        /// <summary>
        /// This struct has no count field, so coolers starts right after version at offset 4.
        /// </summary>
        public uint version;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_COOLER_PER_GPU)]
        public NV_GPU_COOLER_LEVELS_ITEM[] coolers;

        public static NV_GPU_COOLER_LEVELS_V1 CreateObject()
        {
            NV_GPU_COOLER_LEVELS_V1 obj = new NV_GPU_COOLER_LEVELS_V1();
            obj.version = (uint)(NvAPI_CONST.VERSION1 | Marshal.SizeOf(typeof(NV_GPU_COOLER_LEVELS_V1)));
            obj.coolers = new NV_GPU_COOLER_LEVELS_ITEM[NvAPI_CONST.MAX_COOLER_PER_GPU];
            return obj;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_FAN_COOLERS_STATUS_V1
    {
        public uint version;
        public uint count;
        /// <summary>
        /// The eight reserved uints hold their places so that entries starts at offset 40.
        /// </summary>
        public uint reserved1;
        public uint reserved2;
        public uint reserved3;
        public uint reserved4;
        public uint reserved5;
        public uint reserved6;
        public uint reserved7;
        public uint reserved8;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_FAN_COOLER_ENTRIES_PER_GPU)]
        public NV_GPU_FAN_COOLERS_STATUS_ENTRY[] entries;

        public static NV_GPU_FAN_COOLERS_STATUS_V1 CreateObject()
        {
            NV_GPU_FAN_COOLERS_STATUS_V1 obj = new NV_GPU_FAN_COOLERS_STATUS_V1();
            obj.version = (uint)(NvAPI_CONST.VERSION1 | Marshal.SizeOf(typeof(NV_GPU_FAN_COOLERS_STATUS_V1)));
            obj.entries = new NV_GPU_FAN_COOLERS_STATUS_ENTRY[NvAPI_CONST.MAX_FAN_COOLER_ENTRIES_PER_GPU];
            return obj;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NV_GPU_FAN_COOLERS_CONTROL_V1
    {
        public uint version;
        public uint flags;
        /// <summary>
        /// Here the extra flags field comes before count, so after the eight reserved uints entries
        /// starts at offset 44, not 40 as in the status struct.
        /// </summary>
        public uint count;
        public uint reserved1;
        public uint reserved2;
        public uint reserved3;
        public uint reserved4;
        public uint reserved5;
        public uint reserved6;
        public uint reserved7;
        public uint reserved8;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = NvAPI_CONST.MAX_FAN_COOLER_ENTRIES_PER_GPU)]
        public NV_GPU_FAN_COOLERS_CONTROL_ENTRY[] entries;

        public static NV_GPU_FAN_COOLERS_CONTROL_V1 CreateObject()
        {
            NV_GPU_FAN_COOLERS_CONTROL_V1 obj = new NV_GPU_FAN_COOLERS_CONTROL_V1();
            obj.version = (uint)(NvAPI_CONST.VERSION1 | Marshal.SizeOf(typeof(NV_GPU_FAN_COOLERS_CONTROL_V1)));
            obj.entries = new NV_GPU_FAN_COOLERS_CONTROL_ENTRY[NvAPI_CONST.MAX_FAN_COOLER_ENTRIES_PER_GPU];
            return obj;
        }
    }

}
