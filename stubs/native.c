/*
 * libnative.so - a stand-in, not the real thing. It replaces the C runtime, the C++ library,
 * OLE and the Windows APIs that src/Module1.cs calls through DllImport("native"), so that the
 * module runs on Mono under Linux. It holds only the entries that the module calls.
 *
 * The module keeps pointers in 32-bit fields (*(int*)p = (int)ptr). Every block that this
 * library hands out (new, malloc, SysAllocStringByteLen, streams, WinHttp handles) therefore
 * comes from one heap mapped at a low fixed address (below 2 GB), so every address fits those
 * fields. Pointer-sized slots that the module hands in (_iobuf** stream) are written as 32-bit
 * values. Wide characters are UTF-16, as on Windows.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <sys/mman.h>
#include <time.h>
#include <unistd.h>

typedef uint16_t wchar16;

/* ---- the low heap: first-fit over an address-ordered free list ---- */

#define HEAP_BASE 0x10000000UL
#define HEAP_SIZE (256UL << 20)
#define ALIGN 16

typedef struct block {
	uint32_t size;      /* bytes, header included */
	uint32_t next;      /* next free block, 0 at the end (free blocks only) */
	uint32_t pad[2];    /* keeps the blocks 16-byte aligned */
} block;

static pthread_mutex_t heap_lock = PTHREAD_MUTEX_INITIALIZER;
static uint32_t free_list;   /* the first free block, 0 when none */
static int heap_ready;

#define BLOCK(address) ((block *)(uintptr_t)(address))
#define ADDRESS(b) ((uint32_t)(uintptr_t)(b))

static void heap_init(void)
{
	void *base = mmap((void *)HEAP_BASE, HEAP_SIZE, PROT_READ | PROT_WRITE,
		MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
	if (base != (void *)HEAP_BASE)
		return;
	BLOCK(HEAP_BASE)->size = HEAP_SIZE;
	BLOCK(HEAP_BASE)->next = 0;
	free_list = HEAP_BASE;
	heap_ready = 1;
}

static void *heap_alloc(size_t size)
{
	size_t need = (size + sizeof(block) + ALIGN - 1) & ~(size_t)(ALIGN - 1);
	void *result = 0;
	if (size > HEAP_SIZE)
		return 0;
	pthread_mutex_lock(&heap_lock);
	if (!heap_ready)
		heap_init();
	for (uint32_t *link = &free_list; *link; link = &BLOCK(*link)->next) {
		block *b = BLOCK(*link);
		if (b->size < need)
			continue;
		if (b->size - need >= sizeof(block) + ALIGN) {
			block *rest = (block *)((char *)b + need);
			rest->size = b->size - (uint32_t)need;
			rest->next = b->next;
			b->size = (uint32_t)need;
			*link = ADDRESS(rest);
		} else {
			*link = b->next;
		}
		result = b + 1;
		break;
	}
	pthread_mutex_unlock(&heap_lock);
	if (!result)
		errno = ENOMEM;
	return result;
}

/* Returns a block to the address-ordered list, merging it with free neighbours. */
static void heap_free(void *pointer)
{
	block *b, *prev = 0, *next;
	if (!pointer)
		return;
	b = (block *)pointer - 1;
	pthread_mutex_lock(&heap_lock);
	next = BLOCK(free_list);
	while (next && next < b) {
		prev = next;
		next = BLOCK(next->next);
	}
	b->next = ADDRESS(next);
	if (next && (char *)b + b->size == (char *)next) {
		b->size += next->size;
		b->next = next->next;
	}
	if (prev) {
		prev->next = ADDRESS(b);
		if ((char *)prev + prev->size == (char *)b) {
			prev->size += b->size;
			prev->next = b->next;
		}
	} else {
		free_list = ADDRESS(b);
	}
	pthread_mutex_unlock(&heap_lock);
}

void *new(uint32_t size) { return heap_alloc(size ? size : 1); }
void delete(void *pointer) { heap_free(pointer); }
void *malloc(uint32_t size) { return heap_alloc(size ? size : 1); }
void free(void *pointer) { heap_free(pointer); }

/* ---- C runtime ---- */

int memmove_s(void *destination, uint32_t destinationSize, const void *source, uint32_t count)
{
	if (count == 0)
		return 0;
	if (!destination || !source) {
		if (destination)
			memset(destination, 0, destinationSize);
		return errno = EINVAL;
	}
	if (destinationSize < count) {
		memset(destination, 0, destinationSize);
		return errno = ERANGE;
	}
	memmove(destination, source, count);
	return 0;
}

void _invalid_parameter_noinfo(void)
{
	errno = EINVAL;
}

/* The per-process cookie is chosen once, when the library loads, so every caller sees the same. */
static uintptr_t cookie;

__attribute__((constructor)) static void choose_cookie(void)
{
	struct timespec now;
	clock_gettime(CLOCK_REALTIME, &now);
	cookie = ((uintptr_t)getpid() << 16) ^ (uintptr_t)now.tv_nsec ^ 0x5a5a5a5aUL;
	if (!cookie)
		cookie = 1;
}

void *_encode_pointer(void *pointer) { return (void *)((uintptr_t)pointer ^ cookie); }
void *_decode_pointer(void *pointer) { return (void *)((uintptr_t)pointer ^ cookie); }

int32_t InterlockedDecrement(int32_t *addend)
{
	return __sync_sub_and_fetch(addend, 1);
}

/* ---- streams: unbuffered, over a file descriptor ---- */

typedef struct stream {
	int fd;
	int eof;
	int error;
	uint32_t next;   /* the next open stream, for _cexit */
} stream;

static uint32_t open_streams;

static char *to_utf8(const wchar16 *text, char *out, size_t size)
{
	size_t n = 0;
	for (; *text && n + 4 < size; text++) {
		uint32_t c = *text;
		if (c >= 0xd800 && c < 0xdc00 && text[1] >= 0xdc00 && text[1] < 0xe000) {
			c = 0x10000 + ((c - 0xd800) << 10) + (text[1] - 0xdc00);
			text++;
		}
		if (c < 0x80) {
			out[n++] = (char)c;
		} else if (c < 0x800) {
			out[n++] = (char)(0xc0 | c >> 6);
			out[n++] = (char)(0x80 | (c & 0x3f));
		} else if (c < 0x10000) {
			out[n++] = (char)(0xe0 | c >> 12);
			out[n++] = (char)(0x80 | (c >> 6 & 0x3f));
			out[n++] = (char)(0x80 | (c & 0x3f));
		} else {
			out[n++] = (char)(0xf0 | c >> 18);
			out[n++] = (char)(0x80 | (c >> 12 & 0x3f));
			out[n++] = (char)(0x80 | (c >> 6 & 0x3f));
			out[n++] = (char)(0x80 | (c & 0x3f));
		}
	}
	out[n] = 0;
	return out;
}

int _wfopen_s(uint32_t *result, const wchar16 *fileName, const wchar16 *mode)
{
	char name[4096];
	int flags, fd, plus = 0;
	stream *s;
	if (!result || !fileName || !mode)
		return errno = EINVAL;
	*result = 0;
	for (const wchar16 *m = mode + 1; *m; m++)
		plus |= *m == '+';
	switch (mode[0]) {
	case 'r': flags = plus ? O_RDWR : O_RDONLY; break;
	case 'w': flags = (plus ? O_RDWR : O_WRONLY) | O_CREAT | O_TRUNC; break;
	case 'a': flags = (plus ? O_RDWR : O_WRONLY) | O_CREAT | O_APPEND; break;
	default: return errno = EINVAL;
	}
	fd = open(to_utf8(fileName, name, sizeof name), flags, 0666);
	if (fd < 0)
		return errno;
	s = heap_alloc(sizeof *s);
	if (!s) {
		close(fd);
		return errno = ENOMEM;
	}
	s->fd = fd;
	s->eof = s->error = 0;
	pthread_mutex_lock(&heap_lock);
	s->next = open_streams;
	open_streams = ADDRESS(s);
	pthread_mutex_unlock(&heap_lock);
	*result = ADDRESS(s);
	return 0;
}

uint32_t fread(void *buffer, uint32_t size, uint32_t count, stream *s)
{
	size_t total = (size_t)size * count, done = 0;
	if (!s || !buffer) {
		errno = EINVAL;
		return 0;
	}
	while (done < total) {
		ssize_t n = read(s->fd, (char *)buffer + done, total - done);
		if (n < 0 && errno == EINTR)
			continue;
		if (n < 0) {
			s->error = 1;
			break;
		}
		if (n == 0) {
			s->eof = 1;
			break;
		}
		done += (size_t)n;
	}
	return size ? (uint32_t)(done / size) : 0;
}

int fseek(stream *s, int32_t offset, int origin)
{
	if (!s || origin < 0 || origin > 2 || lseek(s->fd, offset, origin) < 0) {
		errno = EINVAL;
		return -1;
	}
	s->eof = 0;
	return 0;
}

int ferror(stream *s) { return s ? s->error : 0; }
int feof(stream *s) { return s ? s->eof : 0; }

/* Nothing is buffered, so a flush only has to reach the disk. */
int fflush(stream *s)
{
	if (!s)
		return 0;
	return fdatasync(s->fd) == 0 || errno == EINVAL ? 0 : -1;
}

int fclose(stream *s)
{
	int result;
	if (!s) {
		errno = EINVAL;
		return -1;
	}
	pthread_mutex_lock(&heap_lock);
	for (uint32_t *link = &open_streams; *link; link = &((stream *)(uintptr_t)*link)->next) {
		if (*link == ADDRESS(s)) {
			*link = s->next;
			break;
		}
	}
	pthread_mutex_unlock(&heap_lock);
	result = close(s->fd);
	heap_free(s);
	return result == 0 ? 0 : -1;
}

/* Flushes every open stream; the process goes on. */
void _cexit(void)
{
	pthread_mutex_lock(&heap_lock);
	for (uint32_t s = open_streams; s; s = ((stream *)(uintptr_t)s)->next)
		fdatasync(((stream *)(uintptr_t)s)->fd);
	pthread_mutex_unlock(&heap_lock);
}

int DeleteFileW(const wchar16 *fileName)
{
	char name[4096];
	if (!fileName) {
		errno = EINVAL;
		return 0;
	}
	return unlink(to_utf8(fileName, name, sizeof name)) == 0;
}

/* ---- std::wstring and std::string in the 28-byte layout: buffer or heap address at 4,
   length at 20, capacity at 24; the inline buffer holds 16 bytes ---- */

typedef struct text {
	uint32_t proxy;
	union {
		char bytes[16];
		uint32_t address;
	} u;
	uint32_t length;
	uint32_t capacity;
} text;

static char *text_data(text *t, size_t unit)
{
	return t->capacity < 16 / unit ? t->u.bytes : (char *)(uintptr_t)t->u.address;
}

static void text_init(text *t, size_t unit)
{
	memset(t, 0, sizeof *t);
	t->capacity = 16 / unit - 1;
}

static void text_release(text *t, size_t unit)
{
	if (t->capacity >= 16 / unit)
		heap_free((void *)(uintptr_t)t->u.address);
	text_init(t, unit);
}

/* Makes room for count units, keeping the content. */
static int text_grow(text *t, uint32_t count, size_t unit)
{
	uint32_t capacity = count | (uint32_t)(16 / unit - 1);
	char *data;
	if (count <= t->capacity)
		return 1;
	data = heap_alloc(((size_t)capacity + 1) * unit);
	if (!data)
		return 0;
	memcpy(data, text_data(t, unit), ((size_t)t->length + 1) * unit);
	if (t->capacity >= 16 / unit)
		heap_free((void *)(uintptr_t)t->u.address);
	t->u.address = ADDRESS(data);
	t->capacity = capacity;
	return 1;
}

/* Sets the content to count units from source, which may lie inside t itself (then no room
   has to be made). */
static void text_set(text *t, const void *source, uint32_t count, size_t unit)
{
	if (!text_grow(t, count, unit))
		return;
	memmove(text_data(t, unit), source, (size_t)count * unit);
	t->length = count;
	memset(text_data(t, unit) + (size_t)count * unit, 0, unit);
}

static uint32_t wide_length(const wchar16 *s)
{
	uint32_t n = 0;
	while (s[n])
		n++;
	return n;
}

#define W sizeof(wchar16)

text *ConstructValue(text *target, text *source)
{
	text_init(target, W);
	text_set(target, text_data(source, W), source->length, W);
	return target;
}

text *ConstructValueFromText(text *target, const wchar16 *value)
{
	text_init(target, W);
	text_set(target, value, wide_length(value), W);
	return target;
}

void DestroyValue(text *target) { text_release(target, W); }

text *AssignValue(text *target, text *source)
{
	if (target != source)
		text_set(target, text_data(source, W), source->length, W);
	return target;
}

void SwapValues(text *left, text *right)
{
	text swap = *left;
	*left = *right;
	*right = swap;
}

wchar16 *ValueCStr(text *target) { return (wchar16 *)text_data(target, W); }
uint32_t ValueLength(text *target) { return target->length; }

wchar16 *CharAt(text *target, uint32_t index)
{
	if (index > target->length)
		_invalid_parameter_noinfo();
	return (wchar16 *)text_data(target, W) + index;
}

text *AppendChar(text *target, wchar16 value)
{
	wchar16 *data;
	if (!text_grow(target, target->length + 1, W))
		return target;
	data = (wchar16 *)text_data(target, W);
	data[target->length++] = value;
	data[target->length] = 0;
	return target;
}

text *AssignRange(text *target, text *source, uint32_t offset, uint32_t count)
{
	if (offset > source->length) {
		_invalid_parameter_noinfo();
		return target;
	}
	if (count > source->length - offset)
		count = source->length - offset;
	text_set(target, (wchar16 *)text_data(source, W) + offset, count, W);
	return target;
}

text *ConstructNarrowStringFromText(text *target, const char *value)
{
	text_init(target, 1);
	text_set(target, value, (uint32_t)strlen(value), 1);
	return target;
}

void DestroyNarrowString(text *target) { text_release(target, 1); }
char *NarrowStringCStr(text *target) { return text_data(target, 1); }

/* ---- OLE: a BSTR is preceded by its byte length in 4 bytes ---- */

wchar16 *SysAllocStringByteLen(const char *value, uint32_t length)
{
	char *block = heap_alloc((size_t)length + 4 + 2 * W);
	if (!block)
		return 0;
	*(uint32_t *)block = length;
	if (value)
		memcpy(block + 4, value, length);
	memset(block + 4 + length, 0, 2 * W);
	return (wchar16 *)(block + 4);
}

uint32_t SysStringByteLen(wchar16 *value)
{
	return value ? *(uint32_t *)((char *)value - 4) : 0;
}

void SysFreeString(wchar16 *value)
{
	if (value)
		heap_free((char *)value - 4);
}

#define VT_EMPTY 0
#define VT_BSTR 8

/* VARIANT: the type at 0, the value at 8. */
int32_t VariantClear(void *variant)
{
	uint16_t *type = variant;
	if (*type == VT_BSTR)
		SysFreeString((wchar16 *)(uintptr_t)*(uint32_t *)((char *)variant + 8));
	*type = VT_EMPTY;
	return 0;
}

/* ---- WinHttp: a handle is a heap block; no request is ever made ---- */

void *WinHttpOpen(const wchar16 *agent, uint32_t accessType, const wchar16 *proxyName,
	const wchar16 *proxyBypass, uint32_t flags)
{
	uint32_t *handle = heap_alloc(2 * sizeof(uint32_t));
	if (handle) {
		handle[0] = accessType;
		handle[1] = flags;
	}
	return handle;
}

int WinHttpCloseHandle(void *handle)
{
	if (!handle) {
		errno = EINVAL;
		return 0;
	}
	heap_free(handle);
	return 1;
}
