/*
 * Stand-in for Windows Installer's msi.dll on Linux: the entry points that Win32API.Modules.Msi calls,
 * handing on to libmsi from Debian's msitools. Handles are small integers indexing a table of libmsi objects.
 */
#include <stdint.h>
#include <stddef.h>

typedef struct _GError GError;
void *libmsi_database_new(const char *path, unsigned flags, const char *persist, GError **error);
void *libmsi_query_new(void *database, const char *query, GError **error);
int libmsi_query_execute(void *query, void *rec, GError **error);
void *libmsi_query_fetch(void *query, GError **error);
void *libmsi_record_new(unsigned count);
char *libmsi_record_get_string(const void *record, unsigned field);
void g_object_unref(void *object);
void g_free(void *mem);
void g_clear_error(GError **error);
uint16_t *g_utf8_to_utf16(const char *str, long len, long *read, long *written, GError **error);
char *g_utf16_to_utf8(const uint16_t *str, long len, long *read, long *written, GError **error);

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_OPEN_FAILED 110
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_BAD_QUERY_SYNTAX 1615
#define ERROR_FUNCTION_FAILED 1627
#define MAX_HANDLES 1024

static void *handles[MAX_HANDLES];

static int32_t add_handle(void *object)
{
    for (int i = 1; i < MAX_HANDLES; i++)
        if (!handles[i]) { handles[i] = object; return i; }
    g_object_unref(object);
    return 0;
}

static void *get_handle(int32_t h)
{
    return (h > 0 && h < MAX_HANDLES) ? handles[h] : NULL;
}

uint32_t MsiOpenDatabase(const char *path, intptr_t persist, int32_t *database)
{
    GError *error = NULL;
    void *db = libmsi_database_new(path, persist == 0 ? 1 : 0, NULL, &error);
    g_clear_error(&error);
    *database = db ? add_handle(db) : 0;
    return *database ? ERROR_SUCCESS : ERROR_OPEN_FAILED;
}

int32_t MsiDatabaseOpenViewW(int32_t database, const uint16_t *query, int32_t *view)
{
    void *db = get_handle(database);
    *view = 0;
    if (!db)
        return ERROR_INVALID_HANDLE;
    GError *error = NULL;
    char *sql = g_utf16_to_utf8(query, -1, NULL, NULL, NULL);
    void *q = libmsi_query_new(db, sql, &error);
    g_free(sql);
    g_clear_error(&error);
    *view = q ? add_handle(q) : 0;
    return *view ? ERROR_SUCCESS : ERROR_BAD_QUERY_SYNTAX;
}

int32_t MsiViewExecute(int32_t view, int32_t record)
{
    void *q = get_handle(view);
    if (!q)
        return ERROR_INVALID_HANDLE;
    GError *error = NULL;
    int ok = libmsi_query_execute(q, get_handle(record), &error);
    g_clear_error(&error);
    return ok ? ERROR_SUCCESS : ERROR_FUNCTION_FAILED;
}

uint32_t MsiViewFetch(int32_t view, int32_t *record)
{
    void *q = get_handle(view);
    *record = 0;
    if (!q)
        return ERROR_INVALID_HANDLE;
    GError *error = NULL;
    void *rec = libmsi_query_fetch(q, &error);
    g_clear_error(&error);
    if (!rec)
        return ERROR_NO_MORE_ITEMS;
    *record = add_handle(rec);
    return ERROR_SUCCESS;
}

int32_t MsiRecordGetString(int32_t record, int32_t field, uint16_t *buffer, int32_t *length)
{
    void *rec = get_handle(record);
    if (!rec)
        return ERROR_INVALID_HANDLE;
    char *value = libmsi_record_get_string(rec, (unsigned)field);
    long count = 0;
    uint16_t *wide = g_utf8_to_utf16(value ? value : "", -1, NULL, &count, NULL);
    g_free(value);
    int32_t result = ERROR_SUCCESS;
    if (!buffer || *length <= count) {
        if (buffer && *length > 0)
            buffer[0] = 0;
        result = ERROR_MORE_DATA;
    } else {
        for (long i = 0; i <= count; i++)
            buffer[i] = wide[i];
    }
    *length = (int32_t)count;
    g_free(wide);
    return result;
}

int32_t MsiCreateRecord(uint32_t count)
{
    return add_handle(libmsi_record_new(count));
}

uint32_t MsiCloseHandle(int32_t h)
{
    void *object = get_handle(h);
    if (!object)
        return ERROR_INVALID_HANDLE;
    g_object_unref(object);
    handles[h] = NULL;
    return ERROR_SUCCESS;
}
