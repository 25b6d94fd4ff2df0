/* Stand-in for MagiNews.exe, the news program that MagiNewsStarter starts from the folder in
 * the machine registry's SOFTWARE\Fabrikam Software\MagiCAD News value Directory, with the
 * application, platform and MagiCAD version as its arguments. It shows no news: it waits until it is
 * ended. Native, so that the process is named MagiNews, as ShutDownMagiNews looks for it.
 * Build: gcc -o bin/MagiNews.exe MagiNews.c */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
