/*
 * Declares P/Invoke bindings to NVML entry points in nvml.dll, with a static constructor that puts
 * the DLL in system32 first. NVML expects Init before any device call and Shutdown once done;
 * device handles come from DeviceGetHandleByIndex and feed the per-device queries.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Management;
using System.IO;

namespace GraphicsCard
{
    internal static class NvML_METHOD
    {
        [DllImport("nvml.dll", EntryPoint = "nvmlInit_v2")]
        internal static extern int Init();

        [DllImport("nvml.dll", EntryPoint = "nvmlShutdown")]
        internal static extern int Shutdown();

        [DllImport("nvml.dll", EntryPoint = "nvmlDeviceGetCount_v2")]
        internal static extern int DeviceGetCount(ref UInt32 deviceCount);

        /// <summary>
        /// Valid indexes run from zero to one less than the count returned by DeviceGetCount.
        /// </summary>
        [DllImport("nvml.dll", EntryPoint = "nvmlDeviceGetHandleByIndex_v2")]
        internal static extern int DeviceGetHandleByIndex(UInt32 index, ref IntPtr device);

        [DllImport("nvml.dll", EntryPoint = "nvmlDeviceGetPciInfo_v2")]
        internal static extern int DeviceGetPciInfo(IntPtr device, ref NvML_PCI_INFO pci);

        [DllImport("nvml.dll", EntryPoint = "nvmlDeviceGetUUID")]
        internal static extern int DeviceGetUUID(IntPtr device, byte[] uuid_str, int length);

        [DllImport("nvml.dll", EntryPoint = "nvmlDeviceGetMemoryInfo")]
        internal static extern int DeviceGetMemoryInfo(IntPtr device, ref NvML_MEMORY_INFO memory);

        [DllImport("nvml.dll", EntryPoint = "nvmlDeviceGetClockInfo")]
        internal static extern int DeviceGetClockInfo(IntPtr device, NVML_CLOCK_TYPE type, ref Int32 clock);

        [DllImport("nvml.dll", EntryPoint = "nvmlDeviceGetPowerUsage")]
        internal static extern int DeviceGetPowerUsage(IntPtr device, ref Int32 power);

        [DllImport("nvml.dll", EntryPoint = "nvmlDeviceGetFanSpeed")]
        internal static extern int DeviceGetFanSpeed(IntPtr device, ref Int32 fan_percent);

        /// <summary>
        /// This runs before the first call to any import here, so a copied DLL exists before the
        /// runtime resolves nvml.dll.
        /// </summary>
        static NvML_METHOD()
        {
            // If nvml.dll is missing from system32, copy it there from the NVSMI install folder.
            string dllPath = Environment.ExpandEnvironmentVariables("%SystemRoot%\\system32\\nvml.dll");
            // An existing system32 copy is never replaced.
            if (!File.Exists(dllPath))
            {
                string installPath = Environment.ExpandEnvironmentVariables("%ProgramFiles%\\NVIDIA Corporation\\NVSMI\\nvml.dll");
                if (File.Exists(installPath))
                {
                    // A copy failure, such as missing write access, throws inside the type
                    // initializer and leaves every member of this class unusable.
                    File.Copy(installPath, dllPath, true);
                }
            }
        }
    }
}
