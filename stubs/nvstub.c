/*
 * A plain stand-in for NVIDIA's two driver libraries, NVAPI (nvapi64.dll) and NVML (nvml.dll), for
 * a machine with no NVIDIA GPU. It is not the driver and drives no device: its GPUs are the lines
 * of the text file named by the environment variable NVSTUB_GPUS (gpus.txt is a sample), and what
 * the caller sets is kept in memory for the life of the process. Built as nvapi64.dll.so; the
 * Makefile links nvml.dll.so to it, so that both libraries share one state.
 *
 * A line of the file, fields separated by blanks, the name last:
 *   bus flags memory_mb used_mb core_mhz memory_mhz gpu_c memory_c power_mw fan_percent fan_rpm
 *   core_offset_min core_offset_max memory_offset_min memory_offset_max (MHz)
 *   temp_min temp_default temp_max (degrees) power_min power_default power_max (per cent)
 *   fan_min fan_max (per cent) name
 * flags is "-" or letters: n, unseen by NVML; h, drives no display; f, fan coolers only (the older
 * cooler settings and cooler levels calls fail for it).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_GPUS 64
#define VER(n, s) ((uint32_t)((n) << 16 | sizeof(s)))
#define CLEAR(s) memset((char *)(s) + 4, 0, sizeof(*(s)) - 4)

enum { NVAPI_OK = 0, NVAPI_ERROR = -1, NVAPI_INVALID_ARGUMENT = -5, NVAPI_END_ENUMERATION = -7,
       NVAPI_INVALID_HANDLE = -8, NVAPI_INCOMPATIBLE_STRUCT_VERSION = -9, NVAPI_NOT_SUPPORTED = -104 };
enum { NVML_SUCCESS = 0, NVML_ERROR_UNINITIALIZED = 1, NVML_ERROR_INVALID_ARGUMENT = 2,
       NVML_ERROR_NOT_SUPPORTED = 3, NVML_ERROR_INSUFFICIENT_SIZE = 7, NVML_ERROR_DRIVER_NOT_LOADED = 9 };
enum { CLOCK_GRAPHICS = 0, CLOCK_MEMORY = 4, POLICY_MANUAL = 1, POLICY_AUTO = 0x20, TARGET_ALL = 15 };

typedef struct {
    int bus;
    char flags[8];
    unsigned memory_mb, used_mb, core_mhz, memory_mhz, gpu_c, memory_c, power_mw, fan_percent, fan_rpm;
    int core_offset_min, core_offset_max, memory_offset_min, memory_offset_max;
    unsigned temp_min, temp_default, temp_max, power_min, power_default, power_max, fan_min, fan_max;
    char name[64];
    /* What the caller set: offsets in kHz, power limit in per cent x 1000, thermal limit in degrees x 256. */
    int core_offset, memory_offset, fan_manual;
    unsigned power_limit, thermal_limit, fan_level;
    char display, device; /* their addresses are the GPU's display handle and NVML handle */
} gpu_t;

static gpu_t gpus[MAX_GPUS];
static int gpu_count = -1; /* -1 until the file is read */
static int nvml_ready;

typedef struct { uint32_t version, dedicated, available_dedicated, system, shared_system, cur_available_dedicated,
                 evictions_size, eviction_count; } memory_info_v3;
typedef struct { uint32_t is_present, frequency; } public_clock;
typedef struct { uint32_t version, clock_type; public_clock domain[32]; } clock_frequencies_v1;
typedef struct { uint32_t clock_id, type_id, is_editable; int32_t delta, delta_min, delta_max;
                 uint32_t freq, freq_max, domain_id, voltage_min, voltage_max; } pstate_clock;
typedef struct { uint32_t domain_id, is_editable, voltage, delta, delta_min, delta_max; } pstate_voltage;
typedef struct { uint32_t pstate_id, is_editable; pstate_clock clocks[8]; pstate_voltage base_voltages[4]; } pstate;
typedef struct { uint32_t version, flags, num_pstates, num_clocks, num_base_voltages; pstate pstates[8];
                 uint32_t num_ov_voltages; pstate_voltage ov_voltages[4]; } pstates20_v2;
typedef struct { uint32_t controller; int32_t default_min, default_max, current; uint32_t target; } thermal_sensor;
typedef struct { uint32_t version, count; thermal_sensor sensors[3]; } thermal_settings_v2;
typedef struct { uint32_t controller, unknown, min, def, max, default_flags; } thermal_info_entry;
typedef struct { uint32_t version; uint8_t count, flags, padding[2]; thermal_info_entry entries[4]; } thermal_info_v2;
typedef struct { uint32_t controller, value, flags; } thermal_limit_entry;
typedef struct { uint32_t version, flags; thermal_limit_entry entries[4]; } thermal_limit_v2;
typedef struct { uint32_t pstate, unknown1, unknown2, min, unknown3, unknown4, def, unknown5, unknown6, max,
                 unknown7; } power_info_entry;
typedef struct { uint32_t version; uint8_t valid, count, padding[2]; power_info_entry entries[4]; } power_info_v1;
typedef struct { uint32_t unknown1, unknown2, power, unknown3; } power_status_entry;
typedef struct { uint32_t version, count; power_status_entry entries[4]; } power_status_v1;
typedef struct { uint32_t type, controller, default_min, default_max, current_min, current_max, current_level,
                 default_policy, current_policy, target, control, active; } cooler_settings_item;
typedef struct { uint32_t version, count; cooler_settings_item coolers[3]; } cooler_settings_v1;
typedef struct { uint32_t level, policy; } cooler_level;
typedef struct { uint32_t version; cooler_level coolers[3]; } cooler_levels_v1;
typedef struct { uint32_t cooler_id, rpm, level_min, level_max, level, reserved[8]; } fan_status_entry;
typedef struct { uint32_t version, count, reserved[8]; fan_status_entry entries[32]; } fan_coolers_status_v1;
typedef struct { uint32_t cooler_id, level, control_mode, reserved[8]; } fan_control_entry;
typedef struct { uint32_t version, flags, count, reserved[8]; fan_control_entry entries[32]; } fan_coolers_control_v1;
typedef struct { char bus_id[16]; unsigned domain, bus, device, pci_device_id, pci_subsystem_id, reserved[4]; } nvml_pci_info;
typedef struct { unsigned long long total, free, used; } nvml_memory;

/* Reads the GPU file once; fails when NVSTUB_GPUS is unset or unreadable, as with no driver. */
static int load(void)
{
    const char *path = getenv("NVSTUB_GPUS");
    char line[512];
    FILE *file;
    if (gpu_count >= 0)
        return 1;
    if (!path || !(file = fopen(path, "r")))
        return 0;
    gpu_count = 0;
    while (gpu_count < MAX_GPUS && fgets(line, sizeof line, file)) {
        gpu_t *g = &gpus[gpu_count];
        int name_at = 0;
        if (sscanf(line, "%d %7s %u %u %u %u %u %u %u %u %u %d %d %d %d %u %u %u %u %u %u %u %u %n", &g->bus, g->flags,
                   &g->memory_mb, &g->used_mb, &g->core_mhz, &g->memory_mhz, &g->gpu_c, &g->memory_c, &g->power_mw,
                   &g->fan_percent, &g->fan_rpm, &g->core_offset_min, &g->core_offset_max, &g->memory_offset_min,
                   &g->memory_offset_max, &g->temp_min, &g->temp_default, &g->temp_max, &g->power_min,
                   &g->power_default, &g->power_max, &g->fan_min, &g->fan_max, &name_at) < 23 || !name_at)
            continue;
        line[strcspn(line, "\r\n")] = 0;
        snprintf(g->name, sizeof g->name, "%s", line + name_at);
        g->power_limit = g->power_default * 1000;
        g->thermal_limit = g->temp_default * 256;
        gpu_count++;
    }
    fclose(file);
    return 1;
}

static int has(const gpu_t *g, char flag) { return strchr(g->flags, flag) != NULL; }
static unsigned fan_now(const gpu_t *g) { return g->fan_manual ? g->fan_level : g->fan_percent; }

static gpu_t *gpu_of(void *handle)
{
    for (int i = 0; i < gpu_count; i++)
        if (handle == &gpus[i])
            return &gpus[i];
    return NULL;
}

/* Finds the GPU of a handle and checks a struct's version word against its own size and version. */
static int check(void *handle, gpu_t **g, uint32_t version, uint32_t expected)
{
    if (!(*g = gpu_of(handle)))
        return NVAPI_INVALID_HANDLE;
    return version == expected ? NVAPI_OK : NVAPI_INCOMPATIBLE_STRUCT_VERSION;
}
#define CHECK(handle, s, n) do { int r = check(handle, &g, (s)->version, VER(n, *(s))); if (r) return r; } while (0)

static int Initialize(void) { return load() ? NVAPI_OK : NVAPI_ERROR; }

static int EnumPhysicalGPUs(void **handles, uint32_t *count)
{
    for (*count = 0; *count < (uint32_t)gpu_count; ++*count)
        handles[*count] = &gpus[*count];
    return NVAPI_OK;
}

static int EnumNvidiaDisplayHandle(uint32_t index, void **display)
{
    for (int i = 0; i < gpu_count; i++)
        if (!has(&gpus[i], 'h') && index-- == 0) {
            *display = &gpus[i].display;
            return NVAPI_OK;
        }
    return NVAPI_END_ENUMERATION;
}

static gpu_t *gpu_of_display(void *display)
{
    for (int i = 0; i < gpu_count; i++)
        if (display == &gpus[i].display && !has(&gpus[i], 'h'))
            return &gpus[i];
    return NULL;
}

static int GetPhysicalGPUsFromDisplay(void *display, void **handles, uint32_t *count)
{
    gpu_t *g = gpu_of_display(display);
    if (!g)
        return NVAPI_INVALID_HANDLE;
    handles[0] = g;
    *count = 1;
    return NVAPI_OK;
}

static int GetMemoryInfo(void *display, memory_info_v3 *s)
{
    gpu_t *g = gpu_of_display(display);
    if (!g)
        return NVAPI_INVALID_HANDLE;
    if (s->version != VER(3, *s))
        return NVAPI_INCOMPATIBLE_STRUCT_VERSION;
    CLEAR(s);
    s->dedicated = s->available_dedicated = g->memory_mb * 1024;
    s->cur_available_dedicated = (g->memory_mb - g->used_mb) * 1024;
    return NVAPI_OK;
}

#define GPU(handle) gpu_t *g = gpu_of(handle); if (!g) return NVAPI_INVALID_HANDLE
static int GetBusId(void *handle, int32_t *bus) { GPU(handle); *bus = g->bus; return NVAPI_OK; }
static int GetFullName(void *handle, char *name) { GPU(handle); snprintf(name, 64, "%s", g->name); return NVAPI_OK; }
static int GetFrameBufferSize(void *handle, uint32_t *kb) { GPU(handle); *kb = g->memory_mb * 1024; return NVAPI_OK; }
static int GetTachReading(void *handle, int32_t *rpm) { GPU(handle); *rpm = g->fan_rpm; return NVAPI_OK; }

static int GetThermalSettings(void *handle, int32_t sensor_index, thermal_settings_v2 *s)
{
    gpu_t *g;
    CHECK(handle, s, 2);
    thermal_sensor sensors[2] = { { 1, 0, 127, (int32_t)g->gpu_c, 1 }, { 1, 0, 127, (int32_t)g->memory_c, 2 } };
    if (sensor_index != TARGET_ALL && (sensor_index < 0 || sensor_index > 1))
        return NVAPI_INVALID_ARGUMENT;
    CLEAR(s);
    s->count = sensor_index == TARGET_ALL ? 2 : 1;
    memcpy(s->sensors, sensor_index == TARGET_ALL ? sensors : &sensors[sensor_index], s->count * sizeof *sensors);
    return NVAPI_OK;
}

/* Clock type 0 asks for the current frequencies, which include the offsets; the others, base clocks. */
static int GetAllClockFrequencies(void *handle, clock_frequencies_v1 *s)
{
    gpu_t *g;
    CHECK(handle, s, 1);
    int current = s->clock_type == 0;
    CLEAR(s);
    s->domain[CLOCK_GRAPHICS] = (public_clock){ 1, g->core_mhz * 1000 + (current ? g->core_offset : 0) };
    s->domain[CLOCK_MEMORY] = (public_clock){ 1, g->memory_mhz * 1000 + (current ? g->memory_offset : 0) };
    return NVAPI_OK;
}

static void fill_clock(pstate_clock *c, uint32_t id, unsigned mhz, int offset, int min_mhz, int max_mhz)
{
    c->clock_id = id;
    c->is_editable = 1;
    c->delta = offset;
    c->delta_min = min_mhz * 1000;
    c->delta_max = max_mhz * 1000;
    c->freq = mhz * 1000 + offset;
    c->freq_max = mhz * 1000 + c->delta_max;
}

/* One pstate, P0, with a graphics and a memory entry (kHz). */
static int GetPstates20(void *handle, pstates20_v2 *s)
{
    gpu_t *g;
    CHECK(handle, s, 2);
    CLEAR(s);
    s->num_pstates = 1;
    s->num_clocks = 2;
    s->pstates[0].is_editable = 1;
    fill_clock(&s->pstates[0].clocks[0], CLOCK_GRAPHICS, g->core_mhz, g->core_offset, g->core_offset_min, g->core_offset_max);
    fill_clock(&s->pstates[0].clocks[1], CLOCK_MEMORY, g->memory_mhz, g->memory_offset, g->memory_offset_min,
               g->memory_offset_max);
    return NVAPI_OK;
}

/* Stores the offset of each clock given; one outside its range refuses the whole call. */
static int SetPstates20(void *handle, pstates20_v2 *s)
{
    gpu_t *g;
    CHECK(handle, s, 2);
    int core = g->core_offset, memory = g->memory_offset;
    if (s->num_pstates > 8 || s->num_clocks > 8)
        return NVAPI_INVALID_ARGUMENT;
    for (uint32_t i = 0; i < s->num_pstates; i++)
        for (uint32_t j = 0; j < s->num_clocks; j++) {
            pstate_clock *c = &s->pstates[i].clocks[j];
            if (c->clock_id == CLOCK_GRAPHICS && c->delta >= g->core_offset_min * 1000 && c->delta <= g->core_offset_max * 1000)
                core = c->delta;
            else if (c->clock_id == CLOCK_MEMORY && c->delta >= g->memory_offset_min * 1000
                     && c->delta <= g->memory_offset_max * 1000)
                memory = c->delta;
            else
                return NVAPI_INVALID_ARGUMENT;
        }
    g->core_offset = core;
    g->memory_offset = memory;
    return NVAPI_OK;
}

static int ThermalGetInfo(void *handle, thermal_info_v2 *s)
{
    gpu_t *g;
    CHECK(handle, s, 2);
    CLEAR(s);
    s->count = 1;
    s->entries[0] = (thermal_info_entry){ 1, 0, g->temp_min * 256, g->temp_default * 256, g->temp_max * 256, 1 };
    return NVAPI_OK;
}

static int ThermalGetLimit(void *handle, thermal_limit_v2 *s)
{
    gpu_t *g;
    CHECK(handle, s, 2);
    CLEAR(s);
    s->entries[0] = (thermal_limit_entry){ 1, g->thermal_limit, 1 };
    return NVAPI_OK;
}

static int ThermalSetLimit(void *handle, thermal_limit_v2 *s)
{
    gpu_t *g;
    CHECK(handle, s, 2);
    if (s->entries[0].value < g->temp_min * 256 || s->entries[0].value > g->temp_max * 256)
        return NVAPI_INVALID_ARGUMENT;
    g->thermal_limit = s->entries[0].value;
    return NVAPI_OK;
}

static int PowerGetInfo(void *handle, power_info_v1 *s)
{
    gpu_t *g;
    CHECK(handle, s, 1);
    CLEAR(s);
    s->valid = 1;
    s->count = 1;
    s->entries[0].min = g->power_min * 1000;
    s->entries[0].def = g->power_default * 1000;
    s->entries[0].max = g->power_max * 1000;
    return NVAPI_OK;
}

static int PowerGetStatus(void *handle, power_status_v1 *s)
{
    gpu_t *g;
    CHECK(handle, s, 1);
    CLEAR(s);
    s->count = 1;
    s->entries[0].power = g->power_limit;
    return NVAPI_OK;
}

static int PowerSetStatus(void *handle, power_status_v1 *s)
{
    gpu_t *g;
    CHECK(handle, s, 1);
    if (s->count < 1 || s->entries[0].power < g->power_min * 1000 || s->entries[0].power > g->power_max * 1000)
        return NVAPI_INVALID_ARGUMENT;
    g->power_limit = s->entries[0].power;
    return NVAPI_OK;
}

static int GetCoolerSettings(void *handle, int32_t target, cooler_settings_v1 *s)
{
    gpu_t *g;
    CHECK(handle, s, 1);
    if (has(g, 'f'))
        return NVAPI_NOT_SUPPORTED;
    CLEAR(s);
    s->count = 1;
    s->coolers[0] = (cooler_settings_item){ 1, 2, g->fan_min, g->fan_max, g->fan_min, g->fan_max, fan_now(g),
                                            POLICY_AUTO, g->fan_manual ? POLICY_MANUAL : POLICY_AUTO, 7, 2, 1 };
    return NVAPI_OK;
}

static int SetCoolerLevels(void *handle, int32_t target, cooler_levels_v1 *s)
{
    gpu_t *g;
    CHECK(handle, s, 1);
    if (has(g, 'f'))
        return NVAPI_NOT_SUPPORTED;
    g->fan_manual = s->coolers[0].policy == POLICY_MANUAL;
    g->fan_level = s->coolers[0].level;
    return NVAPI_OK;
}

static int FanCoolersGetStatus(void *handle, fan_coolers_status_v1 *s)
{
    gpu_t *g;
    CHECK(handle, s, 1);
    CLEAR(s);
    s->count = 1;
    s->entries[0] = (fan_status_entry){ 1, g->fan_rpm, g->fan_min, g->fan_max, fan_now(g) };
    return NVAPI_OK;
}

static int FanCoolersGetControl(void *handle, fan_coolers_control_v1 *s)
{
    gpu_t *g;
    CHECK(handle, s, 1);
    CLEAR(s);
    s->count = 1;
    s->entries[0] = (fan_control_entry){ 1, g->fan_manual ? g->fan_level : 0, (uint32_t)g->fan_manual };
    return NVAPI_OK;
}

static int FanCoolersSetControl(void *handle, fan_coolers_control_v1 *s)
{
    gpu_t *g;
    CHECK(handle, s, 1);
    if (s->count < 1 || s->entries[0].cooler_id != 1)
        return NVAPI_INVALID_ARGUMENT;
    g->fan_manual = s->entries[0].control_mode == 1;
    g->fan_level = s->entries[0].level;
    return NVAPI_OK;
}

static const struct { uint32_t id; void *function; } functions[] = {
    { 0x0150E828, Initialize }, { 0x9ABDD40D, EnumNvidiaDisplayHandle }, { 0x34EF9506, GetPhysicalGPUsFromDisplay },
    { 0xE5AC921F, EnumPhysicalGPUs }, { 0x1BE0B8E5, GetBusId }, { 0xCEEE8E9F, GetFullName },
    { 0x46FBEB03, GetFrameBufferSize }, { 0x5A04B644, GetFrameBufferSize }, { 0xE3640A56, GetThermalSettings },
    { 0x5F608315, GetTachReading }, { 0xDCB616C3, GetAllClockFrequencies }, { 0x6FF81213, GetPstates20 },
    { 0x0F4DAE6B, SetPstates20 }, { 0x774AA982, GetMemoryInfo }, { 0x34206D86, PowerGetInfo },
    { 0x70916171, PowerGetStatus }, { 0xAD95F5ED, PowerSetStatus }, { 0x0D258BB5, ThermalGetInfo },
    { 0xE9C425A1, ThermalGetLimit }, { 0x34C0B13D, ThermalSetLimit }, { 0xDA141340, GetCoolerSettings },
    { 0x891FA0AE, SetCoolerLevels }, { 0x35AED5E8, FanCoolersGetStatus }, { 0x814B209F, FanCoolersGetControl },
    { 0xA58971A5, FanCoolersSetControl },
};

void *nvapi_QueryInterface(uint32_t id)
{
    for (size_t i = 0; i < sizeof functions / sizeof *functions; i++)
        if (functions[i].id == id)
            return functions[i].function;
    return NULL;
}

/* NVML lists the GPUs it sees in reverse file order. */
int nvmlInit_v2(void) { return load() ? (nvml_ready = 1, NVML_SUCCESS) : NVML_ERROR_DRIVER_NOT_LOADED; }

int nvmlShutdown(void)
{
    if (!nvml_ready)
        return NVML_ERROR_UNINITIALIZED;
    nvml_ready = 0;
    return NVML_SUCCESS;
}

int nvmlDeviceGetCount_v2(unsigned *count)
{
    if (!nvml_ready)
        return NVML_ERROR_UNINITIALIZED;
    *count = 0;
    for (int i = 0; i < gpu_count; i++)
        *count += !has(&gpus[i], 'n');
    return NVML_SUCCESS;
}

int nvmlDeviceGetHandleByIndex_v2(unsigned index, void **device)
{
    if (!nvml_ready)
        return NVML_ERROR_UNINITIALIZED;
    for (int i = gpu_count - 1; i >= 0; i--)
        if (!has(&gpus[i], 'n') && index-- == 0) {
            *device = &gpus[i].device;
            return NVML_SUCCESS;
        }
    return NVML_ERROR_INVALID_ARGUMENT;
}

static int device_of(void *device, gpu_t **g)
{
    if (!nvml_ready)
        return NVML_ERROR_UNINITIALIZED;
    for (int i = 0; i < gpu_count; i++)
        if (device == &gpus[i].device && !has(&gpus[i], 'n')) {
            *g = &gpus[i];
            return NVML_SUCCESS;
        }
    return NVML_ERROR_INVALID_ARGUMENT;
}
#define DEVICE(device) gpu_t *g; int r = device_of(device, &g); if (r) return r

int nvmlDeviceGetPciInfo_v2(void *device, nvml_pci_info *pci)
{
    DEVICE(device);
    memset(pci, 0, sizeof *pci);
    snprintf(pci->bus_id, sizeof pci->bus_id, "0000:%02X:00.0", g->bus);
    pci->bus = g->bus;
    return NVML_SUCCESS;
}

int nvmlDeviceGetUUID(void *device, char *uuid, unsigned length)
{
    DEVICE(device);
    return snprintf(uuid, length, "GPU-00000000-0000-0000-0000-%012x", g->bus) < (int)length
        ? NVML_SUCCESS : NVML_ERROR_INSUFFICIENT_SIZE;
}

int nvmlDeviceGetMemoryInfo(void *device, nvml_memory *memory)
{
    DEVICE(device);
    memory->total = g->memory_mb * 1048576ULL;
    memory->used = g->used_mb * 1048576ULL;
    memory->free = memory->total - memory->used;
    return NVML_SUCCESS;
}

int nvmlDeviceGetClockInfo(void *device, int type, unsigned *mhz)
{
    DEVICE(device);
    if (type == 0)
        *mhz = g->core_mhz + g->core_offset / 1000;
    else if (type == 2)
        *mhz = g->memory_mhz + g->memory_offset / 1000;
    else
        return NVML_ERROR_NOT_SUPPORTED;
    return NVML_SUCCESS;
}

int nvmlDeviceGetPowerUsage(void *device, unsigned *mw)
{
    DEVICE(device);
    *mw = g->power_mw;
    return NVML_SUCCESS;
}

int nvmlDeviceGetFanSpeed(void *device, unsigned *percent)
{
    DEVICE(device);
    *percent = fan_now(g);
    return NVML_SUCCESS;
}
