/*
 * Stand-in for the camera and its native library gXusb.dll (a device that these machines lack).
 * Built into libgXusb.so, which Mono loads for gXusb.dll from the program's folder. Its cameras
 * and their filters are read from a text file: the path in GXUSB_INI, else gXusb.ini in the
 * current folder. A line "[1001]" starts camera 1001; each line under it is one filter,
 * "name, colour, focus offset". The sensor, cooler, shutter and mount guiding are simulated.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MAX_CAMERAS 16
#define MAX_FILTERS 16
#define CHIP_W 1024
#define CHIP_D 768
#define MAX_BINNING 4
#define AMBIENT 20.0f

typedef struct
{
    char Name[64];
    uint32_t Color;
    int32_t Offset;
} filter_t;

typedef struct
{
    uint32_t Id;
    uint32_t Filters;
    filter_t Filter[MAX_FILTERS];
} listed_t;

typedef struct
{
    int InUse;
    listed_t Info;
    void *NotifyHWND;
    uint8_t ShutterOpen, Fan, WindowHeating;
    uint32_t Gain, BinX, BinY, Filter, ClearNum;
    int ReadMode;
    float Chip, Target;
    double Preflash, Start, ExpTime, MoveEnd;
    int Exposing, HaveData;
} camera_t;

static const char *ReadModes[] = { "Normal", "Low noise" };
#define READ_MODES (int)(sizeof ReadModes / sizeof ReadModes[0])
static listed_t List[MAX_CAMERAS];
static camera_t Cameras[MAX_CAMERAS];

static double Now(void)
{
    struct timespec T;
    clock_gettime(CLOCK_MONOTONIC, &T);
    return T.tv_sec + T.tv_nsec / 1e9;
}

/* Reads the listed cameras into List; returns their count */
static int ReadIni(void)
{
    const char *Path = getenv("GXUSB_INI");
    FILE *F = fopen(Path && *Path ? Path : "gXusb.ini", "r");
    char Line[256], Name[64];
    unsigned Id;
    int Count = 0, Color, Offset;
    if (!F) return 0;
    while (fgets(Line, sizeof Line, F))
    {
        if (sscanf(Line, " [%u]", &Id) == 1)
        {
            if (Count == MAX_CAMERAS) break;
            List[Count].Id = Id;
            List[Count++].Filters = 0;
        }
        else if (Count > 0 && List[Count - 1].Filters < MAX_FILTERS
            && sscanf(Line, " %63[^,],%i,%i", Name, &Color, &Offset) == 3)
        {
            filter_t *Filter = &List[Count - 1].Filter[List[Count - 1].Filters++];
            size_t Len = strlen(Name);
            while (Len > 0 && Name[Len - 1] == ' ') Name[--Len] = 0;
            strcpy(Filter->Name, Name);
            Filter->Color = (uint32_t)Color;
            Filter->Offset = Offset;
        }
    }
    fclose(F);
    return Count;
}

static listed_t *Listed(uint32_t Id)
{
    int Count = ReadIni();
    for (int i = 0; i < Count; i++)
        if (List[i].Id == Id) return &List[i];
    return NULL;
}

static camera_t *Get(uint64_t Handle)
{
    return (Handle >= 1 && Handle <= MAX_CAMERAS && Cameras[Handle - 1].InUse) ? &Cameras[Handle - 1] : NULL;
}

/* Writes Src up to index High, the highest index the caller allows */
static void PutString(char *String, int High, const char *Src)
{
    if (High >= 0) snprintf(String, (size_t)High + 1, "%s", Src);
}

void Enumerate(void (*CallBack)(uint32_t))
{
    int Count = ReadIni();
    for (int i = 0; i < Count; i++) CallBack(List[i].Id);
}

uint64_t Initialize2(uint32_t Id)
{
    listed_t *Info = Listed(Id);
    if (!Info) return 0;
    for (int i = 0; i < MAX_CAMERAS; i++)
    {
        if (Cameras[i].InUse) continue;
        memset(&Cameras[i], 0, sizeof Cameras[i]);
        Cameras[i].InUse = 1;
        Cameras[i].Info = *Info;
        Cameras[i].BinX = Cameras[i].BinY = 1;
        Cameras[i].Chip = Cameras[i].Target = AMBIENT;
        return i + 1;
    }
    return 0;
}

void Release(uint64_t Handle)
{
    camera_t *C = Get(Handle);
    if (C) C->InUse = 0;
}

void RegisterNotifyHWND(uint64_t Handle, void *HWND)
{
    camera_t *C = Get(Handle);
    if (C) C->NotifyHWND = HWND;
}

uint8_t GetBooleanParameter(uint64_t Handle, uint32_t Index, uint8_t *Value)
{
    camera_t *C = Get(Handle);
    if (!C) return 0;
    switch (Index)
    {
    case 0: *Value = Listed(C->Info.Id) != NULL; return 1;     /* gbpConnected */
    case 6: *Value = C->Info.Filters > 0; return 1;            /* gbpFilters */
    }
    return 0;
}

uint8_t GetIntegerParameter(uint64_t Handle, uint32_t Index, uint32_t *Value)
{
    camera_t *C = Get(Handle);
    if (!C) return 0;
    switch (Index)
    {
    case 0: *Value = C->Info.Id; return 1;                     /* gipCameraId */
    case 1: *Value = CHIP_W; return 1;                         /* gipChipW */
    case 2: *Value = CHIP_D; return 1;                         /* gipChipD */
    case 5: case 6: *Value = MAX_BINNING; return 1;            /* gipMaxBinningX, Y */
    case 7: *Value = READ_MODES; return 1;                     /* gipReadModes */
    case 8: *Value = C->Info.Filters; return 1;                /* gipFilters */
    }
    return 0;
}

uint8_t GetStringParameter(uint64_t Handle, uint32_t Index, int String_HIGH, char *String)
{
    camera_t *C = Get(Handle);
    char Text[64];
    if (!C) return 0;
    switch (Index)
    {
    case 0: snprintf(Text, sizeof Text, "Simulated camera %u", C->Info.Id); break;
    case 1: snprintf(Text, sizeof Text, "gXusb stand-in"); break;
    case 2: snprintf(Text, sizeof Text, "SIM%08u", C->Info.Id); break;
    case 3: snprintf(Text, sizeof Text, "Simulated sensor %ux%u", CHIP_W, CHIP_D); break;
    default: return 0;
    }
    PutString(String, String_HIGH, Text);
    return 1;
}

uint8_t ReadPowerUtilization(uint64_t Handle, float *Utilization)
{
    camera_t *C = Get(Handle);
    if (!C) return 0;
    *Utilization = C->Target >= AMBIENT ? 0 : (AMBIENT - C->Target) / 50;
    if (*Utilization > 1) *Utilization = 1;
    return 1;
}

uint8_t GetValue(uint64_t Handle, uint32_t Index, float *Value)
{
    camera_t *C = Get(Handle);
    if (!C) return 0;
    switch (Index)
    {
    case 0: C->Chip += (C->Target - C->Chip) / 2; *Value = C->Chip; return 1;  /* gvChipTemperature */
    case 1: *Value = AMBIENT + (AMBIENT - C->Chip) / 2; return 1;              /* gvHotTemperature */
    case 2: *Value = AMBIENT + 2; return 1;                                    /* gvCameraTemperature */
    case 3: *Value = AMBIENT; return 1;                                        /* gvEnvironmentTemperature */
    case 11: return ReadPowerUtilization(Handle, Value);                       /* gvPowerUtilization */
    case 20: *Value = (float)C->Gain; return 1;                                /* gvADCGain */
    }
    return 0;
}

void ClearSensor(uint64_t Handle)
{
    camera_t *C = Get(Handle);
    if (C) C->HaveData = 0;
}

void Open(uint64_t Handle)
{
    camera_t *C = Get(Handle);
    if (C) C->ShutterOpen = 1;
}

void Close(uint64_t Handle)
{
    camera_t *C = Get(Handle);
    if (C) C->ShutterOpen = 0;
}

void BeginExposure(uint64_t Handle, uint8_t UseShutter)
{
    camera_t *C = Get(Handle);
    if (!C) return;
    C->Exposing = 1;
    C->HaveData = 0;
    C->Start = Now();
    if (UseShutter) C->ShutterOpen = 1;
}

void EndExposure(uint64_t Handle, uint8_t UseShutter, uint8_t AbortData)
{
    camera_t *C = Get(Handle);
    if (!C || !C->Exposing) return;
    C->Exposing = 0;
    C->ExpTime = Now() - C->Start;
    C->HaveData = !AbortData;
    if (UseShutter) C->ShutterOpen = 0;
}

/* Reads a window of binned pixels: bias plus signal that grows with exposure time and binning */
uint8_t GetImage(uint64_t Handle, int32_t x, int32_t y, int32_t w, int32_t d, uint32_t BufferLen, uint16_t *BufferAdr)
{
    camera_t *C = Get(Handle);
    if (!C || !C->HaveData || x < 0 || y < 0 || w <= 0 || d <= 0) return 0;
    if (x + w > (int32_t)(CHIP_W / C->BinX) || y + d > (int32_t)(CHIP_D / C->BinY)) return 0;
    if ((uint64_t)w * d * sizeof(uint16_t) > BufferLen) return 0;
    for (int32_t j = 0; j < d; j++)
    {
        for (int32_t i = 0; i < w; i++)
        {
            double Signal = 100 + C->ExpTime * 1000 * C->BinX * C->BinY + ((x + i) * 3 + (y + j) * 5) % 16;
            BufferAdr[j * w + i] = Signal > 65535 ? 65535 : (uint16_t)Signal;
        }
    }
    return 1;
}

uint8_t GetImageExposure(uint64_t Handle, double ExpTime, uint8_t UseShutter, int32_t x, int32_t y, int32_t w, int32_t d, uint32_t BufferLen, uint16_t *BufferAdr)
{
    camera_t *C = Get(Handle);
    if (!C || ExpTime < 0) return 0;
    C->Exposing = 0;
    C->ExpTime = ExpTime;
    C->HaveData = 1;
    (void)UseShutter;
    return GetImage(Handle, x, y, w, d, BufferLen, BufferAdr);
}

uint8_t EnumerateFilters2(uint64_t Handle, uint32_t Index, int String_HIGH, char *String, uint32_t *Color, int32_t *Offest)
{
    camera_t *C = Get(Handle);
    if (!C || Index >= C->Info.Filters) return 0;
    PutString(String, String_HIGH, C->Info.Filter[Index].Name);
    *Color = C->Info.Filter[Index].Color;
    *Offest = C->Info.Filter[Index].Offset;
    return 1;
}

uint8_t EnumerateReadModes(uint64_t Handle, int Index, int String_HIGH, char *String)
{
    if (!Get(Handle) || Index < 0 || Index >= READ_MODES) return 0;
    PutString(String, String_HIGH, ReadModes[Index]);
    return 1;
}

uint8_t SetReadMode(uint64_t Handle, int Mode)
{
    camera_t *C = Get(Handle);
    if (!C || Mode < 0 || Mode >= READ_MODES) return 0;
    C->ReadMode = Mode;
    return 1;
}

uint8_t SetBinning(uint64_t Handle, uint32_t x, uint32_t y)
{
    camera_t *C = Get(Handle);
    if (!C || x < 1 || y < 1 || x > MAX_BINNING || y > MAX_BINNING) return 0;
    C->BinX = x;
    C->BinY = y;
    return 1;
}

uint8_t SetFilter(uint64_t Handle, uint32_t Index)
{
    camera_t *C = Get(Handle);
    if (!C || Index >= C->Info.Filters) return 0;
    C->Filter = Index;
    return 1;
}

void SetTemperature(uint64_t Handle, float Temperature)
{
    camera_t *C = Get(Handle);
    if (C) C->Target = Temperature;
}

void SetGain(uint64_t Handle, uint32_t gain)
{
    camera_t *C = Get(Handle);
    if (C) C->Gain = gain;
}

uint8_t SetWindowHeating(uint64_t Handle, uint8_t On)
{
    camera_t *C = Get(Handle);
    if (!C) return 0;
    C->WindowHeating = On;
    return 1;
}

uint8_t SetPreflash(uint64_t Handle, double PreflashTime, uint32_t ClearNum)
{
    camera_t *C = Get(Handle);
    if (!C || PreflashTime < 0) return 0;
    C->Preflash = PreflashTime;
    C->ClearNum = ClearNum;
    return 1;
}

uint8_t SetFan(uint64_t Handle, uint8_t On)
{
    camera_t *C = Get(Handle);
    if (!C) return 0;
    C->Fan = On;
    return 1;
}

uint8_t MoveTelescope(uint64_t Handle, int16_t RADurationMs, int16_t DecDurationMs)
{
    camera_t *C = Get(Handle);
    int Longest = abs(RADurationMs) > abs(DecDurationMs) ? abs(RADurationMs) : abs(DecDurationMs);
    if (!C) return 0;
    C->MoveEnd = Now() + Longest / 1000.0;
    return 1;
}

uint8_t MoveInProgress(uint64_t Handle, uint8_t *Moving)
{
    camera_t *C = Get(Handle);
    if (!C) return 0;
    *Moving = Now() < C->MoveEnd;
    return 1;
}
