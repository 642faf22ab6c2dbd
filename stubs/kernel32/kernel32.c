/* Stand-in for the Windows kernel32 calls the program makes (joined by Mono's dllmap in
 * Program.exe.config): LoadLibrary, GetProcAddress and FreeLibrary over dlopen, and the
 * private-profile (INI file) reads and writes, in a narrow (UTF-8) and a wide (UTF-16) form. */
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

void *LoadLibrary(const char *path) { return dlopen(path, RTLD_NOW | RTLD_LOCAL); }
void *GetProcAddress(void *module, const char *name) { return dlsym(module, name); }
int FreeLibrary(void *module) { return dlclose(module) == 0; }

static char *read_file(const char *path) {
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = malloc(n + 1);
    text[fread(text, 1, n, f)] = 0;
    fclose(f);
    return text;
}

/* Finds key in section: returns the value's start and length, or NULL. Also reports where the
 * section ends (for inserting) through section_end, or NULL when the section is missing. */
static const char *find(const char *text, const char *section, const char *key, size_t *len, const char **section_end) {
    const char *p = text, *in = NULL;
    *section_end = NULL;
    while (*p) {
        const char *eol = strchr(p, '\n');
        size_t n = eol ? (size_t)(eol - p) : strlen(p);
        while (n && (p[n - 1] == '\r' || p[n - 1] == ' ')) n--;
        if (n >= 2 && p[0] == '[' && p[n - 1] == ']') {
            in = (n - 2 == strlen(section) && strncasecmp(p + 1, section, n - 2) == 0) ? p : NULL;
        } else if (in && key) {
            const char *eq = memchr(p, '=', n);
            size_t k = eq ? (size_t)(eq - p) : 0;
            while (k && p[k - 1] == ' ') k--;
            if (eq && k == strlen(key) && strncasecmp(p, key, k) == 0) {
                eq++;
                while (eq < p + n && *eq == ' ') eq++;
                *len = p + n - eq;
                return eq;
            }
        }
        p = eol ? eol + 1 : p + strlen(p);
        if (in) *section_end = p;
    }
    return NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *out, int size, const char *path) {
    char *text = read_file(path);
    size_t len = 0;
    const char *end;
    const char *value = text ? find(text, section, key, &len, &end) : NULL;
    if (!value) { value = def ? def : ""; len = strlen(value); }
    if (size <= 0) { free(text); return 0; }
    if (len > (size_t)size - 1) len = size - 1;
    memcpy(out, value, len);
    out[len] = 0;
    free(text);
    return (int)len;
}

int64_t WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path) {
    char *text = read_file(path);
    if (!text) text = calloc(1, 1);
    size_t len, total = strlen(text);
    const char *end;
    const char *old = find(text, section, key, &len, &end);
    FILE *f = fopen(path, "wb");
    if (!f) { free(text); return 0; }
    if (old) {
        fwrite(text, 1, old - text, f);
        if (value) fputs(value, f);
        fputs(old + len, f);
    } else if (end) {
        fwrite(text, 1, end - text, f);
        if (end > text && end[-1] != '\n') fputc('\n', f);
        if (value) fprintf(f, "%s=%s\n", key, value);
        fputs(end, f);
    } else {
        fwrite(text, 1, total, f);
        if (total && text[total - 1] != '\n') fputc('\n', f);
        fprintf(f, "[%s]\n", section);
        if (value) fprintf(f, "%s=%s\n", key, value);
    }
    fclose(f);
    free(text);
    return 1;
}

/* The wide form: UTF-16 strings are narrowed to UTF-8 and the result widened back. */
static char *narrow(const uint16_t *w) {
    if (!w) return NULL;
    size_t n = 0;
    while (w[n]) n++;
    char *s = malloc(n * 3 + 1), *o = s;
    for (size_t i = 0; i < n; i++) {
        uint16_t c = w[i];
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = 0xC0 | (c >> 6); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xE0 | (c >> 12); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    return s;
}

int GetPrivateProfileStringW(const uint16_t *section, const uint16_t *key, const uint16_t *def, uint16_t *out, int size, const uint16_t *path) {
    char *s = narrow(section), *k = narrow(key), *d = narrow(def), *p = narrow(path);
    char *buf = malloc(size * 3 + 1);
    GetPrivateProfileString(s, k, d, buf, size * 3 + 1, p);
    int n = 0;
    for (unsigned char *c = (unsigned char *)buf; *c && n < size - 1; n++) {
        if (*c < 0x80) out[n] = *c++;
        else if (*c < 0xE0) { out[n] = ((c[0] & 0x1F) << 6) | (c[1] & 0x3F); c += 2; }
        else { out[n] = ((c[0] & 0x0F) << 12) | ((c[1] & 0x3F) << 6) | (c[2] & 0x3F); c += 3; }
    }
    if (size > 0) out[n] = 0;
    free(s); free(k); free(d); free(p); free(buf);
    return n;
}
