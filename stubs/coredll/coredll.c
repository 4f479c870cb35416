/* Stand-in for the Windows CE system library "Coredll" as melsatix.drawing.GDI calls it:
   font files are registered with fontconfig, so System.Drawing (libgdiplus) finds their family. */
#include <stdlib.h>
#include <string.h>
#include <fontconfig/fontconfig.h>

int AddFontResource(const char *file)
{
	return FcConfigAppFontAddFile(FcConfigGetCurrent(), (const FcChar8 *)file) ? 1 : 0;
}

int RemoveFontResource(const char *file)
{
	/* fontconfig has no call to drop one application font; the font stays until exit. */
	return 1;
}

/* LOGFONT is 92 bytes; the handle is a copy of it, freed by DeleteObject. */
void *CreateFontIndirect(const void *logfont)
{
	void *h = malloc(92);
	if (h)
		memcpy(h, logfont, 92);
	return h;
}

int DeleteObject(void *obj)
{
	free(obj);
	return 1;
}
