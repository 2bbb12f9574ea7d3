/* Stand-in for coredll.dll, the Windows CE system library of the device, built as libcoredll.so
   beside each exe (Mono finds it for "coredll.dll" and "coredll"). Only the functions the code calls.
   There is no task bar to find. The clock is this machine's clock plus the offset that the last
   SetLocalTime set, with daylight time on or off as the last SetDaylightTime said; both are kept in
   the file $TMPDIR/coredll-clock (TMPDIR defaults to /tmp) so that separate processes share them.
   This machine's clock is never changed. */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>

typedef struct {
	unsigned short wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

static void clock_file(char *path, size_t n)
{
	const char *dir = getenv("TMPDIR");
	snprintf(path, n, "%s/coredll-clock", dir && *dir ? dir : "/tmp");
}

/* offset in ms of the device's local clock from this machine's; dst 0 shows standard time */
static void load(long long *offset, int *dst)
{
	char path[4096];
	FILE *f;
	*offset = 0;
	*dst = 1;
	clock_file(path, sizeof path);
	f = fopen(path, "r");
	if (f) {
		if (fscanf(f, "%lld %d", offset, dst) != 2) { *offset = 0; *dst = 1; }
		fclose(f);
	}
}

static int save(long long offset, int dst)
{
	char path[4096], tmp[4200];
	FILE *f;
	clock_file(path, sizeof path);
	snprintf(tmp, sizeof tmp, "%s.%d", path, (int)getpid());
	f = fopen(tmp, "w");
	if (!f) return 0;
	fprintf(f, "%lld %d\n", offset, dst);
	if (fclose(f) != 0) return 0;
	return rename(tmp, path) == 0;
}

/* this machine's local time, as ms since 1970 of the same wall-clock fields read as UTC */
static long long host_local_ms(int dst)
{
	struct timespec ts;
	struct tm tm, fields;
	time_t t;
	long long ms;
	clock_gettime(CLOCK_REALTIME, &ts);
	t = ts.tv_sec;
	localtime_r(&t, &tm);
	fields = tm; /* timegm clears tm_isdst and tm_gmtoff */
	ms = (long long)timegm(&fields) * 1000 + ts.tv_nsec / 1000000;
	if (!dst && tm.tm_isdst > 0) {
		/* standard time: the smaller UTC offset of January and July of this year */
		struct tm jan = tm, jul = tm, a, b;
		time_t tj, tl;
		long stdoff;
		jan.tm_mon = 0; jul.tm_mon = 6; jan.tm_mday = jul.tm_mday = 1; jan.tm_isdst = jul.tm_isdst = -1;
		tj = mktime(&jan); tl = mktime(&jul);
		localtime_r(&tj, &a); localtime_r(&tl, &b);
		stdoff = a.tm_gmtoff < b.tm_gmtoff ? a.tm_gmtoff : b.tm_gmtoff;
		ms -= (long long)(tm.tm_gmtoff - stdoff) * 1000;
	}
	return ms;
}

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
	return NULL;
}

int ShowWindow(void *hwnd, int nCmdShow)
{
	return 0;
}

void GetLocalTime(SYSTEMTIME *st)
{
	long long offset, ms;
	int dst;
	time_t t;
	struct tm tm;
	load(&offset, &dst);
	ms = host_local_ms(dst) + offset;
	t = (time_t)(ms / 1000);
	gmtime_r(&t, &tm);
	st->wYear = tm.tm_year + 1900;
	st->wMonth = tm.tm_mon + 1;
	st->wDayOfWeek = tm.tm_wday;
	st->wDay = tm.tm_mday;
	st->wHour = tm.tm_hour;
	st->wMinute = tm.tm_min;
	st->wSecond = tm.tm_sec;
	st->wMilliseconds = ms % 1000;
}

int SetLocalTime(const SYSTEMTIME *st)
{
	long long offset, target;
	int dst;
	struct tm tm;
	if (st->wMonth < 1 || st->wMonth > 12 || st->wDay < 1 || st->wDay > 31 || st->wHour > 23
		|| st->wMinute > 59 || st->wSecond > 59 || st->wMilliseconds > 999)
		return 0;
	memset(&tm, 0, sizeof tm);
	tm.tm_year = st->wYear - 1900;
	tm.tm_mon = st->wMonth - 1;
	tm.tm_mday = st->wDay;
	tm.tm_hour = st->wHour;
	tm.tm_min = st->wMinute;
	tm.tm_sec = st->wSecond;
	target = (long long)timegm(&tm) * 1000 + st->wMilliseconds;
	load(&offset, &dst);
	return save(target - host_local_ms(dst), dst);
}

int SetDaylightTime(unsigned int dst)
{
	long long offset;
	int old;
	load(&offset, &old);
	return save(offset, dst != 0);
}

/* A reboot state ends this program at once, as a reboot of the device would. */
#define POWER_STATE_RESET 0x00800000
int SetSystemPowerState(const char *psState, int StateFlags, int Options)
{
	if ((StateFlags & POWER_STATE_RESET) || (psState && strcasestr(psState, "reboot")))
		_exit(0);
	return 0;
}
