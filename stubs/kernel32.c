/* Stand-in for kernel32's GetPrivateProfileString under Mono, with the UTF-16 strings of
   CharSet.Unicode: it reads "key=value" under "[section]" of an INI file. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

/* UTF-16 to UTF-8, for the names and the path. */
static void utf8(const uint16_t *w, char *s, size_t n) {
	size_t i = 0;
	for (; *w && i + 4 < n; w++) {
		if (*w < 0x80) {
			s[i++] = *w;
		} else if (*w < 0x800) {
			s[i++] = 0xC0 | *w >> 6;
			s[i++] = 0x80 | (*w & 63);
		} else {
			s[i++] = 0xE0 | *w >> 12;
			s[i++] = 0x80 | (*w >> 6 & 63);
			s[i++] = 0x80 | (*w & 63);
		}
	}
	s[i] = 0;
}

static char *recortar(char *s) {
	char *fin = s + strlen(s);
	while (isspace((unsigned char)*s)) s++;
	while (fin > s && isspace((unsigned char)fin[-1])) *--fin = 0;
	return s;
}

uint32_t GetPrivateProfileString(const uint16_t *lpAppName, const uint16_t *lpKeyName, const uint16_t *lpDefault, uint16_t *lpReturnedString, uint32_t nSize, const uint16_t *lpFileName) {
	char seccion[256], clave[256], path[4096], linea[1024], valor[1024] = "", *l, *igual;
	int enSeccion = 0, hallado = 0;
	uint32_t i;
	FILE *f;

	utf8(lpAppName, seccion, sizeof seccion);
	utf8(lpKeyName, clave, sizeof clave);
	utf8(lpFileName, path, sizeof path);
	if ((f = fopen(path, "r"))) {
		while (!hallado && fgets(linea, sizeof linea, f)) {
			l = recortar(linea);
			if (*l == '[') {
				l[strcspn(l, "]")] = 0;
				enSeccion = strcasecmp(recortar(l + 1), seccion) == 0;
			} else if (enSeccion && (igual = strchr(l, '='))) {
				*igual = 0;
				if ((hallado = strcasecmp(recortar(l), clave) == 0)) strcpy(valor, recortar(igual + 1));
			}
		}
		fclose(f);
	}
	if (nSize == 0) return 0;
	for (i = 0; i + 1 < nSize && (hallado ? valor[i] : lpDefault && lpDefault[i]); i++) {
		lpReturnedString[i] = hallado ? (unsigned char)valor[i] : lpDefault[i];
	}
	lpReturnedString[i] = 0;
	return i;
}
