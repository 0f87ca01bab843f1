/* Stand-in for PrintHook.dll, which patches Office printing for AlraLio/Printing/PrintingHook.cs;
 * built as libprinthook.so. ZenviraHookPatch keeps the two callbacks and ZenviraHookUnpatch drops
 * them. ZenviraHookSimulatePrint plays Office printing from the host's side. Strings are UTF-16,
 * as the callbacks' LPWStr parameters take them. */
#include <stdint.h>

typedef int (*ShouldLetMicrosoftPrint)(const uint16_t *driver, const uint16_t *device);
typedef void (*HandlePrint)(const uint16_t *driver, const uint16_t *device, const void *devModeW,
                            uint32_t devModeWSize, const uint16_t *printToFilename);

static ShouldLetMicrosoftPrint shouldLetPrint;
static HandlePrint handlePrint;

void ZenviraHookPatch(ShouldLetMicrosoftPrint shouldLet, HandlePrint print) {
    shouldLetPrint = shouldLet;
    handlePrint = print;
}

void ZenviraHookUnpatch(void) {
    shouldLetPrint = 0;
    handlePrint = 0;
}

/* Office is about to print: asks the should-let-print callback and, when told no, hands the job
 * to the print callback. Returns 1 when Office prints itself (also with no callbacks set), 0 when
 * the add-in took the job. */
int32_t ZenviraHookSimulatePrint(const uint16_t *driver, const uint16_t *device, const void *devModeW,
                                 uint32_t devModeWSize, const uint16_t *printToFilename) {
    if (!shouldLetPrint || shouldLetPrint(driver, device)) return 1;
    if (handlePrint) handlePrint(driver, device, devModeW, devModeWSize, printToFilename);
    return 0;
}
