/* Stand-in for PrivoTec.dll, the colour engine behind the PrivoTec wrappers (PrivoTec folder, both add-ins).
 * Own code written from this project's DllImport declarations; built as libprivotec.so and
 * reached through the Mono dllmap. Colours, colour spaces (built-in and ICC), spot colours and
 * spot-colour books keep real state; documents keep the PDF/EPS bytes they were made from and
 * conversions copy them (no renderer); one printer, "PrivoTec PDF", spools documents as files.
 *
 * Spot-colour book format (UTF-8 text, as handed to PaletteWithData / PaletteWithFileAtPath):
 *   '#' lines and blank lines are ignored; the first other line is "book;<book name>";
 *   every further line is "<colour name>;L;a;b;R;G;B" with L 0..100, a/b -128..127, R/G/B 0..255.
 *   The book's last entry is its custom colour: EditSpotColor changes that entry.
 * Lab colours carry components as 0..1 fractions: L/100, (a+128)/255, (b+128)/255.
 * Environment: PRIVOTEC_LOG (set: PrivoTecLog writes to stderr), PRIVOTEC_SPOOL (spool folder,
 * default $TMPDIR/privotec-spool). */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <locale.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

enum { kNoError = 0, kColorConversionFailed, kColorExtractionFailed, kDocumentWriteFailed, kPrintFailed,
       kFailedGettingtBox, kPageFormatUnavailable, kCannotSetColorSpace, kDescriptionNotAvailable };
enum { kGray = 0, kRGB = 1, kCMYK = 2, kICCBased = 9, kLab = 10 };

typedef struct { int model; uint32_t n; char *desc; uint8_t *icc; uint32_t icclen; } Space;
typedef struct { Space *space; uint32_t n; double c[16]; } Color;
typedef struct { char *name; double lab[3], rgb[3]; } Spot;
typedef struct { char *name; Spot **spots; uint32_t count; } Palette;
typedef struct { uint8_t *data; uint32_t len; Palette **lookups; uint32_t nlookups; Color **owned; uint32_t nowned; } Document;
typedef struct Setting { char *name, *value; struct Setting *next; } Setting;
typedef struct { char *printer; int landscape; const char *paper; double width, length; Setting *settings; } Settings;
typedef struct { const char *name; double width, length, left, bottom, right, top; } PageFormat;
typedef struct { double x, y, width, height; } Rect;
typedef struct { const char *name, *driver; Space *def, *cur; Space **kept; uint32_t nkept; } Printer;
typedef int (*ConversionCallback)(void *docRef, double progress, void *userInfo);

static char *dupn(const char *s, size_t n) { char *d = malloc(n + 1); memcpy(d, s, n); d[n] = 0; return d; }
static char *sdup(const char *s) { return s ? dupn(s, strlen(s)) : NULL; }
static void *grow(void *p, uint32_t count, size_t size) { return realloc(p, (count + 1) * size); }
static uint32_t be32(const uint8_t *p) { return (uint32_t)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3]; }
static void copyout(char *out, uint32_t len, const char *s) { if (out && len) snprintf(out, len, "%s", s ? s : ""); }

static locale_t c_locale(void) {
    static locale_t loc;
    if (!loc) loc = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0);
    return loc;
}

void PrivoTecLog(const char *val) {
    if (getenv("PRIVOTEC_LOG")) fprintf(stderr, "PrivoTec: %s\n", val ? val : "");
}

/* UTF-16 (as Mono marshals LPWStr) to UTF-8 */
static char *utf16to8(const uint16_t *s, size_t n) {
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *o++ = c;
        else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 63); }
        else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 63); *o++ = 0x80 | (c & 63); }
        else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 63); *o++ = 0x80 | (c >> 6 & 63); *o++ = 0x80 | (c & 63); }
    }
    *o = 0;
    return out;
}

static uint8_t *read_file(const char *path, uint32_t *len) {
    FILE *f = path ? fopen(path, "rb") : NULL;
    if (!f) return NULL;
    uint8_t *buf = NULL;
    size_t n = 0, cap = 0, r;
    do {
        if (n == cap) buf = realloc(buf, (cap = cap ? cap * 2 : 65536) + 1);
        r = fread(buf + n, 1, cap - n, f);
        n += r;
    } while (r > 0);
    fclose(f);
    buf[n] = 0;
    *len = (uint32_t)n;
    return buf;
}

/* ---- colour spaces ---- */

static Space *space_new(int model, uint32_t n, const char *desc) {
    Space *s = calloc(1, sizeof *s);
    s->model = model; s->n = n; s->desc = sdup(desc);
    return s;
}

static Space *space_copy(const Space *s) {
    if (!s) return NULL;
    Space *c = space_new(s->model, s->n, s->desc);
    if (s->icc) { c->icc = malloc(s->icclen); memcpy(c->icc, s->icc, s->icclen); c->icclen = s->icclen; }
    return c;
}

static int space_equal(const Space *a, const Space *b) {
    if (!a || !b) return a == b;
    if (a->model != b->model || a->n != b->n || a->icclen != b->icclen) return 0;
    return a->icc ? memcmp(a->icc, b->icc, a->icclen) == 0 : 1;
}

/* The profile's 'desc' tag (textDescriptionType or multiLocalizedUnicodeType), or NULL. */
static char *icc_description(const uint8_t *p, uint32_t n) {
    uint32_t count = be32(p + 128);
    for (uint32_t i = 0; i < count && 132 + 12 * (i + 1) <= n; i++) {
        const uint8_t *e = p + 132 + 12 * i;
        if (memcmp(e, "desc", 4)) continue;
        uint32_t off = be32(e + 4), sz = be32(e + 8);
        if (off > n || sz > n - off || sz < 16) return NULL;
        const uint8_t *t = p + off;
        if (!memcmp(t, "desc", 4)) {
            uint32_t len = be32(t + 8);
            if (len > sz - 12) len = sz - 12;
            return dupn((const char *)t + 12, strnlen((const char *)t + 12, len));
        }
        if (!memcmp(t, "mluc", 4) && be32(t + 8) > 0 && sz >= 28) {
            uint32_t len = be32(t + 20), o = be32(t + 24);
            if (o > sz || len > sz - o) return NULL;
            uint16_t *u = malloc(len / 2 * 2 + 2);
            for (uint32_t k = 0; k < len / 2; k++) u[k] = t[o + 2 * k] << 8 | t[o + 2 * k + 1];
            char *s = utf16to8(u, len / 2);
            free(u);
            return s;
        }
        return NULL;
    }
    return NULL;
}

static Space *space_from_icc(const uint8_t *p, uint32_t n, const char *fallback) {
    static const struct { const char sig[5]; uint32_t n; } sigs[] = {
        {"GRAY", 1}, {"RGB ", 3}, {"CMYK", 4}, {"Lab ", 3}, {"XYZ ", 3}, {"CMY ", 3}, {"Luv ", 3},
        {"YCbr", 3}, {"Yxy ", 3}, {"HSV ", 3}, {"HLS ", 3}};
    if (!p || n < 132 || memcmp(p + 36, "acsp", 4)) return NULL;
    uint32_t comps = 0;
    for (size_t i = 0; i < sizeof sigs / sizeof *sigs; i++)
        if (!memcmp(p + 16, sigs[i].sig, 4)) comps = sigs[i].n;
    if (!comps && !memcmp(p + 17, "CLR", 3)) {
        char d = p[16];
        comps = d >= '2' && d <= '9' ? (uint32_t)(d - '0') : d >= 'A' && d <= 'F' ? (uint32_t)(d - 'A' + 10) : 0;
    }
    if (!comps) return NULL;
    char *desc = icc_description(p, n);
    Space *s = space_new(kICCBased, comps, desc && *desc ? desc : fallback);
    free(desc);
    s->icc = malloc(n); memcpy(s->icc, p, n); s->icclen = n;
    return s;
}

static Space *space_from_file(const char *path) {
    uint32_t n;
    uint8_t *p = read_file(path, &n);
    if (!p) return NULL;
    const char *base = strrchr(path, '/');
    const char *bs = strrchr(base ? base : path, '\\');
    Space *s = space_from_icc(p, n, bs ? bs + 1 : base ? base + 1 : path);
    free(p);
    return s;
}

Space *PrivoTecColorSpaceCreateDeviceGray(void) { return space_new(kGray, 1, "Gray"); }
Space *PrivoTecColorSpaceCreateDeviceRGB(void) { return space_new(kRGB, 3, "RGB"); }
Space *PrivoTecColorSpaceCreateDeviceCMYK(void) { return space_new(kCMYK, 4, "CMYK"); }
Space *PrivoTecColorSpaceCreateDeviceLAB(void) { return space_new(kLab, 3, "Lab"); }
Space *PrivoTecColorSpaceCreateCIELab(void) { return space_new(kLab, 3, "Lab"); }
Space *PrivoTecColorSpaceCreateWithICCProfileData(const uint8_t *data, uint32_t len) { return space_from_icc(data, len, "ICC profile"); }
Space *PrivoTecColorSpaceCreateWithICCProfileAtPath(const char *path) { return space_from_file(path); }

void PrivoTecColorSpaceDelete(Space *s) {
    if (s) { free(s->desc); free(s->icc); free(s); }
}

uint32_t PrivoTecColorSpaceGetNumberOfComponents(Space *s) { return s ? s->n : 0; }
uint32_t PrivoTecColorSpaceGetColorSpaceModel(Space *s) { return s ? (uint32_t)s->model : 11; }
int PrivoTecColorSpaceIsEqualTo(Space *a, Space *b) { return space_equal(a, b); }

/* Count-then-fill: a null buffer (or one too small) gets the byte count, terminator included. */
int PrivoTecColorSpaceGetDescription(Space *s, char *out, uint32_t *len) {
    if (!s || !s->desc || !len) return kDescriptionNotAvailable;
    uint32_t need = (uint32_t)strlen(s->desc) + 1;
    if (!out) { *len = need; return kNoError; }
    if (*len < need) { *len = need; return kDescriptionNotAvailable; }
    memcpy(out, s->desc, need);
    *len = need;
    return kNoError;
}

static int fill_spaces(Space **all, uint32_t n, Space **out, uint32_t *count) {
    if (!count) return kDescriptionNotAvailable;
    if (!out) { *count = n; return kNoError; }
    uint32_t i;
    for (i = 0; i < n && i < *count; i++) out[i] = space_copy(all[i]);
    *count = i;
    return kNoError;
}

int PrivoTecColorSpaceCopyAllColorSpaces(Space **out, uint32_t *count) {
    Space gray = {kGray, 1, "Gray", NULL, 0}, rgb = {kRGB, 3, "RGB", NULL, 0}, cmyk = {kCMYK, 4, "CMYK", NULL, 0}, lab = {kLab, 3, "Lab", NULL, 0};
    Space *all[] = {&gray, &rgb, &cmyk, &lab};
    return fill_spaces(all, 4, out, count);
}

/* ---- colours ---- */

static Color *color_new(Space *owned, uint32_t n, const double *c) {
    if (!owned || n > 16) { PrivoTecColorSpaceDelete(owned); return NULL; }
    Color *k = calloc(1, sizeof *k);
    k->space = owned; k->n = n;
    if (c) memcpy(k->c, c, n * sizeof *c);
    return k;
}

Color *PrivoTecColorCreate(const double *c, uint32_t n, Space *s) { return s && c ? color_new(space_copy(s), n, c) : NULL; }
Color *PrivoTecColorCreateDeviceGray(double g) { return color_new(PrivoTecColorSpaceCreateDeviceGray(), 1, &g); }
Color *PrivoTecColorCreateDeviceRGB(double r, double g, double b) {
    double c[] = {r, g, b};
    return color_new(PrivoTecColorSpaceCreateDeviceRGB(), 3, c);
}
Color *PrivoTecColorCreateDeviceCMYK(double c, double m, double y, double k) {
    double v[] = {c, m, y, k};
    return color_new(PrivoTecColorSpaceCreateDeviceCMYK(), 4, v);
}

void PrivoTecColorDelete(Color *k) {
    if (k) { PrivoTecColorSpaceDelete(k->space); free(k); }
}

Space *PrivoTecColorCopyColorSpace(Color *k) { return k ? space_copy(k->space) : NULL; }
uint32_t PrivoTecColorGetNumberOfComponents(Color *k) { return k ? k->n : 0; }

uint32_t PrivoTecColorGetComponents(Color *k, double *out) {
    if (!k) return 0;
    if (out) memcpy(out, k->c, k->n * sizeof *out);
    return k->n;
}

/* "<space> c1 c2 ..." with '.' decimals whatever the process locale */
void PrivoTecColorGetStringValue(Color *k, char *out, uint32_t len) {
    if (!k || !out || !len) return;
    locale_t old = uselocale(c_locale());
    size_t used = (size_t)snprintf(out, len, "%s", k->space->desc ? k->space->desc : "");
    for (uint32_t i = 0; i < k->n && used < len; i++) used += (size_t)snprintf(out + used, len - used, " %g", k->c[i]);
    uselocale(old);
}

/* ---- spot colours ---- */

static double clamp01(double v) { return v < 0 ? 0 : v > 1 ? 1 : v; }

static Spot *spot_new(const char *name, const double lab01[3], const double rgb01[3]) {
    Spot *s = calloc(1, sizeof *s);
    s->name = sdup(name ? name : "");
    for (int i = 0; i < 3; i++) { s->lab[i] = clamp01(lab01[i]); s->rgb[i] = clamp01(rgb01[i]); }
    return s;
}

static void spot_free(Spot *s) {
    if (s) { free(s->name); free(s); }
}

static void lab_to01(const double lab[3], double out[3]) {
    out[0] = lab[0] / 100.0; out[1] = (lab[1] + 128.0) / 255.0; out[2] = (lab[2] + 128.0) / 255.0;
}

/* the RGB of a colour given in any device space */
static void color_rgb(const Color *k, double rgb[3]) {
    if (k->n == 1) rgb[0] = rgb[1] = rgb[2] = k->c[0];
    else if (k->n == 4) for (int i = 0; i < 3; i++) rgb[i] = (1 - k->c[i]) * (1 - k->c[3]);
    else for (int i = 0; i < 3; i++) rgb[i] = i < (int)k->n ? k->c[i] : 0;
}

Spot *PrivoTecSpotColorCreate(const char *name, Color *lab, Color *rgb) {
    if (!lab || !rgb || lab->n < 3) return NULL;
    double r[3];
    color_rgb(rgb, r);
    return spot_new(name, lab->c, r);
}

void PrivoTecSpotColorDelete(Spot *s) { spot_free(s); }
Color *PrivoTecSpotColorCopyLabColor(Spot *s) { return s ? color_new(PrivoTecColorSpaceCreateDeviceLAB(), 3, s->lab) : NULL; }
Color *PrivoTecSpotColorCopyDeviceRGBColor(Spot *s) { return s ? color_new(PrivoTecColorSpaceCreateDeviceRGB(), 3, s->rgb) : NULL; }

int PrivoTecSpotColorGetName(Spot *s, char *out, uint32_t *len) {
    if (!s || !len) return kDescriptionNotAvailable;
    uint32_t need = (uint32_t)strlen(s->name) + 1;
    if (!out) { *len = need; return kNoError; }
    if (*len < need) { *len = need; return kDescriptionNotAvailable; }
    memcpy(out, s->name, need);
    *len = need;
    return kNoError;
}

/* ---- spot-colour books ---- */

static void palette_append(Palette *p, Spot *s) {
    p->spots = grow(p->spots, p->count, sizeof *p->spots);
    p->spots[p->count++] = s;
}

void PrivoTecSpotColorPaletteDelete(Palette *p) {
    if (!p) return;
    for (uint32_t i = 0; i < p->count; i++) spot_free(p->spots[i]);
    free(p->spots); free(p->name); free(p);
}

static char *trim(char *s) {
    while (*s == ' ' || *s == '\t') s++;
    char *e = s + strlen(s);
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r')) *--e = 0;
    return s;
}

static int parse_number(char *s, double *v) {
    char *end;
    s = trim(s);
    *v = strtod_l(s, &end, c_locale());
    return end != s && *end == 0;
}

static Palette *palette_parse(const uint8_t *data, uint32_t len) {
    if (!data) return NULL;
    char *text = dupn((const char *)data, len), *line, *save = NULL;
    char *start = !strncmp(text, "\xEF\xBB\xBF", 3) ? text + 3 : text;
    Palette *p = calloc(1, sizeof *p);
    int ok = 1;
    for (line = strtok_r(start, "\n", &save); line && ok; line = strtok_r(NULL, "\n", &save)) {
        char *l = trim(line), *f[8];
        int n = 0;
        if (!*l || *l == '#') continue;
        for (char *s = l, *semi; n < 8; s = semi + 1) {
            f[n++] = s;
            if (!(semi = strchr(s, ';'))) break;
            *semi = 0;
        }
        if (!p->name) { ok = n == 2 && !strcmp(trim(f[0]), "book"); p->name = sdup(trim(f[1])); continue; }
        double v[6];
        ok = n == 7;
        for (int i = 0; ok && i < 6; i++) ok = parse_number(f[i + 1], &v[i]);
        if (!ok) break;
        double lab[3], rgb[3] = {v[3] / 255.0, v[4] / 255.0, v[5] / 255.0};
        lab_to01(v, lab);
        palette_append(p, spot_new(trim(f[0]), lab, rgb));
    }
    free(text);
    if (!ok || !p->name || !p->count) { PrivoTecSpotColorPaletteDelete(p); return NULL; }
    return p;
}

Palette *PrivoTecSpotColorPaletteCreateWithData(const uint8_t *data, uint32_t len) { return palette_parse(data, len); }

Palette *PrivoTecSpotColorPaletteCreateWithFileAtPath(const char *path) {
    uint32_t n;
    uint8_t *d = read_file(path, &n);
    Palette *p = palette_parse(d, n);
    free(d);
    return p;
}

void PrivoTecSpotColorPaletteAddSpotColor(Palette *p, Spot *s) {
    if (p && s) palette_append(p, spot_new(s->name, s->lab, s->rgb));
}

/* Changes the book's custom colour (its last entry); Lab in L 0..100, a/b -128..127, RGB 0..1. */
void PrivoTecSpotColorPaletteEditSpotColor(Palette *p, const char *name, const double *lab, const double *rgb) {
    if (!p || !lab || !rgb) return;
    double l01[3];
    lab_to01(lab, l01);
    Spot *s = spot_new(name ? name : p->count ? p->spots[p->count - 1]->name : "", l01, rgb);
    if (!p->count) { palette_append(p, s); return; }
    spot_free(p->spots[p->count - 1]);
    p->spots[p->count - 1] = s;
}

uint32_t PrivoTecSpotColorPaletteGetNumberOfSpotColors(Palette *p) { return p ? p->count : 0; }

Spot *PrivoTecSpotColorPaletteCopySpotColorAtIndex(Palette *p, uint32_t i) {
    return p && i < p->count ? spot_new(p->spots[i]->name, p->spots[i]->lab, p->spots[i]->rgb) : NULL;
}

void PrivoTecSpotColorPaletteGetName(Palette *p, char *out, uint32_t len) { copyout(out, len, p ? p->name : ""); }

/* ---- documents ---- */

static int looks_like_document(const uint8_t *d, uint32_t n) {
    if (n >= 4 && (!memcmp(d, "%!PS", 4) || !memcmp(d, "\xC5\xD0\xD3\xC6", 4))) return 1;
    return memmem(d, n < 1024 ? n : 1024, "%PDF-", 5) != NULL;
}

static int is_pdf(const Document *d) { return memcmp(d->data, "%!PS", 4) && memcmp(d->data, "\xC5\xD0\xD3\xC6", 4); }

static Document *doc_new(const uint8_t *data, uint32_t len) {
    if (!data || !looks_like_document(data, len)) return NULL;
    Document *d = calloc(1, sizeof *d);
    d->data = malloc(len + 1);
    memcpy(d->data, data, len);
    d->data[len] = 0;
    d->len = len;
    return d;
}

Document *PrivoTecDocumentCreateWithData(const uint8_t *data, uint32_t len) { return doc_new(data, len); }

Document *PrivoTecDocumentCreateWithFileAtPath(const char *path) {
    uint32_t n;
    uint8_t *p = read_file(path, &n);
    Document *d = p ? doc_new(p, n) : NULL;
    free(p);
    return d;
}

void PrivoTecDocumentDelete(Document *d) {
    if (!d) return;
    for (uint32_t i = 0; i < d->nowned; i++) PrivoTecColorDelete(d->owned[i]);
    free(d->owned); free(d->lookups); free(d->data); free(d);
}

/* The document refers to the book (not a copy); books live as long as the add-in. */
void PrivoTecDocumentAddSeparationLookupSpotColorPalette(Document *d, Palette *p) {
    if (!d || !p) return;
    d->lookups = grow(d->lookups, d->nlookups, sizeof *d->lookups);
    d->lookups[d->nlookups++] = p;
}

/* Plain conversion: the progress callback is asked at 0, 0.5 and 1 (0 back cancels), then the
 * result is a copy of the document with the same lookup books. */
static Document *convert(Document *d, void *userInfo, ConversionCallback cb) {
    if (!d) return NULL;
    for (int step = 0; step <= 2; step++)
        if (cb && !cb(d, step / 2.0, userInfo)) { PrivoTecLog("conversion cancelled"); return NULL; }
    Document *c = doc_new(d->data, d->len);
    for (uint32_t i = 0; i < d->nlookups; i++) PrivoTecDocumentAddSeparationLookupSpotColorPalette(c, d->lookups[i]);
    return c;
}

Document *PrivoTecDocumentCreateDocumentByConvertingToColorSpaceWithProfileAtPath(Document *d, const char *path, void *userInfo, ConversionCallback cb) {
    Space *s = space_from_file(path);
    if (!s) { PrivoTecLog("conversion: profile could not be read"); return NULL; }
    PrivoTecColorSpaceDelete(s);
    return convert(d, userInfo, cb);
}

Document *PrivoTecDocumentCreateDocumentByConvertingToColorSpace(Document *d, Space *s, void *userInfo, ConversionCallback cb) {
    return s ? convert(d, userInfo, cb) : NULL;
}

Document *PrivoTecDocumentCreateDocumentByConvertingSpotColorsToDeviceRGBEquivalents(Document *d, void *userInfo, ConversionCallback cb) {
    return convert(d, userInfo, cb);
}

static Spot *lookup_spot(Document *d, const char *name) {
    for (uint32_t i = 0; i < d->nlookups; i++)
        for (uint32_t k = 0; k < d->lookups[i]->count; k++)
            if (!strcmp(d->lookups[i]->spots[k]->name, name)) return d->lookups[i]->spots[k];
    return NULL;
}

/* The spot colours the document names in "/Separation /Name" or "/Separation (Name)" that a lookup
 * book knows, as DeviceRGB colours that the document keeps. */
int PrivoTecDocumentExtractDocumentColors(Document *d, Color **out, uint32_t *count) {
    if (!d || !count) return kColorExtractionFailed;
    Spot **found = NULL;
    uint32_t nfound = 0;
    const uint8_t *p = d->data, *end = d->data + d->len;
    while ((p = memmem(p, end - p, "/Separation", 11))) {
        char name[256];
        size_t n = 0;
        p += 11;
        while (p < end && (*p == ' ' || *p == '\r' || *p == '\n' || *p == '\t')) p++;
        if (p < end && *p == '/') {
            for (p++; p < end && n < 255 && !strchr(" \t\r\n/[]()<>{}%", *p); p++) {
                unsigned h;
                if (*p == '#' && end - p > 2 && sscanf((const char *)p + 1, "%2x", &h) == 1) { name[n++] = (char)h; p += 2; }
                else name[n++] = *p;
            }
        } else if (p < end && *p == '(') {
            for (p++; p < end && n < 255 && *p != ')'; p++) name[n++] = *p;
        }
        name[n] = 0;
        Spot *s = n ? lookup_spot(d, name) : NULL;
        int seen = 0;
        for (uint32_t i = 0; i < nfound; i++) seen |= found[i] == s;
        if (s && !seen) { found = grow(found, nfound, sizeof *found); found[nfound++] = s; }
    }
    if (out) {
        uint32_t i;
        for (i = 0; i < nfound && i < *count; i++) {
            Color *c = PrivoTecSpotColorCopyDeviceRGBColor(found[i]);
            d->owned = grow(d->owned, d->nowned, sizeof *d->owned);
            d->owned[d->nowned++] = out[i] = c;
        }
        nfound = i;
    }
    *count = nfound;
    free(found);
    return kNoError;
}

/* The document's own bytes, as they came, whatever the type asked for. */
int PrivoTecDocumentWriteToFileAtPath(Document *d, int type, const char *path) {
    (void)type;
    FILE *f = d && path ? fopen(path, "wb") : NULL;
    if (!f) return kDocumentWriteFailed;
    size_t w = fwrite(d->data, 1, d->len, f);
    return fclose(f) == 0 && w == d->len ? kNoError : kDocumentWriteFailed;
}

int PrivoTecDocumentCopyPDFData(Document *d, uint8_t *out, uint32_t *len) {
    if (!d || !len) return kDocumentWriteFailed;
    if (!out) { *len = d->len; return kNoError; }
    if (*len < d->len) { *len = d->len; return kDocumentWriteFailed; }
    memcpy(out, d->data, d->len);
    *len = d->len;
    return kNoError;
}

static int find_box(Document *d, const char *key, int bracket, Rect *r) {
    const uint8_t *p = d->data, *end = d->data + d->len;
    size_t klen = strlen(key);
    while ((p = memmem(p, end - p, key, klen))) {
        const char *s = (const char *)p + klen;
        double v[4];
        char *e;
        p += klen;
        while (*s == ' ' || *s == '\t' || *s == '\r' || *s == '\n') s++;
        if (bracket && *s++ != '[') continue;
        int i;
        for (i = 0; i < 4; i++, s = e) {
            v[i] = strtod_l(s, &e, c_locale());
            if (e == s) break;
        }
        if (i < 4) continue;
        r->x = v[0]; r->y = v[1]; r->width = v[2] - v[0]; r->height = v[3] - v[1];
        return 1;
    }
    return 0;
}

/* PDF: the box's entry, else (as PDF defaults them) the CropBox, else the MediaBox.
 * EPS: %%BoundingBox for every box. */
int PrivoTecDocumentGetBox(Document *d, int box, Rect *r) {
    static const char *keys[] = {"/MediaBox", "/CropBox", "/BleedBox", "/TrimBox", "/ArtBox"};
    if (!d || !r || box < 0 || box > 4) return kFailedGettingtBox;
    if (!is_pdf(d))
        return find_box(d, "%%BoundingBox:", 0, r) ? kNoError : kFailedGettingtBox;
    if (find_box(d, keys[box], 1, r) || (box > 1 && find_box(d, keys[1], 1, r)) || find_box(d, keys[0], 1, r))
        return kNoError;
    return kFailedGettingtBox;
}

/* ---- printer settings ---- */

static Settings *settings_new(const char *printer) {
    Settings *s = calloc(1, sizeof *s);
    s->printer = sdup(printer);
    s->paper = "A4"; s->width = 595.28; s->length = 841.89;
    return s;
}

/* DEVMODEW: dmDeviceName WCHAR[32] at 0, dmSize at 68, dmFields at 72, dmOrientation at 76,
 * dmPaperSize at 78, dmPaperLength at 80, dmPaperWidth at 82 (tenths of a millimetre). */
Settings *PrivoTecPrinterSettingsCreateWitDEVMODE(const uint8_t *dm, const uint16_t *printerName) {
    static const struct { int code; const char *name; double w, l; } papers[] = {
        {1, "Letter", 612, 792}, {5, "Legal", 612, 1008}, {8, "A3", 841.89, 1190.55}, {9, "A4", 595.28, 841.89},
        {11, "A5", 419.53, 595.28}};
    size_t n = 0;
    char *name = NULL;
    uint16_t dmSize = 0;
    if (dm) memcpy(&dmSize, dm + 68, 2);
    if (printerName && printerName[0]) {
        while (printerName[n]) n++;
        name = utf16to8(printerName, n);
    } else if (dmSize >= 68) {
        uint16_t dev[32];
        memcpy(dev, dm, 64);
        while (n < 32 && dev[n]) n++;
        name = utf16to8(dev, n);
    }
    Settings *s = settings_new(name && *name ? name : "PrivoTec PDF");
    free(name);
    if (dmSize >= 84) {
        uint32_t fields;
        int16_t orient, paper, plen, pwid;
        memcpy(&fields, dm + 72, 4); memcpy(&orient, dm + 76, 2); memcpy(&paper, dm + 78, 2);
        memcpy(&plen, dm + 80, 2); memcpy(&pwid, dm + 82, 2);
        if (fields & 0x1) s->landscape = orient == 2;
        if (fields & 0x2)
            for (size_t i = 0; i < sizeof papers / sizeof *papers; i++)
                if (papers[i].code == paper) { s->paper = papers[i].name; s->width = papers[i].w; s->length = papers[i].l; }
        if ((fields & 0xC) == 0xC && plen > 0 && pwid > 0) {
            s->paper = "Custom"; s->width = pwid * 72 / 254.0; s->length = plen * 72 / 254.0;
        }
    }
    return s;
}

void PrivoTecPrinterSettingsDelete(Settings *s) {
    if (!s) return;
    for (Setting *k = s->settings, *next; k; k = next) { next = k->next; free(k->name); free(k->value); free(k); }
    free(s->printer); free(s);
}

const char *PrivoTecPrinterSettingsGetPrinterName(Settings *s) { return s ? s->printer : NULL; }
int PrivoTecPrinterSettingsGetOrientation(Settings *s) { return s && s->landscape; }

static Setting **setting_slot(Settings *s, const char *name) {
    Setting **k = &s->settings;
    while (*k && strcmp((*k)->name, name)) k = &(*k)->next;
    return k;
}

void PrivoTecPrinterSettingsRemoveSetting(Settings *s, const char *name) {
    if (!s || !name) return;
    Setting **k = setting_slot(s, name), *gone = *k;
    if (gone) { *k = gone->next; free(gone->name); free(gone->value); free(gone); }
}

void PrivoTecPrinterSettingsAddSetting(Settings *s, const char *name, const char *value) {
    if (!s || !name) return;
    PrivoTecPrinterSettingsRemoveSetting(s, name);
    Setting *k = calloc(1, sizeof *k);
    k->name = sdup(name); k->value = sdup(value ? value : "");
    k->next = s->settings; s->settings = k;
}

const char *PrivoTecPrinterSettingsGetSetting(Settings *s, const char *name) {
    Setting *k = s && name ? *setting_slot(s, name) : NULL;
    return k ? k->value : NULL;
}

int PrivoTecPrinterSettingsGetPageFormat(Settings *s, PageFormat *f) {
    if (!s || !f) return kPageFormatUnavailable;
    f->name = s->paper; f->width = s->width; f->length = s->length;
    f->left = f->bottom = f->right = f->top = 0;
    return kNoError;
}

/* ---- the printer ---- */

static Printer the_printer = {"PrivoTec PDF", "PrivoTec PDF Writer", NULL, NULL, NULL, 0};

/* Spaces handed out by Get...ColorSpace stay valid for the life of the process. */
static Space *printer_keep(Printer *p, Space *s) {
    for (uint32_t i = 0; i < p->nkept; i++)
        if (space_equal(p->kept[i], s) && !strcmp(p->kept[i]->desc, s->desc)) return p->kept[i];
    p->kept = grow(p->kept, p->nkept, sizeof *p->kept);
    return p->kept[p->nkept++] = space_copy(s);
}

static Printer *printer(void) {
    if (!the_printer.def) {
        Space *rgb = PrivoTecColorSpaceCreateDeviceRGB();
        the_printer.def = the_printer.cur = printer_keep(&the_printer, rgb);
        PrivoTecColorSpaceDelete(rgb);
    }
    return &the_printer;
}

Printer *PrivoTecPrinterGetDefaultPrinter(void) { return printer(); }
Printer *PrivoTecPrinterGetPrinterWithName(const char *name) { return name && !strcmp(name, the_printer.name) ? printer() : NULL; }

void PrivoTecPrinterGetPrinters(Printer **out, uint32_t *count) {
    if (!count) return;
    if (out && *count >= 1) out[0] = printer();
    *count = 1;
}

/* 1 when both are the same printer, as the engine's other equality calls answer */
int PrivoTecPrinterIsEqualTo(Printer *a, Printer *b) { return a && b && !strcmp(a->name, b->name); }
void PrivoTecPrinterDelete(Printer *p) { (void)p; /* printers belong to the engine */ }
Space *PrivoTecPrinterGetDefaultColorSpace(Printer *p) { return p ? printer()->def : NULL; }
Space *PrivoTecPrinterGetCurrentColorSpace(Printer *p) { return p ? printer()->cur : NULL; }

int PrivoTecPrinterSetDefaultColorSpace(Printer *p, Space *s) {
    if (!p || !s) return kCannotSetColorSpace;
    printer()->def = printer_keep(&the_printer, s);
    return kNoError;
}

int PrivoTecPrinterSetCurrentColorSpace(Printer *p, Space *s) {
    if (!p || !s) return kCannotSetColorSpace;
    printer()->cur = printer_keep(&the_printer, s);
    return kNoError;
}

int PrivoTecPrinterCopyAllColorSpaces(Printer *p, Space **out, uint32_t *count) {
    if (!p) return kCannotSetColorSpace;
    Space *all[] = {printer()->def, the_printer.cur};
    return fill_spaces(all, the_printer.cur == the_printer.def ? 1 : 2, out, count);
}

int PrivoTecPrinterGetLicense(Printer *p) { (void)p; return 0; /* this engine holds no printer licence */ }
void PrivoTecPrinterCheckLicense(Printer *p) { (void)p; PrivoTecLog("CheckLicense: no printer licence to check"); }
int PrivoTecPrinterGetIsPostscriptEnabled(Printer *p) { (void)p; return 0; /* it writes PDF */ }

Settings *PrivoTecPrinterCopyPrintSettings(Printer *p, uint32_t showDialog) {
    (void)showDialog; /* no dialogs here */
    return p ? settings_new(p->name) : NULL;
}

char *PrivoTecPrinterGetName(Printer *p, char *out, uint32_t len) { copyout(out, len, p ? p->name : ""); return out; }
char *PrivoTecPrinterGetDriverName(Printer *p, char *out, uint32_t len) { copyout(out, len, p ? p->driver : ""); return out; }

static void make_dirs(char *path) {
    for (char *s = path + 1; *s; s++)
        if (*s == '/') { *s = 0; mkdir(path, 0777); *s = '/'; }
    mkdir(path, 0777);
}

/* The document's bytes land in the spool folder as "<title>.pdf" (or .eps), numbered if taken. */
int32_t PrivoTecPrinterPrintDocumentWithSettings(Printer *p, Document *d, Settings *s, int scaleType, int autorotate, const char *title) {
    if (!p || !d) return 0;
    char dir[4096], name[256], path[4600], msg[4800];
    const char *env = getenv("PRIVOTEC_SPOOL"), *tmp = getenv("TMPDIR");
    if (env && *env) snprintf(dir, sizeof dir, "%s", env);
    else snprintf(dir, sizeof dir, "%s/privotec-spool", tmp && *tmp ? tmp : "/tmp");
    make_dirs(dir);
    snprintf(name, sizeof name, "%s", title && *title ? title : "Untitled");
    for (char *c = name; *c; c++)
        if (*c == '/' || *c == '\\' || (unsigned char)*c < 32) *c = '_';
    const char *ext = is_pdf(d) ? "pdf" : "eps";
    int fd = -1;
    for (int i = 1; fd < 0 && i < 10000; i++) {
        if (i == 1) snprintf(path, sizeof path, "%s/%s.%s", dir, name, ext);
        else snprintf(path, sizeof path, "%s/%s (%d).%s", dir, name, i, ext);
        fd = open(path, O_WRONLY | O_CREAT | O_EXCL, 0666);
        if (fd < 0 && errno != EEXIST) break;
    }
    if (fd < 0) return 0;
    ssize_t w = write(fd, d->data, d->len);
    int ok = close(fd) == 0 && w == (ssize_t)d->len;
    snprintf(msg, sizeof msg, "printed to %s (%s, %s, scale %d, autorotate %d): %s", path, s ? s->printer : p->name,
             s && s->landscape ? "landscape" : "portrait", scaleType, autorotate, ok ? "ok" : "failed");
    PrivoTecLog(msg);
    return ok;
}
