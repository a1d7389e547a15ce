/*
 * Stands in for WinInet (Wininet.dll) as LibWeb's Wininetwrapper calls it: a native
 * libWininet.so with InternetSetOption and InternetQueryOption, process-wide options only.
 * InternetSetOption keeps the value bytes it is given for an option (a call without a buffer is
 * a notice such as SETTINGS_CHANGED or REFRESH and only succeeds). InternetQueryOption answers
 * as WinInet does: with a buffer too small (or none) it fails and reports the size needed in
 * *len; otherwise it copies the value and sets *len to its size. An option never set holds a
 * 4-byte zero, the default of WinInet's DWORD options.
 */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

typedef struct option {
	int id;
	int len;
	unsigned char *value;
	struct option *next;
} option;

static option *options;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static option *find(int id)
{
	option *o;
	for (o = options; o != NULL; o = o->next)
		if (o->id == id)
			return o;
	return NULL;
}

int InternetSetOption(void *hInternet, int dwOption, void *lpBuffer, int dwBufferLength)
{
	option *o;
	unsigned char *copy;
	(void)hInternet;
	if (lpBuffer == NULL || dwBufferLength <= 0)
		return 1;
	copy = malloc(dwBufferLength);
	if (copy == NULL)
		return 0;
	memcpy(copy, lpBuffer, dwBufferLength);
	pthread_mutex_lock(&lock);
	o = find(dwOption);
	if (o == NULL) {
		o = calloc(1, sizeof(option));
		if (o == NULL) {
			pthread_mutex_unlock(&lock);
			free(copy);
			return 0;
		}
		o->id = dwOption;
		o->next = options;
		options = o;
	}
	free(o->value);
	o->value = copy;
	o->len = dwBufferLength;
	pthread_mutex_unlock(&lock);
	return 1;
}

int InternetQueryOption(void *hInternet, int dwOption, void *lpBuffer, int *lpdwBufferLength)
{
	static const unsigned char zero[4];
	const unsigned char *value = zero;
	int len = sizeof(zero);
	int ok = 0;
	option *o;
	(void)hInternet;
	if (lpdwBufferLength == NULL)
		return 0;
	pthread_mutex_lock(&lock);
	o = find(dwOption);
	if (o != NULL) {
		value = o->value;
		len = o->len;
	}
	if (lpBuffer != NULL && *lpdwBufferLength >= len) {
		memcpy(lpBuffer, value, len);
		ok = 1;
	}
	*lpdwBufferLength = len;
	pthread_mutex_unlock(&lock);
	return ok;
}
