/* Stand-in for the Windows libraries (ole32, kernel32, user32, dsuiext) and the directory behind the
   dialogs: the file DSOP_DIRECTORY names, an entry a line: name, ADsPath, class, UPN, tab-separated. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef unsigned short WCHAR;
typedef struct { unsigned cb, type, scope, both, mixed, native, down; WCHAR *dc, *path; int hr; } Scope;
typedef struct { unsigned cb; WCHAR *target; unsigned count; Scope *scopes; unsigned options; } Init;
typedef struct { unsigned tymed; void *global, *release; } Medium;
typedef struct { unsigned cb; void *owner; WCHAR *caption, *title, *root, *path; unsigned cch; } Browse;
typedef struct { void **vtable; unsigned refs; } Object;

static Object picker, data;
static char line[256][512], *entry[256][4];
static unsigned filter, options;
static struct { unsigned count, fetched; struct { WCHAR *text[4]; void *attributes; unsigned scope; } item[256]; WCHAR text[256 * 512]; } list;

static int load(void)
{
	char *file = getenv("DSOP_DIRECTORY"), *s;
	FILE *f = file ? fopen(file, "r") : NULL;
	int n = 0;
	for (; f && n < 256 && (s = fgets(line[n], 512, f)); n++)
		for (int i = 0; i < 4; i++) {
			entry[n][i] = s;
			s += strcspn(s, "\t\n");
			if (*s)
				*s++ = 0;
		}
	if (f)
		fclose(f);
	return n;
}

static WCHAR *widen(WCHAR *to, const char *from)
{
	while ((*to++ = (unsigned char)*from++));
	return to;
}

static unsigned AddRef(Object *o) { return ++o->refs; }

static int QueryInterface(Object *o, void *iid, void **out) { return *out = o, AddRef(o), 0; }

static unsigned Release(Object *o) { return --o->refs; }

unsigned RegisterClipboardFormatW(const WCHAR *name)
{
	unsigned hash = 0;
	while (*name)
		hash = hash * 31 + *name++;
	return 0xC000 | (hash & 0x3FFF);
}

static int GetData(Object *o, unsigned short *format, Medium *medium)
{
	if (*format != RegisterClipboardFormatW(u"CFSTR_DSOP_DS_SELECTION_LIST"))
		return 0x80040064;
	*medium = (Medium){1, &list, o};
	return AddRef(o), 0;
}

static int Initialize(Object *o, Init *init)
{
	filter = 0;
	for (unsigned i = 0; i < init->count; i++)
		filter |= init->scopes[i].both;
	options = init->options;
	return 0;
}

/* Chooses every entry whose class the filter lets through, or the first alone without multiselect. */
static int InvokeDialog(Object *o, void *parent, Object **out)
{
	WCHAR *to = list.text;
	list.count = 0;
	for (int i = 0, n = load(); i < n && (!list.count || options & 1); i++) {
		char *c = entry[i][2];
		if (filter & (!strcmp(c, "user") ? 0x2 : !strcmp(c, "computer") ? 0x800 : !strcmp(c, "contact") ? 0x400 : !strcmp(c, "group") ? 0x3F4 : 0)) {
			for (int j = 0; j < 4; j++)
				to = widen(list.item[list.count].text[j] = to, entry[i][j]);
			list.count++;
		}
	}
	*out = list.count ? &data : NULL;
	return list.count ? (AddRef(&data), 0) : 1;
}

static Object data = {(void *[]){QueryInterface, AddRef, Release, GetData}},
	picker = {(void *[]){QueryInterface, AddRef, Release, Initialize, InvokeDialog}};

int CoInitializeEx(void *reserved, unsigned flags) { return 0; }

int CoCreateInstance(void *clsid, void *outer, unsigned context, void *iid, void **out)
{
	return QueryInterface(&picker, iid, out);
}

void ReleaseStgMedium(Medium *medium) { Release(medium->release); }

void *GlobalLock(void *global) { return global; }

int GlobalUnlock(void *global) { return 0; }

/* Chooses the first container, organizational unit or domain whose ADsPath fits the buffer. */
int DsBrowseForContainerW(Browse *info)
{
	for (int i = 0, n = load(); i < n; i++) {
		char *c = entry[i][2];
		if ((!strcmp(c, "container") || !strcmp(c, "organizationalUnit") || !strcmp(c, "domainDNS")) && strlen(entry[i][1]) < info->cch)
			return widen(info->path, entry[i][1]), 1;
	}
	return 2;
}
