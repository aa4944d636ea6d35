/*
 * Stand-in for NI's USI library (usiEx), the native "DataPlugin" reader behind src/USI.
 *
 * Exports only the usi* functions that src/USI/Tdm.cs and AutoInit.cs call, with the signatures of
 * src/USI/Api.cs (cdecl; tUsiStatus* is int32_t*, written only on error; strings are UTF-16).
 * The one data plugin is "TDMS": a store is a TDMS file read per NI's public TDMS format
 * (segments, incremental metadata, raw data index reuse, contiguous/interleaved raw data,
 * strings, timestamps, big-endian segments, a truncated last segment). Any other plugin name fails.
 * Not supported: DAQmx raw data and scalers, extended/complex/fixed-point values (such channels read
 * as empty; reading stops at a property of an unknown type).
 *
 * Model: "/##tdm_root" of a store is the file; "channelgroups" of the root are the groups,
 * "channels" of a group its channels, "group" of a channel its group. Entity attributes are
 * name (and datatype for channels) plus the relations; instance attributes are the TDMS properties.
 * Values: TDMS boolean -> UInt8, timestamp -> tUsiTime {fraction, seconds since 1904 in local time}.
 *
 * Handles are heap objects released by usiRelease (strings by usiStringFree); an open file is
 * reference counted by the handles that use it. One recursive mutex serializes every call.
 */
#define _GNU_SOURCE
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef uint16_t u16; /* UTF-16 code unit (C# char), not wchar_t */
typedef int32_t St;   /* tUsiStatus */

enum { T_NONE = 0, T_I8, T_I16, T_I32, T_I64, T_U8, T_U16, T_U32, T_U64, T_F32, T_F64, T_STR = 23, T_TIME = 30, T_INST = 40 };
enum { E_OOM = -800, E_INVALID_OBJECT = -1010, E_WRONG_TYPE = -1100, E_CONT_INDEX = -1102, E_LIST_INDEX = -1200,
       E_NO_INSTANCE = -1303, E_NOT_MY_FILE = -1309, E_PATH = -1500, E_NO_INST_ATTR = -1601, E_NOT_MEASUREMENT = -1603,
       E_NO_ATTR = -1803, E_CANNOT_OPEN = -1900, E_UNKNOWN_STORETYPE = -1906, E_BULK_READ = -2105 };
enum { K_STR = 1, K_ENV, K_STORE, K_INST, K_LIST, K_CONT, K_MODEL, K_ENTITY, K_BULK, K_MATRIX };
enum { N_ROOT, N_GROUP, N_CHANNEL, N_CFGROOT, N_PLUGIN }; /* instance (and entity) kinds */

/* TDMS data types used here */
enum { D_STR = 0x20, D_BOOL = 0x21, D_TIME = 0x44, D_DAQMX = 0xFFFFFFFFu };

typedef struct { uint64_t frac; int64_t sec; } UsiTime; /* tUsiTime */
typedef struct { char *name; int type; union { int64_t i; uint64_t u; float f; double d; char *s; UsiTime t; } v; } Prop;
/* nb blocks of nv values; block b starts at pos + b*bstride, values vstride bytes apart (0: strings) */
typedef struct { uint64_t pos, nv, nb, bstride; uint32_t vstride; int be; } Piece;
typedef struct {
    char *path, *name; uint32_t hash; int kind, parent;
    Prop *pr; int np;
    uint32_t tds; uint64_t count; Piece *pc; int npc;          /* channel raw data */
    int hasidx; uint32_t itype; uint64_t inv, isz;           /* last raw data index, for reuse */
} Node;
typedef struct { int fd, refs; Node *nd; int nn; } File;

typedef struct Obj {
    u16 *s;                      /* K_STR: NUL-terminated UTF-16 text; must stay the first field */
    uint32_t magic; int kind, borrowed;
    File *f; int ik, ix;         /* instance kind and node (instance, entity, matrix, channel bulk) */
    int type; size_t n; void *data; /* container: type, count, values (strings: Obj[]); list: int[] */
    Prop *pr;                    /* property bulk: own copy of the value */
} Obj;

#define MAGIC 0x55534931u
static pthread_mutex_t mu = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static int initCount;
#define LOCK pthread_mutex_lock(&mu)
#define UNLOCK pthread_mutex_unlock(&mu)

static void fail(St *st, int code) { if (st) *st = code; }

/* grows an array whose capacity is the next power of two of its length n */
static void *grow(void *p, int n, size_t es)
{
    return (n & (n - 1)) ? p : realloc(p, (size_t)(n ? 2 * n : 1) * es);
}

/* ---------- strings ---------- */

static size_t u16len(const u16 *w) { size_t n = 0; if (w) while (w[n]) n++; return n; }

static char *to8(const u16 *w)
{
    size_t n = u16len(w);
    char *o = malloc(3 * n + 1), *p = o;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = (char)(0xC0 | c >> 6); *p++ = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { *p++ = (char)(0xE0 | c >> 12); *p++ = (char)(0x80 | ((c >> 6) & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
        else { *p++ = (char)(0xF0 | c >> 18); *p++ = (char)(0x80 | ((c >> 12) & 0x3F)); *p++ = (char)(0x80 | ((c >> 6) & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
    }
    *p = 0;
    return o;
}

static u16 *to16(const char *s, size_t n)
{
    static const uint8_t mask[] = { 0x7F, 0x1F, 0x0F, 0x07 };
    u16 *o = malloc((n + 1) * sizeof(u16)), *p = o;
    size_t i = 0;
    while (i < n) {
        uint32_t c = (uint8_t)s[i];
        size_t k = c < 0x80 ? 0 : (c & 0xE0) == 0xC0 ? 1 : (c & 0xF0) == 0xE0 ? 2 : (c & 0xF8) == 0xF0 ? 3 : 9;
        int ok = k != 9 && i + k < n;
        if (ok) {
            c &= mask[k];
            for (size_t j = 1; j <= k && ok; j++) {
                ok = ((uint8_t)s[i + j] & 0xC0) == 0x80;
                c = c << 6 | ((uint8_t)s[i + j] & 0x3F);
            }
        }
        if (!ok) { *p++ = 0xFFFD; i++; continue; }
        i += k + 1;
        if (c >= 0x10000) { c -= 0x10000; *p++ = (u16)(0xD800 + (c >> 10)); *p++ = (u16)(0xDC00 + (c & 0x3FF)); }
        else *p++ = (u16)c;
    }
    *p = 0;
    return o;
}

static u16 *dup16(const u16 *w)
{
    size_t n = u16len(w);
    u16 *o = malloc((n + 1) * sizeof(u16));
    if (n) memcpy(o, w, n * sizeof(u16));
    o[n] = 0;
    return o;
}

/* ---------- handles ---------- */

static void file_unref(File *f);

static Obj *chk(const void *p, int kind, St *st)
{
    Obj *o = (Obj *)p;
    if (!o || o->magic != MAGIC || (kind && o->kind != kind)) { fail(st, E_INVALID_OBJECT); return NULL; }
    return o;
}

static Obj *mk(int kind, File *f, St *st)
{
    Obj *o = calloc(1, sizeof *o);
    if (!o) { fail(st, E_OOM); return NULL; }
    o->magic = MAGIC; o->kind = kind; o->f = f;
    if (f) f->refs++;
    return o;
}

static Obj *mkstr(const char *s8, St *st)
{
    Obj *o = mk(K_STR, NULL, st);
    if (o) o->s = to16(s8, strlen(s8));
    return o;
}

static size_t tsize(int t)
{
    switch (t) {
    case T_I8: case T_U8: return 1;
    case T_I16: case T_U16: return 2;
    case T_I32: case T_U32: case T_F32: return 4;
    case T_I64: case T_U64: case T_F64: return 8;
    case T_TIME: return sizeof(UsiTime);
    case T_STR: return sizeof(Obj);
    }
    return 1;
}

/* a container of n values of type t; string elements are borrowed string objects */
static Obj *mkcont(int t, size_t n, St *st)
{
    Obj *c = mk(K_CONT, NULL, st);
    if (!c) return NULL;
    c->type = t; c->n = n;
    if (!(c->data = calloc(n ? n : 1, tsize(t)))) { free(c); fail(st, E_OOM); return NULL; }
    for (size_t i = 0; t == T_STR && i < n; i++) {
        Obj *e = (Obj *)c->data + i;
        e->magic = MAGIC; e->kind = K_STR; e->borrowed = 1;
    }
    return c;
}

static void cont_clear(Obj *c)
{
    for (size_t i = 0; c->type == T_STR && i < c->n; i++) free(((Obj *)c->data)[i].s);
    free(c->data);
    c->data = NULL; c->n = 0; c->type = T_NONE;
}

static void obj_free(Obj *o)
{
    if (o->kind == K_CONT) cont_clear(o);
    if (o->kind == K_LIST) free(o->data);
    if (o->pr) { if (o->pr->type == T_STR) free(o->pr->v.s); free(o->pr); }
    free(o->s);
    if (o->f) file_unref(o->f);
    o->magic = 0;
    free(o);
}

static Obj *mkinst(File *f, int ix, St *st)
{
    Obj *o = mk(K_INST, f, st);
    if (o) { o->ix = ix; o->ik = f ? f->nd[ix].kind : N_PLUGIN; }
    return o;
}

static Obj *prop_cont(const Prop *p, St *st)
{
    Obj *c = mkcont(p->type, 1, st);
    if (c && p->type == T_STR) ((Obj *)c->data)->s = to16(p->v.s, strlen(p->v.s));
    else if (c) memcpy(c->data, &p->v, tsize(p->type)); /* little-endian host: the value is at the start */
    return c;
}

/* ---------- TDMS reading ---------- */

static size_t dsize(uint32_t d) /* bytes of one raw value in the file; 0 = variable or unknown */
{
    switch (d) {
    case 1: case 5: case D_BOOL: return 1;
    case 2: case 6: return 2;
    case 3: case 7: case 9: case 0x19: return 4;
    case 4: case 8: case 10: case 0x1A: case 0x08000C: return 8;
    case 11: case 0x1B: case D_TIME: case 0x10000D: return 16;
    }
    return 0;
}

static int usitype(uint32_t d)
{
    switch (d) {
    case 1: return T_I8; case 2: return T_I16; case 3: return T_I32; case 4: return T_I64;
    case 5: case D_BOOL: return T_U8; case 6: return T_U16; case 7: return T_U32; case 8: return T_U64;
    case 9: case 0x19: return T_F32; case 10: case 0x1A: return T_F64;
    case D_STR: return T_STR; case D_TIME: return T_TIME;
    }
    return T_NONE;
}

static const char *dtname(uint32_t d) /* the USI "datatype" of a channel */
{
    switch (usitype(d)) {
    case T_I8: case T_U8: return "DT_BYTE";
    case T_I16: case T_U16: return "DT_SHORT";
    case T_I32: case T_U32: return "DT_LONG";
    case T_I64: case T_U64: return "DT_LONGLONG";
    case T_F32: return "DT_FLOAT";
    case T_STR: return "DT_STRING";
    case T_TIME: return "DT_DATE";
    }
    return "DT_DOUBLE";
}

static uint64_t rdn(const uint8_t *b, int n, int be)
{
    uint64_t v = 0;
    for (int i = 0; i < n; i++) v |= (uint64_t)b[be ? n - 1 - i : i] << (8 * i);
    return v;
}

static int64_t tolocal(int64_t s1904) /* UTC seconds since 1904 -> local wall-clock seconds since 1904 */
{
    time_t t = (time_t)(s1904 - 2082844800LL);
    struct tm tm;
    return localtime_r(&t, &tm) ? s1904 + tm.tm_gmtoff : s1904;
}

/* converts one raw value of TDMS type d at b into the caller's layout at out */
static void conv(uint32_t d, const uint8_t *b, int be, void *out)
{
    if (d == D_TIME) {
        UsiTime t;
        t.frac = rdn(b + (be ? 8 : 0), 8, be);
        t.sec = tolocal((int64_t)rdn(b + (be ? 0 : 8), 8, be));
        memcpy(out, &t, sizeof t);
    } else if (d == D_BOOL) {
        *(uint8_t *)out = b[0] != 0;
    } else {
        uint64_t v = rdn(b, (int)dsize(d), be);
        memcpy(out, &v, dsize(d));
    }
}

typedef struct { const uint8_t *p, *e; int be, bad; } Cur;

static uint64_t take(Cur *c, int n)
{
    if (c->bad || c->e - c->p < n) { c->bad = 1; return 0; }
    uint64_t v = rdn(c->p, n, c->be);
    c->p += n;
    return v;
}

static void skip(Cur *c, uint64_t n) { if (c->bad || (uint64_t)(c->e - c->p) < n) c->bad = 1; else c->p += n; }

static char *tstr(Cur *c)
{
    uint32_t n = (uint32_t)take(c, 4);
    if (c->bad || (uint64_t)(c->e - c->p) < n) { c->bad = 1; return NULL; }
    char *s = malloc((size_t)n + 1);
    memcpy(s, c->p, n);
    s[n] = 0;
    c->p += n;
    return s;
}

static uint32_t strhash(const char *s) { uint32_t h = 2166136261u; while (*s) h = (h ^ (uint8_t)*s++) * 16777619u; return h; }

/* splits "/'group'/'channel'" ('' escapes a quote); returns the depth (0 root) or -1; *split is
   the length of the group path of a channel */
static int parse_path(const char *p, char *nm[2], size_t *split)
{
    const char *s = p;
    int k = 0;
    if (*s != '/') return -1;
    if (!s[1]) return 0;
    while (*s == '/' && k < 2) {
        if (k == 1) *split = (size_t)(s - p);
        if (*++s != '\'') goto bad;
        char *o = nm[k] = malloc(strlen(++s) + 1);
        for (;;) {
            if (!*s) goto bad;
            if (*s == '\'') { if (s[1] != '\'') { s++; break; } s++; }
            *o++ = *s++;
        }
        *o = 0;
        k++;
    }
    if (!*s) return k;
bad:
    free(nm[0]); free(nm[1]);
    return -1;
}

static int add_node(File *f, const char *path, char *name, int kind, int parent)
{
    f->nd = grow(f->nd, f->nn, sizeof(Node));
    Node *n = &f->nd[f->nn];
    memset(n, 0, sizeof *n);
    n->path = strdup(path); n->hash = strhash(path); n->name = name; n->kind = kind; n->parent = parent;
    return f->nn++;
}

/* the node of an object path, created (with its group) on first use; -1 for a malformed path */
static int node_get(File *f, const char *path)
{
    uint32_t h = strhash(path);
    for (int i = 0; i < f->nn; i++)
        if (f->nd[i].hash == h && !strcmp(f->nd[i].path, path)) return i;
    char *nm[2] = { NULL, NULL };
    size_t split = 0;
    int depth = parse_path(path, nm, &split);
    if (depth <= 0) return depth < 0 ? -1 : 0;
    if (depth == 1) return add_node(f, path, nm[0], N_GROUP, 0);
    char *gpath = strndup(path, split);
    int g = node_get(f, gpath);
    free(gpath);
    free(nm[0]);
    return add_node(f, path, nm[1], N_CHANNEL, g);
}

static void read_prop(Cur *c, Node *n)
{
    Prop p;
    memset(&p, 0, sizeof p);
    char *name = tstr(c);
    uint32_t d = (uint32_t)take(c, 4);
    if (d == D_STR) { p.type = T_STR; p.v.s = tstr(c); }
    else if (!dsize(d) || c->e - c->p < (long)dsize(d)) c->bad = 1;
    else { p.type = usitype(d); if (p.type) conv(d, c->p, c->be, &p.v); c->p += dsize(d); }
    if (c->bad || !n || !p.type) { free(name); if (p.type == T_STR) free(p.v.s); return; }
    for (int i = 0; i < n->np; i++)
        if (!strcmp(n->pr[i].name, name)) {
            free(name);
            if (n->pr[i].type == T_STR) free(n->pr[i].v.s);
            p.name = n->pr[i].name;
            n->pr[i] = p;
            return;
        }
    p.name = name;
    n->pr = grow(n->pr, n->np, sizeof(Prop));
    n->pr[n->np++] = p;
}

typedef struct { int node, has; uint32_t type; uint64_t nv, sz; } Ent; /* an object of a segment's raw data */

static void add_piece(Node *n, uint32_t d, Piece p)
{
    if (!p.nv || !p.nb || (n->tds && n->tds != d)) return;
    n->tds = d;
    n->pc = grow(n->pc, n->npc, sizeof(Piece));
    n->pc[n->npc++] = p;
    n->count += p.nv * p.nb;
}

/* records where each object's values lie in the raw data [pos, end) of one segment */
static void add_raw(File *f, const Ent *L, int nl, uint64_t pos, uint64_t end, int il, int be, int trunc)
{
    uint64_t chunk = 0, row = 0, o = 0;
    for (int i = 0; i < nl; i++) {
        if (!L[i].has) continue;
        if (L[i].nv > end - pos || L[i].sz > end - pos) return; /* more values than bytes: corrupt */
        if (L[i].type == D_STR && !il) { chunk += L[i].sz; continue; }
        if (!dsize(L[i].type)) return; /* DAQmx, unknown or interleaved strings: unreadable */
        chunk += dsize(L[i].type) * L[i].nv;
        row += dsize(L[i].type);
    }
    if (!chunk) return;
    uint64_t nch = (end - pos) / chunk, rem = (end - pos) % chunk;
    for (int i = 0; i < nl; i++) {
        const Ent *e = &L[i];
        if (!e->has) continue;
        uint32_t es = (uint32_t)dsize(e->type);
        Piece p = { pos + o, e->nv, nch, chunk, il ? (uint32_t)row : es, be };
        add_piece(&f->nd[e->node], e->type, p);
        if (trunc && rem && es) { /* the values of a cut-off last chunk */
            uint64_t got = il ? rem / row : rem > o ? (rem - o) / es : 0;
            Piece q = { pos + nch * chunk + o, got < e->nv ? got : e->nv, 1, 0, p.vstride, be };
            add_piece(&f->nd[e->node], e->type, q);
        }
        o += il ? es : e->type == D_STR ? e->sz : es * e->nv;
    }
}

static void parse_file(File *f)
{
    struct stat sb;
    uint64_t off = 0, fsz = fstat(f->fd, &sb) ? 0 : (uint64_t)sb.st_size;
    Ent *L = NULL;
    int nl = 0;
    uint8_t li[28];
    while (off + 28 <= fsz && pread(f->fd, li, 28, (off_t)off) == 28 && !memcmp(li, "TDSm", 4)) {
        uint32_t toc = (uint32_t)rdn(li + 4, 4, 0); /* little-endian; the rest follows kTocBigEndian */
        int be = !!(toc & 0x40), daqmx = !!(toc & 0x80);
        uint64_t start = off + 28, next = rdn(li + 12, 8, be), raw = rdn(li + 20, 8, be);
        int trunc = next > fsz - start; /* includes 0xFFFF... for an unfinished segment */
        uint64_t end = trunc ? fsz : start + next;
        if (raw > end - start) break;
        if (toc & 2) { /* metadata */
            uint8_t *m = malloc(raw ? raw : 1);
            Cur c = { m, m + raw, be, pread(f->fd, m, raw, (off_t)start) != (ssize_t)raw };
            if (toc & 4) nl = 0; /* new object list */
            uint32_t no = (uint32_t)take(&c, 4);
            for (uint32_t i = 0; i < no && !c.bad; i++) {
                char *path = tstr(&c);
                uint32_t ix = (uint32_t)take(&c, 4);
                int nd = c.bad ? -1 : node_get(f, path);
                free(path);
                Node *n = nd >= 0 ? &f->nd[nd] : NULL;
                Ent e = { nd, 0, 0, 0, 0 };
                if (ix == 0) { /* same index as this object's previous one */
                    if (n && n->hasidx) { e.has = 1; e.type = n->itype; e.nv = n->inv; e.sz = n->isz; }
                } else if (ix == 0x69120000 || ix == 0x69130000) { /* DAQmx format changing scaler / digital line scaler */
                    skip(&c, 16);
                    skip(&c, 20 * take(&c, 4));
                    skip(&c, 4 * take(&c, 4));
                    daqmx = 1;
                    e.has = 1; e.type = D_DAQMX;
                } else if (ix != 0xFFFFFFFFu) {
                    const uint8_t *q = c.p;
                    e.has = 1; e.type = (uint32_t)take(&c, 4);
                    take(&c, 4); /* array dimension, always 1 */
                    e.nv = take(&c, 8);
                    e.sz = e.type == D_STR ? take(&c, 8) : 0;
                    if (ix >= 20 && ix - 4 <= (uint64_t)(c.e - q)) c.p = q + ix - 4;
                }
                if (e.has && n) { n->hasidx = 1; n->itype = e.type; n->inv = e.nv; n->isz = e.sz; }
                e.has = e.has && n && n->kind == N_CHANNEL;
                int j = 0;
                while (j < nl && L[j].node != nd) j++;
                if (j < nl) L[j] = e;
                else if (e.has) { L = grow(L, nl, sizeof(Ent)); L[nl++] = e; }
                uint32_t np = (uint32_t)take(&c, 4);
                for (uint32_t k = 0; k < np && !c.bad; k++) read_prop(&c, n);
            }
            free(m);
            if (c.bad) break;
        }
        if ((toc & 8) && !daqmx) add_raw(f, L, nl, start + raw, end, !!(toc & 0x20), be, trunc);
        if (trunc) break;
        off = end;
    }
    free(L);
}

static void file_unref(File *f)
{
    if (--f->refs > 0) return;
    for (int i = 0; i < f->nn; i++) {
        Node *n = &f->nd[i];
        for (int k = 0; k < n->np; k++) { free(n->pr[k].name); if (n->pr[k].type == T_STR) free(n->pr[k].v.s); }
        free(n->pr); free(n->pc); free(n->path); free(n->name);
    }
    free(f->nd);
    close(f->fd);
    free(f);
}

static File *file_open(const char *path, St *st)
{
    char tag[4];
    int fd = open(path, O_RDONLY | O_CLOEXEC);
    if (fd < 0) { fail(st, E_CANNOT_OPEN); return NULL; }
    if (pread(fd, tag, 4, 0) != 4 || memcmp(tag, "TDSm", 4)) { close(fd); fail(st, E_NOT_MY_FILE); return NULL; }
    File *f = calloc(1, sizeof *f);
    f->fd = fd;
    const char *b = strrchr(path, '/'), *dot;
    b = b ? b + 1 : path;
    dot = strrchr(b, '.');
    add_node(f, "/", dot && dot != b ? strndup(b, (size_t)(dot - b)) : strdup(b), N_ROOT, -1); /* name until the file says otherwise */
    parse_file(f);
    return f;
}

static int pread_all(int fd, void *buf, size_t n, uint64_t pos)
{
    while (n) {
        ssize_t r = pread(fd, buf, n, (off_t)pos);
        if (r <= 0) return 0;
        buf = (char *)buf + r; n -= (size_t)r; pos += (uint64_t)r;
    }
    return 1;
}

/* m numbers from index i of a block at bpos into out (caller's layout) */
static int read_nums(int fd, uint32_t d, const Piece *p, uint64_t bpos, uint64_t i, uint64_t m, uint8_t *out)
{
    size_t fs = dsize(d), vs = p->vstride, per = vs < (1u << 22) ? (1u << 22) / vs : 1;
    for (uint64_t j = 0; j < m; j += per) {
        size_t k = m - j < per ? (size_t)(m - j) : per, span = (k - 1) * vs + fs;
        uint8_t *buf = malloc(span);
        int ok = buf && pread_all(fd, buf, span, bpos + (i + j) * vs);
        for (size_t q = 0; ok && q < k; q++) conv(d, buf + q * vs, p->be, out + (j + q) * fs);
        free(buf);
        if (!ok) return 0;
    }
    return 1;
}

/* m strings from index i of a block at bpos (offset table of nv ends, then the text) into dst */
static int read_strs(int fd, const Piece *p, uint64_t bpos, uint64_t i, uint64_t m, Obj *dst)
{
    uint64_t nt = m + (i > 0), a, z;
    uint8_t *tb = malloc(nt * 4), *text = NULL;
    int ok = tb && pread_all(fd, tb, nt * 4, bpos + 4 * (i - (i > 0)));
    a = ok && i ? rdn(tb, 4, p->be) : 0;
    z = ok ? rdn(tb + 4 * (nt - 1), 4, p->be) : 0;
    ok = ok && z >= a && (text = malloc(z - a + 1)) && pread_all(fd, text, z - a, bpos + 4 * p->nv + a);
    for (uint64_t q = 0, prev = a; ok && q < m; q++) {
        uint64_t e = rdn(tb + 4 * (q + (i > 0)), 4, p->be);
        if (!(ok = e >= prev && e <= z)) break;
        dst[q].s = to16((const char *)text + (prev - a), e - prev);
        prev = e;
    }
    free(tb); free(text);
    return ok;
}

/* values [s, s + t) of a channel as a new container (t already clamped to the channel size) */
static Obj *read_values(File *f, int ix, uint64_t s, uint64_t t, St *st)
{
    Node *n = &f->nd[ix];
    Obj *c = mkcont(usitype(n->tds), (size_t)t, st);
    uint64_t done = 0;
    if (!c) return NULL;
    for (int k = 0; k < n->npc && done < t; k++) {
        const Piece *p = &n->pc[k];
        for (; s < p->nv * p->nb && done < t;) {
            uint64_t b = s / p->nv, i = s % p->nv, m = p->nv - i < t - done ? p->nv - i : t - done;
            uint64_t bpos = p->pos + b * p->bstride;
            int ok = n->tds == D_STR ? read_strs(f->fd, p, bpos, i, m, (Obj *)c->data + done)
                                     : read_nums(f->fd, n->tds, p, bpos, i, m, (uint8_t *)c->data + done * tsize(c->type));
            if (!ok) { obj_free(c); fail(st, E_BULK_READ); return NULL; }
            s += m; done += m;
        }
        if (s >= p->nv * p->nb) s -= p->nv * p->nb; /* start lies in a later piece */
    }
    return c;
}

/* ---------- the model ---------- */

static const char *const EATTR[][4] = { /* entity attributes per instance kind */
    { "name", "channelgroups" }, { "name", "root", "channels" }, { "name", "datatype", "group" },
    { "name" }, { "name", "description" } };

static int eattr_type(int ik, const char *nm)
{
    for (int i = 0; i < 4 && EATTR[ik][i]; i++)
        if (!strcmp(EATTR[ik][i], nm))
            return strstr("channelgroups root channels group", nm) ? T_INST : T_STR;
    return T_NONE;
}

/* a value attribute of an instance (entity attribute or TDMS property), or NULL */
static const Prop *get_attr(const Obj *o, const char *nm, Prop *tmp)
{
    int et = eattr_type(o->ik, nm);
    tmp->name = (char *)nm; tmp->type = T_STR;
    if (o->ik == N_PLUGIN && et) { tmp->v.s = !strcmp(nm, "name") ? "TDMS" : "TDMS files (usiEx stand-in)"; return tmp; }
    if (!o->f || et == T_INST) return NULL;
    const Node *n = &o->f->nd[o->ix];
    if (et && !strcmp(nm, "datatype")) { tmp->v.s = (char *)dtname(n->tds); return tmp; }
    for (int i = 0; i < n->np; i++)
        if (!strcmp(n->pr[i].name, nm) && (!et || (n->kind == N_ROOT && n->pr[i].type == T_STR))) return &n->pr[i];
    if (et) { tmp->v.s = n->name; return tmp; } /* name */
    return NULL;
}

static char *str8(const void *h, St *st) /* the UTF-8 text of a string object, or NULL */
{
    Obj *o = chk(h, K_STR, st);
    return o ? to8(o->s) : NULL;
}

static Obj *strlist(const char *const *v, int n, St *st)
{
    Obj *c = mkcont(T_STR, (size_t)n, st);
    for (int i = 0; c && i < n; i++) ((Obj *)c->data)[i].s = to16(v[i], strlen(v[i]));
    return c;
}

static Obj *mklist(File *f, St *st)
{
    Obj *l = mk(K_LIST, f, st);
    if (l && !(l->data = malloc(sizeof(int) * (f ? (size_t)f->nn + 1 : 1)))) { obj_free(l); fail(st, E_OOM); return NULL; }
    return l;
}

static Obj *cont_of(const void *h, int type, St *st)
{
    Obj *c = chk(h, K_CONT, st);
    if (c && c->type != type) { fail(st, E_WRONG_TYPE); return NULL; }
    return c;
}

/* ---------- exported functions ---------- */

void usiInit(void) { LOCK; if (!initCount++) tzset(); UNLOCK; }
void usiInitEmbedded(void) { usiInit(); }
void usiCleanup(void) { LOCK; if (initCount > 0) initCount--; UNLOCK; }

uint32_t usiRelease(void *h)
{
    LOCK;
    Obj *o = chk(h, 0, NULL);
    if (o && !o->borrowed) obj_free(o);
    UNLOCK;
    return 0;
}

void *usiStringCreateW(const u16 *w, St *st)
{
    LOCK;
    Obj *o = mk(K_STR, NULL, st);
    if (o) o->s = dup16(w);
    UNLOCK;
    return o;
}

const u16 *usiStringCStrW(void *h, St *st)
{
    LOCK;
    Obj *o = chk(h, K_STR, st);
    UNLOCK;
    return o ? o->s : NULL;
}

void usiStringFree(void *h, St *st)
{
    LOCK;
    Obj *o = h ? chk(h, K_STR, st) : NULL;
    if (o && !o->borrowed) obj_free(o);
    UNLOCK;
}

void *usiGetEnvironment(uint32_t clientId, void *url, uint32_t version, St *st)
{
    (void)clientId; (void)url; (void)version;
    LOCK;
    Obj *o = mk(K_ENV, NULL, st);
    UNLOCK;
    return o;
}

void *usiCreateContainer(St *st)
{
    LOCK;
    Obj *c = mkcont(T_NONE, 0, st);
    UNLOCK;
    return c;
}

void usiContainerSetScalarString(void *h, void *str, St *st)
{
    LOCK;
    Obj *c = chk(h, K_CONT, st), *s = chk(str, K_STR, st), *n = c && s ? mkcont(T_STR, 1, st) : NULL;
    if (n) {
        cont_clear(c);
        c->type = T_STR; c->n = 1; c->data = n->data;
        ((Obj *)c->data)->s = dup16(s->s);
        n->data = NULL; n->n = 0;
        obj_free(n);
    }
    UNLOCK;
}

void usiEnvironmentSetParameter(void *env, void *name, void *value, St *st)
{
    LOCK; /* accepted and ignored (time format) */
    if (chk(env, K_ENV, st) && chk(name, K_STR, st)) chk(value, K_CONT, st);
    UNLOCK;
}

void *usiEnvironmentConnectFile(void *env, void *file, void *storeType, uint32_t openmode, void *tagged, void *auth, St *st)
{
    (void)openmode; (void)tagged; (void)auth; /* always read-only */
    Obj *r = NULL;
    LOCK;
    char *path = chk(env, K_ENV, st) ? str8(file, st) : NULL, *type = path ? str8(storeType, st) : NULL;
    if (type && strcasecmp(type, "TDMS")) fail(st, E_UNKNOWN_STORETYPE);
    else if (type) {
        File *f = file_open(path, st);
        if (f && !(r = mk(K_STORE, f, st))) file_unref(f); /* a file lives as long as a handle uses it */
    }
    free(path); free(type);
    UNLOCK;
    return r;
}

void *usiEnvironmentConnectStoreName(void *env, void *storeName, void *auth, St *st)
{
    (void)auth;
    Obj *r = NULL;
    LOCK;
    char *name = chk(env, K_ENV, st) ? str8(storeName, st) : NULL;
    if (name && strcasecmp(name, "config.datastore")) fail(st, E_UNKNOWN_STORETYPE);
    else if (name && (r = mk(K_INST, NULL, st))) r->ik = N_CFGROOT;
    free(name);
    UNLOCK;
    return r;
}

void *usiNodeGetInstance(void *node, void *path, St *st)
{
    Obj *r = NULL;
    LOCK;
    Obj *n = chk(node, 0, st);
    char *p = n ? str8(path, st) : NULL;
    if (p) {
        int isFile = n->f && (n->kind == K_STORE || n->kind == K_INST);
        if (isFile && !strcmp(p, "/##tdm_root")) r = mkinst(n->f, 0, st);
        else if (isFile && n->kind == K_INST && n->ik == N_CHANNEL && !strcmp(p, "group")) r = mkinst(n->f, n->f->nd[n->ix].parent, st);
        else if (isFile && n->kind == K_INST && n->ik == N_GROUP && !strcmp(p, "root")) r = mkinst(n->f, 0, st);
        else fail(st, E_PATH);
    }
    free(p);
    UNLOCK;
    return r;
}

void *usiNodeGetInstList(void *node, void *path, St *st)
{
    Obj *l = NULL;
    LOCK;
    Obj *n = chk(node, K_INST, st);
    char *p = n ? str8(path, st) : NULL;
    if (p && n->f && ((n->ik == N_ROOT && !strcmp(p, "channelgroups")) || (n->ik == N_GROUP && !strcmp(p, "channels")))) {
        int want = n->ik == N_ROOT ? N_GROUP : N_CHANNEL;
        if ((l = mklist(n->f, st)))
            for (int i = 0; i < n->f->nn; i++)
                if (n->f->nd[i].kind == want && (want == N_GROUP || n->f->nd[i].parent == n->ix)) ((int *)l->data)[l->n++] = i;
    } else if (p && n->ik == N_CFGROOT && !strncmp(p, "/##data_store_manager.storetypes", 32)) {
        if ((l = mklist(NULL, st))) ((int *)l->data)[l->n++] = 0; /* the one plugin, "TDMS" */
    } else if (p) fail(st, E_PATH);
    free(p);
    UNLOCK;
    return l;
}

uint32_t usiInstListSize(void *list, St *st)
{
    LOCK;
    Obj *l = chk(list, K_LIST, st);
    UNLOCK;
    return l ? (uint32_t)l->n : 0;
}

void *usiInstListGetAt(void *list, uint32_t index, St *st)
{
    Obj *r = NULL;
    LOCK;
    Obj *l = chk(list, K_LIST, st);
    if (l && index >= l->n) fail(st, E_LIST_INDEX);
    else if (l) r = mkinst(l->f, ((int *)l->data)[index], st);
    UNLOCK;
    return r;
}

void *usiNodeGetValue(void *node, void *path, St *st)
{
    static const char *const tdms[] = { "TDMS" }, *const ext[] = { "tdms" };
    Obj *r = NULL;
    LOCK;
    Obj *n = chk(node, K_INST, st);
    char *p = n ? str8(path, st) : NULL;
    Prop tmp;
    const Prop *a;
    if (p && n->ik == N_CFGROOT) r = strlist(tdms, strcasestr(p, "='tdms'") ? 1 : 0, st); /* plugins for an extension */
    else if (p && n->ik == N_PLUGIN && !strcmp(p, "filefilters.name")) r = strlist(ext, 1, st);
    else if (p && (a = get_attr(n, p, &tmp))) r = prop_cont(a, st);
    else if (p) fail(st, E_NO_INST_ATTR);
    free(p);
    UNLOCK;
    return r;
}

void *usiNodeGetScalarString(void *node, void *path, St *st)
{
    Obj *r = NULL;
    LOCK;
    Obj *n = chk(node, K_INST, st);
    char *p = n ? str8(path, st) : NULL;
    Prop tmp;
    const Prop *a = p ? get_attr(n, p, &tmp) : NULL;
    if (a && a->type == T_STR) r = mkstr(a->v.s, st);
    else if (p) fail(st, a ? E_WRONG_TYPE : E_NO_INST_ATTR);
    free(p);
    UNLOCK;
    return r;
}

void *usiInstanceGetStore(void *inst, St *st)
{
    LOCK;
    Obj *i = chk(inst, K_INST, st), *r = i ? mk(K_STORE, i->f, st) : NULL;
    UNLOCK;
    return r;
}

void *usiStoreGetModel(void *store, St *st)
{
    LOCK;
    Obj *s = chk(store, K_STORE, st), *r = s ? mk(K_MODEL, s->f, st) : NULL;
    UNLOCK;
    return r;
}

void *usiModelGetEntityOfInstance(void *model, void *inst, St *st)
{
    LOCK;
    Obj *i = chk(model, K_MODEL, st) ? chk(inst, K_INST, st) : NULL, *r = i ? mk(K_ENTITY, NULL, st) : NULL;
    if (r) r->ik = i->ik;
    UNLOCK;
    return r;
}

void *usiEntityListAttributes(void *entity, St *st)
{
    LOCK;
    Obj *e = chk(entity, K_ENTITY, st), *r = NULL;
    int n = 0;
    while (e && n < 4 && EATTR[e->ik][n]) n++;
    if (e) r = strlist(EATTR[e->ik], n, st);
    UNLOCK;
    return r;
}

int32_t usiEntityGetAttributeType(void *entity, void *name, St *st)
{
    int t = T_NONE;
    LOCK;
    Obj *e = chk(entity, K_ENTITY, st);
    char *nm = e ? str8(name, st) : NULL;
    if (nm && !(t = eattr_type(e->ik, nm))) fail(st, E_NO_ATTR);
    free(nm);
    UNLOCK;
    return t;
}

void *usiInstanceGetInstanceAttributes(void *inst, St *st)
{
    Obj *r = NULL;
    LOCK;
    Obj *i = chk(inst, K_INST, st);
    const Node *n = i && i->f ? &i->f->nd[i->ix] : NULL;
    const char **names = n ? malloc(sizeof(char *) * ((size_t)n->np + 1)) : NULL;
    int k = 0;
    for (int j = 0; n && j < n->np; j++)
        if (!eattr_type(i->ik, n->pr[j].name)) names[k++] = n->pr[j].name; /* the rest are entity attributes */
    if (i) r = strlist(names, k, st);
    free(names);
    UNLOCK;
    return r;
}

int32_t usiInstanceGetInstAttrType(void *inst, void *name, St *st)
{
    int t = T_NONE;
    LOCK;
    Obj *i = chk(inst, K_INST, st);
    char *nm = i ? str8(name, st) : NULL;
    Prop tmp;
    const Prop *a;
    if (nm && eattr_type(i->ik, nm) == T_INST) t = T_INST;
    else if (nm && (a = get_attr(i, nm, &tmp))) t = a->type;
    else if (nm) fail(st, E_NO_INST_ATTR);
    free(nm);
    UNLOCK;
    return t;
}

void *usiInstanceGetBulk(void *inst, void *name, St *st)
{
    Obj *r = NULL;
    LOCK;
    Obj *i = chk(inst, K_INST, st);
    char *nm = i ? str8(name, st) : NULL;
    Prop tmp;
    const Prop *a = nm ? get_attr(i, nm, &tmp) : NULL;
    if (nm && !a) fail(st, E_NO_INST_ATTR);
    else if (a && (r = mk(K_BULK, NULL, st))) {
        r->pr = malloc(sizeof(Prop));
        *r->pr = *a;
        r->pr->name = NULL;
        if (a->type == T_STR) r->pr->v.s = strdup(a->v.s);
    }
    free(nm);
    UNLOCK;
    return r;
}

void *usiInstanceGetTypedMatrix(void *inst, uint16_t matrixType, St *st)
{
    (void)matrixType;
    Obj *r = NULL;
    LOCK;
    Obj *i = chk(inst, K_INST, st);
    if (i && (!i->f || i->ik != N_GROUP)) fail(st, E_NOT_MEASUREMENT);
    else if (i && (r = mk(K_MATRIX, i->f, st))) r->ix = i->ix;
    UNLOCK;
    return r;
}

void *usiMatrixGetBulk(void *matrix, void *channel, St *st)
{
    Obj *r = NULL;
    LOCK;
    Obj *m = chk(matrix, K_MATRIX, st), *c = m ? chk(channel, K_INST, st) : NULL;
    if (c && (c->f != m->f || c->ik != N_CHANNEL || c->f->nd[c->ix].parent != m->ix)) fail(st, E_NO_INSTANCE);
    else if (c && (r = mk(K_BULK, c->f, st))) r->ix = c->ix;
    UNLOCK;
    return r;
}

int32_t usiBulkGetType(void *bulk, St *st)
{
    LOCK;
    Obj *b = chk(bulk, K_BULK, st);
    int t = !b ? T_NONE : b->pr ? b->pr->type : usitype(b->f->nd[b->ix].tds);
    UNLOCK;
    return t;
}

uint64_t usiBulkSize64(void *bulk, St *st)
{
    LOCK;
    Obj *b = chk(bulk, K_BULK, st);
    uint64_t n = !b ? 0 : b->pr ? 1 : usitype(b->f->nd[b->ix].tds) ? b->f->nd[b->ix].count : 0;
    UNLOCK;
    return n;
}

uint32_t usiBulkSize(void *bulk, St *st) { return (uint32_t)usiBulkSize64(bulk, st); }

/* a count of 0 means all values from startIndex on */
void *usiBulkGetValuesSubset(void *bulk, uint64_t startIndex, uint64_t count, St *st)
{
    Obj *r = NULL;
    LOCK;
    Obj *b = chk(bulk, K_BULK, st);
    uint64_t size = b ? usiBulkSize64(b, st) : 0, rest = startIndex < size ? size - startIndex : 0;
    if (!count || count > rest) count = rest;
    if (b && b->pr) r = count ? prop_cont(b->pr, st) : mkcont(b->pr->type, 0, st);
    else if (b) r = read_values(b->f, b->ix, startIndex, count, st);
    UNLOCK;
    return r;
}

void *usiBulkGetValues(void *bulk, St *st) { return usiBulkGetValuesSubset(bulk, 0, 0, st); }

uint32_t usiContainerSize(void *h, St *st)
{
    LOCK;
    Obj *c = chk(h, K_CONT, st);
    UNLOCK;
    return c ? (uint32_t)c->n : 0;
}

int32_t usiContainerGetType(void *h, St *st)
{
    LOCK;
    Obj *c = chk(h, K_CONT, st);
    UNLOCK;
    return c ? c->type : T_NONE;
}

void *usiContainerGetScalarString(void *h, St *st) /* a new string, freed by the caller */
{
    Obj *r = NULL;
    LOCK;
    Obj *c = cont_of(h, T_STR, st);
    if (c && !c->n) fail(st, E_CONT_INDEX);
    else if (c && (r = mk(K_STR, NULL, st))) r->s = dup16(((Obj *)c->data)->s);
    UNLOCK;
    return r;
}

void *usiContainerGetStringByIndex(void *h, uint32_t index, St *st) /* borrowed from the container */
{
    Obj *r = NULL;
    LOCK;
    Obj *c = cont_of(h, T_STR, st);
    if (c && index >= c->n) fail(st, E_CONT_INDEX);
    else if (c) r = (Obj *)c->data + index;
    UNLOCK;
    return r;
}

#define SCALAR(N, T, UT) \
    T usiContainerGetScalar##N(void *h, St *st) \
    { \
        T v; \
        memset(&v, 0, sizeof v); \
        LOCK; \
        Obj *c = cont_of(h, UT, st); \
        if (c && !c->n) fail(st, E_CONT_INDEX); \
        else if (c) memcpy(&v, c->data, sizeof v); \
        UNLOCK; \
        return v; \
    }
#define ARRAY(N, UT) \
    void *usiContainerGetArray##N(void *h, St *st) \
    { \
        LOCK; \
        Obj *c = cont_of(h, UT, st); \
        UNLOCK; \
        return c ? c->data : NULL; \
    }
#define BOTH(N, T, UT) SCALAR(N, T, UT) ARRAY(N, UT)
BOTH(Int8, int8_t, T_I8)
BOTH(Int16, int16_t, T_I16)
BOTH(Int32, int32_t, T_I32)
BOTH(Int64, int64_t, T_I64)
BOTH(UInt8, uint8_t, T_U8)
BOTH(UInt16, uint16_t, T_U16)
BOTH(UInt32, uint32_t, T_U32)
BOTH(UInt64, uint64_t, T_U64)
BOTH(Float32, float, T_F32)
BOTH(Float64, double, T_F64)
BOTH(Time, UsiTime, T_TIME)
