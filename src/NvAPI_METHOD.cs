using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace GraphicsCard
{
    /// <summary>
    /// Binds NvAPI functions to static delegate fields once, the first time the class is used;
    /// fields whose lookup fails keep null.
    /// </summary>
    internal static class NvAPI_METHOD
    {
        #region NvAPI method definitions

        /// <summary>
        /// This import needs nvapi64.dll to be present; without it the first call throws, and
        /// because that call is in the static constructor the type becomes unusable.
        /// </summary>
        [DllImport("nvapi64.dll", EntryPoint = "nvapi_QueryInterface")]
        public static extern IntPtr QueryInterface(UInt32 interface_id);

        // Holds the NvAPI interface id of the function a field is bound to
        [AttributeUsage(AttributeTargets.Field)]
        public class FunctionIdAttribute : Attribute
        {
            /// <summary>
            /// The id is the NvAPI interface id passed to QueryInterface when fields are bound.
            /// </summary>
            public FunctionIdAttribute(UInt32 id) { this.Id = id; }
            public UInt32 Id { get; private set; }
        }

        // Retrieves the display device handle
        public delegate Int32 EnumNvidiaDisplayHandle_Delegate(UInt32 index, ref IntPtr display_handle);
        [FunctionId(0x9ABDD40Du)]
        public static EnumNvidiaDisplayHandle_Delegate EnumNvidiaDisplayHandle;

        // Initializes the NvAPI library
        public delegate Int32 InitializeDelegate();

        // Gets the list of GPU handles the selected display name maps to
        public delegate Int32 GetPhysicalGPUsFromDisplay_Delegate(IntPtr display_handle, IntPtr[] gpu_handles, ref UInt32 gpu_count);
        [FunctionId(0x34EF9506u)]
        public static GetPhysicalGPUsFromDisplay_Delegate GetPhysicalGPUsFromDisplay;

        // Enums nvidia gpus present in the system
        public delegate Int32 EnumPhysicalGPUs_Delegate(IntPtr[] gpu_handles, ref UInt32 gpu_count);
        [FunctionId(0xE5AC921Fu)]
        public static EnumPhysicalGPUs_Delegate EnumPhysicalGPUs;

        // Gets the GPU bus ID
        public delegate int GPU_GetBusId_Delegate(IntPtr handle, ref Int32 bus_id);
        [FunctionId(0x1BE0B8E5u)]
        public static GPU_GetBusId_Delegate GPU_GetBusId;

        // Gets the GPU name (and other info)
        public delegate int GPU_GetFullName_Delegate(IntPtr handle, byte[] name);
        [FunctionId(0xCEEE8E9Fu)]
        public static GPU_GetFullName_Delegate GPU_GetFullName;

        // Gets the GPU physical framebuffer memory size
        public delegate int GPU_GetFrameBufferSize_Delegate(IntPtr handle, ref UInt32 memory_size);
        [FunctionId(0x46FBEB03u)]
        public static GPU_GetFrameBufferSize_Delegate GPU_GetPhysicalFrameBufferSize;

        // Gets the GPU virtual framebuffer memory size
        [FunctionId(0x5A04B644u)]
        public static GPU_GetFrameBufferSize_Delegate GPU_GetVirtualFrameBufferSize;

        // Get the GPU thermal info
        public delegate int GPU_GetThermalSettings_Delegate(IntPtr handle, NV_THERMAL_TARGET sensor_index, ref NV_GPU_THERMAL_SETTINGS_V2 thermal_settings);
        [FunctionId(0xE3640A56u)]
        public static GPU_GetThermalSettings_Delegate GPU_GetThermalSettings;

        // Gets the GPU fan tachometer reading
        public delegate int GPU_GetTachReading_Delegate(IntPtr gpu_handle, ref Int32 value);
        [FunctionId(0x5F608315u)]
        public static GPU_GetTachReading_Delegate GPU_GetTachReading;

        // Gets the clock frequency info
        public delegate int GPU_GetAllClockFrequencies_Delegate(IntPtr gpu_handle, ref NV_GPU_CLOCK_FREQUENCIES_V1 clocks);
        [FunctionId(0xDCB616C3u)]
        public static GPU_GetAllClockFrequencies_Delegate GPU_GetAllClockFrequencies;

        // Gets the performance state info, including frequency and voltage
        public delegate int GPU_Pstates20_Delegate(IntPtr gpu_handle, ref NV_GPU_PERF_PSTATES20_INFO_V2 pstates20);
        [FunctionId(0x6FF81213)]
        public static GPU_Pstates20_Delegate GPU_GetPstates20;

        // Sets the performance state info, including frequency and voltage
        [FunctionId(0x0F4DAE6B)]
        public static GPU_Pstates20_Delegate GPU_SetPstates20;

        // Gets the display driver memory info
        public delegate int GPU_GetMemoryInfo_Delegate(IntPtr gpu_handle, ref NV_DISPLAY_DRIVER_MEMORY_INFO_V3 memory_info);
        [FunctionId(0x774AA982u)]
        public static GPU_GetMemoryInfo_Delegate GPU_GetMemoryInfo;

        // Gets the client power policies capabilities, such as min/max power values.
        public delegate int GPU_ClientPowerPoliciesInfo_Delegate(IntPtr gpu_handle, ref NV_GPU_POWER_INFO_V1 power_info);
        [FunctionId(0x34206D86u)]
        public static GPU_ClientPowerPoliciesInfo_Delegate GPU_ClientPowerPoliciesGetInfo;

        // Gets the client power policies status, such as current and target power values, in percentage.
        public delegate int GPU_ClientPowerPoliciesStatus_Delegate(IntPtr gpu_handle, ref NV_GPU_POWER_STATUS_V1 power_status);
        [FunctionId(0x70916171u)]
        public static GPU_ClientPowerPoliciesStatus_Delegate GPU_ClientPowerPoliciesGetStatus;

        // Sets the client power policies status/target value, in percentage.
        [FunctionId(0xAD95F5EDu)]
        public static GPU_ClientPowerPoliciesStatus_Delegate GPU_ClientPowerPoliciesSetStatus;

        // Gets the client thermal policies information, such as temperature targets.
        public delegate int GPU_ClientThermalPoliciesInfo_Delegate(IntPtr gpu_handle, ref NV_GPU_THERMAL_INFO_V2 thermal_info);
        [FunctionId(0x0D258BB5u)]
        public static GPU_ClientThermalPoliciesInfo_Delegate GPU_ClientThermalPoliciesGetInfo;

        // Gets the client thermal policies limit (temperature target), in celsius.
        public delegate int GPU_ClientThermalPoliciesLimit_Delegate(IntPtr gpu_handle, ref NV_GPU_THERMAL_LIMIT_V2 thermal_status);
        [FunctionId(0xE9C425A1u)]
        public static GPU_ClientThermalPoliciesLimit_Delegate GPU_ClientThermalPoliciesGetLimit;

        // Sets the client thermal policies limit (temperature target), in celsius.
        [FunctionId(0x34C0B13Du)]
        public static GPU_ClientThermalPoliciesLimit_Delegate GPU_ClientThermalPoliciesSetLimit;

        // Retrieves the GPU cooler (fans) information, including fan target, range, current speed and fan control mode used.
        public delegate int GPU_GetCoolerSettings_Delegate(IntPtr gpu_handle, NV_GPU_COOLER_TARGET cooler_target, ref NV_GPU_COOLER_SETTINGS_V1 cooler_settings);
        [FunctionId(0xDA141340u)]
        public static GPU_GetCoolerSettings_Delegate GPU_GetCoolerSettings;

        // Sets the GPU cooler (fans) levels.
        public delegate int GPU_SetCoolerLevels_Delegate(IntPtr gpu_handle, NV_GPU_COOLER_TARGET cooler_target, ref NV_GPU_COOLER_LEVELS_V1 cooler_levels);
        [FunctionId(0x891FA0AEu)]
        public static GPU_SetCoolerLevels_Delegate GPU_SetCoolerLevels;

        // Gets the client fan cooler status information.
        public delegate int GPU_ClientFanCoolersStatus_Delegate(IntPtr gpu_handle, ref NV_GPU_FAN_COOLERS_STATUS_V1 cooler_control);
        [FunctionId(0x35AED5E8u)]
        public static GPU_ClientFanCoolersStatus_Delegate GPU_ClientFanCoolersGetStatus;

        // Gets the client fan cooler control information.
        public delegate int GPU_ClientFanCoolersControl_Delegate(IntPtr gpu_handle, ref NV_GPU_FAN_COOLERS_CONTROL_V1 cooler_control);
        [FunctionId(0x814B209Fu)]
        public static GPU_ClientFanCoolersControl_Delegate GPU_ClientFanCoolersGetControl;

        // Sets the client fan cooler control information. Used to control fan speeds.
        [FunctionId(0xA58971A5u)]
        public static GPU_ClientFanCoolersControl_Delegate GPU_ClientFanCoolersSetControl;

        #endregion Declaration

        #region Constructor

        static NvAPI_METHOD()
        {
            // Only nvapi_QueryInterface is exported by name, so every other entry point, including
            // initialization, is looked up by this id. A zero result means the library could not
            // supply it, and every bound field then stays null.
            IntPtr ptrQueryInterface = QueryInterface(0x0150E828);

            if (ptrQueryInterface == IntPtr.Zero)
            {
                return;
            }
            else
            {
                InitializeDelegate initializeDelegate = Marshal.GetDelegateForFunctionPointer(ptrQueryInterface, typeof(InitializeDelegate)) as InitializeDelegate;

                // Functions are bound only when initialization returns zero; on any other status
                // every delegate field stays null, so callers must check a field for null before
                // invoking it.
                if (initializeDelegate() == 0)
                {
                    // Every public static field carrying a FunctionId is bound in one pass, so a
                    // new function needs only a delegate field with the attribute and no change
                    // here.
                    foreach (FieldInfo field in typeof(NvAPI_METHOD).GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        object[] atts = field.GetCustomAttributes(typeof(FunctionIdAttribute), false);
                        if (atts != null && atts.Length != 0)
                        {
                            FunctionIdAttribute attribute = atts[0] as FunctionIdAttribute;
                            ptrQueryInterface = QueryInterface(attribute.Id);
                            // An id the installed driver does not export yields zero and leaves
                            // just that field null while the others are still bound.
                            if (ptrQueryInterface != IntPtr.Zero)
                            {
                                // The delegate type is taken from the field itself, so the field's
                                // delegate signature must match the native function exactly or
                                // calls will corrupt the stack or arguments.
                                Delegate d = Marshal.GetDelegateForFunctionPointer(ptrQueryInterface, field.FieldType);
                                field.SetValue(null, d);
                            }
                        }
                    }
                }
            }
        }

        #endregion Constructor
    }
}
