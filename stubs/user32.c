/*
 * Stand-in for the two user32.dll functions that DeviceManager calls, for Mono on Linux, where
 * no window gets USB device notifications: a registration is accepted and gets a handle of its
 * own, and its release succeeds. Built into libuser32.so beside the assemblies.
 */
#include <stdint.h>

static intptr_t last_handle;

void *RegisterDeviceNotification(void *recipient, void *filter, unsigned int flags)
{
    return recipient != 0 && filter != 0 ? (void *)++last_handle : 0;
}

int UnregisterDeviceNotification(void *handle)
{
    return handle != 0;
}
