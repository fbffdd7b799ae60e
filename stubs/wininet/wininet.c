/* Stand-in for Windows' wininet.dll: InternetQueryOption(INTERNET_OPTION_PROXY) from http_proxy/no_proxy. */
#include <errno.h>
#include <stdlib.h>
#include <string.h>

typedef struct { unsigned int dwAccessType; char *lpszProxy; char *lpszProxyBypass; } INTERNET_PROXY_INFO;

static const char *env(const char *a, const char *b) { const char *v = getenv(a); return v && *v ? v : (v = getenv(b)) && *v ? v : NULL; }

/* Copies s into *pos as a WinINet list: no "http://" prefix, no trailing '/', ',' becomes ';'. */
static char *put(char **pos, const char *s) {
    char *d = *pos, *r = d;
    if (!s) return NULL;
    if (strstr(s, "://")) s = strstr(s, "://") + 3;
    for (; *s; s++) *d++ = *s == ',' ? ';' : *s;
    if (d > r && d[-1] == '/') d--;
    *d++ = 0;
    *pos = d;
    return r;
}

int InternetQueryOption(void *hInternet, unsigned int dwOption, void *lpBuffer, unsigned int *lpdwBufferLength) {
    const char *proxy = env("http_proxy", "HTTP_PROXY"), *bypass = proxy ? env("no_proxy", "NO_PROXY") : NULL;
    unsigned int need = sizeof(INTERNET_PROXY_INFO) + (proxy ? strlen(proxy) + 1 : 0) + (bypass ? strlen(bypass) + 1 : 0);
    INTERNET_PROXY_INFO *info = lpBuffer;
    char *pos;
    if (dwOption != 38) { errno = 12009; return 0; }  /* ERROR_INTERNET_INVALID_OPTION */
    if (!lpBuffer || *lpdwBufferLength < need) { *lpdwBufferLength = need; errno = 122; return 0; }  /* ERROR_INSUFFICIENT_BUFFER */
    pos = (char *)(info + 1);
    info->dwAccessType = proxy ? 3 : 1;  /* INTERNET_OPEN_TYPE_PROXY : INTERNET_OPEN_TYPE_DIRECT */
    info->lpszProxy = put(&pos, proxy);
    info->lpszProxyBypass = put(&pos, bypass);
    *lpdwBufferLength = pos - (char *)lpBuffer;
    return 1;
}
