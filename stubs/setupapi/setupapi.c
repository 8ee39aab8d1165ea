/*
 * Stand-in for Windows' setupapi.dll (the INF reader of SetupAPI), built as libsetupapi.so, which
 * Mono loads for DllImport("setupapi.dll"). It parses real INF files: [sections], "key = value,
 * value" lines, quoted fields, ';' comments, '\' continuation lines and %string% keys from
 * [Strings]; ANSI/UTF-8 and UTF-16LE (with byte order mark) files.
 *
 * Strings: Mono on Linux marshals the callers' strings (CharSet.Auto and LPTStr included) and
 * StringBuilder buffers as UTF-8, so every string here is a UTF-8 char*; sizes count bytes.
 * Errors: a failing call returns FALSE (or INVALID_HANDLE_VALUE) and leaves the Win32 error code in
 * errno, which Mono hands to Marshal.GetLastWin32Error for SetLastError=true imports.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_FILE_NOT_FOUND        2u
#define ERROR_PATH_NOT_FOUND        3u
#define ERROR_INVALID_PARAMETER     87u
#define ERROR_INSUFFICIENT_BUFFER   122u
#define ERROR_BAD_SECTION_NAME_LINE 0xE0000001u
#define ERROR_WRONG_INF_STYLE       0xE0000100u
#define ERROR_SECTION_NOT_FOUND     0xE0000101u
#define ERROR_LINE_NOT_FOUND        0xE0000102u

#define INF_STYLE_OLDNT 1
#define INF_STYLE_WIN4  2

typedef struct { char *key; int count; char **fields; } Line;           /* key NULL: no '=' */
typedef struct { char *name; int count; Line *lines; } Section;
typedef struct { int count; Section *sections; } Inf;

/* INFCONTEXT as the callers lay it out: two pointers, then section and line indices. */
typedef struct { void *Inf; void *CurrentInf; unsigned Section; unsigned Line; } INFCONTEXT;

static int fail(unsigned code) { errno = (int)code; return 0; }

/* kernel32's SetLastError, for the managed stand-ins that report Win32 errors the same way. */
void SetLastError(unsigned code) { errno = (int)code; }

/* ---- text buffer ------------------------------------------------------------------------- */

typedef struct { char *s; size_t len, cap; } Buf;

static void put(Buf *b, const char *s, size_t n)
{
	if (b->len + n + 1 > b->cap) {
		b->cap = (b->len + n + 1) * 2;
		b->s = realloc(b->s, b->cap);
	}
	memcpy(b->s + b->len, s, n);
	b->len += n;
	b->s[b->len] = 0;
}

/* UTF-16LE (after its BOM) to UTF-8. */
static char *from_utf16(const unsigned char *p, size_t n)
{
	Buf b = {0};
	put(&b, "", 0);
	for (size_t i = 0; i + 1 < n; i += 2) {
		unsigned c = p[i] | (p[i + 1] << 8);
		if (c >= 0xD800 && c < 0xDC00 && i + 3 < n) {
			unsigned d = p[i + 2] | (p[i + 3] << 8);
			c = 0x10000 + ((c - 0xD800) << 10) + (d - 0xDC00);
			i += 2;
		}
		char o[4]; size_t k;
		if (c < 0x80) { o[0] = (char)c; k = 1; }
		else if (c < 0x800) { o[0] = (char)(0xC0 | c >> 6); o[1] = (char)(0x80 | (c & 0x3F)); k = 2; }
		else if (c < 0x10000) { o[0] = (char)(0xE0 | c >> 12); o[1] = (char)(0x80 | ((c >> 6) & 0x3F)); o[2] = (char)(0x80 | (c & 0x3F)); k = 3; }
		else { o[0] = (char)(0xF0 | c >> 18); o[1] = (char)(0x80 | ((c >> 12) & 0x3F)); o[2] = (char)(0x80 | ((c >> 6) & 0x3F)); o[3] = (char)(0x80 | (c & 0x3F)); k = 4; }
		put(&b, o, k);
	}
	return b.s;
}

/* ---- parser ------------------------------------------------------------------------------ */

static Section *find_section(Inf *inf, const char *name)
{
	for (int i = 0; i < inf->count; i++)
		if (strcasecmp(inf->sections[i].name, name) == 0)
			return &inf->sections[i];
	return NULL;
}

/* value of %key% from [Strings] (strings is NULL while [Strings] itself is being read) */
static const char *lookup(Inf *strings, const char *key, size_t n)
{
	Section *s = strings ? find_section(strings, "Strings") : NULL;
	for (int i = 0; s && i < s->count; i++)
		if (s->lines[i].key && strlen(s->lines[i].key) == n && strncasecmp(s->lines[i].key, key, n) == 0)
			return s->lines[i].count > 0 ? s->lines[i].fields[0] : "";
	return NULL;
}

static char *trimmed(Buf *b, size_t keep)
{
	/* trailing blanks that were not quoted go; keep marks the end of the last quoted text */
	size_t n = b->len;
	while (n > keep && (b->s[n - 1] == ' ' || b->s[n - 1] == '\t'))
		n--;
	char *r = malloc(n + 1);
	memcpy(r, b->s ? b->s : "", n);
	r[n] = 0;
	b->len = 0;
	return r;
}

/* Splits one logical line into key and fields. */
static void parse_line(Inf *strings, const char *p, Line *line)
{
	Buf f = {0};
	size_t keep = 0;
	int quoted = 0, started = 0, hasKey = 0, sawQuote = 0;
	line->key = NULL; line->count = 0; line->fields = NULL;
	for (;; p++) {
		char c = *p;
		if (quoted) {
			if (c == 0) break;
			if (c == '"' && p[1] == '"') { put(&f, "\"", 1); p++; }
			else if (c == '"') { quoted = 0; keep = f.len; }
			else put(&f, p, 1);
			continue;
		}
		if (c == 0 || c == ';' || c == ',' || (c == '=' && !hasKey && line->count == 0)) {
			char *v = trimmed(&f, keep);
			keep = 0; started = 0;
			if (c == '=') { line->key = v; hasKey = 1; continue; }
			line->fields = realloc(line->fields, sizeof(char *) * (line->count + 1));
			line->fields[line->count++] = v;
			if (c == ',') continue;
			break;
		}
		if ((c == ' ' || c == '\t') && !started) continue;
		started = 1;
		if (c == '"') { quoted = sawQuote = 1; continue; }
		if (c == '%') {
			const char *e = strchr(p + 1, '%');
			const char *v = e ? (e == p + 1 ? "%" : lookup(strings, p + 1, (size_t)(e - p - 1))) : NULL;
			if (v) { put(&f, v, strlen(v)); keep = f.len; p = e; continue; }
		}
		put(&f, p, 1);
	}
	/* a line holding only a key ("key =") has no fields */
	if (line->count == 1 && line->fields[0][0] == 0 && !sawQuote) {
		free(line->fields[0]);
		line->count = 0;
	}
	free(f.s);
}

/* Parses the text; strings gives the [Strings] of a first pass. Returns 0 or the error code. */
static unsigned parse(char *text, Inf *strings, Inf *inf, unsigned *errorLine)
{
	Section *cur = NULL;
	unsigned number = 0;
	char *p = text;
	while (*p) {
		/* gather one logical line: physical lines ending in '\' (outside quotes) continue */
		Buf l = {0};
		put(&l, "", 0);
		unsigned first = ++number;
		for (;;) {
			char *e = p + strcspn(p, "\n");
			size_t n = (size_t)(e - p);
			if (n && p[n - 1] == '\r') n--;
			int quoted = 0;
			size_t cut = n;
			for (size_t i = 0; i < n; i++) {
				if (p[i] == '"') quoted = !quoted;
				else if (p[i] == ';' && !quoted) { cut = i; break; }
			}
			size_t t = cut;
			while (t && (p[t - 1] == ' ' || p[t - 1] == '\t')) t--;
			int more = t && p[t - 1] == '\\' && !quoted && *e;
			put(&l, p, more ? t - 1 : n);
			p = *e ? e + 1 : e;
			if (!more) break;
			number++;
		}
		char *s = l.s;
		while (*s == ' ' || *s == '\t') s++;
		if (*s == '[') {
			char *e = strchr(s, ']');
			if (!e) { free(l.s); *errorLine = first; return ERROR_BAD_SECTION_NAME_LINE; }
			*e = 0;
			cur = find_section(inf, s + 1);
			if (!cur) {
				inf->sections = realloc(inf->sections, sizeof(Section) * (inf->count + 1));
				cur = &inf->sections[inf->count++];
				cur->name = strdup(s + 1);
				cur->count = 0;
				cur->lines = NULL;
			}
		} else if (*s && *s != ';' && cur) {
			Line line;
			parse_line(strings, s, &line);
			if (line.key || line.count) {
				cur->lines = realloc(cur->lines, sizeof(Line) * (cur->count + 1));
				cur->lines[cur->count++] = line;
			}
		}
		free(l.s);
	}
	return 0;
}

static void free_inf(Inf *inf)
{
	for (int i = 0; i < inf->count; i++) {
		Section *s = &inf->sections[i];
		for (int j = 0; j < s->count; j++) {
			for (int k = 0; k < s->lines[j].count; k++) free(s->lines[j].fields[k]);
			free(s->lines[j].fields);
			free(s->lines[j].key);
		}
		free(s->lines);
		free(s->name);
	}
	free(inf->sections);
	free(inf);
}

/* ---- API --------------------------------------------------------------------------------- */

void *SetupOpenInfFileW(const char *fileName, const char *infClass, int infStyle, unsigned *errorLine)
{
	void *invalid = (void *)(long)-1;
	if (errorLine) *errorLine = 0;
	if (!fileName) { fail(ERROR_INVALID_PARAMETER); return invalid; }

	/* Windows paths: backslashes separate folders as on Windows */
	char *path = strdup(fileName);
	for (char *c = path; *c; c++) if (*c == '\\') *c = '/';
	FILE *fp = fopen(path, "rb");
	free(path);
	if (!fp) { fail(errno == ENOENT ? ERROR_FILE_NOT_FOUND : ERROR_PATH_NOT_FOUND); return invalid; }
	Buf raw = {0};
	char chunk[4096];
	size_t n;
	put(&raw, "", 0);
	while ((n = fread(chunk, 1, sizeof chunk, fp)) > 0) put(&raw, chunk, n);
	fclose(fp);

	char *text;
	const unsigned char *u = (const unsigned char *)raw.s;
	if (raw.len >= 2 && u[0] == 0xFF && u[1] == 0xFE) { text = from_utf16(u + 2, raw.len - 2); free(raw.s); }
	else if (raw.len >= 3 && u[0] == 0xEF && u[1] == 0xBB && u[2] == 0xBF) { text = strdup(raw.s + 3); free(raw.s); }
	else text = raw.s;

	Inf *strings = calloc(1, sizeof(Inf)), *inf = calloc(1, sizeof(Inf));
	unsigned line = 0;
	unsigned err = parse(text, NULL, strings, &line);
	if (!err) err = parse(text, strings, inf, &line);
	free_inf(strings);
	free(text);
	if (!err) {
		/* a Windows NT style INF has [Version] with a Signature; the class must match if given */
		Section *v = find_section(inf, "Version");
		const char *sig = NULL, *cls = NULL;
		for (int i = 0; v && i < v->count; i++) {
			if (v->lines[i].key && v->lines[i].count && !strcasecmp(v->lines[i].key, "Signature")) sig = v->lines[i].fields[0];
			if (v->lines[i].key && v->lines[i].count && !strcasecmp(v->lines[i].key, "Class")) cls = v->lines[i].fields[0];
		}
		if (((infStyle & INF_STYLE_WIN4) && !(infStyle & INF_STYLE_OLDNT) && !sig)
			|| (infClass && (!cls || strcasecmp(cls, infClass))))
			err = ERROR_WRONG_INF_STYLE;
	}
	if (err) {
		free_inf(inf);
		if (errorLine) *errorLine = line;
		fail(err);
		return invalid;
	}
	return inf;
}

void SetupCloseInfFile(void *infHandle)
{
	if (infHandle && infHandle != (void *)(long)-1)
		free_inf((Inf *)infHandle);
}

static Line *line_of(INFCONTEXT *ctx)
{
	Inf *inf = ctx ? (Inf *)ctx->CurrentInf : NULL;
	if (!inf || ctx->Section >= (unsigned)inf->count) return NULL;
	Section *s = &inf->sections[ctx->Section];
	return ctx->Line < (unsigned)s->count ? &s->lines[ctx->Line] : NULL;
}

int SetupFindFirstLine(void *infHandle, const char *section, const char *key, INFCONTEXT *ctx)
{
	Inf *inf = (Inf *)infHandle;
	if (!inf || inf == (void *)(long)-1 || !section || !ctx) return fail(ERROR_INVALID_PARAMETER);
	Section *s = find_section(inf, section);
	if (!s) return fail(ERROR_SECTION_NOT_FOUND);
	for (int i = 0; i < s->count; i++) {
		if (!key || (s->lines[i].key && strcasecmp(s->lines[i].key, key) == 0)) {
			ctx->Inf = ctx->CurrentInf = inf;
			ctx->Section = (unsigned)(s - inf->sections);
			ctx->Line = (unsigned)i;
			return 1;
		}
	}
	return fail(ERROR_LINE_NOT_FOUND);
}

int SetupFindNextLine(INFCONTEXT *in, INFCONTEXT *out)
{
	if (!line_of(in) || !out) return fail(ERROR_INVALID_PARAMETER);
	Inf *inf = (Inf *)in->CurrentInf;
	if (in->Line + 1 >= (unsigned)inf->sections[in->Section].count) return fail(ERROR_LINE_NOT_FOUND);
	*out = *in;
	out->Line++;
	return 1;
}

/* copies value (or nothing when buffer is NULL) and reports the size needed, NUL included */
static int give(const char *value, char *buffer, int size, unsigned *required)
{
	unsigned need = (unsigned)strlen(value) + 1;
	if (required) *required = need;
	if (!buffer) return 1;
	if (size < 0 || (unsigned)size < need) return fail(ERROR_INSUFFICIENT_BUFFER);
	memcpy(buffer, value, need);
	return 1;
}

/* Field 0 is the key, fields 1..n the values. */
int SetupGetStringField(INFCONTEXT *ctx, int fieldIndex, char *buffer, int size, unsigned *required)
{
	Line *l = line_of(ctx);
	if (!l || fieldIndex < 0 || fieldIndex > l->count) return fail(ERROR_INVALID_PARAMETER);
	return give(fieldIndex == 0 ? (l->key ? l->key : "") : l->fields[fieldIndex - 1], buffer, size, required);
}

/* The values of a line, joined by commas; the line is given by ctx or by handle, section, key. */
int SetupGetLineText(INFCONTEXT *ctx, void *infHandle, const char *section, const char *key,
	char *buffer, int size, unsigned *required)
{
	INFCONTEXT found;
	if (infHandle && section) {
		if (!SetupFindFirstLine(infHandle, section, key, &found)) return 0;
		ctx = &found;
	}
	Line *l = line_of(ctx);
	if (!l) return fail(ERROR_INVALID_PARAMETER);
	Buf b = {0};
	put(&b, "", 0);
	for (int i = 0; i < l->count; i++) {
		if (i) put(&b, ",", 1);
		put(&b, l->fields[i], strlen(l->fields[i]));
	}
	int r = give(b.s, buffer, size, required);
	free(b.s);
	return r;
}
