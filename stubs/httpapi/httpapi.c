/*
 * Stand-in for Windows' HTTP.sys configuration API (httpapi.dll), which the REST configuration API service
 * calls to bind its server certificate to its HTTPS port. Mono maps httpapi.dll to this libhttpapi.so.
 * Only the SSL certificate bindings (HttpServiceConfigSslCertInfo) are kept, one file per port in
 * $HOME/.config/.mono/httpapi/<port>.binding (application id, then the certificate hash), with HTTP.sys's
 * answers: FileNotFound without a binding, AlreadyExists on a second set, InsufficientBuffer with the
 * needed length when the caller's buffer is too small. On a set, the certificate with that hash is taken
 * from the store $HTTPAPI_CERT_STORE (default $HOME/.config/.mono/httpapi/certs: <HASH>.cer and
 * <HASH>.pvk, written by the repo's certificate script) and copied to where Mono's HttpListener reads
 * the certificate for a port ($HOME/.config/.mono/httplistener/<port>.cer and .pvk).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define NO_ERROR 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ALREADY_EXISTS 183
#define SSL_CERT_INFO 1
#define MAX_HASH 64

typedef struct { uint16_t major, minor; } HTTPAPI_VERSION;
typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
typedef struct { uint16_t family; uint8_t data[14]; } SOCKADDR;
typedef struct { SOCKADDR *pIpPort; } SSL_KEY;
typedef struct {
    int32_t SslHashLength;
    uint8_t *pSslHash;
    GUID AppId;
    void *pSslCertStoreName;
    uint32_t DefaultCertCheckMode;
    int32_t DefaultRevocationFreshnessTime;
    int32_t DefaultRevocationUrlRetrievalTimeout;
    void *pDefaultSslCtlIdentifier;
    void *pDefaultSslCtlStoreName;
    uint32_t DefaultFlags;
} SSL_PARAM;
typedef struct { SSL_KEY KeyDesc; SSL_PARAM ParamDesc; } SSL_SET;
typedef struct { int32_t QueryDesc; SSL_KEY KeyDesc; uint32_t dwToken; } SSL_QUERY;

static int port_of(const SSL_KEY *key)
{
    return key && key->pIpPort ? (key->pIpPort->data[0] << 8) | key->pIpPort->data[1] : -1;
}

static void home_path(char *out, size_t size, const char *dir, int port, const char *ext)
{
    const char *home = getenv("HOME");
    snprintf(out, size, "%s/.config/.mono/%s/%d%s", home ? home : ".", dir, port, ext);
}

static void make_dirs(const char *path)
{
    char copy[1024];
    snprintf(copy, sizeof copy, "%s", path);
    for (char *p = copy + 1; *p; p++)
        if (*p == '/') { *p = 0; mkdir(copy, 0700); *p = '/'; }
}

static int copy_file(const char *from, const char *to)
{
    FILE *in = fopen(from, "rb"), *out;
    char buffer[4096];
    size_t n;
    if (!in)
        return -1;
    make_dirs(to);
    out = fopen(to, "wb");
    if (!out) { fclose(in); return -1; }
    while ((n = fread(buffer, 1, sizeof buffer, in)) > 0)
        fwrite(buffer, 1, n, out);
    fclose(in);
    fclose(out);
    return 0;
}

/* Reads a binding: returns the hash length, or -1 when the port has none. */
static int read_binding(int port, GUID *app_id, uint8_t *hash)
{
    char path[1024];
    FILE *file;
    int length;
    home_path(path, sizeof path, "httpapi", port, ".binding");
    if (!(file = fopen(path, "rb")))
        return -1;
    length = fread(app_id, sizeof *app_id, 1, file) == 1 ? (int)fread(hash, 1, MAX_HASH, file) : -1;
    fclose(file);
    return length;
}

uint32_t HttpInitialize(HTTPAPI_VERSION version, uint32_t flags, void *reserved)
{
    (void)flags; (void)reserved;
    return version.major >= 1 ? NO_ERROR : ERROR_INVALID_PARAMETER;
}

uint32_t HttpSetServiceConfiguration(void *handle, int32_t config_id, SSL_SET *set, int32_t length, void *overlapped)
{
    char path[1024], store[1024], from[1200], to[1024];
    const char *store_env = getenv("HTTPAPI_CERT_STORE"), *home = getenv("HOME");
    GUID app_id;
    uint8_t hash[MAX_HASH];
    FILE *file;
    int port = set ? port_of(&set->KeyDesc) : -1;
    (void)handle; (void)overlapped;
    if (config_id != SSL_CERT_INFO || port < 0 || length < (int32_t)sizeof *set
        || set->ParamDesc.SslHashLength <= 0 || set->ParamDesc.SslHashLength > MAX_HASH)
        return ERROR_INVALID_PARAMETER;
    if (read_binding(port, &app_id, hash) >= 0)
        return ERROR_ALREADY_EXISTS;

    snprintf(store, sizeof store, "%s", store_env ? store_env : "");
    if (!store_env)
        snprintf(store, sizeof store, "%s/.config/.mono/httpapi/certs", home ? home : ".");
    char hex[2 * MAX_HASH + 1];
    for (int i = 0; i < set->ParamDesc.SslHashLength; i++)
        sprintf(hex + 2 * i, "%02X", set->ParamDesc.pSslHash[i]);
    const char *extensions[] = { ".cer", ".pvk" };
    for (int i = 0; i < 2; i++) {
        snprintf(from, sizeof from, "%s/%s%s", store, hex, extensions[i]);
        home_path(to, sizeof to, "httplistener", port, extensions[i]);
        if (copy_file(from, to) != 0)
            return ERROR_FILE_NOT_FOUND; /* no certificate with that hash in the store */
    }

    home_path(path, sizeof path, "httpapi", port, ".binding");
    make_dirs(path);
    if (!(file = fopen(path, "wb")))
        return ERROR_INVALID_PARAMETER;
    fwrite(&set->ParamDesc.AppId, sizeof(GUID), 1, file);
    fwrite(set->ParamDesc.pSslHash, 1, set->ParamDesc.SslHashLength, file);
    fclose(file);
    return NO_ERROR;
}

uint32_t HttpQueryServiceConfiguration(void *handle, int32_t config_id, SSL_QUERY *query, int32_t query_length,
                                       uint8_t *output, int32_t output_length, int32_t *return_length, void *overlapped)
{
    GUID app_id;
    uint8_t hash[MAX_HASH];
    int port = query ? port_of(&query->KeyDesc) : -1, hash_length;
    int32_t needed;
    (void)handle; (void)overlapped;
    if (config_id != SSL_CERT_INFO || port < 0 || query_length < (int32_t)sizeof *query || query->QueryDesc != 0)
        return ERROR_INVALID_PARAMETER;
    if ((hash_length = read_binding(port, &app_id, hash)) < 0)
        return ERROR_FILE_NOT_FOUND;

    needed = sizeof(SSL_SET) + sizeof(SOCKADDR) + hash_length;
    if (return_length)
        *return_length = needed;
    if (!output || output_length < needed)
        return ERROR_INSUFFICIENT_BUFFER;

    /* The record, then the address and the hash it points to, in the caller's buffer. */
    SSL_SET *set = (SSL_SET *)output;
    SOCKADDR *address = (SOCKADDR *)(output + sizeof(SSL_SET));
    memset(output, 0, needed);
    *address = *query->KeyDesc.pIpPort;
    memcpy(output + sizeof(SSL_SET) + sizeof(SOCKADDR), hash, hash_length);
    set->KeyDesc.pIpPort = address;
    set->ParamDesc.SslHashLength = hash_length;
    set->ParamDesc.pSslHash = output + sizeof(SSL_SET) + sizeof(SOCKADDR);
    set->ParamDesc.AppId = app_id;
    return NO_ERROR;
}

uint32_t HttpDeleteServiceConfiguration(void *handle, int32_t config_id, SSL_SET *set, int32_t length, void *overlapped)
{
    char path[1024];
    GUID app_id;
    uint8_t hash[MAX_HASH];
    int port = set ? port_of(&set->KeyDesc) : -1;
    (void)handle; (void)overlapped;
    if (config_id != SSL_CERT_INFO || port < 0 || length < (int32_t)sizeof(SSL_KEY))
        return ERROR_INVALID_PARAMETER;
    if (read_binding(port, &app_id, hash) < 0)
        return ERROR_FILE_NOT_FOUND;
    home_path(path, sizeof path, "httpapi", port, ".binding");
    remove(path);
    home_path(path, sizeof path, "httplistener", port, ".cer");
    remove(path);
    home_path(path, sizeof path, "httplistener", port, ".pvk");
    remove(path);
    return NO_ERROR;
}
