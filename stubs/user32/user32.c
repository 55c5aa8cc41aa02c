/*
 * Stand-in for Windows' user32.dll: FindWindow and SendMessage only, as MineBex calls them.
 * A window is a file in the folder named by USER32_WINDOWS (default /tmp/user32-windows), named
 * after its class, or its title when no class is given. FindWindow returns a positive number
 * computed from that name while the file exists, else 0; SendMessage appends a line
 * "<msg> <wParam> <lParam>" to the file of that handle and returns 0.
 */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

static const char *windows_folder(void)
{
    const char *folder = getenv("USER32_WINDOWS");
    return (folder != NULL && *folder != '\0') ? folder : "/tmp/user32-windows";
}

static int handle_of(const char *name)
{
    unsigned int hash = 5381;
    while (*name != '\0')
    {
        hash = hash * 33 + (unsigned char)*name++;
    }
    return (int)(hash % 0x7ffffffe) + 1;
}

int FindWindow(const char *lpClassName, const char *lpWindowName)
{
    const char *name = (lpClassName != NULL) ? lpClassName : lpWindowName;
    char path[4096];

    if (name == NULL)
    {
        return 0;
    }
    snprintf(path, sizeof path, "%s/%s", windows_folder(), name);
    return access(path, F_OK) == 0 ? handle_of(name) : 0;
}

int SendMessage(int hWnd, unsigned int Msg, int wParam, int lParam)
{
    DIR *folder = opendir(windows_folder());
    struct dirent *entry;
    char path[4096];

    if (folder == NULL)
    {
        return 0;
    }
    while ((entry = readdir(folder)) != NULL)
    {
        if (entry->d_name[0] != '.' && handle_of(entry->d_name) == hWnd)
        {
            FILE *window;
            snprintf(path, sizeof path, "%s/%s", windows_folder(), entry->d_name);
            window = fopen(path, "a");
            if (window != NULL)
            {
                fprintf(window, "%u %d %d\n", Msg, wParam, lParam);
                fclose(window);
            }
            break;
        }
    }
    closedir(folder);
    return 0;
}
