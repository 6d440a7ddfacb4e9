/*
 * Stand-in for the packet-filter part of Windows' iphlpapi.dll (the Pf* functions), which is
 * not on this machine. Built as libiphlpapi.so, where Mono's DllImport("iphlpapi.dll") finds it.
 * It keeps its own in-memory table of interfaces (handle, bound address, actions, global
 * filters, filters) and prints each change as one line on stderr, so a run shows what is
 * blocked. Nothing reaches the real network stack.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define NO_ERROR 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_FOUND 1168

typedef unsigned int DWORD;
typedef unsigned char BYTE;
typedef unsigned short WORD;

typedef struct {
	DWORD dwFilterFlags;
	DWORD dwRule;
	int pfatType;
	BYTE *SrcAddr;
	BYTE *SrcMask;
	BYTE *DstAddr;
	BYTE *DstMask;
	DWORD dwProtocol;
	DWORD fLateBound;
	WORD wSrcPort;
	WORD wDstPort;
	WORD wSrcPortHighRange;
	WORD wDstPortHighRange;
} PF_FILTER_DESCRIPTOR;

/* one stored rule: the descriptor's values, addresses copied */
typedef struct filter {
	int output;
	BYTE src[4], srcMask[4], dst[4], dstMask[4];
	DWORD protocol;
	WORD srcPort, dstPort;
	struct filter *next;
} filter;

typedef struct globalFilter {
	int type;
	struct globalFilter *next;
} globalFilter;

typedef struct iface {
	int id;
	int inAction, outAction;
	int bound;
	BYTE address[4];
	globalFilter *globals;
	filter *filters;
	struct iface *next;
} iface;

static iface *interfaces = NULL;
static int nextId = 1;

static iface *find(void *handle)
{
	iface *i;
	for (i = interfaces; i != NULL; i = i->next)
		if ((void *)i == handle)
			return i;
	return NULL;
}

static void copyAddress(BYTE *to, const BYTE *from)
{
	if (from != NULL)
		memcpy(to, from, 4);
	else
		memset(to, 0, 4);
}

static void describe(const char *what, iface *i, const filter *f)
{
	fprintf(stderr, "iphlpapi: %s interface %d: %s src %u.%u.%u.%u/%u.%u.%u.%u:%u dst %u.%u.%u.%u/%u.%u.%u.%u:%u protocol %u\n",
		what, i->id, f->output ? "out" : "in",
		f->src[0], f->src[1], f->src[2], f->src[3], f->srcMask[0], f->srcMask[1], f->srcMask[2], f->srcMask[3], f->srcPort,
		f->dst[0], f->dst[1], f->dst[2], f->dst[3], f->dstMask[0], f->dstMask[1], f->dstMask[2], f->dstMask[3], f->dstPort,
		f->protocol);
}

static void toFilter(filter *f, const PF_FILTER_DESCRIPTOR *d, int output)
{
	memset(f, 0, sizeof(*f));
	f->output = output;
	copyAddress(f->src, d->SrcAddr);
	copyAddress(f->srcMask, d->SrcMask);
	copyAddress(f->dst, d->DstAddr);
	copyAddress(f->dstMask, d->DstMask);
	f->protocol = d->dwProtocol;
	f->srcPort = d->wSrcPort;
	f->dstPort = d->wDstPort;
}

static int sameFilter(const filter *a, const filter *b)
{
	return a->output == b->output && memcmp(a->src, b->src, 4) == 0 && memcmp(a->srcMask, b->srcMask, 4) == 0
		&& memcmp(a->dst, b->dst, 4) == 0 && memcmp(a->dstMask, b->dstMask, 4) == 0
		&& a->protocol == b->protocol && a->srcPort == b->srcPort && a->dstPort == b->dstPort;
}

DWORD PfCreateInterface(DWORD dwName, int inAction, int outAction, int bUseLog, int bMustBeUnique, void **ppInterface)
{
	iface *i;
	if (ppInterface == NULL)
		return ERROR_INVALID_PARAMETER;
	i = calloc(1, sizeof(iface));
	i->id = nextId++;
	i->inAction = inAction;
	i->outAction = outAction;
	i->next = interfaces;
	interfaces = i;
	*ppInterface = i;
	fprintf(stderr, "iphlpapi: created interface %d (in %s, out %s)\n", i->id,
		inAction == 0 ? "forward" : "drop", outAction == 0 ? "forward" : "drop");
	return NO_ERROR;
}

DWORD PfBindInterfaceToIPAddress(void *pInterface, int pfatLinkType, BYTE *IPAddress)
{
	iface *i = find(pInterface);
	if (i == NULL)
		return ERROR_INVALID_HANDLE;
	if (IPAddress == NULL || pfatLinkType != 0)
		return ERROR_INVALID_PARAMETER;
	memcpy(i->address, IPAddress, 4);
	i->bound = 1;
	fprintf(stderr, "iphlpapi: bound interface %d to %u.%u.%u.%u\n", i->id,
		IPAddress[0], IPAddress[1], IPAddress[2], IPAddress[3]);
	return NO_ERROR;
}

DWORD PfUnBindInterface(void *pInterface)
{
	iface *i = find(pInterface);
	if (i == NULL)
		return ERROR_INVALID_HANDLE;
	i->bound = 0;
	fprintf(stderr, "iphlpapi: unbound interface %d\n", i->id);
	return NO_ERROR;
}

DWORD PfDeleteInterface(void *pInterface)
{
	iface **link;
	for (link = &interfaces; *link != NULL; link = &(*link)->next) {
		if ((void *)*link == pInterface) {
			iface *i = *link;
			*link = i->next;
			while (i->filters != NULL) {
				filter *f = i->filters;
				i->filters = f->next;
				free(f);
			}
			while (i->globals != NULL) {
				globalFilter *g = i->globals;
				i->globals = g->next;
				free(g);
			}
			fprintf(stderr, "iphlpapi: deleted interface %d\n", i->id);
			free(i);
			return NO_ERROR;
		}
	}
	return ERROR_INVALID_HANDLE;
}

static DWORD addList(iface *i, DWORD count, PF_FILTER_DESCRIPTOR *list, int output)
{
	DWORD n;
	for (n = 0; n < count; n++) {
		filter *f = malloc(sizeof(filter));
		toFilter(f, &list[n], output);
		f->next = i->filters;
		i->filters = f;
		describe("added filter on", i, f);
	}
	return NO_ERROR;
}

DWORD PfAddFiltersToInterface(void *ih, DWORD cInFilters, PF_FILTER_DESCRIPTOR *pfiltIn,
	DWORD cOutFilters, PF_FILTER_DESCRIPTOR *pfiltOut, void **pfHandle)
{
	iface *i = find(ih);
	if (i == NULL)
		return ERROR_INVALID_HANDLE;
	if ((cInFilters > 0 && pfiltIn == NULL) || (cOutFilters > 0 && pfiltOut == NULL))
		return ERROR_INVALID_PARAMETER;
	addList(i, cInFilters, pfiltIn, 0);
	addList(i, cOutFilters, pfiltOut, 1);
	return NO_ERROR;
}

static DWORD removeList(iface *i, DWORD count, PF_FILTER_DESCRIPTOR *list, int output)
{
	DWORD n;
	for (n = 0; n < count; n++) {
		filter wanted, **link;
		toFilter(&wanted, &list[n], output);
		for (link = &i->filters; *link != NULL && !sameFilter(*link, &wanted); link = &(*link)->next)
			;
		if (*link == NULL)
			return ERROR_NOT_FOUND;
		{
			filter *f = *link;
			*link = f->next;
			describe("removed filter from", i, f);
			free(f);
		}
	}
	return NO_ERROR;
}

DWORD PfRemoveFiltersFromInterface(void *ih, DWORD cInFilters, PF_FILTER_DESCRIPTOR *pfiltIn,
	DWORD cOutFilters, PF_FILTER_DESCRIPTOR *pfiltOut)
{
	DWORD ret;
	iface *i = find(ih);
	if (i == NULL)
		return ERROR_INVALID_HANDLE;
	if ((cInFilters > 0 && pfiltIn == NULL) || (cOutFilters > 0 && pfiltOut == NULL))
		return ERROR_INVALID_PARAMETER;
	ret = removeList(i, cInFilters, pfiltIn, 0);
	if (ret != NO_ERROR)
		return ret;
	return removeList(i, cOutFilters, pfiltOut, 1);
}

DWORD PfAddGlobalFilterToInterface(void *pInterface, int gfFilter)
{
	globalFilter *g;
	iface *i = find(pInterface);
	if (i == NULL)
		return ERROR_INVALID_HANDLE;
	g = malloc(sizeof(globalFilter));
	g->type = gfFilter;
	g->next = i->globals;
	i->globals = g;
	fprintf(stderr, "iphlpapi: added global filter %d on interface %d\n", gfFilter, i->id);
	return NO_ERROR;
}

DWORD PfRemoveGlobalFilterFromInterface(void *pInterface, int gfFilter)
{
	globalFilter **link;
	iface *i = find(pInterface);
	if (i == NULL)
		return ERROR_INVALID_HANDLE;
	for (link = &i->globals; *link != NULL; link = &(*link)->next) {
		if ((*link)->type == gfFilter) {
			globalFilter *g = *link;
			*link = g->next;
			free(g);
			fprintf(stderr, "iphlpapi: removed global filter %d from interface %d\n", gfFilter, i->id);
			return NO_ERROR;
		}
	}
	return ERROR_NOT_FOUND;
}
