/* odbc-text.c - a small stand-in, for unixODBC on Linux, for the Windows
 * "Microsoft Text Driver (*.txt; *.csv)" ODBC driver.  LIB_DBTools opens it with
 * "Driver={Microsoft Text Driver (*.txt; *.csv)};DBQ=<folder>" and reads text files
 * described by <folder>/SCHEMA.INI.  It covers only what that program calls:
 * SELECT * / SELECT col, [col] FROM [file], Delimited(c) / CSVDelimited / TabDelimited /
 * FixedLength files, ColNameHeader, DecimalSymbol and ColN=name type [Width n] lines.
 * It is an ANSI ODBC 3 driver (unixODBC converts the W calls); all rows are read into
 * memory when a statement executes.
 *
 * Build: gcc -shared -fPIC -O2 -Wall -o libodbctext.so odbc-text.c
 * Register (odbcinst.ini in the folder named by $ODBCSYSINI):
 *   [Microsoft Text Driver (*.txt; *.csv)]
 *   Driver=/abs/path/libodbctext.so */
#include <sql.h>
#include <sqlext.h>
#include <ctype.h>
#include <dirent.h>
#include <float.h>
#include <locale.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum { H_ENV = 1, H_DBC, H_STMT };
enum { T_TEXT, T_SHORT, T_LONG, T_SINGLE, T_DOUBLE, T_DATE };

typedef struct { int set; char state[6]; SQLINTEGER native; char msg[1024]; } Diag;
typedef struct { int kind; Diag d; } Head;
typedef struct { Head h; SQLINTEGER ver; } Env;
typedef struct { Head h; Env *env; char dir[4096]; int connected; } Dbc;
typedef struct { char *name; int type, width; } Col;
typedef struct { char null; union { double n; SQL_TIMESTAMP_STRUCT t; char *s; } u; } Cell;
typedef struct {
   Head h; Dbc *dbc; char *sql; char table[512];
   int ncol; Col *col;            /* result columns */
   long nrow, cur; Cell *cell;    /* nrow * ncol values, cur = current row (-1 before first) */
   int open, gdcol; long gdoff;   /* cursor open; SQLGetData column and offset (-1: done) */
} Stmt;
typedef struct { int fixed, header; char delim, dec; int ncol; Col *col; } Schema;

static const struct { SQLSMALLINT sql, c; int size, octet, disp, radix, uns; const char *name; } TI[] = {
   [T_TEXT]   = { SQL_VARCHAR,        SQL_C_CHAR,           255, 255, 255, 0,  1, "VARCHAR" },
   [T_SHORT]  = { SQL_SMALLINT,       SQL_C_SSHORT,         5,   2,   6,   10, 0, "SMALLINT" },
   [T_LONG]   = { SQL_INTEGER,        SQL_C_SLONG,          10,  4,   11,  10, 0, "INTEGER" },
   [T_SINGLE] = { SQL_REAL,           SQL_C_FLOAT,          7,   4,   13,  10, 0, "REAL" },
   [T_DOUBLE] = { SQL_DOUBLE,         SQL_C_DOUBLE,         15,  8,   22,  10, 0, "DOUBLE" },
   [T_DATE]   = { SQL_TYPE_TIMESTAMP, SQL_C_TYPE_TIMESTAMP, 19,  16,  19,  0,  1, "DATETIME" },
};

/* ---------------------------------------------------------------- helpers */

static char *dupn(const char *s, size_t n)
{
   char *r = malloc(n + 1);
   if (r) { memcpy(r, s, n); r[n] = 0; }
   return r;
}

static int ieq(const char *a, const char *b)
{
   while (*a && tolower((unsigned char)*a) == tolower((unsigned char)*b)) a++, b++;
   return tolower((unsigned char)*a) == tolower((unsigned char)*b);
}

static char *trim(char *s)
{
   size_t n;
   while (isspace((unsigned char)*s)) s++;
   n = strlen(s);
   while (n && isspace((unsigned char)s[n - 1])) s[--n] = 0;
   return s;
}

/* copies s into buf (cap bytes, NUL-terminated); returns 1 when it had to cut */
static int putstr(void *buf, long cap, const char *s)
{
   long n = (long)strlen(s);
   if (buf && cap > 0) {
      long k = n < cap ? n : cap - 1;
      memcpy(buf, s, k);
      ((char *)buf)[k] = 0;
   }
   return buf && n >= cap;
}

static SQLRETURN diag(Head *h, SQLRETURN rc, const char *state, const char *fmt, ...)
{
   va_list ap;
   int n = snprintf(h->d.msg, sizeof h->d.msg, "[odbc-text] ");
   va_start(ap, fmt);
   vsnprintf(h->d.msg + n, sizeof h->d.msg - n, fmt, ap);
   va_end(ap);
   memcpy(h->d.state, state, 6);
   h->d.native = 0;
   h->d.set = 1;
   return rc;
}
#define FAIL(h, st, ...) diag((Head *)(h), SQL_ERROR, st, __VA_ARGS__)
#define TRUNC(h) diag((Head *)(h), SQL_SUCCESS_WITH_INFO, "01004", "string data, right truncated")

static Head *head(SQLHANDLE h, int kind)
{
   Head *hd = h;
   if (!hd || hd->kind != kind) return NULL;
   hd->d.set = 0;
   return hd;
}

/* reads a whole file, NUL-terminated; NULL if it cannot */
static char *slurp(const char *path, long *len)
{
   FILE *f = fopen(path, "rb");
   char *buf = NULL, *nb;
   long n = 0, cap = 0;
   size_t k;
   if (!f) return NULL;
   do {
      if (cap - n < 65536) {
         cap = cap * 2 + 65536;
         if (!(nb = realloc(buf, cap + 1))) { free(buf); fclose(f); return NULL; }
         buf = nb;
      }
      k = fread(buf + n, 1, cap - n, f);
      n += (long)k;
   } while (k > 0);
   fclose(f);
   buf[n] = 0;
   *len = n;
   return buf;
}

/* finds name in dir without regard to case (an exact match wins); 1 if found */
static int find_file(const char *dir, const char *name, char *out, size_t n)
{
   DIR *d = opendir(dir);
   struct dirent *e;
   int found = 0;
   if (!d) return 0;
   while ((e = readdir(d))) {
      if (!strcmp(e->d_name, name)) { found = 2; snprintf(out, n, "%s/%s", dir, e->d_name); break; }
      if (!found && ieq(e->d_name, name)) { found = 1; snprintf(out, n, "%s/%s", dir, e->d_name); }
   }
   closedir(d);
   return found;
}

/* ------------------------------------------------------- value parsing */

/* a decimal number with dec as decimal symbol (no thousands separators); 1 if valid */
static int parse_num(const char *s, char dec, double *out)
{
   char buf[128], *end, dp = *localeconv()->decimal_point;
   size_t n = 0;
   int digits = 0;
   while (isspace((unsigned char)*s)) s++;
   for (; *s && !isspace((unsigned char)*s); s++) {
      char c = *s;
      if (n + 2 >= sizeof buf) return 0;
      if (isdigit((unsigned char)c)) digits = 1;
      else if (c == dec) c = dp;
      else if (!strchr("+-eE", c)) return 0;
      buf[n++] = c;
   }
   while (isspace((unsigned char)*s)) s++;
   buf[n] = 0;
   if (*s || !digits) return 0;
   *out = strtod(buf, &end);
   return *end == 0 && *out <= DBL_MAX && *out >= -DBL_MAX;
}

static int digits(const char **p, int max, int *v)
{
   int n = 0;
   *v = 0;
   while (n < max && isdigit((unsigned char)**p)) *v = *v * 10 + (*(*p)++ - '0'), n++;
   return n;
}

/* dd.mm.yyyy, yyyy-mm-dd, yyyy/mm/dd, mm/dd/yyyy, each optionally followed by
 * hh:mm[:ss[.fff]]; or such a time alone (date 1899-12-30); 1 if valid */
static int parse_date(const char *s, SQL_TIMESTAMP_STRUCT *t)
{
   static const int mdays[] = { 31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
   const char *p = s;
   int a, b, c, na, nc, y = 1899, mo = 12, d = 30, h = 0, mi = 0, se = 0, fr = 0;
   char sep;
   while (isspace((unsigned char)*p)) p++;
   s = p;
   if (!(na = digits(&p, 4, &a))) return 0;
   if (*p != ':') {
      sep = *p++;
      if ((sep != '.' && sep != '-' && sep != '/') || !digits(&p, 2, &b) || *p++ != sep || !(nc = digits(&p, 4, &c)))
         return 0;
      if (na > 2) y = a, mo = b, d = c;
      else if (sep == '-') return 0;
      else if (sep == '.') d = a, mo = b, y = c;
      else mo = a, d = b, y = c;
      if (na <= 2 && nc <= 2) y += y < 30 ? 2000 : 1900;
      if ((na > 2 && nc > 2) || (na <= 2 && nc == 3)) return 0;
      if (*p == ' ' || *p == 'T') {
         while (*p == ' ' || *p == 'T') p++;
         s = p;
      } else s = NULL;
   }
   if (s && *s) {
      p = s;
      if (!digits(&p, 2, &h) || *p++ != ':' || digits(&p, 2, &mi) != 2) return 0;
      if (*p == ':' && (p++, digits(&p, 2, &se) != 2)) return 0;
      if (*p == '.' || *p == ',') {
         int n = 0, scale = 1000000000;
         for (p++; isdigit((unsigned char)*p); p++)
            if (n++ < 9) scale /= 10, fr += (*p - '0') * scale;
      }
   }
   while (isspace((unsigned char)*p)) p++;
   if (*p || y < 1 || mo < 1 || mo > 12 || d < 1 || d > mdays[mo - 1] || h > 23 || mi > 59 || se > 59) return 0;
   if (mo == 2 && d == 29 && (y % 4 || (y % 100 == 0 && y % 400))) return 0;
   t->year = y, t->month = mo, t->day = d, t->hour = h, t->minute = mi, t->second = se, t->fraction = fr;
   return 1;
}

/* one field into a cell: trailing blanks go, an empty or unreadable value is NULL */
static void convert(char *s, int type, char dec, Cell *c)
{
   double v;
   c->null = 1;
   if (!s || !*trim(s)) return;
   switch (type) {
   case T_TEXT:   if ((c->u.s = dupn(s, strlen(s)))) c->null = 0; break;
   case T_DATE:   c->null = !parse_date(s, &c->u.t); break;
   case T_DOUBLE: if (parse_num(s, dec, &v)) c->u.n = v, c->null = 0; break;
   case T_SINGLE: if (parse_num(s, dec, &v) && v <= FLT_MAX && v >= -FLT_MAX) c->u.n = (float)v, c->null = 0; break;
   default:
      if (parse_num(s, dec, &v) && v == (double)(long)v && v >= (type == T_SHORT ? -32768.0 : -2147483648.0)
          && v <= (type == T_SHORT ? 32767.0 : 2147483647.0))
         c->u.n = v, c->null = 0;
   }
}

/* splits a delimited line in place ("..." quoting, "" inside quotes); up to cap fields */
static int split(char *s, char delim, char **f, int cap)
{
   int n = 0;
   for (;;) {
      char *beg, *out, c;
      while ((*s == ' ' || *s == '\t') && *s != delim) s++;
      beg = out = s;
      if (*s == '"') {
         for (s++; *s; s++) {
            if (*s == '"' && *++s != '"') break;
            *out++ = *s;
         }
         while (*s && *s != delim) s++;
      } else {
         while (*s && *s != delim) out++, s++;
         while (out > beg && isspace((unsigned char)out[-1])) out--;
      }
      c = *s;
      *out = 0;
      if (n < cap) f[n++] = beg;
      if (!c) return n;
      s++;
   }
}

static int count_fields(const char *s, char delim)
{
   int n = 1;
   for (; *s; s++) n += *s == delim;
   return n;
}

/* ------------------------------------------------------------ SCHEMA.INI */

static void free_cols(Col *col, int n)
{
   for (int i = 0; i < n; i++) free(col[i].name);
   free(col);
}

static int type_of(const char *t)
{
   static const struct { const char *name; int type; } map[] = {
      { "Text", T_TEXT }, { "Char", T_TEXT }, { "Memo", T_TEXT }, { "LongChar", T_TEXT },
      { "Integer", T_SHORT }, { "Short", T_SHORT }, { "Byte", T_SHORT }, { "Long", T_LONG },
      { "Single", T_SINGLE }, { "Double", T_DOUBLE }, { "Float", T_DOUBLE }, { "Currency", T_DOUBLE },
      { "DateTime", T_DATE }, { "Date", T_DATE },
   };
   for (size_t i = 0; i < sizeof map / sizeof map[0]; i++)
      if (ieq(t, map[i].name)) return map[i].type;
   return -1;
}

/* "name type [Width n]" or "\"quoted name\" type [Width n]" */
static int parse_col(char *v, Col *c)
{
   char *name = v, *type, *w = NULL;
   if (*v == '"') {
      if (!(v = strchr(name = v + 1, '"'))) return 0;
      *v++ = 0;
   } else while (*v && !isspace((unsigned char)*v)) v++;
   if (*v) *v++ = 0;
   type = strtok(v, " \t");
   if (!*name || !type || (c->type = type_of(type)) < 0) return 0;
   if ((v = strtok(NULL, " \t"))) {
      if (!ieq(v, "Width") || !(w = strtok(NULL, " \t")) || (c->width = atoi(w)) <= 0 || strtok(NULL, " \t")) return 0;
   }
   return (c->name = dupn(name, strlen(name))) != NULL;
}

static SQLRETURN load_schema(Stmt *st, const char *table, Schema *sc)
{
   char path[4200], orig[512] = "", *buf, *line, *next;
   const char *dir = st->dbc->dir;
   int insec = 0, found = 0;
   long len;
   memset(sc, 0, sizeof *sc);
   sc->header = 1, sc->delim = ',', sc->dec = '.';
   if (!find_file(dir, "SCHEMA.INI", path, sizeof path) || !(buf = slurp(path, &len)))
      return FAIL(st, "HY000", "no SCHEMA.INI in %s (needed for table '%s')", dir, table);
   for (line = buf; line; line = next) {
      char *eq, *key, *val;
      if ((next = strchr(line, '\n'))) *next++ = 0;
      line = trim(line);
      if ((unsigned char)line[0] == 0xEF && (unsigned char)line[1] == 0xBB && (unsigned char)line[2] == 0xBF) line += 3;
      if (*line == '[') {
         if (found) break;
         if ((eq = strchr(line, ']'))) *eq = 0;
         found = insec = ieq(trim(line + 1), table);
         continue;
      }
      if (!insec || !*line || *line == ';' || *line == '#') continue;
      snprintf(orig, sizeof orig, "%s", line);
      if (!(eq = strchr(line, '='))) goto bad;
      *eq = 0;
      key = trim(line), val = trim(eq + 1);
      if (ieq(key, "Format")) {
         size_t n = strlen(val);
         if (ieq(val, "FixedLength")) sc->fixed = 1;
         else if (ieq(val, "CSVDelimited")) sc->delim = ',';
         else if (ieq(val, "TabDelimited")) sc->delim = '\t';
         else if (n == 12 && !strncasecmp(val, "Delimited(", 10) && val[11] == ')') sc->delim = val[10];
         else goto bad;
      } else if (ieq(key, "ColNameHeader")) {
         sc->header = ieq(val, "True") || ieq(val, "1") || ieq(val, "Yes");
      } else if (ieq(key, "DecimalSymbol")) {
         if (strlen(val) != 1) goto bad;
         sc->dec = *val;
      } else if (!strncasecmp(key, "Col", 3) && key[3] && strspn(key + 3, "0123456789") == strlen(key + 3)) {
         int n = atoi(key + 3);
         if (n < 1 || n > 4096) goto bad;
         if (n > sc->ncol) {
            Col *nc = realloc(sc->col, n * sizeof *nc);
            if (!nc) goto bad;
            memset(nc + sc->ncol, 0, (n - sc->ncol) * sizeof *nc);
            sc->col = nc, sc->ncol = n;
         }
         free(sc->col[n - 1].name);
         memset(&sc->col[n - 1], 0, sizeof *sc->col);
         if (!parse_col(val, &sc->col[n - 1])) goto bad;
      } /* CharacterSet, MaxScanRows and other keys are accepted and ignored */
   }
   free(buf);
   if (!found) return FAIL(st, "HY000", "no section [%s] in %s", table, path);
   return SQL_SUCCESS;
bad:
   FAIL(st, "HY000", "bad schema line '%s' in section [%s] of %s", orig, table, path);
   free(buf);
   free_cols(sc->col, sc->ncol);
   sc->col = NULL, sc->ncol = 0;
   return SQL_ERROR;
}

/* ------------------------------------------------------------------- SQL */

static int keyword(const char **p, const char *kw)
{
   size_t n = strlen(kw);
   while (isspace((unsigned char)**p)) (*p)++;
   if (strncasecmp(*p, kw, n) || isalnum((unsigned char)(*p)[n]) || (*p)[n] == '_') return 0;
   *p += n;
   return 1;
}

/* [name], "name", `name` or a plain name; plain table names may hold '.', '-' etc. */
static char *ident(const char **p, int table)
{
   const char *s, *e;
   while (isspace((unsigned char)**p)) (*p)++;
   s = *p;
   if (*s == '[' || *s == '"' || *s == '`') {
      char close = *s == '[' ? ']' : *s;
      if (!(e = strchr(++s, close))) return NULL;
      *p = e + 1;
   } else {
      for (e = s; *e && (table ? !isspace((unsigned char)*e) && !strchr(",;()", *e)
                               : isalnum((unsigned char)*e) || *e == '_' || *e == '$' || *e == '#' || (unsigned char)*e >= 0x80); e++) ;
      *p = e;
   }
   return e > s ? dupn(s, e - s) : NULL;
}

static SQLRETURN parse_sql(Stmt *st, char **table, char ***sel, int *nsel)
{
   const char *p = st->sql;
   char *id;
   *table = NULL, *sel = NULL, *nsel = -1;
   if (!keyword(&p, "SELECT")) goto syntax;
   while (isspace((unsigned char)*p)) p++;
   if (*p == '*') p++;
   else for (*nsel = 0;; p++) {
      char **ns = realloc(*sel, (*nsel + 1) * sizeof *ns);
      if (!ns || !(id = ident(&p, 0))) { if (ns) *sel = ns; goto syntax; }
      *sel = ns, (*sel)[(*nsel)++] = id;
      while (isspace((unsigned char)*p)) p++;
      if (*p != ',') break;
   }
   if (!keyword(&p, "FROM") || !(*table = ident(&p, 1))) goto syntax;
   while (isspace((unsigned char)*p) || *p == ';') p++;
   if (!*p) return SQL_SUCCESS;
   if (keyword(&p, "WHERE") || keyword(&p, "ORDER") || keyword(&p, "GROUP") || keyword(&p, "HAVING"))
      return FAIL(st, "HYC00", "only SELECT <columns> FROM <table> is supported; not supported: '%s'", p - 5);
syntax:
   return FAIL(st, "42000", "syntax error in '%s' (supported: SELECT * | col, [col] FROM [table])", st->sql);
}

/* ------------------------------------------------------------- execution */

static void close_cursor(Stmt *st)
{
   for (long i = 0; st->cell && i < st->nrow * st->ncol; i++)
      if (!st->cell[i].null && st->col[i % st->ncol].type == T_TEXT) free(st->cell[i].u.s);
   free(st->cell);
   free_cols(st->col, st->ncol);
   st->cell = NULL, st->col = NULL, st->ncol = 0, st->nrow = 0, st->cur = -1, st->open = 0, st->gdcol = 0;
}

/* the next line that is not blank, NUL-terminated in place without its CR LF or LF; NULL at the end */
static char *next_line(char **p, char *end)
{
   while (*p < end) {
      char *line = *p, *nl = memchr(line, '\n', end - line), *s;
      if (nl) *nl = 0, *p = nl + 1; else *p = end;
      for (s = line + strlen(line); s > line && s[-1] == '\r'; ) *--s = 0;
      for (s = line; isspace((unsigned char)*s); s++) ;
      if (*s) return line;
   }
   return NULL;
}

/* completes the table's columns with the first line (names from a header, else F1, F2 ...) and
 * picks the result columns: all for '*', else those named (map: result column -> table column) */
static SQLRETURN set_columns(Stmt *st, Schema *sc, char *line, const char *table, char **sel, int nsel, int **map)
{
   int i, nh = 0, n = line && !sc->fixed ? count_fields(line, sc->delim) : 0;
   char **h = calloc(n + 1, sizeof *h), fn[16];
   if (!h) return FAIL(st, "HY001", "out of memory");
   if (!sc->ncol && n && (sc->col = calloc(n, sizeof *sc->col))) sc->ncol = n;
   if (sc->header && n) nh = split(line, sc->delim, h, n);
   for (i = 0; i < sc->ncol; i++) {
      Col *c = &sc->col[i];
      snprintf(fn, sizeof fn, "F%d", i + 1);
      if (!c->name) c->type = T_TEXT, c->name = dupn(i < nh ? h[i] : fn, strlen(i < nh ? h[i] : fn));
      if (!c->name || (sc->fixed && c->width <= 0)) break;
   }
   free(h);
   if (i < sc->ncol)
      return FAIL(st, "HY000", "SCHEMA.INI [%s]: column %d needs a name, a type and (FixedLength) 'Width n'", table, i + 1);
   if (!sc->ncol) return FAIL(st, "HY000", "SCHEMA.INI [%s] has no ColN lines and '%s' no first line to take them from", table, table);
   st->ncol = nsel < 0 ? sc->ncol : nsel;
   if (!(*map = calloc(st->ncol, sizeof **map)) || !(st->col = calloc(st->ncol, sizeof *st->col)))
      return FAIL(st, "HY001", "out of memory");
   for (i = 0; i < st->ncol; i++) {
      int k = nsel < 0 ? i : 0;
      if (nsel >= 0) while (k < sc->ncol && !ieq(sc->col[k].name, sel[i])) k++;
      if (k == sc->ncol) return FAIL(st, "42S22", "column '%s' not found in table '%s'", sel[i], table);
      (*map)[i] = k;
      st->col[i] = sc->col[k];
      st->col[i].name = dupn(sc->col[k].name, strlen(sc->col[k].name));
   }
   return SQL_SUCCESS;
}

/* runs st->sql: reads the whole table into st->cell */
static SQLRETURN execute(Stmt *st)
{
   Schema sc = { 0 };
   char path[4200], *table = NULL, **sel = NULL, *buf = NULL, *p, *end, *line, **f = NULL, *scratch = NULL;
   int nsel = 0, *map = NULL, nf, i;
   long len = 0, cap = 0;
   SQLRETURN rc;

   close_cursor(st);
   if ((rc = parse_sql(st, &table, &sel, &nsel)) != SQL_SUCCESS) goto out;
   snprintf(st->table, sizeof st->table, "%s", table);
   if (!find_file(st->dbc->dir, table, path, sizeof path) || !(buf = slurp(path, &len))) {
      rc = FAIL(st, "42S02", "table '%s' not found in %s", table, st->dbc->dir);
      goto out;
   }
   if ((rc = load_schema(st, table, &sc)) != SQL_SUCCESS) goto out;
   p = buf + (len >= 3 && !memcmp(buf, "\xEF\xBB\xBF", 3) ? 3 : 0), end = buf + len;   /* skips a UTF-8 BOM */
   line = next_line(&p, end);
   if ((rc = set_columns(st, &sc, line, table, sel, nsel, &map)) != SQL_SUCCESS) goto out;
   if (!(f = calloc(sc.ncol, sizeof *f)) || !(scratch = malloc(len + sc.ncol + 1))) {
      rc = FAIL(st, "HY001", "out of memory");
      goto out;
   }
   for (line = sc.header ? next_line(&p, end) : line; line; line = next_line(&p, end)) {
      if (sc.fixed) {   /* cut by width into scratch, trailing spaces trimmed */
         long ln = (long)strlen(line), off = 0;
         char *o = scratch;
         for (nf = 0; nf < sc.ncol; nf++) {
            long w = sc.col[nf].width, k = off >= ln ? 0 : off + w > ln ? ln - off : w;
            memcpy(o, line + off, k);
            while (k && o[k - 1] == ' ') k--;
            o[k] = 0, f[nf] = o, o += k + 1, off += w;
         }
      } else nf = split(line, sc.delim, f, sc.ncol);
      if (st->nrow >= cap) {
         Cell *nc = realloc(st->cell, (cap = cap * 2 + 256) * st->ncol * sizeof *nc);
         if (!nc) { rc = FAIL(st, "HY001", "out of memory"); goto out; }
         st->cell = nc;
      }
      for (i = 0; i < st->ncol; i++)
         convert(map[i] < nf ? f[map[i]] : NULL, st->col[i].type, sc.dec, &st->cell[st->nrow * st->ncol + i]);
      st->nrow++;
   }
   st->open = 1, st->cur = -1;
out:
   if (rc != SQL_SUCCESS) close_cursor(st);
   for (i = 0; sel && i < nsel; i++) free(sel[i]);
   free(sel), free(table), free(buf), free(map), free(f), free(scratch);
   free_cols(sc.col, sc.ncol);
   return rc;
}

/* ------------------------------------------------------ handles, attributes */

SQLRETURN SQL_API SQLAllocHandle(SQLSMALLINT type, SQLHANDLE in, SQLHANDLE *out)
{
   static const size_t size[] = { 0, sizeof(Env), sizeof(Dbc), sizeof(Stmt) };
   Head *h;
   if (!out) return SQL_ERROR;
   *out = SQL_NULL_HANDLE;
   if (type < SQL_HANDLE_ENV || type > SQL_HANDLE_STMT) return SQL_ERROR;
   if (type != SQL_HANDLE_ENV && !head(in, type - 1)) return SQL_INVALID_HANDLE;
   if (!(h = calloc(1, size[type]))) return SQL_ERROR;
   h->kind = type;   /* SQL_HANDLE_ENV/DBC/STMT are 1/2/3 like H_ENV/H_DBC/H_STMT */
   if (type == SQL_HANDLE_ENV) ((Env *)h)->ver = SQL_OV_ODBC3;
   if (type == SQL_HANDLE_DBC) ((Dbc *)h)->env = in;
   if (type == SQL_HANDLE_STMT) ((Stmt *)h)->dbc = in, ((Stmt *)h)->cur = -1;
   *out = h;
   return SQL_SUCCESS;
}

/* (the driver never calls its own exported entry points: those names resolve to the DM's) */
static SQLRETURN free_handle(SQLSMALLINT type, SQLHANDLE h)
{
   if (!head(h, type)) return SQL_INVALID_HANDLE;
   if (type == SQL_HANDLE_STMT) close_cursor(h), free(((Stmt *)h)->sql);
   ((Head *)h)->kind = 0;
   free(h);
   return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLFreeHandle(SQLSMALLINT type, SQLHANDLE h)
{
   return free_handle(type, h);
}

SQLRETURN SQL_API SQLSetEnvAttr(SQLHENV h, SQLINTEGER attr, SQLPOINTER val, SQLINTEGER len)
{
   Env *e = (Env *)head(h, H_ENV);
   if (!e) return SQL_INVALID_HANDLE;
   if (attr == SQL_ATTR_ODBC_VERSION) e->ver = (SQLINTEGER)(SQLLEN)val;
   return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLGetEnvAttr(SQLHENV h, SQLINTEGER attr, SQLPOINTER val, SQLINTEGER cap, SQLINTEGER *len)
{
   Env *e = (Env *)head(h, H_ENV);
   if (!e) return SQL_INVALID_HANDLE;
   if (val) *(SQLINTEGER *)val = attr == SQL_ATTR_ODBC_VERSION ? e->ver : attr == SQL_ATTR_OUTPUT_NTS ? SQL_TRUE : 0;
   if (len) *len = sizeof(SQLINTEGER);
   return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetConnectAttr(SQLHDBC h, SQLINTEGER attr, SQLPOINTER val, SQLINTEGER len)
{
   return head(h, H_DBC) ? SQL_SUCCESS : SQL_INVALID_HANDLE;   /* all accepted, none matters */
}

SQLRETURN SQL_API SQLGetConnectAttr(SQLHDBC h, SQLINTEGER attr, SQLPOINTER val, SQLINTEGER cap, SQLINTEGER *len)
{
   Dbc *c = (Dbc *)head(h, H_DBC);
   if (!c) return SQL_INVALID_HANDLE;
   if (attr == SQL_ATTR_CURRENT_CATALOG) {
      if (len) *len = (SQLINTEGER)strlen(c->dir);
      return putstr(val, cap, c->dir) ? TRUNC(c) : SQL_SUCCESS;
   }
   if (val) *(SQLUINTEGER *)val = attr == SQL_ATTR_AUTOCOMMIT ? SQL_AUTOCOMMIT_ON
                                : attr == SQL_ATTR_ACCESS_MODE ? SQL_MODE_READ_ONLY
                                : attr == SQL_ATTR_CONNECTION_DEAD ? (SQLUINTEGER)(c->connected ? SQL_CD_FALSE : SQL_CD_TRUE) : 0;
   if (len) *len = sizeof(SQLUINTEGER);
   return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetStmtAttr(SQLHSTMT h, SQLINTEGER attr, SQLPOINTER val, SQLINTEGER len)
{
   return head(h, H_STMT) ? SQL_SUCCESS : SQL_INVALID_HANDLE;   /* forward-only, read-only anyway */
}

SQLRETURN SQL_API SQLGetStmtAttr(SQLHSTMT h, SQLINTEGER attr, SQLPOINTER val, SQLINTEGER cap, SQLINTEGER *len)
{
   Stmt *st = (Stmt *)head(h, H_STMT);
   SQLULEN v = 0;
   if (!st) return SQL_INVALID_HANDLE;
   switch (attr) {
   case SQL_ATTR_APP_ROW_DESC: case SQL_ATTR_APP_PARAM_DESC: case SQL_ATTR_IMP_ROW_DESC: case SQL_ATTR_IMP_PARAM_DESC:
      return FAIL(st, "HYC00", "descriptors are not supported");
   case SQL_ATTR_ROW_ARRAY_SIZE: case SQL_ROWSET_SIZE: v = 1; break;
   case SQL_ATTR_CURSOR_TYPE: v = SQL_CURSOR_FORWARD_ONLY; break;
   case SQL_ATTR_CONCURRENCY: v = SQL_CONCUR_READ_ONLY; break;
   case SQL_ATTR_ROW_NUMBER: v = st->open && st->cur >= 0 && st->cur < st->nrow ? (SQLULEN)st->cur + 1 : 0; break;
   }
   if (val) *(SQLULEN *)val = v;
   if (len) *len = sizeof(SQLULEN);
   return SQL_SUCCESS;
}

/* --------------------------------------------------------------- connect */

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC h, SQLHWND wnd, SQLCHAR *in, SQLSMALLINT inlen, SQLCHAR *out,
                                   SQLSMALLINT cap, SQLSMALLINT *outlen, SQLUSMALLINT completion)
{
   Dbc *c = (Dbc *)head(h, H_DBC);
   char *cs, *p, *dir = NULL;
   DIR *d;
   size_t n, inl = !in ? 0 : inlen == SQL_NTS ? strlen((char *)in) : (size_t)inlen;
   if (!c) return SQL_INVALID_HANDLE;
   if (!(cs = dupn(in ? (char *)in : "", inl))) return FAIL(c, "HY001", "out of memory");
   for (p = cs; *p; ) {   /* key=value;key={value;with;semicolons};... */
      char *key = p, *val, *eq = strchr(p, '='), *e;
      if (!eq) break;
      *eq = 0, val = eq + 1;
      if (*val == '{' && (e = strchr(++val, '}'))) *e++ = 0, p = e + (*e == ';');
      else if ((e = strchr(val, ';'))) *e = 0, p = e + 1;
      else p = val + strlen(val);
      key = trim(key);
      if (ieq(key, "DBQ") || (ieq(key, "DefaultDir") && !dir)) dir = trim(val);
   }
   snprintf(c->dir, sizeof c->dir, "%s", dir && *dir ? dir : ".");
   for (p = c->dir; *p; p++) if (*p == '\\') *p = '/';
   for (n = strlen(c->dir); n > 1 && c->dir[n - 1] == '/'; ) c->dir[--n] = 0;
   free(cs);
   if (!(d = opendir(c->dir))) return FAIL(c, "08001", "folder '%s' (DBQ) not found", c->dir);
   closedir(d);
   c->connected = 1;
   if (outlen) *outlen = (SQLSMALLINT)inl;   /* the completed string: the one given */
   if (out && cap > 0) {
      n = inl < (size_t)cap ? inl : (size_t)cap - 1;
      if (n) memcpy(out, in, n);
      out[n] = 0;
      if (n < inl) return TRUNC(c);
   }
   return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLDisconnect(SQLHDBC h)
{
   Dbc *c = (Dbc *)head(h, H_DBC);
   if (!c) return SQL_INVALID_HANDLE;
   c->connected = 0;
   return SQL_SUCCESS;
}

static const SQLUSMALLINT info16[] = {
   SQL_ACTIVE_ENVIRONMENTS, SQL_CATALOG_LOCATION, SQL_CONCAT_NULL_BEHAVIOR, SQL_CORRELATION_NAME,
   SQL_CURSOR_COMMIT_BEHAVIOR, SQL_CURSOR_ROLLBACK_BEHAVIOR, SQL_FILE_USAGE, SQL_GROUP_BY, SQL_IDENTIFIER_CASE,
   SQL_MAX_CATALOG_NAME_LEN, SQL_MAX_COLUMN_NAME_LEN, SQL_MAX_COLUMNS_IN_GROUP_BY, SQL_MAX_COLUMNS_IN_INDEX,
   SQL_MAX_COLUMNS_IN_ORDER_BY, SQL_MAX_COLUMNS_IN_SELECT, SQL_MAX_COLUMNS_IN_TABLE, SQL_MAX_CONCURRENT_ACTIVITIES,
   SQL_MAX_CURSOR_NAME_LEN, SQL_MAX_DRIVER_CONNECTIONS, SQL_MAX_IDENTIFIER_LEN, SQL_MAX_PROCEDURE_NAME_LEN,
   SQL_MAX_SCHEMA_NAME_LEN, SQL_MAX_TABLE_NAME_LEN, SQL_MAX_TABLES_IN_SELECT, SQL_MAX_USER_NAME_LEN,
   SQL_NON_NULLABLE_COLUMNS, SQL_NULL_COLLATION, SQL_QUOTED_IDENTIFIER_CASE, SQL_TXN_CAPABLE,
   SQL_ODBC_API_CONFORMANCE, SQL_ODBC_SQL_CONFORMANCE, SQL_ODBC_SAG_CLI_CONFORMANCE,
};

SQLRETURN SQL_API SQLGetInfo(SQLHDBC h, SQLUSMALLINT type, SQLPOINTER val, SQLSMALLINT cap, SQLSMALLINT *len)
{
   static const struct { SQLUSMALLINT id; const char *v; } str[] = {
      { SQL_DRIVER_NAME, "libodbctext.so" }, { SQL_DRIVER_VER, "01.00.0000" }, { SQL_DRIVER_ODBC_VER, "03.00" },
      { SQL_ODBC_VER, "03.00" }, { SQL_DBMS_NAME, "TEXT" }, { SQL_DBMS_VER, "01.00.0000" },
      { SQL_IDENTIFIER_QUOTE_CHAR, "`" }, { SQL_CATALOG_NAME_SEPARATOR, "." }, { SQL_CATALOG_TERM, "Directory" },
      { SQL_TABLE_TERM, "Table" }, { SQL_SEARCH_PATTERN_ESCAPE, "\\" }, { SQL_XOPEN_CLI_YEAR, "1995" },
      { SQL_DATA_SOURCE_READ_ONLY, "Y" }, { SQL_ACCESSIBLE_TABLES, "Y" }, { SQL_MULTIPLE_ACTIVE_TXN, "Y" },
      { SQL_ACCESSIBLE_PROCEDURES, "N" }, { SQL_CATALOG_NAME, "N" }, { SQL_COLUMN_ALIAS, "N" },
      { SQL_DESCRIBE_PARAMETER, "N" }, { SQL_EXPRESSIONS_IN_ORDERBY, "N" }, { SQL_INTEGRITY, "N" },
      { SQL_LIKE_ESCAPE_CLAUSE, "N" }, { SQL_MAX_ROW_SIZE_INCLUDES_LONG, "N" }, { SQL_MULT_RESULT_SETS, "N" },
      { SQL_NEED_LONG_DATA_LEN, "N" }, { SQL_ORDER_BY_COLUMNS_IN_SELECT, "N" }, { SQL_PROCEDURES, "N" },
      { SQL_ROW_UPDATES, "N" }, { SQL_ODBC_SQL_OPT_IEF, "N" }, { SQL_DATA_SOURCE_NAME, "" }, { SQL_SERVER_NAME, "" },
      { SQL_USER_NAME, "" }, { SQL_COLLATION_SEQ, "" }, { SQL_KEYWORDS, "" }, { SQL_SPECIAL_CHARACTERS, "" },
      { SQL_SCHEMA_TERM, "" }, { SQL_PROCEDURE_TERM, "" }, { SQL_DM_VER, "" }, { SQL_DATABASE_NAME, NULL },
   };
   Dbc *c = (Dbc *)head(h, H_DBC);
   SQLUINTEGER v = 0;
   if (!c) return SQL_INVALID_HANDLE;
   for (size_t i = 0; i < sizeof str / sizeof str[0]; i++)
      if (str[i].id == type) {
         const char *s = str[i].v ? str[i].v : c->dir;
         if (len) *len = (SQLSMALLINT)strlen(s);
         return putstr(val, cap, s) ? TRUNC(c) : SQL_SUCCESS;
      }
   switch (type) {
   case SQL_CURSOR_COMMIT_BEHAVIOR: case SQL_CURSOR_ROLLBACK_BEHAVIOR: v = SQL_CB_PRESERVE; break;
   case SQL_IDENTIFIER_CASE: case SQL_QUOTED_IDENTIFIER_CASE: v = SQL_IC_MIXED; break;
   case SQL_FILE_USAGE: v = SQL_FILE_TABLE; break;
   case SQL_NULL_COLLATION: v = SQL_NC_LOW; break;
   case SQL_CATALOG_LOCATION: v = SQL_CL_START; break;
   case SQL_MAX_COLUMN_NAME_LEN: case SQL_MAX_TABLE_NAME_LEN: case SQL_MAX_IDENTIFIER_LEN: v = 255; break;
   case SQL_MAX_COLUMNS_IN_SELECT: case SQL_MAX_COLUMNS_IN_TABLE: v = 4096; break;
   case SQL_MAX_TABLES_IN_SELECT: case SQL_ACTIVE_ENVIRONMENTS: v = 1; break;
   case SQL_GETDATA_EXTENSIONS: v = SQL_GD_ANY_COLUMN | SQL_GD_ANY_ORDER; break;
   case SQL_SCROLL_OPTIONS: v = SQL_SO_FORWARD_ONLY; break;
   case SQL_ODBC_INTERFACE_CONFORMANCE: v = SQL_OIC_CORE; break;
   case SQL_SQL_CONFORMANCE: v = SQL_SC_SQL92_ENTRY; break;
   case SQL_ODBC_API_CONFORMANCE: v = SQL_OAC_LEVEL1; break;
   case SQL_TXN_CAPABLE: v = SQL_TC_NONE; break;
   }
   for (size_t i = 0; i < sizeof info16 / sizeof info16[0]; i++)
      if (info16[i] == type) {
         if (val) *(SQLUSMALLINT *)val = (SQLUSMALLINT)v;
         if (len) *len = sizeof(SQLUSMALLINT);
         return SQL_SUCCESS;
      }
   if (val) *(SQLUINTEGER *)val = v;   /* every other info type is a 32-bit mask or number */
   if (len) *len = sizeof(SQLUINTEGER);
   return SQL_SUCCESS;
}

static const SQLUSMALLINT funcs[] = {
   SQL_API_SQLALLOCHANDLE, SQL_API_SQLFREEHANDLE, SQL_API_SQLSETENVATTR, SQL_API_SQLGETENVATTR,
   SQL_API_SQLSETCONNECTATTR, SQL_API_SQLGETCONNECTATTR, SQL_API_SQLSETSTMTATTR, SQL_API_SQLGETSTMTATTR,
   SQL_API_SQLDRIVERCONNECT, SQL_API_SQLDISCONNECT, SQL_API_SQLGETINFO, SQL_API_SQLGETFUNCTIONS,
   SQL_API_SQLEXECDIRECT, SQL_API_SQLPREPARE, SQL_API_SQLEXECUTE, SQL_API_SQLNUMRESULTCOLS,
   SQL_API_SQLDESCRIBECOL, SQL_API_SQLCOLATTRIBUTE, SQL_API_SQLFETCH, SQL_API_SQLGETDATA, SQL_API_SQLROWCOUNT,
   SQL_API_SQLMORERESULTS, SQL_API_SQLFREESTMT, SQL_API_SQLCLOSECURSOR, SQL_API_SQLCANCEL, SQL_API_SQLENDTRAN,
   SQL_API_SQLGETDIAGREC, SQL_API_SQLGETDIAGFIELD, SQL_API_SQLERROR,
};

SQLRETURN SQL_API SQLGetFunctions(SQLHDBC h, SQLUSMALLINT id, SQLUSMALLINT *out)
{
   size_t i, n = sizeof funcs / sizeof funcs[0];
   if (!head(h, H_DBC)) return SQL_INVALID_HANDLE;
   if (!out) return SQL_SUCCESS;
   if (id == SQL_API_ODBC3_ALL_FUNCTIONS) {
      memset(out, 0, SQL_API_ODBC3_ALL_FUNCTIONS_SIZE * sizeof *out);
      for (i = 0; i < n; i++) out[funcs[i] >> 4] |= 1 << (funcs[i] & 15);
   } else if (id == SQL_API_ALL_FUNCTIONS) {
      memset(out, 0, 100 * sizeof *out);
      for (i = 0; i < n; i++) if (funcs[i] < 100) out[funcs[i]] = SQL_TRUE;
   } else for (*out = SQL_FALSE, i = 0; i < n; i++) if (funcs[i] == id) *out = SQL_TRUE;
   return SQL_SUCCESS;
}

/* ------------------------------------------------------------- statements */

static SQLRETURN prepare(SQLHSTMT h, SQLCHAR *sql, SQLINTEGER len)
{
   Stmt *st = (Stmt *)head(h, H_STMT);
   if (!st) return SQL_INVALID_HANDLE;
   free(st->sql);
   st->sql = dupn(sql ? (char *)sql : "", !sql ? 0 : len == SQL_NTS ? strlen((char *)sql) : (size_t)len);
   return st->sql ? execute(st) : FAIL(st, "HY001", "out of memory");   /* checks it and gives the columns */
}

SQLRETURN SQL_API SQLPrepare(SQLHSTMT h, SQLCHAR *sql, SQLINTEGER len)
{
   return prepare(h, sql, len);
}

SQLRETURN SQL_API SQLExecute(SQLHSTMT h)
{
   Stmt *st = (Stmt *)head(h, H_STMT);
   if (!st) return SQL_INVALID_HANDLE;
   return st->sql ? execute(st) : FAIL(st, "HY010", "no statement prepared");
}

SQLRETURN SQL_API SQLExecDirect(SQLHSTMT h, SQLCHAR *sql, SQLINTEGER len)
{
   SQLRETURN rc = prepare(h, sql, len);
   return rc;
}

SQLRETURN SQL_API SQLNumResultCols(SQLHSTMT h, SQLSMALLINT *n)
{
   Stmt *st = (Stmt *)head(h, H_STMT);
   if (!st) return SQL_INVALID_HANDLE;
   if (n) *n = (SQLSMALLINT)st->ncol;
   return SQL_SUCCESS;
}

static SQLSMALLINT sqltype(Stmt *st, int t)
{
   return t == T_DATE && st->dbc->env->ver == SQL_OV_ODBC2 ? SQL_TIMESTAMP : TI[t].sql;
}

static SQLULEN colsize(const Col *c)
{
   return c->type == T_TEXT && c->width > 0 ? (SQLULEN)c->width : (SQLULEN)TI[c->type].size;
}

SQLRETURN SQL_API SQLDescribeCol(SQLHSTMT h, SQLUSMALLINT col, SQLCHAR *name, SQLSMALLINT cap, SQLSMALLINT *namelen,
                                 SQLSMALLINT *type, SQLULEN *size, SQLSMALLINT *digits, SQLSMALLINT *nullable)
{
   Stmt *st = (Stmt *)head(h, H_STMT);
   Col *c;
   if (!st) return SQL_INVALID_HANDLE;
   if (col < 1 || col > st->ncol) return FAIL(st, "07009", "invalid column number %d", col);
   c = &st->col[col - 1];
   if (namelen) *namelen = (SQLSMALLINT)strlen(c->name);
   if (type) *type = sqltype(st, c->type);
   if (size) *size = colsize(c);
   if (digits) *digits = 0;
   if (nullable) *nullable = SQL_NULLABLE;
   return putstr(name, cap, c->name) ? TRUNC(st) : SQL_SUCCESS;
}

SQLRETURN SQL_API SQLColAttribute(SQLHSTMT h, SQLUSMALLINT col, SQLUSMALLINT field, SQLPOINTER str,
                                  SQLSMALLINT cap, SQLSMALLINT *len, SQLLEN *num)
{
   Stmt *st = (Stmt *)head(h, H_STMT);
   const char *s = NULL;
   SQLLEN v = 0;
   Col *c;
   if (!st) return SQL_INVALID_HANDLE;
   if (field == SQL_DESC_COUNT || field == SQL_COLUMN_COUNT) v = st->ncol;
   else if (col < 1 || col > st->ncol) return FAIL(st, "07009", "invalid column number %d", col);
   else switch (c = &st->col[col - 1], field) {
   case SQL_DESC_NAME: case SQL_COLUMN_NAME: case SQL_DESC_LABEL: case SQL_DESC_BASE_COLUMN_NAME: s = c->name; break;
   case SQL_DESC_TABLE_NAME: case SQL_DESC_BASE_TABLE_NAME: s = st->table; break;
   case SQL_DESC_CATALOG_NAME: s = st->dbc->dir; break;
   case SQL_DESC_TYPE_NAME: case SQL_DESC_LOCAL_TYPE_NAME: s = TI[c->type].name; break;
   case SQL_DESC_LITERAL_PREFIX: case SQL_DESC_LITERAL_SUFFIX: s = c->type == T_TEXT ? "'" : c->type == T_DATE ? "#" : ""; break;
   case SQL_DESC_CONCISE_TYPE: v = sqltype(st, c->type); break;
   case SQL_DESC_TYPE: v = c->type == T_DATE ? SQL_DATETIME : TI[c->type].sql; break;
   case SQL_DESC_DATETIME_INTERVAL_CODE: v = c->type == T_DATE ? SQL_CODE_TIMESTAMP : 0; break;
   case SQL_DESC_LENGTH: case SQL_COLUMN_PRECISION: case SQL_DESC_PRECISION: v = (SQLLEN)colsize(c); break;
   case SQL_DESC_OCTET_LENGTH: case SQL_COLUMN_LENGTH: v = c->type == T_TEXT ? (SQLLEN)colsize(c) : TI[c->type].octet; break;
   case SQL_DESC_DISPLAY_SIZE: v = c->type == T_TEXT ? (SQLLEN)colsize(c) : TI[c->type].disp; break;
   case SQL_DESC_NUM_PREC_RADIX: v = TI[c->type].radix; break;
   case SQL_DESC_NULLABLE: case SQL_COLUMN_NULLABLE: v = SQL_NULLABLE; break;
   case SQL_DESC_UNSIGNED: v = TI[c->type].uns; break;
   case SQL_DESC_SEARCHABLE: v = SQL_PRED_NONE; break;
   case SQL_DESC_UPDATABLE: v = SQL_ATTR_READONLY; break;
   case SQL_DESC_UNNAMED: v = SQL_NAMED; break;
   default: s = field == SQL_DESC_SCHEMA_NAME ? "" : NULL; break;   /* scale, auto-unique, case, money, rowver: 0 */
   }
   if (!s) {
      if (num) *num = v;
      return SQL_SUCCESS;
   }
   if (len) *len = (SQLSMALLINT)strlen(s);
   return putstr(str, cap, s) ? TRUNC(st) : SQL_SUCCESS;
}

SQLRETURN SQL_API SQLFetch(SQLHSTMT h)
{
   Stmt *st = (Stmt *)head(h, H_STMT);
   if (!st) return SQL_INVALID_HANDLE;
   if (!st->open) return FAIL(st, "24000", "no open result set");
   st->gdcol = 0;
   if (st->cur < st->nrow) st->cur++;
   return st->cur < st->nrow ? SQL_SUCCESS : SQL_NO_DATA;
}

/* a variable-length value, piece by piece over repeated calls (unit: 0 binary, 1 char, 2 wchar) */
static SQLRETURN put_var(Stmt *st, int col, const char *data, long n, int unit, SQLPOINTER buf, SQLLEN cap, SQLLEN *ind)
{
   long off = st->gdcol == col ? st->gdoff : 0, rem, room, k;
   if (off < 0) return SQL_NO_DATA;
   rem = n - off, room = (long)cap - unit;
   room = room < 0 || !buf ? 0 : unit == 2 ? room & ~1L : room;
   k = rem < room ? rem : room;
   if (buf && k) memcpy(buf, data + off, k);
   if (buf && unit && cap >= unit) memset((char *)buf + k, 0, unit);
   if (ind) *ind = rem;
   st->gdcol = col;
   st->gdoff = k < rem ? off + k : -1;
   return k < rem ? TRUNC(st) : SQL_SUCCESS;
}

/* UTF-8 (or, where that is not valid, Latin-1) to UTF-16 */
static long to_utf16(const unsigned char *s, SQLWCHAR *o)
{
   long n = 0;
   while (*s) {
      unsigned cp = *s, need = cp < 0x80 ? 0 : cp >= 0xC2 && cp <= 0xDF ? 1 : cp >= 0xE0 && cp <= 0xEF ? 2 : cp >= 0xF0 && cp <= 0xF4 ? 3 : 9, i;
      for (i = 1; need < 9 && i <= need; i++) if ((s[i] & 0xC0) != 0x80) need = 9;
      if (need == 9) s++;
      else {
         for (cp &= 0x7F >> need, i = 1; i <= need; i++) cp = cp << 6 | (s[i] & 0x3F);
         s += need + 1;
      }
      if (cp >= 0x10000) cp -= 0x10000, o[n++] = (SQLWCHAR)(0xD800 + (cp >> 10)), cp = 0xDC00 + (cp & 0x3FF);
      o[n++] = (SQLWCHAR)cp;
   }
   return n;
}

SQLRETURN SQL_API SQLGetData(SQLHSTMT h, SQLUSMALLINT col, SQLSMALLINT ctype, SQLPOINTER buf, SQLLEN cap, SQLLEN *ind)
{
   Stmt *st = (Stmt *)head(h, H_STMT);
   Cell *cell;
   SQL_TIMESTAMP_STRUCT ts;
   double d = 0;
   char txt[64], dp;
   const char *s = txt;
   int type, isnum, isdate;
   if (!st) return SQL_INVALID_HANDLE;
   if (!st->open || st->cur < 0 || st->cur >= st->nrow) return FAIL(st, "24000", "no current row");
   if (col < 1 || col > st->ncol) return FAIL(st, "07009", "invalid column number %d", col);
   cell = &st->cell[st->cur * st->ncol + col - 1];
   type = st->col[col - 1].type;
   if (ctype == SQL_C_DEFAULT) ctype = TI[type].c;
   if (cell->null) {
      if (!ind) return FAIL(st, "22002", "indicator variable required but not supplied");
      if (st->gdcol == col && st->gdoff < 0) return SQL_NO_DATA;
      st->gdcol = col, st->gdoff = -1;
      *ind = SQL_NULL_DATA;
      return SQL_SUCCESS;
   }
   /* the value as a number, a timestamp and as text */
   isnum = type != T_TEXT && type != T_DATE ? (d = cell->u.n, 1) : type == T_TEXT && parse_num(cell->u.s, '.', &d);
   isdate = type == T_DATE ? (ts = cell->u.t, 1) : type == T_TEXT && parse_date(cell->u.s, &ts);
   if (type == T_TEXT) s = cell->u.s;
   else if (type == T_DATE) {
      int n = snprintf(txt, sizeof txt, "%04d-%02d-%02d %02d:%02d:%02d", ts.year, ts.month, ts.day, ts.hour, ts.minute, ts.second);
      if (ts.fraction) snprintf(txt + n, sizeof txt - n, ".%03u", (unsigned)(ts.fraction / 1000000));
   } else {
      snprintf(txt, sizeof txt, type == T_SINGLE ? "%.7g" : type == T_DOUBLE ? "%.15g" : "%.0f", d);
      if ((dp = *localeconv()->decimal_point) != '.' && strchr(txt, dp)) *strchr(txt, dp) = '.';
   }
   switch (ctype) {
   case SQL_C_CHAR: return put_var(st, col, s, (long)strlen(s), 1, buf, cap, ind);
   case SQL_C_BINARY: return put_var(st, col, s, (long)strlen(s), 0, buf, cap, ind);
   case SQL_C_WCHAR: {
      SQLWCHAR *w = malloc((strlen(s) + 1) * sizeof *w);
      SQLRETURN rc;
      if (!w) return FAIL(st, "HY001", "out of memory");
      rc = put_var(st, col, (char *)w, to_utf16((const unsigned char *)s, w) * (long)sizeof *w, 2, buf, cap, ind);
      free(w);
      return rc;
   }
   case SQL_C_TYPE_TIMESTAMP: case SQL_C_TIMESTAMP: case SQL_C_TYPE_DATE: case SQL_C_DATE: case SQL_C_TYPE_TIME: case SQL_C_TIME:
      if (!isdate) break;
      if (ctype == SQL_C_TYPE_TIMESTAMP || ctype == SQL_C_TIMESTAMP) {
         if (buf) *(SQL_TIMESTAMP_STRUCT *)buf = ts;
         if (ind) *ind = sizeof(SQL_TIMESTAMP_STRUCT);
      } else if (ctype == SQL_C_TYPE_DATE || ctype == SQL_C_DATE) {
         SQL_DATE_STRUCT v = { ts.year, ts.month, ts.day };
         if (buf) *(SQL_DATE_STRUCT *)buf = v;
         if (ind) *ind = sizeof v;
      } else {
         SQL_TIME_STRUCT v = { ts.hour, ts.minute, ts.second };
         if (buf) *(SQL_TIME_STRUCT *)buf = v;
         if (ind) *ind = sizeof v;
      }
      return SQL_SUCCESS;
   default:
      if (!isnum) break;
#define PUT(T, lo, hi) do { if (d < (lo) || d > (hi)) return FAIL(st, "22003", "numeric value out of range"); \
                            if (buf) { *(T *)buf = (T)d; } if (ind) { *ind = sizeof(T); } return SQL_SUCCESS; } while (0)
      switch (ctype) {
      case SQL_C_FLOAT: PUT(SQLREAL, -FLT_MAX, FLT_MAX);
      case SQL_C_DOUBLE: PUT(SQLDOUBLE, -DBL_MAX, DBL_MAX);
      case SQL_C_SLONG: case SQL_C_LONG: PUT(SQLINTEGER, -2147483648.0, 2147483647.0);
      case SQL_C_ULONG: PUT(SQLUINTEGER, 0, 4294967295.0);
      case SQL_C_SSHORT: case SQL_C_SHORT: PUT(SQLSMALLINT, -32768, 32767);
      case SQL_C_USHORT: PUT(SQLUSMALLINT, 0, 65535);
      case SQL_C_STINYINT: case SQL_C_TINYINT: PUT(SQLSCHAR, -128, 127);
      case SQL_C_UTINYINT: case SQL_C_BIT: PUT(SQLCHAR, 0, 255);
      case SQL_C_SBIGINT: PUT(SQLBIGINT, -9.2e18, 9.2e18);
      case SQL_C_UBIGINT: PUT(SQLUBIGINT, 0, 1.8e19);
      }
   }
   return FAIL(st, "07006", "cannot convert column %d (%s) to C type %d", col, TI[type].name, ctype);
}

SQLRETURN SQL_API SQLRowCount(SQLHSTMT h, SQLLEN *n)
{
   Stmt *st = (Stmt *)head(h, H_STMT);
   if (!st) return SQL_INVALID_HANDLE;
   if (n) *n = -1;   /* not known for a SELECT, as the ODBC spec allows */
   return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLMoreResults(SQLHSTMT h)
{
   Stmt *st = (Stmt *)head(h, H_STMT);
   if (!st) return SQL_INVALID_HANDLE;
   close_cursor(st);
   return SQL_NO_DATA;
}

SQLRETURN SQL_API SQLFreeStmt(SQLHSTMT h, SQLUSMALLINT option)
{
   if (option == SQL_DROP) return free_handle(SQL_HANDLE_STMT, h);
   if (!head(h, H_STMT)) return SQL_INVALID_HANDLE;
   if (option == SQL_CLOSE) close_cursor(h);
   return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLCloseCursor(SQLHSTMT h)
{
   if (!head(h, H_STMT)) return SQL_INVALID_HANDLE;
   close_cursor(h);
   return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLCancel(SQLHSTMT h)
{
   return head(h, H_STMT) ? SQL_SUCCESS : SQL_INVALID_HANDLE;
}

SQLRETURN SQL_API SQLEndTran(SQLSMALLINT type, SQLHANDLE h, SQLSMALLINT completion)
{
   return head(h, type) ? SQL_SUCCESS : SQL_INVALID_HANDLE;   /* read-only: nothing to commit */
}

/* ------------------------------------------------------------ diagnostics */

static SQLRETURN diag_rec(SQLSMALLINT type, SQLHANDLE h, SQLSMALLINT rec, SQLCHAR *state,
                          SQLINTEGER *native, SQLCHAR *msg, SQLSMALLINT cap, SQLSMALLINT *len)
{
   Head *hd = h;
   if (!hd || hd->kind != type) return SQL_INVALID_HANDLE;
   if (rec < 1) return SQL_ERROR;
   if (rec > 1 || !hd->d.set) return SQL_NO_DATA;
   if (state) memcpy(state, hd->d.state, 6);
   if (native) *native = hd->d.native;
   if (len) *len = (SQLSMALLINT)strlen(hd->d.msg);
   return putstr(msg, cap, hd->d.msg) ? SQL_SUCCESS_WITH_INFO : SQL_SUCCESS;
}

SQLRETURN SQL_API SQLGetDiagRec(SQLSMALLINT type, SQLHANDLE h, SQLSMALLINT rec, SQLCHAR *state,
                                SQLINTEGER *native, SQLCHAR *msg, SQLSMALLINT cap, SQLSMALLINT *len)
{
   return diag_rec(type, h, rec, state, native, msg, cap, len);
}

SQLRETURN SQL_API SQLGetDiagField(SQLSMALLINT type, SQLHANDLE h, SQLSMALLINT rec, SQLSMALLINT field,
                                  SQLPOINTER val, SQLSMALLINT cap, SQLSMALLINT *len)
{
   Head *hd = h;
   const char *s = NULL;
   if (!hd || hd->kind != type) return SQL_INVALID_HANDLE;
   if (rec == 0) {   /* header fields */
      if (field == SQL_DIAG_NUMBER) { if (val) *(SQLINTEGER *)val = hd->d.set; }
      else if (field == SQL_DIAG_RETURNCODE) { if (val) *(SQLRETURN *)val = hd->d.set ? SQL_ERROR : SQL_SUCCESS; }
      else if (field == SQL_DIAG_ROW_COUNT || field == SQL_DIAG_CURSOR_ROW_COUNT) { if (val) *(SQLLEN *)val = 0; }
      else if (field == SQL_DIAG_DYNAMIC_FUNCTION) s = "";
      else if (field == SQL_DIAG_DYNAMIC_FUNCTION_CODE) { if (val) *(SQLINTEGER *)val = SQL_DIAG_UNKNOWN_STATEMENT; }
      else return SQL_ERROR;
   } else if (rec > 1 || !hd->d.set) return SQL_NO_DATA;
   else switch (field) {
   case SQL_DIAG_SQLSTATE: s = hd->d.state; break;
   case SQL_DIAG_MESSAGE_TEXT: s = hd->d.msg; break;
   case SQL_DIAG_CLASS_ORIGIN: case SQL_DIAG_SUBCLASS_ORIGIN: s = hd->d.state[0] == 'I' && hd->d.state[1] == 'M' ? "ODBC 3.0" : "ISO 9075"; break;
   case SQL_DIAG_CONNECTION_NAME: case SQL_DIAG_SERVER_NAME: s = ""; break;
   case SQL_DIAG_NATIVE: if (val) *(SQLINTEGER *)val = hd->d.native; break;
   case SQL_DIAG_ROW_NUMBER: if (val) *(SQLLEN *)val = SQL_ROW_NUMBER_UNKNOWN; break;
   case SQL_DIAG_COLUMN_NUMBER: if (val) *(SQLINTEGER *)val = SQL_COLUMN_NUMBER_UNKNOWN; break;
   default: return SQL_ERROR;
   }
   if (!s) return SQL_SUCCESS;
   if (len) *len = (SQLSMALLINT)strlen(s);
   return putstr(val, cap, s) ? SQL_SUCCESS_WITH_INFO : SQL_SUCCESS;
}

SQLRETURN SQL_API SQLError(SQLHENV env, SQLHDBC dbc, SQLHSTMT stmt, SQLCHAR *state, SQLINTEGER *native,
                           SQLCHAR *msg, SQLSMALLINT cap, SQLSMALLINT *len)
{
   Head *hd = stmt ? stmt : dbc ? dbc : env;
   SQLRETURN rc;
   if (!hd) return SQL_INVALID_HANDLE;
   rc = diag_rec((SQLSMALLINT)hd->kind, hd, 1, state, native, msg, cap, len);
   if (SQL_SUCCEEDED(rc)) hd->d.set = 0;   /* SQLError hands each record out once */
   return rc;
}
