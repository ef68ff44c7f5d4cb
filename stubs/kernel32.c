/* Stand-in for GetPrivateProfileString of the Windows kernel32, which this machine lacks; built by
   gcc into libkernel32.so beside the assemblies. It reads an ini file as Windows does: without a
   section it gives the names of all sections, without a key the names of all keys of the section,
   each name ended by \0 and the list by another \0; else the key's value (trimmed, surrounding
   quotes removed), or def when the key is missing. Sections and keys are matched without regard to
   case; lines starting with ';' are comments. It returns the count of characters copied, the final
   \0 left out; a list cut short by the buffer gives size - 2, a value cut short size - 1. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *text)
{
	char *end;

	while (isspace((unsigned char)*text))
		text++;
	end = text + strlen(text);
	while (end > text && isspace((unsigned char)end[-1]))
		*--end = '\0';
	return text;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *file)
{
	char line[4096], *name, *value, *end;
	const char *found = NULL;
	int count = 0, length, in_section = 0, cut = 0;
	FILE *stream;

	if (size < 2) {
		if (size == 1)
			*ret = '\0';
		return 0;
	}
	stream = fopen(file, "r");
	while (stream && !found && !cut && fgets(line, sizeof line, stream)) {
		name = trim(line);
		if (*name == '[' && (end = strchr(name, ']'))) {
			*end = '\0';
			name = trim(name + 1);
			in_section = section && strcasecmp(name, section) == 0;
			if (section)
				continue;
		} else if (!section || !in_section || *name == ';' || !(value = strchr(name, '='))) {
			continue;
		} else {
			*value = '\0';
			name = trim(name);
			value = trim(value + 1);
		}
		if (section && key) {
			if (strcasecmp(name, key) == 0)
				found = value;
			continue;
		}
		/* A list: each name with its \0, and room kept for the list's final \0. */
		length = (int)strlen(name);
		if (count + length + 2 > size) {
			cut = 1;
			length = size - 2 - count;
			if (length < 0)
				break;
		}
		memcpy(ret + count, name, length);
		count += length;
		ret[count++] = '\0';
	}
	if (section && key) {
		found = found ? found : (def ? def : "");
		length = (int)strlen(found);
		if (length > 1 && (found[0] == '"' || found[0] == '\'') && found[length - 1] == found[0]) {
			found++;
			length -= 2;
		}
		count = length < size - 1 ? length : size - 1;
		memcpy(ret, found, count);
	}
	ret[count] = '\0';
	if (stream)
		fclose(stream);
	return cut ? size - 2 : count;
}
