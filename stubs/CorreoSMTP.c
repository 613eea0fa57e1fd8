/* Stand-in for the CorreoSMTP mail library: it shows no dialogs and sends nothing. SendMail
   writes the message, with the attachment base64-encoded as a MIME part, to a new file in the
   folder named by CORREOSMTP_OUTBOX (else the temp folder). Returns 0, or 2 when the attachment
   can't be read or the message can't be written. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int SendMail(const char *dataFileName, int showConfigDialog, int showUserInterface, const char *sendTo, const char *sendToCC, const char *sendToCCO, const char *subject, const char *body, const char *attachments) {
	static const char b64[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
	const char *carpeta = getenv("CORREOSMTP_OUTBOX"), *nombre = strrchr(attachments, '/');
	char path[4096];
	unsigned char b[57];
	size_t n, i;
	int fd;
	FILE *adjunto = fopen(attachments, "rb"), *correo;

	if (!carpeta) carpeta = getenv("TMPDIR") ? getenv("TMPDIR") : "/tmp";
	snprintf(path, sizeof path, "%s/correo-XXXXXX", carpeta);
	if (!adjunto) return 2;
	if ((fd = mkstemp(path)) < 0 || !(correo = fdopen(fd, "w"))) {
		fclose(adjunto);
		return 2;
	}

	fprintf(correo, "To: %s\nCc: %s\nBcc: %s\nSubject: %s\nMIME-Version: 1.0\n"
		"Content-Type: multipart/mixed; boundary=\"parte\"\n\n--parte\nContent-Type: text/plain; charset=utf-8\n\n%s\n"
		"--parte\nContent-Type: application/octet-stream\nContent-Transfer-Encoding: base64\n"
		"Content-Disposition: attachment; filename=\"%s\"\n\n",
		sendTo, sendToCC, sendToCCO, subject, body, nombre ? nombre + 1 : attachments);
	while ((n = fread(b, 1, sizeof b, adjunto)) > 0) {
		for (i = 0; i < n; i += 3) {
			unsigned v = b[i] << 16 | (i + 1 < n ? b[i + 1] << 8 : 0) | (i + 2 < n ? b[i + 2] : 0);
			fprintf(correo, "%c%c%c%c", b64[v >> 18], b64[v >> 12 & 63], i + 1 < n ? b64[v >> 6 & 63] : '=', i + 2 < n ? b64[v & 63] : '=');
		}
		fputc('\n', correo);
	}
	fputs("--parte--\n", correo);
	fclose(adjunto);
	return fclose(correo) == 0 ? 0 : 2;
}
