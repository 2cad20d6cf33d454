/*
 * accessodbc.c - stand-in for the "Microsoft Access Driver (*.mdb)" ODBC driver,
 * which DAVupDoc opens as  Driver={Microsoft Access Driver (*.mdb)};Dbq=<file>.
 *
 * The library is linked against Debian's SQLite ODBC driver (libsqlite3odbc.so),
 * so every ODBC call not defined here goes straight to that driver. Only three
 * calls are defined; each adjusts its text and forwards to the SQLite driver's
 * own function (found with dlsym(RTLD_NEXT, ...)):
 *
 *   SQLDriverConnect  Dbq=<file> names the database: it is passed on to the
 *                     SQLite driver as Database=<file>.
 *   SQLPrepare,       the program's Access SQL is taken as it is and rewritten
 *   SQLExecDirect     only where SQLite differs:
 *                     - LEFT(text, n)            -> substr(text, 1, n)
 *                     - UPDATE t SET t.col = ...  -> UPDATE t SET col = ...
 *                     - x = -1 (Access's True)    -> x =TRUE  (the program compares
 *                       only yes/no columns with -1; they hold 1/0 in SQLite)
 *                     Text in quotes ('...', [...], "...") is never rewritten.
 *
 * The SQLite driver has no wide (W) entry points, so unixODBC's driver manager
 * converts the W calls that Mono makes (SQLDriverConnectW, SQLExecDirectW) into
 * these ANSI ones. ACCESSODBC_TRACE=1 in the environment prints each connection
 * string and statement, before and after, to stderr.
 *
 * Build and register: build.sh <outdir>; programs then run with ODBCSYSINI=<outdir>.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sql.h>
#include <sqlext.h>

/* The SQLite driver's function of the same name. */
#define REAL(name) ((name##_fn) dlsym(RTLD_NEXT, #name))

typedef SQLRETURN (*SQLDriverConnect_fn)(SQLHDBC, SQLHWND, SQLCHAR *, SQLSMALLINT,
                                         SQLCHAR *, SQLSMALLINT, SQLSMALLINT *, SQLUSMALLINT);
typedef SQLRETURN (*SQLPrepare_fn)(SQLHSTMT, SQLCHAR *, SQLINTEGER);
typedef SQLRETURN (*SQLExecDirect_fn)(SQLHSTMT, SQLCHAR *, SQLINTEGER);

/* A NUL-terminated copy of an ODBC string argument (length or SQL_NTS). */
static char *copy_arg(const SQLCHAR *s, SQLINTEGER len)
{
    size_t n = (len == SQL_NTS) ? strlen((const char *) s) : (size_t) len;
    char *c = malloc(n + 1);
    if (c) {
        memcpy(c, s, n);
        c[n] = '\0';
    }
    return c;
}

static int is_word_char(char c)
{
    return isalnum((unsigned char) c) || c == '_';
}

/* Does the word at p (of length n) equal kw, ignoring case? */
static int word_is(const char *p, size_t n, const char *kw)
{
    return n == strlen(kw) && strncasecmp(p, kw, n) == 0;
}

/* Access SQL -> SQLite SQL (malloc'd). Quoted text ('...', [...], "...") is copied as it is. */
static char *rewrite_sql(const char *in)
{
    char *out = malloc(2 * strlen(in) + 1), *o = out;
    const char *p = in;
    int depth = 0;                   /* parenthesis depth */
    int left_depth[64], nleft = 0;   /* depths of LEFT( calls still waiting for their comma */
    int first_word = 1, is_update = 0;
    int in_set = 0;                  /* inside an UPDATE's SET list */
    int set_target = 0;              /* the next name is a SET assignment's column */

    if (!out)
        return NULL;
    while (*p) {
        char c = *p, *start = o;
        if (isspace((unsigned char) c)) {
            *o++ = *p++;
        } else if (isalpha((unsigned char) c) || c == '_' || c == '[' || c == '"' || c == '\'') {
            /* a word, a quoted name or a string literal */
            const char *w = p;
            if (c == '[' || c == '"' || c == '\'') {
                char close = (c == '[') ? ']' : c;
                *o++ = *p++;
                while (*p && *p != close)
                    *o++ = *p++;
                if (*p)
                    *o++ = *p++;
            } else {
                while (is_word_char(*p))
                    *o++ = *p++;
            }
            size_t n = p - w;
            const char *q = p;
            while (isspace((unsigned char) *q))
                q++;
            if (first_word)
                is_update = word_is(w, n, "UPDATE");
            first_word = 0;
            if (set_target && c != '\'' && *p == '.') {   /* SET t.col = ... -> SET col = ... */
                o = start;
                p++;
                continue;
            }
            set_target = 0;
            if (is_update && depth == 0 && word_is(w, n, "SET")) {
                in_set = set_target = 1;
            } else if (depth == 0 && word_is(w, n, "WHERE")) {
                in_set = 0;
            } else if (word_is(w, n, "LEFT") && *q == '(' && nleft < 64) {
                o = start;                                  /* LEFT( -> substr( */
                o += sprintf(o, "substr(");
                p = q + 1;
                left_depth[nleft++] = ++depth;
            }
        } else if (c == '(') {
            set_target = 0;
            depth++;
            *o++ = *p++;
        } else if (c == ')') {
            set_target = 0;
            if (nleft > 0 && left_depth[nleft - 1] == depth)
                nleft--;
            depth--;
            *o++ = *p++;
        } else if (c == ',') {
            set_target = in_set && depth == 0;
            if (nleft > 0 && left_depth[nleft - 1] == depth) {
                o += sprintf(o, ",1,");                     /* substr(text,1,n) */
                nleft--;
                p++;
            } else {
                *o++ = *p++;
            }
        } else if (c == '=' && (o == out || !strchr("<>!=", o[-1]))) {
            const char *q = p + 1;                          /* = -1 (Access True) -> =TRUE */
            set_target = 0;
            while (isspace((unsigned char) *q))
                q++;
            if (q[0] == '-' && q[1] == '1' && !is_word_char(q[2]) && q[2] != '.') {
                o += sprintf(o, "=TRUE");
                p = q + 2;
            } else {
                *o++ = *p++;
            }
        } else if (isdigit((unsigned char) c)) {            /* a number such as 1.5 */
            set_target = 0;
            while (is_word_char(*p) || *p == '.')
                *o++ = *p++;
        } else {
            set_target = 0;
            *o++ = *p++;
        }
    }
    *o = '\0';
    if (getenv("ACCESSODBC_TRACE"))
        fprintf(stderr, "accessodbc: %s\n   -> %s\n", in, out);
    return out;
}

SQLRETURN SQL_API SQLPrepare(SQLHSTMT stmt, SQLCHAR *text, SQLINTEGER len)
{
    char *in = copy_arg(text, len), *sql = in ? rewrite_sql(in) : NULL;
    SQLRETURN rc = sql ? REAL(SQLPrepare)(stmt, (SQLCHAR *) sql, SQL_NTS) : SQL_ERROR;
    free(sql);
    free(in);
    return rc;
}

SQLRETURN SQL_API SQLExecDirect(SQLHSTMT stmt, SQLCHAR *text, SQLINTEGER len)
{
    char *in = copy_arg(text, len), *sql = in ? rewrite_sql(in) : NULL;
    SQLRETURN rc = sql ? REAL(SQLExecDirect)(stmt, (SQLCHAR *) sql, SQL_NTS) : SQL_ERROR;
    free(sql);
    free(in);
    return rc;
}

/* Dbq=<file> (or Dbq={<file>}) -> Database=<file>; the other keys are passed on (malloc'd). */
static char *rewrite_conn(const char *in)
{
    char *out = malloc(3 * strlen(in) + 16), *o = out;
    const char *p = in;
    if (out)
        *out = '\0';
    while (out && *p) {
        const char *end = p + strcspn(p, ";");             /* key=value up to ';' ... */
        const char *eq = memchr(p, '=', end - p), *key = p;
        if (eq && eq[1] == '{' && strchr(eq, '}'))          /* ... or key={value} */
            end = strchr(eq, '}') + 1;
        while (isspace((unsigned char) *key))
            key++;
        if (eq && strncasecmp(key, "Dbq", 3) == 0 && key + 3 + strspn(key + 3, " ") == eq) {
            const char *v = eq + 1, *ve = end;
            if (*v == '{') {
                v++;
                ve--;
            }
            o += sprintf(o, "Database=%.*s;", (int) (ve - v), v);
        } else if (end > p) {
            o += sprintf(o, "%.*s;", (int) (end - p), p);
        }
        p = end + strspn(end, ";");
    }
    if (out && getenv("ACCESSODBC_TRACE"))
        fprintf(stderr, "accessodbc: %s\n   -> %s\n", in, out);
    return out;
}

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC dbc, SQLHWND hwnd, SQLCHAR *connIn, SQLSMALLINT inLen,
                                   SQLCHAR *connOut, SQLSMALLINT outMax, SQLSMALLINT *outLen,
                                   SQLUSMALLINT completion)
{
    char *in = copy_arg(connIn, inLen), *conn = in ? rewrite_conn(in) : NULL;
    SQLRETURN rc = conn ? REAL(SQLDriverConnect)(dbc, hwnd, (SQLCHAR *) conn, SQL_NTS, connOut,
                                                 outMax, outLen, completion)
                        : SQL_ERROR;
    free(conn);
    free(in);
    return rc;
}
