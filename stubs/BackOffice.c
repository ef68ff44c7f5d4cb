/* Stand-in for the product's Office program (BackOffice.exe), which this machine lacks: it only
   runs until it is stopped, so that it can be started and found by its process name. */
#include <unistd.h>

int main(void)
{
	pause();
	return 0;
}
