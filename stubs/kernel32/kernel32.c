/* kernel32.c - stand-in for the Windows kernel32 profile (INI) functions on Linux, loaded through
 * DllImport("kernel32.dll"/"kernel32") by the project's LIB_INITools and LIB_INIFileTools.
 * Only the three functions they call are provided: WritePrivateProfileStringW,
 * GetPrivateProfileStringW and SetLastError (one last-error value per thread). The two profile
 * calls leave the last error in errno, where Mono's SetLastError = true marshalling reads it for
 * Marshal.GetLastWin32Error.
 * Strings arrive as UTF-16LE (16-bit units, not wchar_t). A file that starts with the byte-order
 * mark FF FE is read and written as UTF-16LE (BOM kept); any other file, and a new one, as 8-bit
 * UTF-8 text. Lines are written with CRLF; LF alone is accepted when reading. A '\' in a path
 * stands for '/'. Section and key names match without regard to ASCII case.
 * Build: gcc -shared -fPIC -O2 -Wall -o libkernel32.so stubs/kernel32/kernel32.c */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_WRITE_FAULT 29
#define ERROR_INVALID_PARAMETER 87

static __thread int last_error;

void SetLastError(int code) { last_error = code; }

/* Growable byte buffer, always 0-terminated; bad is set when memory ran out. */
typedef struct { char *p; size_t n, cap; int bad; } buf_t;

static void put(buf_t *b, const void *s, size_t n)
{
  if (b->n + n + 1 > b->cap) {
    size_t c = b->cap ? b->cap : 256;
    while (c < b->n + n + 1) c *= 2;
    char *q = realloc(b->p, c);
    if (!q) { b->bad = 1; return; }
    b->p = q; b->cap = c;
  }
  memcpy(b->p + b->n, s, n);
  b->n += n;
  b->p[b->n] = 0;
}

static void puts_(buf_t *b, const char *s) { put(b, s, strlen(s)); }

static size_t u16len(const uint16_t *s) { size_t n = 0; while (s[n]) n++; return n; }

/* Appends n UTF-16 units as UTF-8; a lone surrogate is kept as its 3-byte form. */
static void from16(buf_t *b, const uint16_t *s, size_t n)
{
  put(b, "", 0);
  for (size_t i = 0; i < n; i++) {
    uint32_t c = s[i];
    unsigned char o[4];
    size_t k;
    if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
      c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
    if (c < 0x80) { o[0] = c; k = 1; }
    else if (c < 0x800) { o[0] = 0xC0 | c >> 6; o[1] = 0x80 | (c & 0x3F); k = 2; }
    else if (c < 0x10000) { o[0] = 0xE0 | c >> 12; o[1] = 0x80 | (c >> 6 & 0x3F); o[2] = 0x80 | (c & 0x3F); k = 3; }
    else { o[0] = 0xF0 | c >> 18; o[1] = 0x80 | (c >> 12 & 0x3F); o[2] = 0x80 | (c >> 6 & 0x3F); o[3] = 0x80 | (c & 0x3F); k = 4; }
    put(b, o, k);
  }
}

/* Appends n bytes of UTF-8 as UTF-16LE bytes; a byte that is not valid UTF-8 counts as Latin-1. */
static void to16(buf_t *b, const char *str, size_t n)
{
  const unsigned char *s = (const unsigned char *)str, *e = s + n;
  put(b, "", 0);
  while (s < e) {
    uint32_t c = *s++;
    int more = c >= 0xF8 ? 0 : c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
    if (more && e - s >= more) {
      uint32_t d = c & (0x3F >> more);
      int i;
      for (i = 0; i < more && (s[i] & 0xC0) == 0x80; i++) d = d << 6 | (s[i] & 0x3F);
      if (i == more && d <= 0x10FFFF) { c = d; s += more; }
    }
    if (c >= 0x10000) {
      c -= 0x10000;
      unsigned char o[4] = { (c >> 10) & 0xFF, 0xD8 | c >> 18, c & 0xFF, 0xDC | (c >> 8 & 3) };
      put(b, o, 4);
    } else {
      unsigned char o[2] = { c & 0xFF, c >> 8 };
      put(b, o, 2);
    }
  }
}

/* The file as UTF-8 lines, plus where a section and a key in it are. */
typedef struct {
  buf_t text, path;
  char **line;
  size_t n;
  int wide, missing;
} ini_t;

static void ini_free(ini_t *ini) { free(ini->text.p); free(ini->path.p); free(ini->line); }

static int win32_error(int e)
{
  if (e == ENOENT || e == ENOTDIR) return ERROR_PATH_NOT_FOUND;
  if (e == EACCES || e == EPERM || e == EROFS || e == EISDIR) return ERROR_ACCESS_DENIED;
  if (e == ENOMEM) return ERROR_NOT_ENOUGH_MEMORY;
  return ERROR_WRITE_FAULT;
}

/* Loads the file into lines; a missing file gives no lines and missing = 1. Returns 0 with an
 * error code in *err when the file exists but cannot be read. */
static int ini_load(ini_t *ini, const uint16_t *file, int *err)
{
  memset(ini, 0, sizeof *ini);
  from16(&ini->path, file, u16len(file));
  if (ini->path.bad) { *err = ERROR_NOT_ENOUGH_MEMORY; return 0; }
  for (char *q = ini->path.p; *q; q++) if (*q == '\\') *q = '/';
  FILE *f = fopen(ini->path.p, "rb");
  if (!f) {
    if (errno == ENOENT) { ini->missing = 1; return 1; }
    *err = win32_error(errno);
    return 0;
  }
  buf_t raw = {0};
  char chunk[8192];
  size_t k;
  while ((k = fread(chunk, 1, sizeof chunk, f)) > 0) put(&raw, chunk, k);
  int failed = ferror(f);
  fclose(f);
  ini->wide = raw.n >= 2 && (unsigned char)raw.p[0] == 0xFF && (unsigned char)raw.p[1] == 0xFE;
  if (ini->wide) {
    size_t units = (raw.n - 2) / 2;
    uint16_t *u = malloc(units * 2 + 2);
    if (!u) raw.bad = 1;
    else {
      for (size_t i = 0; i < units; i++)
        u[i] = (unsigned char)raw.p[2 + 2 * i] | (unsigned char)raw.p[3 + 2 * i] << 8;
      from16(&ini->text, u, units);
      free(u);
    }
    free(raw.p);
  } else {
    ini->text = raw;
  }
  if (failed || raw.bad || ini->text.bad) { *err = failed ? ERROR_ACCESS_DENIED : ERROR_NOT_ENOUGH_MEMORY; return 0; }
  /* Split into lines in place, dropping the CR of CRLF. */
  char *s = ini->text.p, *end = s + ini->text.n;
  size_t cap = 0;
  while (s && s < end) {
    char *nl = memchr(s, '\n', end - s);
    char *stop = nl ? nl : end;
    if (stop > s && stop[-1] == '\r') stop[-1] = 0;
    *stop = 0;
    if (ini->n == cap) {
      char **q = realloc(ini->line, (cap = cap ? cap * 2 : 64) * sizeof *q);
      if (!q) { *err = ERROR_NOT_ENOUGH_MEMORY; return 0; }
      ini->line = q;
    }
    ini->line[ini->n++] = s;
    s = stop + 1;
  }
  return 1;
}

/* Points *s past leading blanks and returns the length without trailing blanks. */
static size_t trim(const char **s, size_t n)
{
  while (n && (**s == ' ' || **s == '\t')) { (*s)++; n--; }
  while (n && ((*s)[n - 1] == ' ' || (*s)[n - 1] == '\t' || (*s)[n - 1] == '\r')) n--;
  return n;
}

static int same(const char *a, size_t an, const char *b)
{
  size_t bn = trim(&b, strlen(b));
  if (an != bn) return 0;
  for (size_t i = 0; i < an; i++) {
    char x = a[i], y = b[i];
    if (x >= 'A' && x <= 'Z') x += 32;
    if (y >= 'A' && y <= 'Z') y += 32;
    if (x != y) return 0;
  }
  return 1;
}

/* Finds section sec: its header line *h (-1 if absent) and the line *e after its last line.
 * With key, *k is the key's line in it (-1 if absent). */
static void ini_find(const ini_t *ini, const char *sec, const char *key, long *h, long *e, long *k)
{
  *h = *k = -1;
  *e = (long)ini->n;
  for (size_t i = 0; i < ini->n; i++) {
    const char *s = ini->line[i];
    size_t n = trim(&s, strlen(s));
    if (n && *s == '[') {
      if (*h >= 0) { *e = (long)i; return; }
      const char *name = s + 1, *close = memchr(name, ']', n - 1);
      size_t len = trim(&name, close ? (size_t)(close - name) : n - 1);
      if (same(name, len, sec)) *h = (long)i;
    } else if (*h >= 0 && *k < 0 && key) {
      const char *eq = memchr(s, '=', n);
      size_t len = eq ? trim(&s, eq - s) : 0;
      if (eq && same(s, len, key)) *k = (long)i;
    }
  }
}

long WritePrivateProfileStringW(const uint16_t *section, const uint16_t *key, const uint16_t *value, const uint16_t *file)
{
  if (!section || !file) { errno = last_error = ERROR_INVALID_PARAMETER; return 0; }
  ini_t ini;
  buf_t sec = {0}, name = {0}, kv = {0}, out = {0}, bytes = {0};
  int err = 0;
  long h, e, k, del_from = -1, del_to = -1, rep = -1, ins = -1, append = 0, changed = 1;
  if (!ini_load(&ini, file, &err)) goto done;
  from16(&sec, section, u16len(section));
  if (key) {
    from16(&name, key, u16len(key));
    put(&kv, name.p, name.n);
    puts_(&kv, "=");
    if (value) from16(&kv, value, u16len(value));
  }
  if (sec.bad || name.bad || kv.bad) { err = ERROR_NOT_ENOUGH_MEMORY; goto done; }
  ini_find(&ini, sec.p, key ? name.p : NULL, &h, &e, &k);
  if (!key) { if (h >= 0) { del_from = h; del_to = e; } else changed = 0; }
  else if (!value) { if (k >= 0) { del_from = k; del_to = k + 1; } else changed = 0; }
  else if (k >= 0) rep = k;
  else if (h >= 0) { for (ins = e - 1; ins > h && !ini.line[ins][strspn(ini.line[ins], " \t")]; ins--) ; }
  else append = 1;
  if (!changed) goto done;
  for (long i = 0; i < (long)ini.n; i++) {
    if (i >= del_from && i < del_to) continue;
    puts_(&out, i == rep ? kv.p : ini.line[i]);
    puts_(&out, "\r\n");
    if (i == ins) { puts_(&out, kv.p); puts_(&out, "\r\n"); }
  }
  if (append) { puts_(&out, "["); puts_(&out, sec.p); puts_(&out, "]\r\n"); puts_(&out, kv.p); puts_(&out, "\r\n"); }
  if (ini.wide) { put(&bytes, "\xFF\xFE", 2); to16(&bytes, out.p ? out.p : "", out.n); }
  else put(&bytes, out.p ? out.p : "", out.n);
  if (out.bad || bytes.bad) { err = ERROR_NOT_ENOUGH_MEMORY; goto done; }
  FILE *f = fopen(ini.path.p, "wb");
  if (!f) { err = win32_error(errno); goto done; }
  size_t w = fwrite(bytes.p, 1, bytes.n, f);
  if (fclose(f) != 0 || w != bytes.n) err = win32_error(errno);
done:
  ini_free(&ini);
  free(sec.p); free(name.p); free(kv.p); free(out.p); free(bytes.p);
  if (err) last_error = err;
  errno = last_error;
  return !err;
}

uint32_t GetPrivateProfileStringW(const uint16_t *section, const uint16_t *key, const uint16_t *def,
                                  uint16_t *ret, uint32_t size, const uint16_t *file)
{
  ini_t ini;
  buf_t sec = {0}, k16 = {0}, val = {0};
  int err = ERROR_FILE_NOT_FOUND, found = 0;
  long h, e, k;
  if (section && key && file) {
    int ok = ini_load(&ini, file, &err);
    from16(&sec, section, u16len(section));
    from16(&k16, key, u16len(key));
    if (ok && !ini.missing && !sec.bad && !k16.bad) {
      ini_find(&ini, sec.p, k16.p, &h, &e, &k);
      if (k >= 0) {
        const char *v = strchr(ini.line[k], '=') + 1;
        size_t len = trim(&v, strlen(v));
        to16(&val, v, len);
        found = !val.bad;
      }
    }
    ini_free(&ini);
  }
  const uint16_t *src = def;
  size_t n = def ? u16len(def) : 0;
  uint32_t copied = 0;
  if (found) {
    n = val.n / 2;
  } else {
    last_error = err == ERROR_PATH_NOT_FOUND ? ERROR_FILE_NOT_FOUND : err;
  }
  if (ret && size) {
    for (; copied < n && copied + 1 < size; copied++)
      ret[copied] = found ? (unsigned char)val.p[2 * copied] | (unsigned char)val.p[2 * copied + 1] << 8 : src[copied];
    ret[copied] = 0;
  }
  free(sec.p); free(k16.p); free(val.p);
  errno = last_error;
  return copied;
}
