/*
 * Stands in for the loader functions of kernel32.dll that DataBlockAPI (DataPro_UMRR) imports to
 * load the processing library: LoadLibrary, GetProcAddress, FreeLibrary, GetModuleHandle and
 * SetDllDirectory. Mono on Linux has no kernel32; DataPro_UMRR.dll.config maps "kernel32.dll" of
 * that assembly to this library (libKernel32Loader.so), which hands the calls to the platform's
 * loader (dlopen, dlsym, dlclose). Paths may use '\' as on Windows. As on Windows, FreeLibrary
 * drops one load of a handle and fails once the handle holds no more loads; GetModuleHandle finds
 * a loaded library without loading it. The library's own dependencies are found by the platform's
 * search path, so SetDllDirectory has nothing to set.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

#define MAX_MODULES 64

static struct
{
    void *handle;
    int loads;
} modules[MAX_MODULES];
static pthread_mutex_t modulesLock = PTHREAD_MUTEX_INITIALIZER;

static char *platformPath(const char *file)
{
    char *path = strdup(file ? file : "");
    for (char *c = path; path && *c; c++)
    {
        if (*c == '\\')
            *c = '/';
    }
    return path;
}

void *LoadLibrary(const char *file)
{
    char *path = platformPath(file);
    void *handle = path ? dlopen(path, RTLD_NOW | RTLD_LOCAL) : NULL;
    free(path);
    if (!handle)
        return NULL;
    pthread_mutex_lock(&modulesLock);
    int free_slot = -1;
    for (int i = 0; i < MAX_MODULES; i++)
    {
        if (modules[i].handle == handle)
        {
            modules[i].loads++;
            pthread_mutex_unlock(&modulesLock);
            return handle;
        }
        if (free_slot < 0 && modules[i].loads == 0)
            free_slot = i;
    }
    if (free_slot < 0)
    {
        pthread_mutex_unlock(&modulesLock);
        dlclose(handle);
        return NULL;
    }
    modules[free_slot].handle = handle;
    modules[free_slot].loads = 1;
    pthread_mutex_unlock(&modulesLock);
    return handle;
}

void *GetProcAddress(void *module, const char *name)
{
    return module ? dlsym(module, name) : NULL;
}

int FreeLibrary(void *module)
{
    int freed = 0;
    pthread_mutex_lock(&modulesLock);
    for (int i = 0; i < MAX_MODULES; i++)
    {
        if (module && modules[i].handle == module && modules[i].loads > 0)
        {
            dlclose(module);
            if (--modules[i].loads == 0)
                modules[i].handle = NULL;
            freed = 1;
            break;
        }
    }
    pthread_mutex_unlock(&modulesLock);
    return freed;
}

void *GetModuleHandle(const char *file)
{
    char *path = platformPath(file);
    void *handle = path ? dlopen(path, RTLD_LAZY | RTLD_NOLOAD) : NULL;
    free(path);
    if (handle)
        dlclose(handle); /* dlopen counted a load; GetModuleHandle does not */
    return handle;
}

int SetDllDirectory(const char *dir)
{
    (void)dir;
    return 1;
}
