/* Stands in for fusion.dll (Windows .NET Framework GAC API): enumerates Mono's global assembly cache. */
#include <dirent.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#ifndef MONO_LIB
#define MONO_LIB "/usr/lib/mono"
#endif

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_INSUFFICIENT_BUFFER ((HRESULT)0x8007007A)
#define E_NO_MORE_ITEMS ((HRESULT)0x80070103)
#define FUSION_E_INVALID_NAME ((HRESULT)0x80131047)

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xc0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IAssemblyName = { 0xcd193bc0, 0xb4bc, 0x11d2, { 0x98, 0x33, 0x00, 0xc0, 0x4f, 0xc3, 0x1d, 0x2e } };
static const GUID IID_IAssemblyEnum = { 0x21b8916c, 0xf28e, 0x11d2, { 0xa4, 0x73, 0x00, 0xc0, 0x4f, 0x8e, 0xf4, 0x48 } };
static const GUID IID_IInstallReferenceEnum = { 0x56b1a988, 0x7c0c, 0x4aa2, { 0x86, 0x39, 0xc3, 0xeb, 0x5a, 0x90, 0x22, 0x6f } };
static const GUID IID_IInstallReferenceItem = { 0x582dac66, 0xe678, 0x449f, { 0xab, 0xa6, 0x6f, 0xaa, 0xec, 0x8a, 0x93, 0x94 } };
/* FUSION_REFCOUNT_FILEPATH_GUID: the assembly is referenced by a file (here a package link into the GAC). */
static const GUID FUSION_REFCOUNT_FILEPATH_GUID = { 0xb02f9d65, 0xfb77, 0x4f7a, { 0xaf, 0xa5, 0xb3, 0x91, 0x30, 0x9f, 0x11, 0xc9 } };

/* Every object: vtable, reference count, its own IID, a destructor, then its data. */
typedef struct Obj Obj;
struct Obj { void **vtbl; int refs; const GUID *iid; void (*free_data)(Obj *); };

static HRESULT QueryInterface(Obj *o, const GUID *iid, void **pp)
{
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) && memcmp(iid, o->iid, sizeof(GUID)))
    {
        *pp = NULL;
        return E_NOINTERFACE;
    }
    o->refs++;
    *pp = o;
    return S_OK;
}

static uint32_t AddRef(Obj *o) { return ++o->refs; }

static uint32_t Release(Obj *o)
{
    int n = --o->refs;
    if (n == 0)
    {
        o->free_data(o);
        free(o);
    }
    return n;
}

static HRESULT NotImpl(void) { return E_NOTIMPL; }

/* Object list shared by both enumerators. */
typedef struct { Obj **items; int count, cap, next; } List;

static void list_add(List *l, Obj *o)
{
    if (l->count == l->cap)
    {
        l->cap = l->cap ? l->cap * 2 : 16;
        l->items = realloc(l->items, l->cap * sizeof(Obj *));
    }
    l->items[l->count++] = o;
}

static void list_free(List *l)
{
    for (int i = l->next; i < l->count; i++)
        Release(l->items[i]);
    free(l->items);
}

static WCHAR *widen(const char *s)
{
    size_t n = strlen(s);
    WCHAR *w = malloc((n + 1) * sizeof(WCHAR));
    for (size_t i = 0; i <= n; i++)
        w[i] = (unsigned char)s[i];
    return w;
}

static char *narrow(const WCHAR *w)
{
    size_t n = 0;
    while (w[n])
        n++;
    char *s = malloc(n + 1);
    for (size_t i = 0; i <= n; i++)
        s[i] = (char)w[i];
    return s;
}

/* IAssemblyName: SetProperty, GetProperty, Finalize, GetDisplayName. Unset parts are NULL; culture "" is neutral. */
typedef struct { Obj o; char *name, *version, *culture, *token; } AssemblyName;

static void name_free(Obj *o)
{
    AssemblyName *a = (AssemblyName *)o;
    free(a->name); free(a->version); free(a->culture); free(a->token);
}

static HRESULT GetDisplayName(AssemblyName *a, WCHAR *buf, uint32_t *pcc, uint32_t flags)
{
    char s[1024];
    int n = snprintf(s, sizeof s, "%s", a->name);
    if ((flags & 1) && a->version)
        n += snprintf(s + n, sizeof s - n, ", Version=%s", a->version);
    if ((flags & 2) && a->culture)
        n += snprintf(s + n, sizeof s - n, ", Culture=%s", *a->culture ? a->culture : "neutral");
    if ((flags & 4) && a->token)
        n += snprintf(s + n, sizeof s - n, ", PublicKeyToken=%s", a->token);
    uint32_t need = (uint32_t)n + 1;
    if (!buf || *pcc < need)
    {
        *pcc = need;
        return E_INSUFFICIENT_BUFFER;
    }
    for (uint32_t i = 0; i < need; i++)
        buf[i] = (unsigned char)s[i];
    *pcc = need;
    return S_OK;
}

static void *name_vtbl[] = { QueryInterface, AddRef, Release, NotImpl, NotImpl, NotImpl, GetDisplayName };

static AssemblyName *name_new(void)
{
    AssemblyName *a = calloc(1, sizeof *a);
    a->o = (Obj){ name_vtbl, 1, &IID_IAssemblyName, name_free };
    return a;
}

static char *trim(char *s)
{
    while (*s == ' ')
        s++;
    char *e = s + strlen(s);
    while (e > s && e[-1] == ' ')
        *--e = 0;
    return s;
}

/* Parses "Name[, Version=..][, Culture=..][, PublicKeyToken=..][, other=..]". */
HRESULT CreateAssemblyNameObject(AssemblyName **pp, const WCHAR *display, uint32_t flags, void *reserved)
{
    *pp = NULL;
    if (!display)
        return E_INVALIDARG;
    char *s = narrow(display), *save = NULL;
    char *part = strtok_r(s, ",", &save);
    if (!part || !*trim(part))
    {
        free(s);
        return FUSION_E_INVALID_NAME;
    }
    AssemblyName *a = name_new();
    a->name = strdup(trim(part));
    while ((part = strtok_r(NULL, ",", &save)))
    {
        char *eq = strchr(part, '=');
        if (!eq)
        {
            Release(&a->o);
            free(s);
            return FUSION_E_INVALID_NAME;
        }
        *eq = 0;
        char *key = trim(part), *val = trim(eq + 1);
        if (!strcasecmp(key, "Version"))
            a->version = strdup(val);
        else if (!strcasecmp(key, "Culture"))
            a->culture = strdup(strcasecmp(val, "neutral") ? val : "");
        else if (!strcasecmp(key, "PublicKeyToken"))
            a->token = strdup(val);
    }
    free(s);
    *pp = a;
    return S_OK;
}

static int part_matches(const char *want, const char *have)
{
    return !want || !strcasecmp(want, have);
}

/* Calls found(dir, entry, ctx) for each GAC directory <gac>/<name>/<version>_<culture>_<token> matching the filter. */
static void scan_gac(AssemblyName *filter, void (*found)(const char *, AssemblyName *, void *), void *ctx)
{
    DIR *gac = opendir(MONO_LIB "/gac");
    struct dirent *n, *v;
    if (!gac)
        return;
    while ((n = readdir(gac)))
    {
        if (n->d_name[0] == '.' || (filter && strcasecmp(filter->name, n->d_name)))
            continue;
        char dir[PATH_MAX];
        snprintf(dir, sizeof dir, MONO_LIB "/gac/%s", n->d_name);
        DIR *names = opendir(dir);
        if (!names)
            continue;
        while ((v = readdir(names)))
        {
            char *u1 = strchr(v->d_name, '_'), *u2 = u1 ? strchr(u1 + 1, '_') : NULL;
            if (v->d_name[0] == '.' || !u2)
                continue;
            AssemblyName *e = name_new();
            e->name = strdup(n->d_name);
            e->version = strndup(v->d_name, u1 - v->d_name);
            e->culture = strndup(u1 + 1, u2 - u1 - 1);
            e->token = strdup(u2 + 1);
            if (!filter || (part_matches(filter->version, e->version) && part_matches(filter->culture, e->culture)
                && part_matches(filter->token, e->token)))
            {
                char path[PATH_MAX];
                snprintf(path, sizeof path, "%s/%s", dir, v->d_name);
                found(path, e, ctx);
            }
            Release(&e->o);
        }
        closedir(names);
    }
    closedir(gac);
}

/* IAssemblyEnum: GetNextAssembly (S_FALSE and NULL at the end), Reset, Clone. */
typedef struct { Obj o; List list; } Enum;

static void enum_free(Obj *o) { list_free(&((Enum *)o)->list); }

static HRESULT GetNextAssembly(Enum *e, void *reserved, Obj **pp, uint32_t flags)
{
    if (e->list.next == e->list.count)
    {
        *pp = NULL;
        return S_FALSE;
    }
    *pp = e->list.items[e->list.next++];
    return S_OK;
}

static void *assembly_enum_vtbl[] = { QueryInterface, AddRef, Release, GetNextAssembly, NotImpl, NotImpl };

static void add_assembly(const char *path, AssemblyName *a, void *ctx)
{
    AddRef(&a->o);
    list_add(ctx, &a->o);
}

HRESULT CreateAssemblyEnum(Enum **pp, void *unkReserved, AssemblyName *filter, uint32_t flags, void *reserved)
{
    Enum *e = calloc(1, sizeof *e);
    e->o = (Obj){ assembly_enum_vtbl, 1, &IID_IAssemblyEnum, enum_free };
    if (flags & 2)
        scan_gac(filter, add_assembly, &e->list);
    *pp = e;
    return S_OK;
}

/* IInstallReferenceItem: GetReference returns the FUSION_INSTALL_REFERENCE the item owns. */
typedef struct { uint32_t cbSize, dwFlags; GUID guidScheme; WCHAR *szIdentifier, *szNonCannonicalData; } FusionInstallReference;
typedef struct { Obj o; FusionInstallReference ref; } RefItem;

static void item_free(Obj *o)
{
    RefItem *r = (RefItem *)o;
    free(r->ref.szIdentifier);
    free(r->ref.szNonCannonicalData);
}

static HRESULT GetReference(RefItem *r, FusionInstallReference **pp, uint32_t flags, void *reserved)
{
    *pp = &r->ref;
    return S_OK;
}

static void *item_vtbl[] = { QueryInterface, AddRef, Release, GetReference };

/* IInstallReferenceEnum: GetNextInstallReferenceItem, ERROR_NO_MORE_ITEMS at the end. */
static HRESULT GetNextInstallReferenceItem(Enum *e, Obj **pp, uint32_t flags, void *reserved)
{
    if (e->list.next == e->list.count)
    {
        *pp = NULL;
        return E_NO_MORE_ITEMS;
    }
    *pp = e->list.items[e->list.next++];
    return S_OK;
}

static void *ref_enum_vtbl[] = { QueryInterface, AddRef, Release, GetNextInstallReferenceItem };

/* Mono's install references are package links: <mono lib>/<package>/<file> -> gac/<name>/<dir>/<file>. */
static void add_references(const char *path, AssemblyName *a, void *ctx)
{
    DIR *lib, *pkg;
    struct dirent *p, *f;
    char target[PATH_MAX], dir[PATH_MAX], link[PATH_MAX], real[PATH_MAX];
    if (!realpath(path, target) || !(lib = opendir(MONO_LIB)))
        return;
    size_t len = strlen(target);
    while ((p = readdir(lib)))
    {
        if (p->d_name[0] == '.' || !strcmp(p->d_name, "gac"))
            continue;
        snprintf(dir, sizeof dir, MONO_LIB "/%s", p->d_name);
        if (!(pkg = opendir(dir)))
            continue;
        while ((f = readdir(pkg)))
        {
            struct stat st;
            snprintf(link, sizeof link, "%s/%s", dir, f->d_name);
            if (lstat(link, &st) || !S_ISLNK(st.st_mode) || !realpath(link, real)
                || strncmp(real, target, len) || real[len] != '/')
                continue;
            RefItem *r = calloc(1, sizeof *r);
            r->o = (Obj){ item_vtbl, 1, &IID_IInstallReferenceItem, item_free };
            r->ref = (FusionInstallReference){ sizeof(FusionInstallReference), 0, FUSION_REFCOUNT_FILEPATH_GUID,
                widen(link), widen(p->d_name) };
            list_add(ctx, &r->o);
        }
        closedir(pkg);
    }
    closedir(lib);
}

HRESULT CreateInstallReferenceEnum(Enum **pp, AssemblyName *name, uint32_t flags, void *reserved)
{
    *pp = NULL;
    if (!name)
        return E_INVALIDARG;
    Enum *e = calloc(1, sizeof *e);
    e->o = (Obj){ ref_enum_vtbl, 1, &IID_IInstallReferenceEnum, enum_free };
    scan_gac(name, add_references, &e->list);
    *pp = e;
    return S_OK;
}
