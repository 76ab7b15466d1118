/*
 * Wraps one NVIDIA GPU that both NVAPI and NVML can reach: it reads its live readings and
 * overclock limits and writes overclock settings back. CreateNvidiaCardList initializes NVML,
 * enumerates NVAPI physical GPUs and NVML devices, pairs them by PCI bus number and builds one
 * card per pair, named by the NVML UUID. The constructor fills the overclock range first and then
 * the live readings. Each Refresh method queries several sources in a fixed order, so the last
 * source that succeeds sets the value, and it returns a bit mask of the fields that changed.
 * Overclock pushes overclock_value to the driver field by field, skipping each field whose guard
 * fails.
 */
using System;
using System.Collections.Generic;

namespace GraphicsCard
{
    /// <summary>
    /// Holds the NVAPI physical GPU handle and the NVML device handle of one card; the model,
    /// memory, clock, sensor and overclock fields these methods update come from the base class.
    /// </summary>
    public class NvidiaCard : IGraphicsCard
    {
        /// <summary>
        /// NVAPI physical GPU handle passed to every NvAPI_METHOD call on this card and compared
        /// against display GPUs in GetDisplayHandle.
        /// </summary>
        IntPtr gpu_handle;
        /// <summary>
        /// NVML device handle for the same card, chosen because its PCI bus equals the GPU's bus.
        /// </summary>
        IntPtr device_handle;

        /// <summary>
        /// Returns null when NVML init, GPU enumeration or device count fails, or when any
        /// exception is thrown; otherwise it returns a list, possibly empty, with one card for each
        /// NVAPI GPU that has an NVML device on the same bus.
        /// </summary>
        public static List<NvidiaCard> CreateNvidiaCardList()
        {
            try
            {
                // NVML must be initialized before DeviceGetCount and the other NVML calls below.
                int result = NvML_METHOD.Init();
                if (result != NvML_STATUS.NVML_SUCCESS)
                {
                    CommonTool.Log.E("nvml init failed with code " + result);
                    return null;
                }
                // The array is sized to the maximum GPU count, and gpu_count receives how many
                // entries the call filled.
                IntPtr[] gpu_handles = new IntPtr[NvAPI_CONST.MAX_PHYSICAL_GPUS];
                UInt32 gpu_count = 0;
                result = NvAPI_METHOD.EnumPhysicalGPUs(gpu_handles, ref gpu_count);
                if (result != NvAPI_STATUS.OK)
                {
                    CommonTool.Log.E("EnumPhysicalGPUs failed with code " + result);
                    return null;
                }
                // When a bus id read fails it is only logged, and that entry stays 0, the value it
                // is later matched with.
                int[] gpu_buses = new int[gpu_count];
                for (UInt32 i = 0; i < gpu_count; ++i)
                {
                    if ((result = NvAPI_METHOD.GPU_GetBusId(gpu_handles[i], ref gpu_buses[i])) != 0)
                    {
                        CommonTool.Log.E("get bus id of gpu " + i + " failed with code " + result);
                    }
                }

                UInt32 device_count = 0;
                result = NvML_METHOD.DeviceGetCount(ref device_count);
                if (result != NvML_STATUS.NVML_SUCCESS)
                {
                    CommonTool.Log.E("get device count failed with code " + result);
                    return null;
                }
                // A device whose handle or PCI info cannot be read keeps bus 0 in device_buses and
                // stays in the arrays; pci_info is reused for every device.
                IntPtr[] device_handles = new IntPtr[device_count];
                int[] device_buses = new int[device_count];
                NvML_PCI_INFO pci_info = new NvML_PCI_INFO();
                for (UInt32 i = 0; i < device_count; ++i)
                {
                    result = NvML_METHOD.DeviceGetHandleByIndex(i, ref device_handles[i]);
                    if (result != NvML_STATUS.NVML_SUCCESS)
                    {
                        CommonTool.Log.E("get handle of device " + i + " failed with code " + result);
                        continue;
                    }
                    result = NvML_METHOD.DeviceGetPciInfo(device_handles[i], ref pci_info);
                    if (result != NvML_STATUS.NVML_SUCCESS)
                    {
                        CommonTool.Log.E("get pci info of device " + i + " failed with code " + result);
                        continue;
                    }
                    device_buses[i] = pci_info.bus;
                }

                List<NvidiaCard> graphic_card_list = new List<NvidiaCard>();
                // Each GPU takes the first device with an equal bus, found by linear search; for
                // example, GPU buses {1, 2} and device buses {2, 1} pair GPU 0 with device 1 and
                // GPU 1 with device 0.
                for (int i = 0; i < gpu_count; ++i)
                {
                    int j;
                    for (j = 0; j < device_count; ++j)
                    {
                        if (gpu_buses[i] == device_buses[j])
                        {
                            break;
                        }
                    }
                    // j reaches device_count only when no bus matched; that GPU is logged and gets
                    // no card.
                    if (j >= device_count)
                    {
                        CommonTool.Log.E("find device of gpu " + i + " failed");
                        continue;
                    }
                    // The UUID is read into a 256-byte buffer and turned into the card's uuid
                    // string by GetStringFromBuffer.
                    byte[] buffer = new byte[256];
                    NvML_METHOD.DeviceGetUUID(device_handles[j], buffer, buffer.Length);
                    NvidiaCard card = new NvidiaCard(GetStringFromBuffer(buffer), gpu_handles[i], device_handles[j]);
                    graphic_card_list.Add(card);
                }
                return graphic_card_list;

            }
            catch (Exception e)
            {
                // Any exception logs only its stack trace and makes the whole enumeration return
                // null, dropping the cards built so far.
                CommonTool.Log.E(e.StackTrace);
                return null;
            }

        }

        /// <summary>
        /// Both handles are stored before the refresh calls because those calls use them; the range
        /// is read before the readings, and both change masks are discarded.
        /// </summary>
        protected NvidiaCard(String uuid, IntPtr gpu_handle, IntPtr device_handle) : base(uuid)
        {
            this.gpu_handle = gpu_handle;
            this.device_handle = device_handle;
            RefreshOverclockRange();
            RefreshCardInfo();
        }

        /// <summary>
        /// Walks NVIDIA display handles by index until enumeration returns nonzero, and returns the
        /// first display driven by this card's GPU, or IntPtr.Zero when no display matches.
        /// </summary>
        protected IntPtr GetDisplayHandle()
        {
            IntPtr display_handle = IntPtr.Zero;
            IntPtr[] gpu_handles = new IntPtr[NvAPI_CONST.MAX_PHYSICAL_GPUS];
            UInt32 gpu_count = 0;
            for (UInt32 display_index = 0; NvAPI_METHOD.EnumNvidiaDisplayHandle(display_index, ref display_handle) == 0; ++display_index)
            {
                // gpu_handles is reused for each display, and only its first gpu_count entries are
                // compared with this card's handle.
                NvAPI_METHOD.GetPhysicalGPUsFromDisplay(display_handle, gpu_handles, ref gpu_count);
                for (UInt32 i = 0; i < gpu_count; ++i)
                {
                    if (gpu_handles[i] == gpu_handle)
                    {
                        return display_handle;
                    }
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Refreshes the readings in this order: name, memory size and use, clocks, temperatures,
        /// power, fan percent, fan speed. A field is assigned only when its call succeeds and the
        /// value differs, and then one bit is set in the result: 1 model, 2 memory size, 4 memory
        /// used, 8 core clock, 16 core temperature, 64 memory clock, 128 memory temperature, 512
        /// power, 1024 fan speed, 2048 fan percent. A failed call leaves the old value in place.
        /// </summary>
        public override UInt64 RefreshCardInfo()
        {
            UInt64 modify_flags = 0;
            int result;
            // One out slot is reused for the NVML clock, power and fan calls and the NVAPI tach
            // reading; each call's status is checked before the slot is read.
            int aux_data_int32 = 0;

            byte[] buffer = new byte[NvAPI_CONST.SHORT_STRING_MAX];
            result = NvAPI_METHOD.GPU_GetFullName(this.gpu_handle, buffer);
            if (result == NvAPI_STATUS.OK)
            {
                string value = GetStringFromBuffer(buffer);
                // The model counts as changed only when the decoded name differs from the stored
                // one.
                if (value != this.model)
                {
                    this.model = value;
                    modify_flags |= 1UL;
                }
            }
            else
            {
                CommonTool.Log.E("get card name failed with code " + result);
            }

            UInt32 aux_data_uint32 = 0;
            // Memory size is read from the physical frame buffer, the virtual frame buffer, driver
            // memory info and NVML in that order, so the last call that succeeds decides it. NVAPI
            // sizes are multiplied by 1024; for example, 8388608 becomes 8589934592.
            result = NvAPI_METHOD.GPU_GetPhysicalFrameBufferSize(this.gpu_handle, ref aux_data_uint32);
            if (result == NvAPI_STATUS.OK && aux_data_uint32 * 1024L != memory_size)
            {
                memory_size = aux_data_uint32 * 1024L;
                modify_flags |= 2UL;
            }
            result = NvAPI_METHOD.GPU_GetVirtualFrameBufferSize(this.gpu_handle, ref aux_data_uint32);
            if (result == NvAPI_STATUS.OK && aux_data_uint32 * 1024L != memory_size)
            {
                memory_size = aux_data_uint32 * 1024L;
                modify_flags |= 2UL;
            }

            NV_DISPLAY_DRIVER_MEMORY_INFO_V3 driver_memory_info_v3 = NV_DISPLAY_DRIVER_MEMORY_INFO_V3.CreateObject();
            // Driver memory info needs the display handle that GetDisplayHandle finds for this
            // GPU; when none is found, the call's status decides whether anything is taken.
            result = NvAPI_METHOD.GPU_GetMemoryInfo(GetDisplayHandle(), ref driver_memory_info_v3);
            if (result == NvAPI_STATUS.OK)
            {
                if (driver_memory_info_v3.dedicated_video_memory * 1024L != memory_size)
                {
                    memory_size = driver_memory_info_v3.dedicated_video_memory * 1024L;
                    modify_flags |= 2UL;
                }
                // Used memory is dedicated memory minus currently available memory, times 1024;
                // for example, 8388608 dedicated and 6291456 available give 2097152 * 1024 =
                // 2147483648.
                if ((driver_memory_info_v3.dedicated_video_memory - driver_memory_info_v3.cur_available_dedicated_video_memory) * 1024L != memory_used)
                {
                    memory_used = (driver_memory_info_v3.dedicated_video_memory - driver_memory_info_v3.cur_available_dedicated_video_memory) * 1024L;
                    modify_flags |= 4UL;
                }
            }
            // NVML totals and used memory are stored without scaling, and because this source runs
            // last they replace the NVAPI values whenever the call succeeds.
            NvML_MEMORY_INFO memory_info = new NvML_MEMORY_INFO();
            result = NvML_METHOD.DeviceGetMemoryInfo(this.device_handle, ref memory_info);
            if (result == NvML_STATUS.NVML_SUCCESS)
            {
                if (memory_info.total != memory_size)
                {
                    memory_size = memory_info.total;
                    modify_flags |= 2UL;
                }
                if (memory_info.used != memory_used)
                {
                    memory_used = memory_info.used;
                    modify_flags |= 4UL;
                }
            }

            // Clocks come from NVAPI clock frequencies, then pstate 2.0 entries, then NVML; each
            // later success overwrites core_clock and memory_clock. NVAPI frequencies are
            // multiplied by 1000, so 1500000 becomes 1500000000.
            NV_GPU_CLOCK_FREQUENCIES_V1 clock_frequencies = NV_GPU_CLOCK_FREQUENCIES_V1.CreateObject();
            if ((result = NvAPI_METHOD.GPU_GetAllClockFrequencies(gpu_handle, ref clock_frequencies)) == NvAPI_STATUS.OK)
            {
                NV_GPU_PUBLIC_CLOCK_INFO clock_info = clock_frequencies.domain[(int)NV_GPU_PUBLIC_CLOCK_ID.GRAPHICS];
                // An is_present of 0 marks an absent domain, and its frequency is skipped.
                if (clock_info.is_present != 0 && core_clock != clock_info.frequency * 1000L)
                {
                    core_clock = clock_info.frequency * 1000L;
                    modify_flags |= 8UL;
                    if (CommonTool.Log.IsLogD())
                    {
                        // The debug line divides by 1000 twice, so a stored 1500000000 prints as
                        // 1500MHz.
                        CommonTool.Log.D("core clock by nvapi:" + core_clock / 1000 / 1000 + "MHz");
                    }
                }
                clock_info = clock_frequencies.domain[(int)NV_GPU_PUBLIC_CLOCK_ID.MEMORY];
                if (clock_info.is_present != 0 && memory_clock != clock_info.frequency * 1000L)
                {
                    memory_clock = clock_info.frequency * 1000L;
                    modify_flags |= 64UL;
                }
            }

            NV_GPU_PERF_PSTATES20_INFO_V2 pstates_info = NV_GPU_PERF_PSTATES20_INFO_V2.CreateObject();
            if ((result = NvAPI_METHOD.GPU_GetPstates20(gpu_handle, ref pstates_info)) == NvAPI_STATUS.OK)
            {
                // Scans pstates in order and takes the first SINGLE-type entry with the GRAPHICS
                // id and the first with the MEMORY id.
                Boolean isFindedCoreClock = false;
                Boolean isFindedMemoryClock = false;
                for (UInt32 i = 0; i < pstates_info.num_pstates; ++i)
                {
                    NV_GPU_PERF_PSTATE pstate = pstates_info.pstates[i];
                    for (UInt32 j = 0; j < pstates_info.num_clocks; ++j)
                    {
                        NV_GPU_PSTATE20_CLOCK_ENTRY clock_entry = pstate.clocks[j];
                        if (clock_entry.type_id == NV_GPU_PERF_PSTATE20_CLOCK_TYPE_ID.SINGLE)
                        {
                            if (!isFindedCoreClock && clock_entry.clock_id == NV_GPU_PUBLIC_CLOCK_ID.GRAPHICS)
                            {
                                if (core_clock != clock_entry.freq * 1000L)
                                {
                                    core_clock = clock_entry.freq * 1000L;
                                    modify_flags |= 8UL;
                                }
                                isFindedCoreClock = true;
                            }

                            if (!isFindedMemoryClock && clock_entry.clock_id == NV_GPU_PUBLIC_CLOCK_ID.MEMORY)
                            {
                                if (memory_clock != clock_entry.freq * 1000L)
                                {
                                    memory_clock = clock_entry.freq * 1000L;
                                    modify_flags |= 64UL;
                                }
                                isFindedMemoryClock = true;
                            }

                            // Once both clocks are found, both counters are pushed to their
                            // limits: the inner ++j then fails its test, and the outer ++i moves i
                            // past num_pstates, which ends both loops.
                            if (isFindedCoreClock && isFindedMemoryClock)
                            {
                                i = pstates_info.num_pstates;
                                j = pstates_info.num_clocks;
                            }
                        }
                    }
                }
            }

            // NVML clocks are multiplied by 1000 twice in long arithmetic; for example, 1800
            // becomes 1800000000.
            if ((result = NvML_METHOD.DeviceGetClockInfo(device_handle, NVML_CLOCK_TYPE.GRAPHICS, ref aux_data_int32)) == NvML_STATUS.NVML_SUCCESS
                && core_clock != aux_data_int32 * 1000L * 1000)
            {
                core_clock = aux_data_int32 * 1000L * 1000;
                modify_flags |= 8UL;
            }
            result = NvML_METHOD.DeviceGetClockInfo(device_handle, NVML_CLOCK_TYPE.MEMORY, ref aux_data_int32);
            if (result == NvML_STATUS.NVML_SUCCESS && memory_clock != aux_data_int32 * 1000L * 1000)
            {
                memory_clock = aux_data_int32 * 1000L * 1000;
                modify_flags |= 64UL;
            }

            NV_GPU_THERMAL_SETTINGS_V2 thermal_settings = NV_GPU_THERMAL_SETTINGS_V2.CreateObject();
            // count and the sensors array are set to the maximum sensors per GPU before the call,
            // and the loop then runs over count as the call left it.
            thermal_settings.count = NvAPI_CONST.MAX_THERMAL_SENSORS_PER_GPU;
            thermal_settings.sensors = new NV_GPU_THERMAL_SENSOR[NvAPI_CONST.MAX_THERMAL_SENSORS_PER_GPU];
            result = NvAPI_METHOD.GPU_GetThermalSettings(gpu_handle, NV_THERMAL_TARGET.ALL, ref thermal_settings);
            if (result == NvAPI_STATUS.OK)
            {
                // Only GPU and MEMORY targets are read; when several sensors share a target, the
                // last one in the array wins.
                for (UInt32 i = 0; i < thermal_settings.count; ++i)
                {
                    if (thermal_settings.sensors[i].target == NV_THERMAL_TARGET.GPU)
                    {
                        if (core_temperature != thermal_settings.sensors[i].current_temperature)
                        {
                            core_temperature = thermal_settings.sensors[i].current_temperature;
                            modify_flags |= 16UL;
                        }
                    }
                    else if (thermal_settings.sensors[i].target == NV_THERMAL_TARGET.MEMORY)
                    {
                        if (memory_temperature != thermal_settings.sensors[i].current_temperature)
                        {
                            memory_temperature = thermal_settings.sensors[i].current_temperature;
                            modify_flags |= 128UL;
                        }
                    }
                }
            }

            // Power and fan percent are stored as NVML returns them, with no scaling.
            result = NvML_METHOD.DeviceGetPowerUsage(device_handle, ref aux_data_int32);
            if (result == NvML_STATUS.NVML_SUCCESS && card_power != aux_data_int32)
            {
                card_power = aux_data_int32;
                modify_flags |= 512UL;
            }

            result = NvML_METHOD.DeviceGetFanSpeed(device_handle, ref aux_data_int32);
            if (result == NvML_STATUS.NVML_SUCCESS && fan_percent != aux_data_int32)
            {
                fan_percent = aux_data_int32;
                modify_flags |= 2048UL;
            }

            // This entry point may be null, so it is checked before the call; when it is present,
            // the first cooler's rpm is used if at least one cooler is reported.
            if (NvAPI_METHOD.GPU_ClientFanCoolersGetStatus != null)
            {
                NV_GPU_FAN_COOLERS_STATUS_V1 fan_coolers = NV_GPU_FAN_COOLERS_STATUS_V1.CreateObject();
                if ((result = NvAPI_METHOD.GPU_ClientFanCoolersGetStatus(gpu_handle, ref fan_coolers)) == NvAPI_STATUS.OK
                    && fan_coolers.count > 0 && fan_speed != fan_coolers.entries[0].rpm)
                {
                    fan_speed = (int)(fan_coolers.entries[0].rpm);
                    modify_flags |= 1024UL;
                }
            }
            // The tach reading runs after the cooler status, so whenever it succeeds its value
            // replaces the rpm.
            if ((result = NvAPI_METHOD.GPU_GetTachReading(gpu_handle, ref aux_data_int32)) == NvAPI_STATUS.OK && fan_speed != aux_data_int32)
            {
                fan_speed = aux_data_int32;
                modify_flags |= 1024UL;
            }
            return modify_flags;
        }

        /// <summary>
        /// Fills overclock_range from pstate clock deltas, thermal policy, power policy and fan
        /// cooler data. Each part has its own try, so one failure or exception does not stop the
        /// rest. The result is a change mask: 1 and 2 core clock min and max, 256 and 512 memory
        /// clock min and max, 4, 8 and 16 core temperature default, min and max, 1024 and 2048
        /// memory temperature default and min, and named constants for the remaining fields.
        /// </summary>
        public override UInt64 RefreshOverclockRange()
        {
            UInt64 modify_flags = 0;
            try
            {
                NV_GPU_PERF_PSTATES20_INFO_V2 pstates_info = NV_GPU_PERF_PSTATES20_INFO_V2.CreateObject();
                if (NvAPI_METHOD.GPU_GetPstates20(gpu_handle, ref pstates_info) == NvAPI_STATUS.OK)
                {
                    Boolean isFindedCoreClock = false;
                    Boolean isFindedMemoryClock = false;
                    for (UInt32 i = 0; i < pstates_info.num_pstates; ++i)
                    {
                        NV_GPU_PERF_PSTATE pstate = pstates_info.pstates[i];
                        for (UInt32 j = 0; j < pstates_info.num_clocks; ++j)
                        {
                            NV_GPU_PSTATE20_CLOCK_ENTRY clock_entry = pstate.clocks[j];
                            // Only entries with nonzero freq_min and freq_max count; the first
                            // GRAPHICS entry and the first MEMORY entry give the delta min and
                            // max, multiplied by 1000, so 1000000 becomes 1000000000.
                            if (clock_entry.freq_min > 0 && clock_entry.freq_max > 0)
                            {
                                if (!isFindedCoreClock && clock_entry.clock_id == NV_GPU_PUBLIC_CLOCK_ID.GRAPHICS)
                                {
                                    if (overclock_range.core_clock_min != clock_entry.freq_delta_min * 1000L)
                                    {
                                        overclock_range.core_clock_min = clock_entry.freq_delta_min * 1000L;
                                        modify_flags |= 1UL;
                                    }
                                    if (overclock_range.core_clock_max != clock_entry.freq_delta_max * 1000L)
                                    {
                                        overclock_range.core_clock_max = clock_entry.freq_delta_max * 1000L;
                                        modify_flags |= 2UL;
                                    }
                                    isFindedCoreClock = true;
                                }

                                if (!isFindedMemoryClock && clock_entry.clock_id == NV_GPU_PUBLIC_CLOCK_ID.MEMORY)
                                {
                                    if (overclock_range.memory_clock_min != clock_entry.freq_delta_min * 1000L)
                                    {
                                        overclock_range.memory_clock_min = clock_entry.freq_delta_min * 1000L;
                                        modify_flags |= 256UL;
                                    }
                                    if (overclock_range.memory_clock_max != clock_entry.freq_delta_max * 1000L)
                                    {
                                        overclock_range.memory_clock_max = clock_entry.freq_delta_max * 1000L;
                                        modify_flags |= 512UL;
                                    }
                                    isFindedMemoryClock = true;
                                }
                                if (isFindedCoreClock && isFindedMemoryClock)
                                {
                                    i = pstates_info.num_pstates;
                                    j = pstates_info.num_clocks;
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
            try
            {
                // Temperatures are divided by 256 with integer division, so 21760 gives 85. The
                // first entry sets both the core and the memory temperature ranges, so the two
                // match after a successful call.
                NV_GPU_THERMAL_INFO_V2 thermal_info = NV_GPU_THERMAL_INFO_V2.CreateObject();
                if (NvAPI_METHOD.GPU_ClientThermalPoliciesGetInfo(gpu_handle, ref thermal_info) == NvAPI_STATUS.OK
                    && thermal_info.count > 0)
                {
                    if (overclock_range.core_temperature_default != thermal_info.entries[0].default_temperature / 256)
                    {
                        overclock_range.core_temperature_default = thermal_info.entries[0].default_temperature / 256;
                        modify_flags |= 4UL;
                    }
                    if (overclock_range.core_temperature_min != thermal_info.entries[0].min_temperature / 256)
                    {
                        overclock_range.core_temperature_min = thermal_info.entries[0].min_temperature / 256;
                        modify_flags |= 8UL;
                    }
                    if (overclock_range.core_temperature_max != thermal_info.entries[0].max_temperature / 256)
                    {
                        overclock_range.core_temperature_max = thermal_info.entries[0].max_temperature / 256;
                        modify_flags |= 16UL;
                    }

                    if (overclock_range.memory_temperature_default != thermal_info.entries[0].default_temperature / 256)
                    {
                        overclock_range.memory_temperature_default = thermal_info.entries[0].default_temperature / 256;
                        modify_flags |= 1024UL;
                    }
                    if (overclock_range.memory_temperature_min != thermal_info.entries[0].min_temperature / 256)
                    {
                        overclock_range.memory_temperature_min = thermal_info.entries[0].min_temperature / 256;
                        modify_flags |= 2048UL;
                    }
                    if (overclock_range.memory_temperature_max != thermal_info.entries[0].max_temperature / 256)
                    {
                        overclock_range.memory_temperature_max = thermal_info.entries[0].max_temperature / 256;
                        modify_flags |= OVERCLOCK_RANGE_FIELD_MEMORY_TEMPERATURE_MAX;
                    }
                }
            }
            catch (Exception e) { Console.WriteLine(e.StackTrace); }
            try
            {
                NV_GPU_POWER_INFO_V1 power_info = NV_GPU_POWER_INFO_V1.CreateObject();
                // Requires valid equal to 1 and at least one entry; the first entry's default, min
                // and max are divided by 1000, so 250000 becomes 250.
                if (NvAPI_METHOD.GPU_ClientPowerPoliciesGetInfo(gpu_handle, ref power_info) == NvAPI_STATUS.OK
                    && power_info.valid == 1 && power_info.count > 0)
                {
                    if (overclock_range.card_power_default != power_info.entries[0].default_power / 1000)
                    {
                        overclock_range.card_power_default = power_info.entries[0].default_power / 1000;
                        modify_flags |= OVERCLOCK_RANGE_FIELD_CARD_POWER_DEFAULT;
                    }
                    if (overclock_range.card_power_min != power_info.entries[0].min_power / 1000)
                    {
                        overclock_range.card_power_min = power_info.entries[0].min_power / 1000;
                        modify_flags |= OVERCLOCK_RANGE_FIELD_CARD_POWER_MIN;
                    }
                    if (overclock_range.card_power_max != power_info.entries[0].max_power / 1000)
                    {
                        overclock_range.card_power_max = power_info.entries[0].max_power / 1000;
                        modify_flags |= OVERCLOCK_RANGE_FIELD_CARD_POWER_MAX;
                    }
                }
            }
            catch (Exception e) { Console.WriteLine(e.StackTrace); }

            // The fan range tries cooler settings first, and a successful read with at least one
            // cooler returns at once. The fan cooler status below is reached only when this entry
            // point is null, fails, reports no coolers or throws.
            if (NvAPI_METHOD.GPU_GetCoolerSettings != null)
            {
                try
                {
                    NV_GPU_COOLER_SETTINGS_V1 settings = NV_GPU_COOLER_SETTINGS_V1.CreateObject();
                    if (NvAPI_METHOD.GPU_GetCoolerSettings(gpu_handle, NV_GPU_COOLER_TARGET.ALL, ref settings) == NvAPI_STATUS.OK
                        && settings.count > 0)
                    {
                        if (overclock_range.fan_speed_min != settings.coolers[0].current_level_min)
                        {
                            overclock_range.fan_speed_min = settings.coolers[0].current_level_min;
                            modify_flags |= OVERCLOCK_RANGE_FIELD_FAN_SPEED_MIN;
                        }
                        if (overclock_range.fan_speed_max != settings.coolers[0].current_level_max)
                        {
                            overclock_range.fan_speed_max = settings.coolers[0].current_level_max;
                            modify_flags |= OVERCLOCK_RANGE_FIELD_FAN_SPEED_MAX;
                        }
                        return modify_flags;
                    }
                }
                catch (Exception e) { Console.WriteLine(e.StackTrace); }
            }
            // The fallback takes the first fan cooler's level_min and level_max.
            if (NvAPI_METHOD.GPU_ClientFanCoolersGetStatus != null)
            {
                try
                {
                    NV_GPU_FAN_COOLERS_STATUS_V1 status = NV_GPU_FAN_COOLERS_STATUS_V1.CreateObject();
                    if (NvAPI_METHOD.GPU_ClientFanCoolersGetStatus(gpu_handle, ref status) == NvAPI_STATUS.OK
                        && status.count > 0)
                    {
                        if (overclock_range.fan_speed_min != status.entries[0].level_min)
                        {
                            overclock_range.fan_speed_min = status.entries[0].level_min;
                            modify_flags |= OVERCLOCK_RANGE_FIELD_FAN_SPEED_MIN;
                        }
                        if (overclock_range.fan_speed_max != status.entries[0].level_max)
                        {
                            overclock_range.fan_speed_max = status.entries[0].level_max;
                            modify_flags |= OVERCLOCK_RANGE_FIELD_FAN_SPEED_MAX;
                        }
                        return modify_flags;
                    }
                }
                catch (Exception e) { Console.WriteLine(e.StackTrace); }
            }
            return modify_flags;
        }

        /// <summary>
        /// Reads the currently applied overclock into overclock_value: pstate clock deltas, thermal
        /// limit, power status and fan level, each in its own try. The returned mask uses 1 for
        /// core clock, 8 for memory clock, 2 for core temperature, 64 for card power and 128 for
        /// fan speed.
        /// </summary>
        public override UInt64 RefreshOverclockValue()
        {
            UInt64 modify_flags = 0;
            try
            {
                NV_GPU_PERF_PSTATES20_INFO_V2 pstates_info = NV_GPU_PERF_PSTATES20_INFO_V2.CreateObject();
                if (NvAPI_METHOD.GPU_GetPstates20(gpu_handle, ref pstates_info) == NvAPI_STATUS.OK)
                {
                    Boolean isFindedCoreClock = false;
                    Boolean isFindedMemoryClock = false;
                    for (UInt32 i = 0; i < pstates_info.num_pstates; ++i)
                    {
                        NV_GPU_PERF_PSTATE pstate = pstates_info.pstates[i];
                        for (UInt32 j = 0; j < pstates_info.num_clocks; ++j)
                        {
                            NV_GPU_PSTATE20_CLOCK_ENTRY clock_entry = pstate.clocks[j];
                            // Uses the same nonzero-bounds filter and first-match rule as
                            // RefreshOverclockRange, but reads the applied freq_delta, multiplied
                            // by 1000.
                            if (clock_entry.freq_min > 0 && clock_entry.freq_max > 0)
                            {
                                if (!isFindedCoreClock && clock_entry.clock_id == NV_GPU_PUBLIC_CLOCK_ID.GRAPHICS)
                                {
                                    if (overclock_value.core_clock != clock_entry.freq_delta * 1000L)
                                    {
                                        overclock_value.core_clock = clock_entry.freq_delta * 1000L;
                                        modify_flags |= 1UL;
                                    }
                                    isFindedCoreClock = true;
                                }
                                if (!isFindedMemoryClock && clock_entry.clock_id == NV_GPU_PUBLIC_CLOCK_ID.MEMORY)
                                {
                                    if (overclock_value.memory_clock != clock_entry.freq_delta * 1000L)
                                    {
                                        overclock_value.memory_clock = clock_entry.freq_delta * 1000L;
                                        modify_flags |= 8UL;
                                    }
                                    isFindedMemoryClock = true;
                                }
                                if (isFindedCoreClock && isFindedMemoryClock)
                                {
                                    i = pstates_info.num_pstates;
                                    j = pstates_info.num_clocks;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
            try
            {
                NV_GPU_THERMAL_LIMIT_V2 thermal_limit = NV_GPU_THERMAL_LIMIT_V2.CreateObject();
                // Only the first limit entry is read, and its value divided by 256 becomes
                // core_temperature, the inverse of SetTemperatureLimit's scaling.
                if (NvAPI_METHOD.GPU_ClientThermalPoliciesGetLimit(gpu_handle, ref thermal_limit) == NvAPI_STATUS.OK
                     && overclock_value.core_temperature != thermal_limit.entries[0].value / 256)
                {
                    overclock_value.core_temperature = (int)(thermal_limit.entries[0].value / 256);
                    modify_flags |= 2UL;
                }
            }
            catch (Exception e) { Console.WriteLine(e.StackTrace); }

            try
            {
                NV_GPU_POWER_STATUS_V1 power_status = NV_GPU_POWER_STATUS_V1.CreateObject();
                // The first entry's power divided by 1000 becomes card_power, the inverse of the
                // multiplication in SetPowerLimit.
                if (NvAPI_METHOD.GPU_ClientPowerPoliciesGetStatus(gpu_handle, ref power_status) == NvAPI_STATUS.OK
                    && overclock_value.card_power != power_status.entries[0].power / 1000)
                {
                    overclock_value.card_power = (int)(power_status.entries[0].power / 1000);
                    modify_flags |= 64UL;
                }
            }
            catch (Exception e) { Console.WriteLine(e.StackTrace); }

            if (NvAPI_METHOD.GPU_GetCoolerSettings != null)
            {
                try
                {
                    NV_GPU_COOLER_SETTINGS_V1 settings = NV_GPU_COOLER_SETTINGS_V1.CreateObject();
                    if (NvAPI_METHOD.GPU_GetCoolerSettings(gpu_handle, NV_GPU_COOLER_TARGET.ALL, ref settings) == NvAPI_STATUS.OK
                        && settings.count > 0)
                    {
                        // A fan_speed of 0 stands for automatic control: any policy other than
                        // MANUAL stores 0, which SetFanSpeed turns back into the AUTO policy.
                        if (settings.coolers[0].current_policy == NV_GPU_COOLER_POLICY.MANUAL)
                        {
                            if (overclock_value.fan_speed != settings.coolers[0].current_level)
                            {
                                overclock_value.fan_speed = (int)settings.coolers[0].current_level;
                                modify_flags |= 128UL;
                            }
                        }
                        else
                        {
                            if (overclock_value.fan_speed != 0)
                            {
                                overclock_value.fan_speed = 0;
                                modify_flags |= 128UL;
                            }
                        }
                        return modify_flags;
                    }
                }
                catch (Exception e) { Console.WriteLine(e.StackTrace); }
            }
            // The fallback reports the first cooler's level whatever its control mode is.
            if (NvAPI_METHOD.GPU_ClientFanCoolersGetStatus != null)
            {
                try
                {
                    NV_GPU_FAN_COOLERS_STATUS_V1 status = NV_GPU_FAN_COOLERS_STATUS_V1.CreateObject();
                    if (NvAPI_METHOD.GPU_ClientFanCoolersGetStatus(gpu_handle, ref status) == NvAPI_STATUS.OK
                        && status.count > 0)
                    {
                        if (overclock_value.fan_speed != status.entries[0].level)
                        {
                            overclock_value.fan_speed = (int)status.entries[0].level;
                            modify_flags |= 128UL;
                        }
                        return modify_flags;
                    }
                }
                catch (Exception e) { Console.WriteLine(e.StackTrace); }
            }
            return modify_flags;
        }

        /// <summary>
        /// Applies overclock_value in this order: core clock, memory clock, power, temperature,
        /// fan. The core clock is skipped only when it is Int64.MinValue and the memory clock only
        /// when it is Int64.MaxValue. Power and temperature are applied only when positive. A fan
        /// speed of 0 selects automatic control, and a negative value skips the fan.
        /// </summary>
        protected override void Overclock()
        {
            if (overclock_value.core_clock != Int64.MinValue)
            {
                SetCoreClock(overclock_value.core_clock, overclock_value.core_voltage);
            }
            if (overclock_value.memory_clock != Int64.MaxValue)
            {
                SetMemoryClock(overclock_value.memory_clock, overclock_value.memory_voltage);
            }
            if (overclock_value.card_power > 0)
            {
                SetPowerLimit((uint)overclock_value.card_power);
            }
            if (overclock_value.core_temperature > 0)
            {
                SetTemperatureLimit((uint)overclock_value.core_temperature);
            }
            if (overclock_value.fan_speed >= 0)
            {
                SetFanSpeed((uint)overclock_value.fan_speed);
            }
        }
        /// <summary>
        /// Reads the current pstate 2.0 info so the other fields keep their read values, trims it
        /// to one pstate with one clock and no base voltages, and writes a GRAPHICS delta.
        /// </summary>
        protected void SetCoreClock(Int64 core_clock, Int32 core_voltage)
        {
            try
            {
                NV_GPU_PERF_PSTATES20_INFO_V2 info = NV_GPU_PERF_PSTATES20_INFO_V2.CreateObject();
                if (NvAPI_METHOD.GPU_GetPstates20(gpu_handle, ref info) == NvAPI_STATUS.OK)
                {
                    info.num_pstates = 1;
                    info.num_clocks = 1;
                    info.num_base_voltages = 0;
                    info.pstates[0].clocks[0].clock_id = NV_GPU_PUBLIC_CLOCK_ID.GRAPHICS;
                    info.pstates[0].clocks[0].type_id = NV_GPU_PERF_PSTATE20_CLOCK_TYPE_ID.SINGLE;
                    // Dividing by 1000 undoes RefreshOverclockValue's scaling, so 100000000
                    // becomes 100000; the int cast truncates the quotient.
                    info.pstates[0].clocks[0].freq_delta = (int)(core_clock / 1000);
                    NvAPI_METHOD.GPU_SetPstates20(gpu_handle, ref info);
                }
            }
            catch (Exception e) { Console.WriteLine(e.StackTrace); }
        }
        /// <summary>
        /// Same steps as SetCoreClock, but the single clock entry carries the MEMORY id.
        /// </summary>
        protected void SetMemoryClock(Int64 memory_clock, Int32 memory_voltage)
        {
            try
            {
                NV_GPU_PERF_PSTATES20_INFO_V2 info = NV_GPU_PERF_PSTATES20_INFO_V2.CreateObject();
                if (NvAPI_METHOD.GPU_GetPstates20(gpu_handle, ref info) == NvAPI_STATUS.OK)
                {
                    info.num_pstates = 1;
                    info.num_clocks = 1;
                    info.num_base_voltages = 0;
                    info.pstates[0].clocks[0].clock_id = NV_GPU_PUBLIC_CLOCK_ID.MEMORY;
                    info.pstates[0].clocks[0].type_id = NV_GPU_PERF_PSTATE20_CLOCK_TYPE_ID.SINGLE;
                    info.pstates[0].clocks[0].freq_delta = (int)(memory_clock / 1000);
                    NvAPI_METHOD.GPU_SetPstates20(gpu_handle, ref info);
                }
            }
            catch (Exception e) { Console.WriteLine(e.StackTrace); }
        }
        protected void SetTemperatureLimit(UInt32 temperature)
        {
            try
            {
                // Reads the current limit, sets flags to 1 and writes the first entry back
                // multiplied by 256, so 85 becomes 21760.
                NV_GPU_THERMAL_LIMIT_V2 limit = NV_GPU_THERMAL_LIMIT_V2.CreateObject();
                if (NvAPI_METHOD.GPU_ClientThermalPoliciesGetLimit(gpu_handle, ref limit) == NvAPI_STATUS.OK)
                {
                    limit.flags = 0x00000001;
                    limit.entries[0].value = temperature * 256;
                    NvAPI_METHOD.GPU_ClientThermalPoliciesSetLimit(gpu_handle, ref limit);
                }
            }
            catch (Exception e) { Console.WriteLine(e.StackTrace); }
        }
        protected void SetPowerLimit(UInt32 card_power)
        {
            try
            {
                // count is forced to 1 so only the first entry is written, and the value is
                // multiplied by 1000, so 250 becomes 250000.
                NV_GPU_POWER_STATUS_V1 status = NV_GPU_POWER_STATUS_V1.CreateObject();
                if (NvAPI_METHOD.GPU_ClientPowerPoliciesGetStatus(gpu_handle, ref status) == NvAPI_STATUS.OK)
                {
                    status.count = 1;
                    status.entries[0].power = card_power * 1000;
                    NvAPI_METHOD.GPU_ClientPowerPoliciesSetStatus(gpu_handle, ref status);
                }
            }
            catch (Exception e) { Console.WriteLine(e.StackTrace); }
        }
        /// <summary>
        /// Zero means automatic control, and any other value is a manual level. GPU_SetCoolerLevels
        /// is tried first and returns on OK; when it is null, fails or throws, the method falls
        /// back to reading the fan cooler control and setting each entry's mode and level.
        /// </summary>
        protected void SetFanSpeed(UInt32 fan_speed)
        {
            Boolean is_auto = fan_speed == 0;
            if (NvAPI_METHOD.GPU_SetCoolerLevels != null)
            {
                try
                {
                    NV_GPU_COOLER_LEVELS_V1 levels = NV_GPU_COOLER_LEVELS_V1.CreateObject();
                    // Only the first cooler entry of a fresh levels struct is filled, and the call
                    // targets ALL coolers.
                    levels.coolers[0].level = is_auto ? 0 : fan_speed;
                    levels.coolers[0].policy = is_auto
                        ? NV_GPU_COOLER_POLICY.AUTO
                        : NV_GPU_COOLER_POLICY.MANUAL;
                    if (NvAPI_METHOD.GPU_SetCoolerLevels(gpu_handle, NV_GPU_COOLER_TARGET.ALL, ref levels) == NvAPI_STATUS.OK)
                    {
                        return;
                    }
                }
                catch (Exception e) { Console.WriteLine(e.StackTrace); }
            }
            if (NvAPI_METHOD.GPU_ClientFanCoolersGetControl != null)
            {
                try
                {
                    NV_GPU_FAN_COOLERS_CONTROL_V1 control = NV_GPU_FAN_COOLERS_CONTROL_V1.CreateObject();
                    if (NvAPI_METHOD.GPU_ClientFanCoolersGetControl(gpu_handle, ref control) == NvAPI_STATUS.OK)
                    {
                        // Every reported cooler gets the same mode and level, and in auto mode the
                        // level is 0.
                        for (int i = 0; i < control.count; ++i)
                        {
                            control.entries[i].control_mode = is_auto ?
                                NV_GPU_FAN_COOLER_CONTROL_MODE.AUTO : NV_GPU_FAN_COOLER_CONTROL_MODE.MANUAL;
                            control.entries[i].level = is_auto ? 0 : fan_speed;
                        }
                        NvAPI_METHOD.GPU_ClientFanCoolersSetControl(gpu_handle, ref control);
                    }
                }
                catch (Exception e) { Console.WriteLine(e.StackTrace); }
            }
        }


    }
}
