/* Stand-in for LogonUser (advapi32) and CloseHandle (kernel32) on a machine without Windows
 * accounts: built as libadvapi32.so and libkernel32.so beside the wizard, so that Mono's
 * DllImport finds them. A logon succeeds only for a "DOMAIN\user password" line of the accounts
 * file in the host state folder (WINDOWS_HOST_STATE, default ~/.windows-host). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>

/* UTF-16 as Mono marshals CharSet.Unicode strings, to ASCII/Latin-1 bytes. */
static void narrow(const uint16_t *in, char *out, size_t size)
{
    size_t i = 0;
    for (; in && in[i] && i + 1 < size; i++)
        out[i] = (char)(in[i] < 256 ? in[i] : '?');
    out[i] = 0;
}

int LogonUser(const uint16_t *user, const uint16_t *domain, const uint16_t *password,
               int logonType, int logonProvider, void **token)
{
    char u[256], d[256], p[256], account[520], path[4096], line[1024];
    const char *folder = getenv("WINDOWS_HOST_STATE");
    FILE *accounts;
    int found = 0;

    (void)logonType;
    (void)logonProvider;
    narrow(user, u, sizeof u);
    narrow(domain, d, sizeof d);
    narrow(password, p, sizeof p);
    snprintf(account, sizeof account, "%s\\%s", d, u);
    if (folder && *folder)
        snprintf(path, sizeof path, "%s/accounts", folder);
    else
        snprintf(path, sizeof path, "%s/.windows-host/accounts", getenv("HOME") ? getenv("HOME") : "");

    accounts = fopen(path, "r");
    while (accounts && !found && fgets(line, sizeof line, accounts))
    {
        char *name = strtok(line, " \r\n");
        char *secret = strtok(NULL, "\r\n");
        if (name && strcasecmp(name, account) == 0)
            found = strcmp(secret ? secret : "", p) == 0;
    }
    if (accounts)
        fclose(accounts);
    *token = found ? (void *)1 : (void *)0;
    return found;
}

int CloseHandle(void *handle)
{
    (void)handle;
    return 1;
}
