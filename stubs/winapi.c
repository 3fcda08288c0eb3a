/*
 * winapi.c : stand-in for the Windows calls of both programs (kernel32.dll and user32.dll).
 * It is not Windows: it holds only the calls that the programs make, and each program's
 * .exe.config maps the two DLL names to libwinapi.so for Mono (os="!windows").
 *
 *   CreateMutex                : a machine-wide named lock, held while the process lives.
 *   SendMessage                : hands the message at once to the window's WndProc through
 *                                Mono's own window system (System.Windows.Forms.XplatUI).
 */
#include <errno.h>
#include <stdio.h>
#include <stdint.h>
#include <string.h>
#include <fcntl.h>
#include <unistd.h>
#include <sys/file.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>
#include <mono/metadata/threads.h>

#define ERROR_ALREADY_EXISTS 183

static MonoMethod *send_method = NULL;

/* ----------------------------------------------------------------------------
 * kernel32
 * The lock is a flock on /tmp/<name>.mutex. The descriptor is never closed, so the lock
 * lasts as long as the process. A second flock on a new descriptor fails while any living
 * process, this one included, holds it: then the error is ERROR_ALREADY_EXISTS. The error is
 * left in errno, which Mono hands to Marshal.GetLastWin32Error (SetLastError = true).
 * -------------------------------------------------------------------------- */
void *CreateMutex(void *attr, int own, const char *name)
{
    char path[512];
    int fd;

    snprintf(path, sizeof(path), "/tmp/%s.mutex", name);
    fd = open(path, O_RDWR | O_CREAT, 0666);
    if (fd < 0) {
        errno = 5;                 /* ERROR_ACCESS_DENIED */
        return NULL;
    }
    errno = (flock(fd, LOCK_EX | LOCK_NB) == 0) ? 0 : ERROR_ALREADY_EXISTS;
    return (void *)(intptr_t)(fd + 1);
}

/* ----------------------------------------------------------------------------
 * user32
 * -------------------------------------------------------------------------- */
static void find_send_method(MonoAssembly *assembly, void *user_data)
{
    MonoImage *image = mono_assembly_get_image(assembly);
    MonoClass *klass;

    if (send_method != NULL || strcmp(mono_image_get_name(image), "System.Windows.Forms") != 0) {
        return;
    }
    klass = mono_class_from_name(image, "System.Windows.Forms", "XplatUI");
    if (klass != NULL) {
        send_method = mono_class_get_method_from_name(klass, "SendMessage", 4);
    }
}

/* The window's WndProc runs before this returns, on the window's thread, and its result
 * is returned. A zero hWnd delivers nothing. */
intptr_t SendMessage(intptr_t hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    void *args[4] = { &hwnd, &msg, &wparam, &lparam };
    MonoObject *exc = NULL;
    MonoObject *result;

    if (hwnd == 0) {
        return 0;
    }
    if (mono_domain_get() == NULL) {
        mono_thread_attach(mono_get_root_domain());
    }
    if (send_method == NULL) {
        mono_assembly_foreach((MonoFunc)find_send_method, NULL);
    }
    if (send_method == NULL) {
        return 0;
    }
    result = mono_runtime_invoke(send_method, NULL, args, &exc);
    if (exc != NULL || result == NULL) {
        fprintf(stderr, "SendMessage(0x%x): the window procedure threw\n", msg);
        return 0;
    }
    return *(intptr_t *)mono_object_unbox(result);
}
