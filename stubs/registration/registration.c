/* Stand-in for RegistrationProcessor.dll, called by ServiceToolLibrary/ActivationLogic/
 * ActivationProcessorWrapper.cs (both add-ins); built as libregistration.so.
 * GetActivationCode gives this machine's hardware code, derived from /etc/machine-id (else the
 * host name). DecodeResponse always refuses: it never accepts a licence. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

typedef void (*DecodeCallback)(int32_t cryptoStatusOK, int32_t result);

static uint64_t fnv1a(const char *s, uint64_t h) {
    for (; *s; s++) h = (h ^ (unsigned char)*s) * 0x100000001b3ULL;
    return h;
}

/* Writes "XXXX-XXXX-XXXX-XXXX" (20 bytes with the terminator) and returns its length. */
int32_t GetActivationCode(char *activationCode) {
    char id[256] = "";
    FILE *f = fopen("/etc/machine-id", "r");
    if (f) {
        if (!fgets(id, sizeof id, f)) id[0] = 0;
        fclose(f);
    }
    id[strcspn(id, "\r\n")] = 0;
    if (!id[0] && gethostname(id, sizeof id - 1) != 0) return 0;
    if (!id[0] || !activationCode) return 0;
    uint64_t h = fnv1a(id, fnv1a("ZENVIRA hardware code", 0xcbf29ce484222325ULL));
    return sprintf(activationCode, "%04X-%04X-%04X-%04X", (unsigned)(h >> 48), (unsigned)(h >> 32) & 0xFFFF,
                   (unsigned)(h >> 16) & 0xFFFF, (unsigned)h & 0xFFFF);
}

/* Refuses every response: the callback gets cryptoStatusOK false and result 1, and the
 * registration data file is not written. */
void DecodeResponse(const char *response, const char *activationCode, const char *serialNumber,
                    const uint16_t *dataFileName, DecodeCallback callback) {
    (void)response; (void)activationCode; (void)serialNumber; (void)dataFileName;
    if (callback) callback(0, 1);
}
