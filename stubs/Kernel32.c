/* Stand-in for Kernel32.dll's IsWow64Process where there is no Windows: a process runs under
   WOW64 when it is a 32-bit process on a 64-bit system. */
#include <string.h>
#include <sys/utsname.h>

int IsWow64Process(void *process, int *wow64)
{
  struct utsname system;
  if (uname(&system) != 0)
    return 0;
  *wow64 = sizeof(void *) == 4 && strcmp(system.machine, "x86_64") == 0;
  return 1;
}
