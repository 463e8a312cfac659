/*
 * Stand-in for the two private-profile (INI file) functions of the Windows kernel32 library that
 * DALTEDOR's IniFile calls through DllImport("kernel32", CharSet.Unicode): GetPrivateProfileString
 * and WritePrivateProfileString. Mono finds it as libkernel32.so beside the calling assembly.
 * Strings arrive as UTF-16; files are kept as UTF-8 with CRLF line ends.
 * Windows behaviour kept: sections and keys match without regard to (ASCII) case; a missing key
 * gives the default; the value is cut to Size-1 characters; Write creates file, section and key,
 * appends a new key at the end of its section, a null value deletes the key, a null key deletes
 * the section; backslashes in paths are separators; a file name that does not exist as spelled is
 * matched without regard to case in its folder.
 * Build: gcc -shared -fPIC -O2 -o libkernel32.so kernel32.c
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

typedef uint16_t wchar16;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* UTF-16 -> new UTF-8 string; NULL stays NULL. */
static char *to8(const wchar16 *w)
{
    size_t n = 0;
    char *s, *p;
    if (!w) return NULL;
    while (w[n]) n++;
    s = p = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++)
    {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return s;
}

/* UTF-8 -> UTF-16 buffer of size characters, at most size-1 of them copied; returns the count. */
static unsigned int to16(const char *s, wchar16 *out, unsigned int size)
{
    const unsigned char *p = (const unsigned char *)s;
    unsigned int n = 0;
    if (!out || !size) return 0;
    while (*p && n < size - 1)
    {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && (*p & 0xC0) == 0x80) c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000)
        {
            if (n + 1 >= size - 1) break;
            c -= 0x10000;
            out[n++] = 0xD800 | c >> 10;
            c = 0xDC00 | (c & 0x3FF);
        }
        out[n++] = c;
    }
    out[n] = 0;
    return n;
}

static char *trim(char *s)
{
    char *e = s + strlen(s);
    while (*s == ' ' || *s == '\t' || *s == '\r' || *s == '\n') s++;
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n')) e--;
    *e = 0;
    return s;
}

/* Backslashes become slashes; a missing file name is looked up without regard to case. */
static char *path(const wchar16 *file)
{
    char *f = to8(file), *slash;
    struct stat st;
    struct dirent *e;
    DIR *d;
    if (!f) return NULL;
    for (char *p = f; *p; p++) if (*p == '\\') *p = '/';
    if (stat(f, &st) == 0 || !(slash = strrchr(f, '/'))) return f;
    *slash = 0;
    d = opendir(*f ? f : "/");
    *slash = '/';
    while (d && (e = readdir(d)))
        if (!strcasecmp(e->d_name, slash + 1)) { strcpy(slash + 1, e->d_name); break; }
    if (d) closedir(d);
    return f;
}

static char *load(const char *f)
{
    FILE *fp = f ? fopen(f, "rb") : NULL;
    char *s;
    long n;
    if (!fp) return NULL;
    fseek(fp, 0, SEEK_END);
    n = ftell(fp);
    rewind(fp);
    s = malloc(n + 1);
    s[fread(s, 1, n, fp)] = 0;
    fclose(fp);
    return s;
}

unsigned int GetPrivateProfileString(const wchar16 *section, const wchar16 *key, const wchar16 *def,
                                     wchar16 *ret, unsigned int size, const wchar16 *file)
{
    char *sec = to8(section), *k = to8(key), *d = to8(def), *f, *text, *line, *next, *t, *e, *val = NULL;
    unsigned int n;
    int in = 0;
    pthread_mutex_lock(&lock);
    f = path(file);
    text = sec && k ? load(f) : NULL;
    for (line = text; line && *line && !val; line = next)
    {
        next = strchr(line, '\n');
        if (next) *next++ = 0; else next = line + strlen(line);
        t = trim(line);
        if (*t == '[')
        {
            if ((e = strchr(t, ']'))) *e = 0;
            in = !strcasecmp(trim(t + 1), sec);
        }
        else if (in && (e = strchr(t, '=')))
        {
            *e = 0;
            if (!strcasecmp(trim(t), k)) val = trim(e + 1);
        }
    }
    n = to16(val ? val : d ? d : "", ret, size);
    pthread_mutex_unlock(&lock);
    free(sec); free(k); free(d); free(f); free(text);
    return n;
}

long WritePrivateProfileString(const wchar16 *section, const wchar16 *key, const wchar16 *value, const wchar16 *file)
{
    char *sec = to8(section), *k = to8(key), *v = to8(value), *f, *text, *line, *next, *l, *t, *e, *buf = NULL;
    size_t len = 0;
    int in = 0, found = 0, done = 0, blank = 0;
    long ok = 1;
    FILE *o;
    if (!sec) { free(k); free(v); return 0; }
    pthread_mutex_lock(&lock);
    f = path(file);
    text = load(f);
    o = open_memstream(&buf, &len);
    for (line = text; line && *line; line = next)
    {
        next = strchr(line, '\n');
        next = next ? next + 1 : line + strlen(line);
        t = trim(l = strndup(line, next - line));
        if (*t == '[')
        {
            // A new key goes after the last line of its section, before its blank lines.
            if (in && k && v && !done) { fprintf(o, "%s=%s\r\n", k, v); done = 1; }
            if (in && !k) blank = 0;
            if ((e = strchr(t, ']'))) *e = 0;
            in = !strcasecmp(trim(t + 1), sec);
            found |= in;
        }
        else if (in && !*t) { blank++; free(l); continue; }
        else if (in && k && (e = strchr(t, '=')) && (*e = 0, !strcasecmp(trim(t), k)))
        {
            if (v && !done)
            {
                for (; blank; blank--) fputs("\r\n", o);
                fprintf(o, "%s=%s\r\n", t, v);
                done = 1;
            }
            free(l);
            continue;
        }
        free(l);
        if (in && !k) { blank = 0; continue; }
        for (; blank; blank--) fputs("\r\n", o);
        fwrite(line, 1, next - line, o);
        if (next[-1] != '\n') fputs("\r\n", o);
    }
    if (in && k && v && !done) fprintf(o, "%s=%s\r\n", k, v);
    for (; blank && !(in && !k); blank--) fputs("\r\n", o);
    if (!found && k && v) fprintf(o, "[%s]\r\n%s=%s\r\n", sec, k, v);
    fclose(o);
    if (text || (k && v))
    {
        FILE *fp = f ? fopen(f, "wb") : NULL;
        if (fp) { fwrite(buf, 1, len, fp); fclose(fp); }
        else ok = 0;
    }
    pthread_mutex_unlock(&lock);
    free(sec); free(k); free(v); free(f); free(text); free(buf);
    return ok;
}
