/* Stand-in for Windows' user32.dll: GetPropW and SetPropW over a small table kept in the process,
   (window handle, UTF-16 property name) -> value. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct Prop {
    intptr_t hwnd;
    uint16_t *name;
    intptr_t value;
    struct Prop *next;
} Prop;

static Prop *props;

static size_t name_length(const uint16_t *name)
{
    size_t n = 0;
    while (name[n]) n++;
    return n;
}

static Prop *find(intptr_t hwnd, const uint16_t *name)
{
    size_t n = name_length(name);
    for (Prop *p = props; p; p = p->next)
        if (p->hwnd == hwnd && name_length(p->name) == n && memcmp(p->name, name, n * 2) == 0)
            return p;
    return NULL;
}

intptr_t GetPropW(intptr_t hwnd, const uint16_t *name)
{
    Prop *p = find(hwnd, name);
    return p ? p->value : 0;
}

int SetPropW(intptr_t hwnd, const uint16_t *name, intptr_t value)
{
    Prop *p = find(hwnd, name);
    if (!p) {
        size_t size = (name_length(name) + 1) * 2;
        p = malloc(sizeof *p);
        if (!p || !(p->name = malloc(size))) { free(p); return 0; }
        memcpy(p->name, name, size);
        p->hwnd = hwnd;
        p->next = props;
        props = p;
    }
    p->value = value;
    return 1;
}
