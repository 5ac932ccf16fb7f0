/* Stand-in for Windows SetupAPI (setupapi.dll) and the Configuration Manager (cfgmgr32.dll),
 * built twice as libsetupapi.so and libcfgmgr32.so. It answers from a device table text file
 * named by SETUPAPI_TABLE (read at the first call; see devices.txt for the format) instead of
 * the PnP device tree. Only the functions SDMan calls, with the parameter widths its DllImports
 * pass; every device in the table is present; each device has one logical configuration (flags
 * ignored); resource data uses the layout SDMan's DevResources classes marshal on 64-bit.
 * No device is really probed. Handles are small numbers: device info set = class index + 1,
 * DevInst = device index + 1, log conf = DevInst << 16, res des = DevInst << 16 | (res index + 1). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>
#include <pthread.h>

#define CR_SUCCESS 0
#define CR_NO_SUCH_VALUE 37
#define CR_NO_MORE_RES_DES 21
#define CR_BUFFER_SMALL 26

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { uint32_t cbSize; GUID ClassGuid; uint32_t DevInst; uint64_t Reserved; } SP_DEVINFO_DATA;

static struct { GUID guid; char name[64], desc[128]; } cls[32];
static struct { int cls; char desc[128], friendly[128]; } dev[64];
static struct { int dev, type, n; uint64_t a, b, min[8], max[8]; } res[128];
static int ncls, ndev, nres;
static pthread_once_t loaded = PTHREAD_ONCE_INIT;

/* "a-b" or "a" (then b = a); numbers as strtoull base 0 reads them */
static void range(char *s, uint64_t *a, uint64_t *b)
{
	char *e;
	*a = *b = strtoull(s, &e, 0);
	if (*e == '-') *b = strtoull(e + 1, NULL, 0);
}

static void load(void)
{
	const char *types[] = { "mem", "io", "dma", "irq" };
	char line[512], *f[12];
	FILE *fp = getenv("SETUPAPI_TABLE") ? fopen(getenv("SETUPAPI_TABLE"), "r") : NULL;
	if (!fp) return;
	while (fgets(line, sizeof line, fp)) {
		int n = 0, i;
		line[strcspn(line, "\r\n")] = 0;
		if (line[0] == '#' || !line[0]) continue;
		for (char *p = strtok(line, "|"); p && n < 12; p = strtok(NULL, "|")) f[n++] = p;
		if (!strcmp(f[0], "class") && n == 4) {
			GUID *g = &cls[ncls].guid;
			sscanf(f[1], "{%8x-%4hx-%4hx-%2hhx%2hhx-%2hhx%2hhx%2hhx%2hhx%2hhx%2hhx}", &g->d1, &g->d2, &g->d3,
				&g->d4[0], &g->d4[1], &g->d4[2], &g->d4[3], &g->d4[4], &g->d4[5], &g->d4[6], &g->d4[7]);
			strcpy(cls[ncls].name, f[2]);
			strcpy(cls[ncls++].desc, f[3]);
		} else if (!strcmp(f[0], "device") && n >= 3) {
			for (i = 0; i < ncls && strcmp(cls[i].name, f[1]); i++);
			dev[ndev].cls = i;
			strcpy(dev[ndev].desc, f[2]);
			strcpy(dev[ndev++].friendly, n > 3 ? f[3] : "");
		} else for (i = 0; i < 4; i++) if (!strcmp(f[0], types[i]) && n >= 2) {
			res[nres].dev = ndev - 1;
			res[nres].type = i + 1;
			range(f[1], &res[nres].a, &res[nres].b);
			for (res[nres].n = 0; res[nres].n + 2 < n; res[nres].n++)
				range(f[res[nres].n + 2], &res[nres].min[res[nres].n], &res[nres].max[res[nres].n]);
			nres++;
		}
	}
	fclose(fp);
}

static int findGuid(const GUID *g)
{
	int i;
	pthread_once(&loaded, load);
	for (i = 0; i < ncls && memcmp(&cls[i].guid, g, sizeof(GUID)); i++);
	return i;
}

static int copyOut(const char *s, char *buf, uint32_t size, uint32_t *req)
{
	if (req) *req = strlen(s) + 1;
	if (strlen(s) + 1 > size) return 0;
	strcpy(buf, s);
	return 1;
}

int SetupDiClassGuidsFromNameA(const char *name, GUID *guids, uint32_t size, uint32_t *req)
{
	int i;
	pthread_once(&loaded, load);
	*req = 0;
	for (i = 0; i < ncls; i++)
		if (!strcasecmp(cls[i].name, name)) {
			if (*req < size) guids[*req] = cls[i].guid;
			(*req)++;
		}
	return *req <= size;
}

void *SetupDiGetClassDevsA(const GUID *guid, uint32_t enumerator, void *hwnd, uint32_t flags)
{
	return (void *)(intptr_t)(findGuid(guid) + 1);
}

int SetupDiEnumDeviceInfo(void *set, uint32_t index, SP_DEVINFO_DATA *data)
{
	int i;
	for (i = 0; i < ndev; i++)
		if (dev[i].cls == (intptr_t)set - 1 && index-- == 0) {
			data->ClassGuid = cls[dev[i].cls].guid;
			data->DevInst = i + 1;
			return 1;
		}
	return 0;
}

int SetupDiDestroyDeviceInfoList(void *set)
{
	return 1;
}

int SetupDiGetDeviceRegistryPropertyA(void *set, SP_DEVINFO_DATA *data, uint32_t prop, uint32_t *type,
	char *buf, uint32_t size, uint32_t *req)
{
	const char *s = prop == 12 ? dev[data->DevInst - 1].friendly : prop == 0 ? dev[data->DevInst - 1].desc : "";
	if (type) *type = 1; /* REG_SZ */
	return *s && copyOut(s, buf, size, req);
}

int SetupDiClassNameFromGuidA(const GUID *guid, char *buf, uint32_t size, uint32_t *req)
{
	int i = findGuid(guid);
	return i < ncls && copyOut(cls[i].name, buf, size, req);
}

int SetupDiGetClassDescriptionA(const GUID *guid, char *buf, uint32_t size, uint32_t *req)
{
	int i = findGuid(guid);
	return i < ncls && copyOut(cls[i].desc, buf, size, req);
}

uint32_t CM_Enumerate_Classes(uint32_t index, GUID *guid, uint32_t flags)
{
	pthread_once(&loaded, load);
	if (index >= (uint32_t)ncls) return CR_NO_SUCH_VALUE;
	*guid = cls[index].guid;
	return CR_SUCCESS;
}

uint32_t CM_Get_First_Log_Conf(uint32_t *conf, uint32_t devInst, uint32_t flags)
{
	pthread_once(&loaded, load);
	*conf = devInst << 16;
	return CR_SUCCESS;
}

/* current is a log conf or a res des handle: the search goes on after its low part */
uint32_t CM_Get_Next_Res_Des(uint32_t *next, uint32_t current, uint32_t type, uint32_t resId, uint32_t flags)
{
	int i;
	for (i = current & 0xffff; i < nres; i++)
		if (res[i].dev == (int)(current >> 16) - 1 && res[i].type == (int)type) {
			*next = (current & 0xffff0000) | (i + 1);
			return CR_SUCCESS;
		}
	return CR_NO_MORE_RES_DES;
}

uint32_t CM_Free_Res_Des_Handle(uint32_t handle)
{
	return CR_SUCCESS;
}

uint32_t CM_Free_Log_Conf_Handle(uint32_t handle)
{
	return CR_SUCCESS;
}

/* header size and range entry size per type (mem, io, dma, irq), as DevResources reads them */
static const int headSize[] = { 0, 32, 28, 16, 20 }, rangeSize[] = { 0, 40, 48, 12, 12 };

uint32_t CM_Get_Res_Des_Data_Size(uint32_t *size, uint32_t handle, uint32_t flags)
{
	int i = (handle & 0xffff) - 1;
	*size = headSize[res[i].type] + res[i].n * rangeSize[res[i].type];
	return CR_SUCCESS;
}

static void put(char *buf, int off, uint64_t v, int wide)
{
	uint32_t v32 = (uint32_t)v;
	if (wide) memcpy(buf + off, &v, 8); else memcpy(buf + off, &v32, 4);
}

uint32_t CM_Get_Res_Des_Data(uint32_t handle, char *buf, uint32_t size, uint32_t flags)
{
	int i = (handle & 0xffff) - 1, t = res[i].type, k, w = t <= 2, r;
	uint32_t need;
	CM_Get_Res_Des_Data_Size(&need, handle, 0);
	if (size < need) return CR_BUFFER_SMALL;
	memset(buf, 0, need);
	put(buf, 0, res[i].n, 0);              /* Count */
	put(buf, 4, rangeSize[t], 0);          /* Type: byte size of one range entry */
	if (w) {                               /* MEM_DES / IO_DES: Alloc_Base at 8, Alloc_End at 16 */
		put(buf, 8, res[i].a, 1);
		put(buf, 16, res[i].b, 1);
	} else put(buf, 12, res[i].a, 0);      /* DMA_DES.DD_Alloc_Chan / IRQ_DES.IRQD_Alloc_Num */
	for (k = 0; k < res[i].n; k++) {
		r = headSize[t] + k * rangeSize[t];
		if (w) {                           /* MR_/IOR_ nBytes at 8, Min at 16, Max at 24 */
			put(buf, r + 8, res[i].max[k] - res[i].min[k] + 1, 0);
			put(buf, r + 16, res[i].min[k], 1);
			put(buf, r + 24, res[i].max[k], 1);
		} else {                           /* DR_/IRQR_ Min at 0, Max at 4 */
			put(buf, r, res[i].min[k], 0);
			put(buf, r + 4, res[i].max[k], 0);
		}
	}
	return CR_SUCCESS;
}
