/*
 * Stand-in for Windows' kernel32 INI functions, for running under Mono on Linux.
 * Only GetPrivateProfileString and WritePrivateProfileString, as dormetro.tds.Common.GlobalClass
 * calls them: section and key names match without regard to case, "\" in a path is a folder
 * separator, strings are UTF-8. Built into libkernel32.so beside the assemblies that use it
 * (./build.sh does it); Mono loads [DllImport("kernel32")] from there.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *unix_path(const char *path)
{
    char *copy = strdup(path);
    for (char *p = copy; *p; p++)
    {
        if (*p == '\\')
        {
            *p = '/';
        }
    }
    return copy;
}

static char *read_file(const char *path)
{
    char *name = unix_path(path);
    FILE *file = fopen(name, "rb");
    free(name);
    if (file == NULL)
    {
        return NULL;
    }
    fseek(file, 0, SEEK_END);
    long length = ftell(file);
    fseek(file, 0, SEEK_SET);
    char *text = malloc(length + 1);
    text[fread(text, 1, length, file)] = '\0';
    fclose(file);
    return text;
}

/* Trims the span [*start, *end) of blanks and line ends. */
static void trim(const char **start, const char **end)
{
    while (*start < *end && isspace((unsigned char)**start))
    {
        (*start)++;
    }
    while (*end > *start && isspace((unsigned char)(*end)[-1]))
    {
        (*end)--;
    }
}

static int same_name(const char *start, const char *end, const char *name)
{
    size_t length = end - start;
    return strlen(name) == length && strncasecmp(start, name, length) == 0;
}

/*
 * Finds a key of a section. Sets *section_end to the end of the section's last key line (or of
 * its header), or NULL when the section is missing; returns the key's line, or NULL.
 */
static const char *find_key(const char *text, const char *section, const char *key, const char **section_end, const char **value, const char **value_end)
{
    int in_section = 0;
    *section_end = NULL;
    for (const char *line = text; *line; )
    {
        const char *line_end = strchr(line, '\n');
        const char *next = line_end ? line_end + 1 : line + strlen(line);
        const char *start = line;
        const char *end = line_end ? line_end : next;
        trim(&start, &end);
        if (start < end && *start == '[')
        {
            const char *name = start + 1;
            const char *name_end = memchr(name, ']', end - name);
            if (name_end == NULL)
            {
                name_end = end;
            }
            trim(&name, &name_end);
            in_section = same_name(name, name_end, section);
            if (in_section)
            {
                *section_end = next;
            }
        }
        else if (in_section && start < end && *start != ';')
        {
            *section_end = next;
            const char *equals = memchr(start, '=', end - start);
            if (equals != NULL)
            {
                const char *key_end = equals;
                trim(&start, &key_end);
                if (same_name(start, key_end, key))
                {
                    *value = equals + 1;
                    *value_end = end;
                    trim(value, value_end);
                    return line;
                }
            }
        }
        line = next;
    }
    return NULL;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *path)
{
    char *text = read_file(path);
    const char *section_end, *value = def ? def : "", *value_end = value + strlen(value);
    if (text != NULL)
    {
        find_key(text, section, key, &section_end, &value, &value_end);
    }
    int length = 0;
    if (size > 0)
    {
        length = value_end - value < size - 1 ? (int)(value_end - value) : size - 1;
        memcpy(buffer, value, length);
        buffer[length] = '\0';
    }
    free(text);
    return length;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char *text = read_file(path);
    if (text == NULL)
    {
        text = strdup("");
    }
    const char *section_end, *old_value, *old_value_end;
    const char *line = find_key(text, section, key, &section_end, &old_value, &old_value_end);
    char *name = unix_path(path);
    FILE *file = fopen(name, "wb");
    free(name);
    if (file == NULL)
    {
        free(text);
        return 0;
    }
    if (line != NULL)
    {
        /* replaces the value on the key's line */
        fwrite(text, 1, old_value - text, file);
        fputs(value, file);
        fputs(old_value_end, file);
    }
    else if (section_end != NULL)
    {
        /* adds the key after the section's last line */
        fwrite(text, 1, section_end - text, file);
        if (section_end > text && section_end[-1] != '\n')
        {
            fputs("\n", file);
        }
        fprintf(file, "%s=%s\n", key, value);
        fputs(section_end, file);
    }
    else
    {
        /* adds the section at the end of the file */
        fputs(text, file);
        if (*text && text[strlen(text) - 1] != '\n')
        {
            fputs("\n", file);
        }
        fprintf(file, "[%s]\n%s=%s\n", section, key, value);
    }
    fclose(file);
    free(text);
    return 1;
}
