/* Stand-in for Twilight.dll, the update checker called by TwilightPlugin/Twilight.cs; built as
 * libtwilight.so. It keeps what TwilightInitialize gets; there is no update server, so
 * TwilightCheckForUpdates reports through the debugging callback that no update was found. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* TwilightInitParams as Twilight.cs lays it out */
typedef struct {
    uint32_t Size;
    const char *AppcastUrl;
    void *CallbackCookie;
    int (*ApplicationBusyCallback)(void *userState);
    void (*UpdateCheckFinishedCallback)(void *userState);
    int32_t MainWindow;
    void *ApplicationIcon;
    uint16_t PreferredLanguage;
    uint16_t Padding1;
    void (*DebuggingCallback)(const char *message);
    const char *ApplicationPath;
} TwilightInitParams;

static TwilightInitParams params;
static char *appcastUrl, *applicationPath;
static int initialized;

static char *copy(const char *s) { return s ? strcpy(malloc(strlen(s) + 1), s) : NULL; }

/* Returns 0 when the parameters were kept, -1 when they are missing or too short. The strings are
 * copied, since the caller's struct is a marshalled copy that goes away after the call. */
int32_t TwilightInitialize(const TwilightInitParams *init) {
    if (!init || init->Size < sizeof *init) return -1;
    free(appcastUrl); free(applicationPath);
    params = *init;
    params.AppcastUrl = appcastUrl = copy(init->AppcastUrl);
    params.ApplicationPath = applicationPath = copy(init->ApplicationPath);
    initialized = 1;
    return 0;
}

void TwilightCheckForUpdates(int32_t flags) {
    char msg[4200];
    if (!initialized) return;
    snprintf(msg, sizeof msg, "Twilight: no update found (%s check of %s; no update server)",
             flags & 1 ? "forced" : "scheduled", appcastUrl ? appcastUrl : "no appcast URL");
    if (params.DebuggingCallback) params.DebuggingCallback(msg);
    if (params.UpdateCheckFinishedCallback) params.UpdateCheckFinishedCallback(params.CallbackCookie);
}
