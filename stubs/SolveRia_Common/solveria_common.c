/* Stands in for the maker's SolveRia_Common native library: CadastreTools_ParseVfk converts a VFK file into the map SVG. */
#define _GNU_SOURCE
#include <locale.h>
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Blocks read and their columns: survey points, boundary points, boundaries, parcels. */
enum { SOBR, SBP, HP, PAR, NBLOCKS, NCOLS = 3 };
static const char *blockNames[NBLOCKS] = { "SOBR", "SBP", "HP", "PAR" };
static const char *columnNames[NBLOCKS][NCOLS] = {
    { "ID", "SOURADNICE_Y", "SOURADNICE_X" },
    { "HP_ID", "PORADOVE_CISLO_BODU", "BP_ID" },
    { "ID", "PAR_ID_1", "PAR_ID_2" },
    { "ID", "KMENOVE_CISLO_PAR", "PODDELENI_CISLA_PAR" } };

typedef struct { double v[NCOLS]; } Row; /* ids fit a double exactly up to 2^53 */
typedef struct { Row *rows; size_t n, cap; int col[NCOLS]; } Block;
typedef struct { long long id; double x, y; } Ring;

static int compareRows(const void *a, const void *b)
{
    const double *p = ((const Row *)a)->v, *q = ((const Row *)b)->v;
    return p[0] != q[0] ? (p[0] < q[0] ? -1 : 1) : p[1] != q[1] ? (p[1] < q[1] ? -1 : 1) : 0;
}

static Row *find(Block *b, double key) /* first row whose first column is key (rows sorted) */
{
    size_t lo = 0, hi = b->n;
    while (lo < hi) { size_t m = (lo + hi) / 2; if (b->rows[m].v[0] < key) lo = m + 1; else hi = m; }
    return lo < b->n && b->rows[lo].v[0] == key ? &b->rows[lo] : NULL;
}

/* Splits a line at ';' outside quotes, dropping the quotes. */
static int split(char *s, char **fields, int max)
{
    int n = 0, quoted = 0;
    char *out = s;
    fields[n++] = out;
    for (; *s; s++) {
        if (*s == '"') quoted = !quoted;
        else if (*s == ';' && !quoted) { *out++ = 0; if (n == max) break; fields[n++] = out; }
        else *out++ = *s;
    }
    *out = 0;
    return n;
}

static int readVfk(FILE *f, Block *blocks)
{
    char *line = NULL, *fields[256];
    size_t size = 0;
    while (getline(&line, &size, f) >= 0) {
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] != '&' || (line[1] != 'B' && line[1] != 'D')) continue;
        int n = split(line + 2, fields, 256), b = 0;
        while (b < NBLOCKS && strcmp(fields[0], blockNames[b])) b++;
        if (b == NBLOCKS) continue;
        Block *k = &blocks[b];
        if (line[1] == 'B') { /* header: "NAME TYPE" per column */
            for (int c = 0; c < NCOLS; c++) {
                k->col[c] = -1;
                for (int i = 1; i < n; i++)
                    if (!strncmp(fields[i], columnNames[b][c], strlen(columnNames[b][c]))
                        && (fields[i][strlen(columnNames[b][c])] == ' ' || !fields[i][strlen(columnNames[b][c])])) k->col[c] = i;
            }
            continue;
        }
        if (k->col[0] <= 0 || k->col[1] <= 0) continue; /* data before its header, or without key columns */
        if (k->n == k->cap && !(k->rows = realloc(k->rows, (k->cap = k->cap * 2 + 64) * sizeof(Row)))) { free(line); return 0; }
        Row *r = &k->rows[k->n++];
        for (int c = 0; c < NCOLS; c++)
            r->v[c] = k->col[c] > 0 && k->col[c] < n && *fields[k->col[c]] ? strtod(fields[k->col[c]], NULL) : NAN;
        if (isnan(r->v[0])) k->n--;
    }
    free(line);
    return 1;
}

/* The survey point ids of boundary hp, in the order of its boundary points. */
static size_t boundaryPoints(Block *blocks, double hp, double *ids, size_t max)
{
    size_t n = 0;
    for (Row *r = find(&blocks[SBP], hp); r && r < blocks[SBP].rows + blocks[SBP].n && r->v[0] == hp && n < max; r++) ids[n++] = r->v[2];
    return n;
}

/* Chains the parcel's boundaries into closed rings of survey point ids, each ring ended by NAN. */
static size_t parcelRings(Block *blocks, double par, double *ids, size_t max)
{
    Block *hp = &blocks[HP];
    char *used = calloc(hp->n + 1, 1);
    size_t n = 0, ringStart = 0;
    double tmp[4096];
    for (;;) {
        int added = 0;
        for (size_t i = 0; i < hp->n; i++) {
            if (used[i] || (hp->rows[i].v[1] != par && hp->rows[i].v[2] != par)) continue;
            size_t m = boundaryPoints(blocks, hp->rows[i].v[0], tmp, 4096);
            if (m < 2) { used[i] = 1; continue; }
            int open = n > ringStart, reverse = 0;
            if (open && tmp[0] != ids[n - 1]) {
                if (tmp[m - 1] != ids[n - 1]) continue;
                reverse = 1;
            }
            if (n + m + 1 >= max) { used[i] = 1; continue; }
            for (size_t j = open; j < m; j++) ids[n++] = tmp[reverse ? m - 1 - j : j];
            used[i] = added = 1;
            if (ids[n - 1] == ids[ringStart]) { n--; ids[n++] = NAN; ringStart = n; }
        }
        if (!added) {
            if (n > ringStart) { ids[n++] = NAN; ringStart = n; } /* an unclosed chain is kept as it is */
            size_t i = 0;
            while (i < hp->n && (used[i] || (hp->rows[i].v[1] != par && hp->rows[i].v[2] != par))) i++;
            if (i == hp->n) break;
        }
    }
    free(used);
    return n;
}

static char *toUtf8(const uint16_t *s)
{
    size_t len = 0;
    while (s[len]) len++;
    char *out = malloc(len * 3 + 5), *o = out;
    for (size_t i = 0; i < len; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c == '\\') c = '/'; /* Windows-style separators, as MONO_IOMAP maps them */
        if (c < 0x80) *o++ = c;
        else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 63); }
        else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 63); *o++ = 0x80 | (c & 63); }
        else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 63); *o++ = 0x80 | (c >> 6 & 63); *o++ = 0x80 | (c & 63); }
    }
    *o = 0;
    return out;
}

/* VFK point (S-JTSK Y, X) to drawing x, y: x = -Y, y = -X. */
static int pointOf(Block *blocks, double id, double *x, double *y)
{
    Row *r = find(&blocks[SOBR], id);
    if (!r || isnan(r->v[1]) || isnan(r->v[2])) return 0;
    *x = -r->v[1];
    *y = -r->v[2];
    return 1;
}

static int convert(const char *path, int units, int originAtCentre)
{
    Block blocks[NBLOCKS] = { 0 };
    FILE *f = fopen(path, "r");
    int ok = f && readVfk(f, blocks);
    if (f) fclose(f);
    for (int b = SOBR; ok && b <= SBP; b++) if (blocks[b].n) qsort(blocks[b].rows, blocks[b].n, sizeof(Row), compareRows);

    size_t max = blocks[SBP].n * 3 + 16, drawn = 0, nids = 0;
    double *ids = malloc(max * sizeof(double)), minX = INFINITY, minY = INFINITY, maxX = -INFINITY, maxY = -INFINITY, x, y;
    size_t *drawnPar = malloc((blocks[PAR].n + 1) * sizeof(size_t)), *drawnEnd = malloc((blocks[PAR].n + 1) * sizeof(size_t));
    for (size_t p = 0; ok && p < blocks[PAR].n; p++) { /* each parcel: its rings, then extents */
        size_t n = parcelRings(blocks, blocks[PAR].rows[p].v[0], ids + nids, max - nids);
        if (!n) continue;
        for (size_t i = nids; i < nids + n; i++)
            if (!isnan(ids[i]) && pointOf(blocks, ids[i], &x, &y)) {
                minX = fmin(minX, x); maxX = fmax(maxX, x); minY = fmin(minY, y); maxY = fmax(maxY, y);
            }
        nids += n;
        drawnPar[drawn] = p;
        drawnEnd[drawn++] = nids;
    }

    char *svgPath = NULL;
    FILE *svg = NULL;
    if (ok && drawn && isfinite(minX)) {
        char *slash = strrchr(path, '/'), *dot = strrchr(path, '.');
        size_t stem = dot && (!slash || dot > slash) ? (size_t)(dot - path) : strlen(path);
        svgPath = malloc(stem + 5);
        memcpy(svgPath, path, stem);
        strcpy(svgPath + stem, ".svg");
        svg = fopen(svgPath, "w");
    }
    ok = svg != NULL;
    if (ok) {
        double cx = originAtCentre ? (minX + maxX) / 2 : 0, cy = originAtCentre ? (minY + maxY) / 2 : 0;
        fprintf(svg, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<svg xmlns=\"http://www.w3.org/2000/svg\" data-units=\"%d\">\n", units > 0 ? units : 1);
        fprintf(svg, "<g data-layer=\"BT_hranice_parcel\" data-color=\"0,0,0\" data-lineweight=\"25\">\n");
        for (size_t r = 0, start = 0; r < drawn; start = drawnEnd[r++]) { /* a parcel: its rings as sub-paths */
            fprintf(svg, "<path id=\"%.0f\" d=\"", blocks[PAR].rows[drawnPar[r]].v[0]);
            int first = 1;
            for (size_t i = start; i < drawnEnd[r]; i++) {
                if (isnan(ids[i])) { fprintf(svg, " Z"); first = 1; }
                else if (pointOf(blocks, ids[i], &x, &y)) { fprintf(svg, "%s%.3f %.3f", first ? (i > start ? " M" : "M") : " L", x - cx, y - cy); first = 0; }
            }
            fprintf(svg, "\"/>\n");
        }
        fprintf(svg, "</g>\n<g data-layer=\"BT_text_parcel\" data-color=\"0,0,255\" data-textstyle=\"BT_text_parcel\" font-size=\"1.5\">\n");
        for (size_t r = 0, start = 0; r < drawn; start = drawnEnd[r++]) { /* label at the centroid of the largest ring */
            double best = -1, x0, y0, x1, y1, bx, by;
            for (size_t s = start, e; s < drawnEnd[r]; s = e + 1) {
                double a = 0, sx = 0, sy = 0, mx = 0, my = 0;
                size_t k = 0;
                for (e = s; e < drawnEnd[r] && !isnan(ids[e]); e++) ;
                if (e == s || !pointOf(blocks, ids[s], &bx, &by)) continue;
                for (size_t i = s; i < e; i++) /* relative to the ring's first point */
                    if (pointOf(blocks, ids[i], &x0, &y0) && pointOf(blocks, ids[i + 1 < e ? i + 1 : s], &x1, &y1)) {
                        x0 -= bx; y0 -= by; x1 -= bx; y1 -= by;
                        double c = x0 * y1 - x1 * y0;
                        a += c; sx += (x0 + x1) * c; sy += (y0 + y1) * c; mx += x0; my += y0; k++;
                    }
                if (k && fabs(a) > best) {
                    best = fabs(a);
                    x = bx + (best > 1e-9 ? sx / (3 * a) : mx / k);
                    y = by + (best > 1e-9 ? sy / (3 * a) : my / k);
                }
            }
            if (best < 0) continue;
            Row *par = &blocks[PAR].rows[drawnPar[r]];
            fprintf(svg, "<text id=\"%.0f\" x=\"%.3f\" y=\"%.3f\" font-size=\"1.5\" text-anchor=\"middle\" dominant-baseline=\"middle\">%.0f",
                    par->v[0], x - cx, y - cy, isnan(par->v[1]) ? 0 : par->v[1]);
            if (!isnan(par->v[2])) fprintf(svg, "/%.0f", par->v[2]);
            fprintf(svg, "</text>\n");
        }
        fprintf(svg, "</g>\n</svg>\n");
        ok = fclose(svg) == 0;
    }
    for (int b = 0; b < NBLOCKS; b++) free(blocks[b].rows);
    free(ids); free(drawnPar); free(drawnEnd); free(svgPath);
    return ok;
}

/* BOOL-marshalled (4 bytes) result and flag; the path is UTF-16 (LPWStr). */
int CadastreTools_ParseVfk(const uint16_t *vfkPath, int units, int originAtCentre)
{
    if (!vfkPath) return 0;
    locale_t c = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0), previous = uselocale(c);
    char *path = toUtf8(vfkPath);
    int ok = convert(path, units, originAtCentre);
    free(path);
    uselocale(previous);
    freelocale(c);
    return ok;
}
