/*
 * Stand-in for the product's file device accessor library (fileDeviceAccessorImpl), for Linux:
 * only FormErrorMessage, which the audit trail's local buffer calls. The build copies it under the
 * file name the DllImport uses (fileDeviceAccessorImpl.so).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/*
 * The text of an error code (an errno value, as the kernel32 stand-in's GetLastError gives),
 * in a malloc'ed string that the caller's marshaller frees.
 */
char *FormErrorMessage(int64_t errorCode)
{
    return strdup(strerror((int) errorCode));
}
