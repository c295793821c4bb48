/*
 * Stand-in for Windows' Crypt32.dll data protection (CryptProtectData, CryptUnprotectData), which
 * this platform lacks. It is a protection of its own: the data is enciphered with a key stream
 * drawn from the entropy bytes and the scope (this machine with CRYPTPROTECT_LOCAL_MACHINE, else
 * this user), and carries a tag over both, so other entropy, another scope or data it did not
 * make fails to unprotect. CRYPTPROTECT_UI_FORBIDDEN is honoured: it never prompts.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct { int cbData; unsigned char *pbData; } DATA_BLOB;

#define CRYPTPROTECT_UI_FORBIDDEN 0x1
#define CRYPTPROTECT_LOCAL_MACHINE 0x4
static const unsigned char MAGIC[4] = { 'G', 'L', 'd', 'p' };

static uint64_t fnv1a(uint64_t h, const unsigned char *p, size_t n)
{
    for (size_t i = 0; i < n; i++) { h ^= p[i]; h *= 1099511628211ULL; }
    return h;
}

/* the key for a scope: this machine's id, or this user's id */
static uint64_t scope_key(int flags, const DATA_BLOB *entropy)
{
    char id[128] = "";
    if (flags & CRYPTPROTECT_LOCAL_MACHINE) {
        FILE *f = fopen("/etc/machine-id", "r");
        if (!f || !fgets(id, sizeof id, f)) gethostname(id, sizeof id - 1);
        if (f) fclose(f);
    } else {
        snprintf(id, sizeof id, "uid:%u", (unsigned)getuid());
    }
    uint64_t h = fnv1a(14695981039346656037ULL, (const unsigned char *)id, strlen(id));
    if (entropy && entropy->cbData > 0) h = fnv1a(h ^ 0xA5A5A5A5ULL, entropy->pbData, (size_t)entropy->cbData);
    return h;
}

static void keystream_xor(unsigned char *p, size_t n, uint64_t x)
{
    for (size_t i = 0; i < n; i++) {
        x ^= x << 13; x ^= x >> 7; x ^= x << 17;
        p[i] ^= (unsigned char)(x >> 32);
    }
}

int CryptProtectData(DATA_BLOB *in, const void *descr, DATA_BLOB *entropy, void *reserved, void *prompt,
                     int flags, DATA_BLOB *out)
{
    (void)descr; (void)reserved; (void)prompt;
    if (!in || !out || in->cbData < 0) return 0;
    uint64_t key = scope_key(flags, entropy);
    uint64_t tag = fnv1a(key, in->pbData, (size_t)in->cbData);
    size_t n = 4 + 4 + 8 + (size_t)in->cbData;
    unsigned char *blob = malloc(n);
    memcpy(blob, MAGIC, 4);
    memcpy(blob + 4, &flags, 4);
    memcpy(blob + 8, &tag, 8);
    memcpy(blob + 16, in->pbData, (size_t)in->cbData);
    keystream_xor(blob + 16, (size_t)in->cbData, key ^ tag);
    out->pbData = blob;
    out->cbData = (int)n;
    return 1;
}

int CryptUnprotectData(DATA_BLOB *in, const void *descr, DATA_BLOB *entropy, void *reserved, void *prompt,
                       int flags, DATA_BLOB *out)
{
    (void)descr; (void)reserved; (void)prompt; (void)flags;
    if (!in || !out || in->cbData < 16 || memcmp(in->pbData, MAGIC, 4) != 0) return 0;
    int stored_flags;
    uint64_t tag;
    memcpy(&stored_flags, in->pbData + 4, 4);
    memcpy(&tag, in->pbData + 8, 8);
    uint64_t key = scope_key(stored_flags, entropy);
    size_t n = (size_t)in->cbData - 16;
    unsigned char *plain = malloc(n ? n : 1);
    memcpy(plain, in->pbData + 16, n);
    keystream_xor(plain, n, key ^ tag);
    if (fnv1a(key, plain, n) != tag) { free(plain); return 0; }
    out->pbData = plain;
    out->cbData = (int)n;
    return 1;
}
