/* Stand-in for the two INI calls of Windows' KERNEL32.DLL that the control makes,
 * GetPrivateProfileStringW and WritePrivateProfileStringW, which Mono does not have. Strings are
 * UTF-16 as on Windows. A file starting with the UTF-16LE byte order mark is read and written as
 * UTF-16LE, any other file as 8-bit text (Latin-1). Section and key names match case-insensitively,
 * blanks around keys and values are dropped, and backslashes in the file's path are separators.
 * A Mono dllmap in Delete.UIControls.dll.config maps KERNEL32.DLL to this library. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar;

static size_t wlen(const wchar *s) { size_t n = 0; while (s && s[n]) n++; return n; }
static wchar lower(wchar c) { return (c >= 'A' && c <= 'Z') ? c + 32 : c; }
static int blank(wchar c) { return c == ' ' || c == '\t' || c == '\r'; }

static int same(const wchar *a, size_t n, const wchar *b)
{
    size_t i;
    if (wlen(b) != n) return 0;
    for (i = 0; i < n; i++) if (lower(a[i]) != lower(b[i])) return 0;
    return 1;
}

static char *path8(const wchar *p)
{
    size_t i, n = wlen(p);
    char *s = malloc(n * 3 + 1), *o = s;
    for (i = 0; i < n; i++) {
        unsigned c = p[i];
        if (c == '\\') *o++ = '/';
        else if (c < 0x80) *o++ = c;
        else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 63); }
        else { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | ((c >> 6) & 63); *o++ = 0x80 | (c & 63); }
    }
    *o = 0;
    return s;
}

/* Reads the whole file as UTF-16; *wide tells which encoding it had. */
static wchar *load(const wchar *file, size_t *len, int *wide)
{
    char *name = path8(file);
    FILE *f = fopen(name, "rb");
    unsigned char *raw;
    wchar *text;
    long size, i;
    free(name);
    *len = 0; *wide = 0;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END); size = ftell(f); fseek(f, 0, SEEK_SET);
    raw = malloc(size + 1);
    size = (long)fread(raw, 1, size, f);
    fclose(f);
    *wide = size >= 2 && raw[0] == 0xFF && raw[1] == 0xFE;
    text = malloc((size + 1) * sizeof(wchar));
    if (*wide) for (i = 2; i + 1 < size; i += 2) text[(*len)++] = raw[i] | raw[i + 1] << 8;
    else for (i = 0; i < size; i++) text[(*len)++] = raw[i];
    free(raw);
    return text;
}

/* Finds key in section: the value's start and length, and where the section ends. */
static int find(const wchar *t, size_t len, const wchar *section, const wchar *key,
                size_t *vstart, size_t *vlen, size_t *send, int *hassection)
{
    size_t pos = 0, a, b, e;
    int in = 0;
    *hassection = 0; *send = len;
    while (pos < len) {
        e = pos; while (e < len && t[e] != '\n') e++;
        a = pos; while (a < e && blank(t[a])) a++;
        b = e; while (b > a && blank(t[b - 1])) b--;
        if (a < b && t[a] == '[') {
            if (in) { *send = pos; return 0; }
            if (t[b - 1] == ']') {
                size_t s = a + 1, z = b - 1;
                while (s < z && blank(t[s])) s++;
                while (z > s && blank(t[z - 1])) z--;
                in = same(t + s, z - s, section);
                if (in) *hassection = 1;
            }
        } else if (in && a < b && t[a] != ';') {
            size_t eq = a, k;
            while (eq < b && t[eq] != '=') eq++;
            k = eq; while (k > a && blank(t[k - 1])) k--;
            if (eq < b && same(t + a, k - a, key)) {
                size_t v = eq + 1; while (v < b && blank(t[v])) v++;
                if (b - v >= 2 && (t[v] == '"' || t[v] == '\'') && t[b - 1] == t[v]) { v++; b--; }
                *vstart = v; *vlen = b - v;
                return 1;
            }
        }
        pos = e + 1;
    }
    return 0;
}

int GetPrivateProfileStringW(const wchar *section, const wchar *key, const wchar *def,
                             wchar *buffer, int size, const wchar *file)
{
    size_t len, vstart = 0, vlen, send, n;
    int wide, hassection;
    wchar *text = load(file, &len, &wide);
    static const wchar empty[] = { 0 };
    const wchar *value = def ? def : empty;
    if (text && find(text, len, section, key, &vstart, &vlen, &send, &hassection)) value = text + vstart;
    else { vlen = wlen(value); while (vlen > 0 && blank(value[vlen - 1])) vlen--; }
    n = size > 0 && vlen > (size_t)size - 1 ? (size_t)size - 1 : vlen;
    if (size > 0) { memcpy(buffer, value, n * sizeof(wchar)); buffer[n] = 0; }
    free(text);
    return (int)n;
}

int WritePrivateProfileStringW(const wchar *section, const wchar *key, const wchar *value, const wchar *file)
{
    size_t len, vstart, vlen, send, i, j = 0, cap;
    int wide, hassection, found;
    wchar *text = load(file, &len, &wide), *out;
    char *name;
    FILE *f;
    const wchar eq[] = { '=', 0 }, nl[] = { '\r', '\n', 0 }, open[] = { '[', 0 }, close[] = { ']', 0 };
    if (!text) text = malloc(sizeof(wchar));
    found = find(text, len, section, key, &vstart, &vlen, &send, &hassection);
    cap = len + wlen(section) + wlen(key) + wlen(value) + 16;
    out = malloc(cap * sizeof(wchar));
#define PUT(s) do { const wchar *p_ = (s); while (*p_) out[j++] = *p_++; } while (0)
    if (found) {
        for (i = 0; i < vstart; i++) out[j++] = text[i];
        PUT(value);
        for (i = vstart + vlen; i < len; i++) out[j++] = text[i];
    } else {
        for (i = 0; i < send; i++) out[j++] = text[i];
        if (j > 0 && out[j - 1] != '\n') PUT(nl);
        if (!hassection) { PUT(open); PUT(section); PUT(close); PUT(nl); }
        PUT(key); PUT(eq); PUT(value); PUT(nl);
        for (i = send; i < len; i++) out[j++] = text[i];
    }
    name = path8(file);
    f = fopen(name, "wb");
    free(name);
    if (f) {
        if (wide) { fputc(0xFF, f); fputc(0xFE, f); }
        for (i = 0; i < j; i++) { if (wide) { fputc(out[i] & 255, f); fputc(out[i] >> 8, f); } else fputc(out[i] & 255, f); }
        fclose(f);
    }
    free(text); free(out);
    return f != NULL;
}
