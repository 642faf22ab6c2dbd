/* Stand-in for the host program's native engine: a plain in-memory store of tables that answers
 * the commands NativeBridge, RecordGateway and PageClient send through the two entry points.
 * Wire format as in BinaryStream.cs: a buffer is an int32 total length and then values, each a
 * kind byte and its data. Tables start with the rows of engine.tsv in the work folder, if any, and
 * are filled by ExecuteWrite and ExecuteUpdate. PageClient reads the table "Pages" (Title, Path,
 * Author, Format, Version, ReadOnly, Description). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { K_NULL, K_STRING, K_INT32, K_INT64, K_INT16, K_BYTE, K_BOOL, K_DOUBLE, K_DATETIME, K_UINT32, K_BINARY, K_TIME };
enum { A_ARG, A_OPEN, A_CLOSE, A_COMMA, A_OR };
enum { F_NONE, F_EQ, F_NE, F_LT, F_LE, F_GT, F_GE, F_SW, F_NSW, F_EW, F_NEW, F_CT, F_NCT, F_IN, F_NIN, F_BT, F_NBT };

typedef struct { uint8_t kind; int64_t i; double d; char *s; int32_t n; } Value;
typedef struct { char *name; Value v; } Field;
typedef struct { Field *f; int n; } Row;
typedef struct { char *name; Row *rows; int n, committed; } Table;
typedef struct { uint8_t kind; char *name; uint8_t filter; Value *vals; uint32_t nv; } Arg;
typedef struct { Arg *a; uint32_t n; } Args;

static Table *tables; static int ntables;
static char *text; static int32_t counter; static int current_page; static int64_t session_id;

/* ---- reading a request ---- */
typedef struct { const uint8_t *p, *end; } Reader;
static Value rd(Reader *r) {
    Value v = {0};
    if (r->p >= r->end) return v;
    v.kind = *r->p++;
    switch (v.kind) {
    case K_STRING: case K_BINARY:
        memcpy(&v.n, r->p, 4); r->p += 4;
        v.s = malloc(v.n + 1); memcpy(v.s, r->p, v.n); v.s[v.n] = 0; r->p += v.n; break;
    case K_INT32: { int32_t x; memcpy(&x, r->p, 4); r->p += 4; v.i = x; break; }
    case K_UINT32: { uint32_t x; memcpy(&x, r->p, 4); r->p += 4; v.i = x; break; }
    case K_INT16: { int16_t x; memcpy(&x, r->p, 2); r->p += 2; v.i = x; break; }
    case K_BYTE: case K_BOOL: v.i = *r->p++; break;
    case K_DOUBLE: memcpy(&v.d, r->p, 8); r->p += 8; break;
    case K_INT64: case K_DATETIME: case K_TIME: memcpy(&v.i, r->p, 8); r->p += 8; break;
    }
    return v;
}
static char *rd_str(Reader *r) { Value v = rd(r); return v.kind == K_STRING ? v.s : strdup(""); }
static int64_t rd_int(Reader *r) { return rd(r).i; }

static Args rd_args(Reader *r) {
    Args a; a.n = (uint32_t)rd_int(r); a.a = calloc(a.n + 1, sizeof(Arg));
    for (uint32_t i = 0; i < a.n; i++) {
        a.a[i].kind = (uint8_t)rd_int(r);
        if (a.a[i].kind != A_ARG) continue;
        a.a[i].name = rd_str(r);
        a.a[i].filter = (uint8_t)rd_int(r);
        a.a[i].nv = (uint32_t)rd_int(r);
        a.a[i].vals = calloc(a.a[i].nv + 1, sizeof(Value));
        for (uint32_t j = 0; j < a.a[i].nv; j++) a.a[i].vals[j] = rd(r);
    }
    return a;
}

/* ---- writing a reply ---- */
typedef struct { uint8_t *b; size_t n, cap; } Writer;
static void put(Writer *w, const void *p, size_t n) {
    if (w->n + n > w->cap) { w->cap = (w->n + n) * 2 + 64; w->b = realloc(w->b, w->cap); }
    memcpy(w->b + w->n, p, n); w->n += n;
}
static void put_kind(Writer *w, uint8_t k) { put(w, &k, 1); }
static void w_val(Writer *w, const Value *v) {
    put_kind(w, v->kind);
    switch (v->kind) {
    case K_STRING: case K_BINARY: put(w, &v->n, 4); put(w, v->s, v->n); break;
    case K_INT32: case K_UINT32: { int32_t x = (int32_t)v->i; put(w, &x, 4); break; }
    case K_INT16: { int16_t x = (int16_t)v->i; put(w, &x, 2); break; }
    case K_BYTE: case K_BOOL: { uint8_t x = (uint8_t)v->i; put(w, &x, 1); break; }
    case K_DOUBLE: put(w, &v->d, 8); break;
    case K_INT64: case K_DATETIME: case K_TIME: put(w, &v->i, 8); break;
    }
}
static void w_str(Writer *w, const char *s) { Value v = {K_STRING}; v.s = (char *)s; v.n = (int32_t)strlen(s); w_val(w, &v); }
static void w_num(Writer *w, uint8_t kind, int64_t i) { Value v = {kind}; v.i = i; w_val(w, &v); }

/* ---- the store ---- */
static Table *table(const char *name, int create) {
    for (int i = 0; i < ntables; i++) if (strcmp(tables[i].name, name) == 0) return &tables[i];
    if (!create) return NULL;
    tables = realloc(tables, (ntables + 1) * sizeof(Table));
    Table *t = &tables[ntables++];
    memset(t, 0, sizeof *t); t->name = strdup(name);
    return t;
}
static Value *field(Row *row, const char *name) {
    for (int i = 0; i < row->n; i++) if (strcmp(row->f[i].name, name) == 0) return &row->f[i].v;
    return NULL;
}
static void set_field(Row *row, const char *name, Value v) {
    Value *old = field(row, name);
    if (old) { *old = v; return; }
    row->f = realloc(row->f, (row->n + 1) * sizeof(Field));
    row->f[row->n].name = strdup(name); row->f[row->n].v = v; row->n++;
}
static Row *new_row(Table *t) {
    t->rows = realloc(t->rows, (t->n + 1) * sizeof(Row));
    Row *row = &t->rows[t->n++];
    memset(row, 0, sizeof *row);
    return row;
}
/* The rows to start with: engine.tsv in the work folder, a row a line, "Table<TAB>Field=Value...";
 * a whole number is an Int32, true or false a Boolean, anything else text. */
static void load_rows(const char *folder) {
    char path[4096], line[4096], *save, *cell, *text, *end;
    snprintf(path, sizeof path, "%sengine.tsv", folder);
    FILE *f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *name = strtok_r(line, "\t", &save);
        if (!name) continue;
        Table *t = table(name, 1);
        Row *row = new_row(t);
        while ((cell = strtok_r(NULL, "\t", &save)) && (text = strchr(cell, '='))) {
            *text++ = 0;
            Value v = {K_INT32};
            v.i = strtol(text, &end, 10);
            if (!*text || *end) {
                if (!strcmp(text, "true") || !strcmp(text, "false")) { v.kind = K_BOOL; v.i = *text == 't'; }
                else { v.kind = K_STRING; v.s = strdup(text); v.n = (int32_t)strlen(text); }
            }
            set_field(row, cell, v);
        }
        t->committed = t->n;
    }
    if (f) fclose(f);
}
static const char *page_text(Row *row, const char *name) { Value *v = field(row, name); return v && v->kind == K_STRING ? v->s : ""; }

/* ---- filters ---- */
static int numeric(const Value *v) { return v->kind != K_NULL && v->kind != K_STRING && v->kind != K_BINARY; }
static double num(const Value *v) { return v->kind == K_DOUBLE ? v->d : (double)v->i; }
static void as_text(const Value *v, char *buf, size_t n) {
    if (v->kind == K_STRING) snprintf(buf, n, "%s", v->s);
    else if (v->kind == K_DOUBLE) snprintf(buf, n, "%g", v->d);
    else if (v->kind == K_NULL) buf[0] = 0;
    else snprintf(buf, n, "%lld", (long long)v->i);
}
static int compare(const Value *a, const Value *b) {
    if (numeric(a) && numeric(b)) return num(a) < num(b) ? -1 : num(a) > num(b);
    char x[512], y[512];
    as_text(a, x, sizeof x); as_text(b, y, sizeof y);
    return strcmp(x, y);
}
static int test(Row *row, Arg *a) {
    if (a->filter == F_NONE) return 1;
    Value none = {0}, *v = field(row, a->name);
    if (!v) v = &none;
    char s[512], p[512];
    as_text(v, s, sizeof s);
    if (a->nv) as_text(&a->vals[0], p, sizeof p); else p[0] = 0;
    size_t ls = strlen(s), lp = strlen(p);
    switch (a->filter) {
    case F_EQ: return a->nv && compare(v, &a->vals[0]) == 0;
    case F_NE: return a->nv && compare(v, &a->vals[0]) != 0;
    case F_LT: return a->nv && compare(v, &a->vals[0]) < 0;
    case F_LE: return a->nv && compare(v, &a->vals[0]) <= 0;
    case F_GT: return a->nv && compare(v, &a->vals[0]) > 0;
    case F_GE: return a->nv && compare(v, &a->vals[0]) >= 0;
    case F_SW: case F_NSW: return (ls >= lp && strncmp(s, p, lp) == 0) == (a->filter == F_SW);
    case F_EW: case F_NEW: return (ls >= lp && strcmp(s + ls - lp, p) == 0) == (a->filter == F_EW);
    case F_CT: case F_NCT: return (strstr(s, p) != NULL) == (a->filter == F_CT);
    case F_IN: case F_NIN: {
        int found = 0;
        for (uint32_t i = 0; i < a->nv; i++) if (compare(v, &a->vals[i]) == 0) found = 1;
        return found == (a->filter == F_IN);
    }
    case F_BT: case F_NBT:
        return (a->nv >= 2 && compare(v, &a->vals[0]) >= 0 && compare(v, &a->vals[1]) <= 0) == (a->filter == F_BT);
    }
    return 0;
}
/* Comma is AND, Operator is OR (binding looser); parentheses group. */
static int eval_or(Row *row, Args *a, uint32_t *i);
static int eval_primary(Row *row, Args *a, uint32_t *i) {
    if (*i >= a->n) return 1;
    if (a->a[*i].kind == A_OPEN) {
        (*i)++;
        int r = eval_or(row, a, i);
        if (*i < a->n && a->a[*i].kind == A_CLOSE) (*i)++;
        return r;
    }
    if (a->a[*i].kind == A_ARG) return test(row, &a->a[(*i)++]);
    return 1;
}
static int eval_and(Row *row, Args *a, uint32_t *i) {
    int r = eval_primary(row, a, i);
    while (*i < a->n && a->a[*i].kind == A_COMMA) { (*i)++; r = eval_primary(row, a, i) && r; }
    return r;
}
static int eval_or(Row *row, Args *a, uint32_t *i) {
    int r = eval_and(row, a, i);
    while (*i < a->n && a->a[*i].kind == A_OR) { (*i)++; r = eval_and(row, a, i) || r; }
    return r;
}
static int matches(Row *row, Args *a) { uint32_t i = 0; return a->n == 0 || eval_or(row, a, &i); }

/* ---- commands ---- */
typedef struct { char *name; uint8_t desc; } Order;
static Order *orders; static uint32_t norders;
static int by_order(const void *x, const void *y) {
    Row *a = *(Row **)x, *b = *(Row **)y;
    Value none = {0};
    for (uint32_t i = 0; i < norders; i++) {
        Value *va = field(a, orders[i].name), *vb = field(b, orders[i].name);
        int c = compare(va ? va : &none, vb ? vb : &none);
        if (c) return orders[i].desc ? -c : c;
    }
    return 0;
}

static void open_cursor(Reader *r, Writer *w) {
    Table *t = table(rd_str(r), 0);
    uint32_t nblocks = (uint32_t)rd_int(r);
    char **blocks = calloc(nblocks + 1, sizeof(char *));
    for (uint32_t i = 0; i < nblocks; i++) blocks[i] = rd_str(r);
    Args args = rd_args(r);
    norders = (uint32_t)rd_int(r);
    orders = calloc(norders + 1, sizeof(Order));
    for (uint32_t i = 0; i < norders; i++) { orders[i].name = rd_str(r); orders[i].desc = (uint8_t)rd_int(r); }
    int first = (int)rd_int(r), max = (int)rd_int(r);
    int n = 0;
    Row **hits = calloc(t ? t->n + 1 : 1, sizeof(Row *));
    for (int i = 0; t && i < t->n; i++) if (matches(&t->rows[i], &args)) hits[n++] = &t->rows[i];
    qsort(hits, n, sizeof(Row *), by_order);
    int from = first < n ? first : n, count = n - from;
    if (max >= 0 && count > max) count = max;
    w_num(w, K_UINT32, count);
    for (int i = from; i < from + count; i++) {
        Row *row = hits[i];
        int shown = 0;
        for (int j = 0; j < row->n; j++) for (uint32_t b = 0; b <= nblocks; b++) if (nblocks == 0 ? b == 0 : b < nblocks && strcmp(blocks[b], row->f[j].name) == 0) { shown++; break; }
        w_num(w, K_UINT32, shown);
        for (int j = 0; j < row->n; j++) for (uint32_t b = 0; b <= nblocks; b++) if (nblocks == 0 ? b == 0 : b < nblocks && strcmp(blocks[b], row->f[j].name) == 0) { w_str(w, row->f[j].name); w_val(w, &row->f[j].v); break; }
    }
}

/* Rows of table t where every entry's field equals one of its values, and the filter holds. */
static int count_entries(Reader *r, Table *t, int with_args) {
    uint32_t ne = (uint32_t)rd_int(r);
    Args *entries = calloc(ne + 1, sizeof(Args));
    for (uint32_t i = 0; i < ne; i++) {
        entries[i].n = 1; entries[i].a = calloc(1, sizeof(Arg));
        entries[i].a[0].name = rd_str(r); entries[i].a[0].filter = F_IN;
        entries[i].a[0].nv = (uint32_t)rd_int(r);
        entries[i].a[0].vals = calloc(entries[i].a[0].nv + 1, sizeof(Value));
        for (uint32_t j = 0; j < entries[i].a[0].nv; j++) entries[i].a[0].vals[j] = rd(r);
    }
    Args args = {0};
    if (with_args) args = rd_args(r);
    int count = 0;
    for (int i = 0; t && i < t->n; i++) {
        int ok = matches(&t->rows[i], &args);
        for (uint32_t e = 0; ok && e < ne; e++) ok = matches(&t->rows[i], &entries[e]);
        count += ok;
    }
    return count;
}

static void page_record(Writer *w, Row *row) {
    Value *format = row ? field(row, "Format") : NULL, *ro = row ? field(row, "ReadOnly") : NULL;
    w_str(w, row ? page_text(row, "Title") : ""); w_str(w, row ? page_text(row, "Path") : ""); w_str(w, row ? page_text(row, "Author") : "");
    w_num(w, K_BYTE, format ? format->i : 0);
    w_str(w, row ? page_text(row, "Version") : "");
    w_num(w, K_BOOL, ro ? ro->i != 0 : 0);
    w_str(w, row ? page_text(row, "Description") : "");
}
static Row *page_named(const char *name) {
    Table *t = table("Pages", 0);
    for (int i = 0; t && i < t->n; i++) if (strcmp(page_text(&t->rows[i], "Title"), name) == 0) return &t->rows[i];
    return NULL;
}

static void run(const char *cmd, Reader *r, Writer *w) {
    Table *pages = table("Pages", 0);
    int npages = pages ? pages->n : 0;
    if (!strcmp(cmd, "1285507712")) {               /* initialize: version, folder, library, install path */
        rd(r); load_rows(rd_str(r)); rd(r); rd(r);
        session_id++;
        Value v = {K_BINARY}; v.n = 8; v.s = (char *)&session_id; w_val(w, &v);
    } else if (!strcmp(cmd, "1285507762")) {        /* close */
        for (int i = 0; i < ntables; i++) tables[i].n = tables[i].committed = 0;
    } else if (!strcmp(cmd, "1285507746")) w_str(w, text ? text : "");
    else if (!strcmp(cmd, "1285507795")) { free(text); text = rd_str(r); }
    else if (!strcmp(cmd, "1285507777") || !strcmp(cmd, "1285507832") || !strcmp(cmd, "1285508368")) {
        Value v = {K_BINARY}; v.n = (int32_t)strlen(cmd); v.s = (char *)cmd; w_val(w, &v);
    } else if (!strcmp(cmd, "1285507073")) w_num(w, K_INT32, counter);
    else if (!strcmp(cmd, "1285507108")) counter = (int32_t)rd_int(r);
    else if (!strcmp(cmd, "1285507187")) counter = 0;
    else if (!strcmp(cmd, "1285507235")) { for (int i = 0; i < ntables; i++) tables[i].committed = tables[i].n; }
    else if (!strcmp(cmd, "1285507292")) { for (int i = 0; i < ntables; i++) tables[i].n = tables[i].committed; }
    else if (!strcmp(cmd, "1285507228")) {          /* columns of every table */
        int n = 0;
        for (int i = 0; i < ntables; i++) if (tables[i].n) n += tables[i].rows[0].n;
        w_num(w, K_UINT32, n);
        for (int i = 0; i < ntables; i++) for (int j = 0; tables[i].n && j < tables[i].rows[0].n; j++) {
            Field *f = &tables[i].rows[0].f[j];
            w_str(w, f->name);
            w_num(w, K_BYTE, f->v.kind == K_STRING ? 1 : f->v.kind == K_DATETIME ? 3 : f->v.kind == K_BOOL ? 4 : numeric(&f->v) ? 2 : 0);
            w_num(w, K_BYTE, 0); w_num(w, K_BYTE, 0);
        }
    } else if (!strcmp(cmd, "1285507209")) {        /* columns of one table: name, kind, size */
        Table *t = table(rd_str(r), 0);
        int n = t && t->n ? t->rows[0].n : 0;
        w_num(w, K_UINT32, n);
        for (int j = 0; j < n; j++) {
            Field *f = &t->rows[0].f[j];
            int64_t size = 0;
            for (int i = 0; i < t->n; i++) { Value *v = field(&t->rows[i], f->name); if (v && v->n > size) size = v->n; }
            w_str(w, f->name); w_num(w, K_BYTE, f->v.kind); w_num(w, K_INT64, size ? size : 8);
        }
    } else if (!strcmp(cmd, "1285507306")) {        /* any row matches */
        Table *t = table(rd_str(r), 0);
        Args a = rd_args(r);
        int found = 0;
        for (int i = 0; t && i < t->n; i++) found |= matches(&t->rows[i], &a);
        w_num(w, K_BOOL, found);
    } else if (!strcmp(cmd, "1285507847")) {        /* insert a row of the arguments' first values */
        Table *t = table(rd_str(r), 1);
        Args a = rd_args(r);
        Row *row = new_row(t);
        for (uint32_t i = 0; i < a.n; i++) if (a.a[i].kind == A_ARG && a.a[i].nv) set_field(row, a.a[i].name, a.a[i].vals[0]);
        w_num(w, K_INT64, t->n);
    } else if (!strcmp(cmd, "1285507893")) open_cursor(r, w);
    else if (!strcmp(cmd, "1285507879") || !strcmp(cmd, "1285507882")) {
        Table *t = table(rd_str(r), 0);
        w_num(w, K_INT32, count_entries(r, t, !strcmp(cmd, "1285507882")));
    } else if (!strcmp(cmd, "1285507929")) {        /* rows matching the first argument get the others' values */
        Table *t = table(rd_str(r), 1);
        Args a = rd_args(r);
        int n = 0;
        Args key = {a.a, a.n ? 1 : 0};
        for (int i = 0; i < t->n; i++) {
            if (!matches(&t->rows[i], &key)) continue;
            n++;
            for (uint32_t j = 1; j < a.n; j++) if (a.a[j].kind == A_ARG && a.a[j].nv) set_field(&t->rows[i], a.a[j].name, a.a[j].vals[0]);
        }
        w_num(w, K_INT32, n);
    } else if (!strcmp(cmd, "1285507912")) { Table *t = table(rd_str(r), 0); w_num(w, K_INT32, t ? t->n : 0); }
    else if (!strcmp(cmd, "1285508405")) w_num(w, K_BYTE, current_page);
    else if (!strcmp(cmd, "1285508453")) current_page = npages ? (current_page + 1) % npages : 0;
    else if (!strcmp(cmd, "1285508395")) { int64_t h = rd_int(r); w_str(w, h >= 0 && h < npages ? page_text(&pages->rows[h], "Title") : ""); }
    else if (!strcmp(cmd, "1285508441")) { char *name = rd_str(r); Row *p = page_named(name); w_str(w, p ? page_text(p, "Description") : ""); }
    else if (!strcmp(cmd, "1285508465")) { char *name = rd_str(r); w_num(w, K_BOOL, page_named(name) != NULL); }
    else if (!strcmp(cmd, "1285508456")) {          /* summary: text, page count, current page's title, author, version */
        Row *p = current_page < npages ? &pages->rows[current_page] : NULL;
        w_str(w, text ? text : ""); w_num(w, K_INT32, npages);
        w_str(w, p ? page_text(p, "Title") : ""); w_str(w, p ? page_text(p, "Author") : ""); w_str(w, p ? page_text(p, "Version") : "");
    } else if (!strcmp(cmd, "1285508486")) {
        w_num(w, K_UINT32, npages);
        for (int i = 0; i < npages; i++) { w_str(w, page_text(&pages->rows[i], "Title")); w_str(w, page_text(&pages->rows[i], "Path")); }
    } else if (!strcmp(cmd, "1285508530")) {
        w_num(w, K_UINT32, npages);
        for (int i = 0; i < npages; i++) page_record(w, &pages->rows[i]);
    } else if (!strcmp(cmd, "1285508527")) { char *name = rd_str(r); page_record(w, page_named(name)); }
}

uint64_t acquire(uint64_t request) {
    const uint8_t *p = (const uint8_t *)(uintptr_t)request;
    int32_t len; memcpy(&len, p, 4);
    Reader r = {p + 4, p + len};
    char *cmd = rd_str(&r);
    rd(&r); rd(&r); rd(&r);                          /* session, payload, closing flag */
    Writer w = {0};
    put(&w, &len, 4);
    run(cmd, &r, &w);
    int32_t n = (int32_t)w.n; memcpy(w.b, &n, 4);
    return (uint64_t)(uintptr_t)w.b;
}
void release(uint64_t reply) { free((void *)(uintptr_t)reply); }

__asm__(".globl \"1285507680\"\n.set \"1285507680\", acquire");
__asm__(".globl \"1285507730\"\n.set \"1285507730\", release");
