/* Stand-in for Windows' WinSCard.dll, built as libWinSCard.so for Mono's DllImport("WinSCard.dll").
   It takes the pointer-sized handles, 32-bit lengths and SCARD_IO_REQUEST of MIREVIK.PCSC.WinsCard, converts
   them to libpcsclite's types (long handles and DWORDs on 64-bit Linux) and calls libpcsclite.so.1 through
   dlopen/dlsym. SCardState, which libpcsclite lacks, answers from SCardStatus with Windows' values. */
#include <dlfcn.h>
#include <stdint.h>

typedef long LONG;
typedef unsigned long DWORD;
typedef struct { DWORD dwProtocol; DWORD cbPciLength; } IO_REQUEST;
typedef struct { uint32_t dwProtocol; uint32_t cbPciLength; } WIN_IO_REQUEST;

static void *fn(const char *name)
{
    static void *lib;
    if (!lib)
        lib = dlopen("libpcsclite.so.1", RTLD_NOW);
    return lib ? dlsym(lib, name) : 0;
}

#define NO_SERVICE 0x8010001DU

uint32_t SCardEstablishContext(uint32_t scope, int32_t r1, int32_t r2, LONG *context)
{
    LONG (*f)(DWORD, void *, void *, LONG *) = fn("SCardEstablishContext");
    return f ? f(scope, 0, 0, context) : NO_SERVICE;
}

uint32_t SCardReleaseContext(LONG context)
{
    LONG (*f)(LONG) = fn("SCardReleaseContext");
    return f ? f(context) : NO_SERVICE;
}

uint32_t SCardListReaders(LONG context, const char *groups, char *readers, int32_t *size)
{
    LONG (*f)(LONG, const char *, char *, DWORD *) = fn("SCardListReaders");
    DWORD n = *size;
    uint32_t rv = f ? f(context, groups, readers, &n) : NO_SERVICE;
    *size = n;
    return rv;
}

uint32_t SCardConnect(LONG context, const char *reader, uint32_t share, uint32_t protocols, LONG *card, uint32_t *active)
{
    LONG (*f)(LONG, const char *, DWORD, DWORD, LONG *, DWORD *) = fn("SCardConnect");
    DWORD p = 0;
    uint32_t rv = f ? f(context, reader, share, protocols, card, &p) : NO_SERVICE;
    *active = p;
    return rv;
}

uint32_t SCardDisconnect(LONG card, uint32_t disposition)
{
    LONG (*f)(LONG, DWORD) = fn("SCardDisconnect");
    return f ? f(card, disposition) : NO_SERVICE;
}

uint32_t SCardState(LONG card, uint32_t *state, uint32_t *protocol, unsigned char *atr, int32_t *atrlen)
{
    LONG (*f)(LONG, char *, DWORD *, DWORD *, DWORD *, unsigned char *, DWORD *) = fn("SCardStatus");
    char name[256];
    DWORD namelen = sizeof name, st = 0, p = 0, n = *atrlen;
    uint32_t rv = f ? f(card, name, &namelen, &st, &p, atr, &n) : NO_SERVICE;
    /* libpcsclite's state is a set of bits, SCARD_UNKNOWN 0x01 up to SCARD_SPECIFIC 0x40. */
    *state = 0;
    for (int i = 1; i <= 6; i++)
        if (st >> i & 1)
            *state = i;
    *protocol = p;
    *atrlen = n;
    return rv;
}

uint32_t SCardTransmit(LONG card, const WIN_IO_REQUEST *send, const unsigned char *sendbuf, int32_t sendlen,
                       void *recv, unsigned char *recvbuf, int32_t *recvlen)
{
    LONG (*f)(LONG, const IO_REQUEST *, const unsigned char *, DWORD, IO_REQUEST *, unsigned char *, DWORD *) = fn("SCardTransmit");
    IO_REQUEST pci = { send->dwProtocol, sizeof pci };
    DWORD n = *recvlen;
    uint32_t rv = f ? f(card, &pci, sendbuf, sendlen, 0, recvbuf, &n) : NO_SERVICE;
    *recvlen = n;
    return rv;
}

uint32_t SCardGetAttrib(LONG card, int32_t id, unsigned char *attr, int32_t *len)
{
    LONG (*f)(LONG, DWORD, unsigned char *, DWORD *) = fn("SCardGetAttrib");
    DWORD n = *len;
    uint32_t rv = f ? f(card, id, attr, &n) : NO_SERVICE;
    *len = n;
    return rv;
}
