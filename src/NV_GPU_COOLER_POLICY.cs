namespace GraphicsCard
{
    /// <summary>
    /// Policy values are single bits, so they can be compared against one named value.
    /// </summary>
    enum NV_GPU_COOLER_POLICY
    {
        NONE = 0x00000000,
        MANUAL = 0x00000001, // The fan is working under a fixed Tach, user mode
        PERF = 0x00000002, // Fan heavily depend on GPU load, Tach output acording to GPU temperature and load
        TEMPERATURE_DISCRETE = 0x00000004, // Discrete fan curve acording to GPU temperature
        TEMPERATURE_CONTINUOUS = 0x00000008, //internal data
        HYBRID = 0x00000010, // not a separated HW thermal control, it mixed H/W and SW thermal control
        AUTO = 0x00000020, // auto/driver controlled
    }
}
