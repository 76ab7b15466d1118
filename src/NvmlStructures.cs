/*
 * Defines the success code and the fixed-layout memory and PCI structures that a native management
 * library fills in, laid out for marshalling byte for byte.
 */
namespace GraphicsCard
{
    using System;
    using System.Runtime.InteropServices;

    internal static class NvML_STATUS
    {
        public const int NVML_SUCCESS = 0;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NvML_MEMORY_INFO
    {
        public Int64 total;
        public Int64 free;
        public Int64 used;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NvML_PCI_INFO
    {
        /// <summary>
        /// ByValTStr stores the string inline in a 16-slot buffer whose last slot holds the
        /// terminator, so at most 15 characters come through.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public String busId;
        public Int32 domain;
        public Int32 bus;
        public Int32 device;
        public Int32 pciDeviceId;
        public Int32 pciSubSystemId;
        public UInt32 reserved0;
        public UInt32 reserved1;
        public UInt32 reserved2;
        public UInt32 reserved3;
    }
}
