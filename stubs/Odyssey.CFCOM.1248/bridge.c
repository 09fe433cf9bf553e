/*
 * Stand-in for Odyssey.CFCOM.1248.dll, CF.COM's native bridge to COM on Windows CE,
 * and for the COM objects that a caller would have. gcc builds it into
 * libOdyssey.CFCOM.1248.so, each entry point exported under the number that cf.cs
 * imports (objcopy --redefine-sym, in the build of stubs/Microsoft.WindowsCE.Forms).
 *
 * VARIANTs are this file's own struct, handed to C# as handles. Arrays hold their
 * elements (VT_ARRAY | VT_UI1, VT_I4, VT_VARIANT); VT_BYREF | VT_VARIANT is an [out]
 * slot holding its own value. Strings come in as UTF-8 and go out as UTF-16.
 *
 * COM objects: classes registered by ProgID, reference counted, freed at zero.
 * StandIn.PropertyBag, interface IStandInPropertyBag:
 *   put NAME                 keeps a copy of the value under NAME
 *   get NAME                 a copy of the value put under NAME, else DISP_E_MEMBERNOTFOUND
 *   get Var                  the values held, as a VARIANT array
 *   TryGet(NAME, [out] VAL)  whether NAME is held; writes its value to VAL
 *   Fire(NAME, ARGS...)      sends event NAME with ARGS to each connected sink's window
 *                            (coredll stand-in's SendMessage), then hands back what the
 *                            handlers left in the [out] ARGS; fails with DISP_E_EXCEPTION
 *                            and the handler's message when one fails
 * StandIn.Control, interface IStandInControl: the same members, and, once hosted
 * (WinCreateCOMControl), Width and Height from its window in the coredll stand-in's table.
 * The licence call refuses every key.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define S_FALSE 1
#define CO_E_CLASSSTRING ((int)0x800401F3)
#define CLASS_E_NOTLICENSED ((int)0x80040112)
#define DISP_E_MEMBERNOTFOUND ((int)0x80020003)
#define DISP_E_BADPARAMCOUNT ((int)0x8002000E)
#define DISP_E_EXCEPTION ((int)0x80020009)
#define WM_USER 0x0400
#define DISPATCH_PROPERTYPUT 4
#define DISPATCH_PROPERTYPUTREF 8

enum { VT_EMPTY = 0, VT_I2 = 2, VT_I4 = 3, VT_R4 = 4, VT_R8 = 5, VT_CY = 6, VT_DATE = 7, VT_BSTR = 8,
	VT_DISPATCH = 9, VT_ERROR = 10, VT_BOOL = 11, VT_VARIANT = 12, VT_DECIMAL = 14, VT_UI1 = 17,
	VT_ARRAY = 0x2000, VT_BYREF = 0x4000 };

typedef struct Object Object;
typedef struct VARIANT VARIANT;
struct VARIANT
{
	uint16_t vt;
	union
	{
		uint8_t raw[16];
		uint16_t *bstrVal;
		Object *pdispVal;
		VARIANT *pvarVal;
		struct { uint32_t count; void *data; } array;
	};
};

typedef struct Class
{
	const char *progID;
	const char *interfaceName;
	struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } iid;
} Class;

typedef struct Property
{
	uint16_t *name;
	VARIANT value;
	struct Property *next;
} Property;

typedef struct Sink
{
	uint32_t cookie;
	void *hWnd;
	struct Sink *next;
} Sink;

struct Object
{
	const Class *cls;
	long refs;
	Property *props;
	Sink *sinks;
	void *hWnd;
};

static pthread_mutex_t sinksLock = PTHREAD_MUTEX_INITIALIZER;
static uint32_t lastCookie;

static const Class classes[] = {
	{ "StandIn.PropertyBag", "IStandInPropertyBag", { 0x5f3e2a10, 0x7c41, 0x4b9d, { 0x9a, 0x2e, 0x61, 0x0c, 0x3d, 0x58, 0xb7, 0x14 } } },
	{ "StandIn.Control", "IStandInControl", { 0x2b8d6e4f, 0x13a7, 0x4c52, { 0x8e, 0x0b, 0x94, 0x7f, 0x21, 0xc6, 0x5a, 0x3d } } },
};

static const struct { int code; const char *text; } messages[] = {
	{ CO_E_CLASSSTRING, "Invalid class string" },
	{ CLASS_E_NOTLICENSED, "Class is not licensed for use" },
	{ DISP_E_MEMBERNOTFOUND, "Member not found" },
	{ DISP_E_BADPARAMCOUNT, "Invalid number of parameters" },
	{ DISP_E_EXCEPTION, "Exception occurred" },
};

int WinAddRef(Object *o);
int WinRelease(Object *o);
int g_SetOutVarByHandle(VARIANT *vars, const int *index, int cindex, const VARIANT *v);
int g_CreateValueResult(uint16_t vt, const void *val, uint32_t count, VARIANT **pvar);
int g_DeleteValueResult(VARIANT *v);
intptr_t SendMessage(void *hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam);
typedef struct { int32_t left, top, right, bottom; } RECT;
void *CreateWindow(void *hWndParent, void *proc);
int GetWindowRect(void *hWnd, RECT *rect);
int WinCreateFromProgID(const char *progID, Object **handle);

/* UTF-8 to a new NUL-terminated UTF-16 string. */
static uint16_t *bstr_from_utf8(const char *s)
{
	const unsigned char *p = (const unsigned char *)s;
	uint16_t *bstr = malloc((strlen(s) + 1) * sizeof(uint16_t)), *out = bstr;
	while(*p)
	{
		uint32_t c = *p++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		c &= 0xFF >> (more ? more + 2 : 0);
		while(more-- && 0x80 == (*p & 0xC0))
			c = (c << 6) | (*p++ & 0x3F);
		if(c >= 0x10000)
		{
			c -= 0x10000;
			*out++ = 0xD800 | (c >> 10);
			c = 0xDC00 | (c & 0x3FF);
		}
		*out++ = (uint16_t)c;
	}
	*out = 0;
	return bstr;
}

static uint32_t bstr_len(const uint16_t *s)
{
	uint32_t n = 0;
	while(s[n])
		n++;
	return n;
}

static int bstr_equal(const uint16_t *a, const uint16_t *b)
{
	while(*a && *a == *b)
		a++, b++;
	return *a == *b;
}

/* Bytes of one value of the type (of one element, for an array). */
static size_t value_size(uint16_t vt)
{
	switch(vt & ~VT_ARRAY)
	{
	case VT_UI1: return 1;
	case VT_I2: case VT_BOOL: return 2;
	case VT_I4: case VT_R4: case VT_ERROR: return 4;
	case VT_R8: case VT_CY: case VT_DATE: return 8;
	case VT_DECIMAL: return 16;
	case VT_VARIANT: return sizeof(VARIANT);
	}
	return sizeof(void *);
}

static void var_clear(VARIANT *v)
{
	if(VT_BSTR == v->vt)
		free(v->bstrVal);
	else if(VT_DISPATCH == v->vt)
		WinRelease(v->pdispVal);
	else if((VT_BYREF | VT_VARIANT) == v->vt)
	{
		var_clear(v->pvarVal);
		free(v->pvarVal);
	}
	else if(v->vt & VT_ARRAY)
	{
		if((VT_ARRAY | VT_VARIANT) == v->vt)
			for(uint32_t i = 0; i < v->array.count; i++)
				var_clear((VARIANT *)v->array.data + i);
		free(v->array.data);
	}
	memset(v, 0, sizeof *v);
}

static void var_copy(VARIANT *dst, const VARIANT *src)
{
	*dst = *src;
	if(VT_BSTR == src->vt)
	{
		size_t size = (bstr_len(src->bstrVal) + 1) * sizeof(uint16_t);
		dst->bstrVal = memcpy(malloc(size), src->bstrVal, size);
	}
	else if(VT_DISPATCH == src->vt)
		WinAddRef(src->pdispVal);
	else if((VT_BYREF | VT_VARIANT) == src->vt)
		var_copy(dst->pvarVal = malloc(sizeof(VARIANT)), src->pvarVal);
	else if(src->vt & VT_ARRAY)
	{
		size_t size = value_size(src->vt);
		dst->array.data = memcpy(calloc(src->array.count + 1, size), src->array.data, src->array.count * size);
		if((VT_ARRAY | VT_VARIANT) == src->vt)
			for(uint32_t i = 0; i < src->array.count; i++)
				var_copy((VARIANT *)dst->array.data + i, (VARIANT *)src->array.data + i);
	}
}

static Property **find(Object *o, const uint16_t *name)
{
	Property **p = &o->props;
	while(*p && !bstr_equal((*p)->name, name))
		p = &(*p)->next;
	return p;
}

/* Sends an event to each sink: event holds its name, then room for the error code and
   message that a failing handler leaves; args holds the arguments. */
static int fire(Object *o, VARIANT *event, VARIANT *args)
{
	pthread_mutex_lock(&sinksLock);
	size_t count = 0;
	for(Sink *s = o->sinks; s; s = s->next)
		count++;
	void **windows = malloc((count + 1) * sizeof(void *));
	count = 0;
	for(Sink *s = o->sinks; s; s = s->next)
		windows[count++] = s->hWnd;
	pthread_mutex_unlock(&sinksLock);
	int hr = S_OK;
	for(size_t i = 0; i < count && S_OK == hr; i++)
		if(0 > SendMessage(windows[i], WM_USER, (intptr_t)event, (intptr_t)args))
			hr = DISP_E_EXCEPTION;
	free(windows);
	return hr;
}

/* The stand-in classes' members. */
static int invoke(Object *o, const char *member, const uint16_t *name, uint16_t flags, VARIANT *args, VARIANT **result, VARIANT **excep)
{
	VARIANT *argv = args->array.data;
	uint32_t argc = args->array.count;
	Property **p = find(o, name);
	if(flags & (DISPATCH_PROPERTYPUT | DISPATCH_PROPERTYPUTREF))
	{
		if(1 != argc)
			return DISP_E_BADPARAMCOUNT;
		if(!*p)
		{
			*p = calloc(1, sizeof **p);
			(*p)->name = bstr_from_utf8(member);
		}
		var_clear(&(*p)->value);
		var_copy(&(*p)->value, &argv[0]);
		return S_OK;
	}
	RECT rect;
	if(o->hWnd && (!strcmp(member, "Width") || !strcmp(member, "Height")) && GetWindowRect(o->hWnd, &rect))
	{
		int32_t size = 'W' == member[0] ? rect.right - rect.left : rect.bottom - rect.top;
		return g_CreateValueResult(VT_I4, &size, 0, result);
	}
	if(!strcmp(member, "Var"))
	{
		uint32_t count = 0;
		for(Property *q = o->props; q; q = q->next)
			count++;
		g_CreateValueResult(VT_ARRAY | VT_VARIANT, NULL, count, result);
		count = 0;
		for(Property *q = o->props; q; q = q->next)
			var_copy((VARIANT *)(*result)->array.data + count++, &q->value);
		return S_OK;
	}
	if(!strcmp(member, "TryGet"))
	{
		if(2 != argc)
			return DISP_E_BADPARAMCOUNT;
		Property *held = VT_BSTR == argv[0].vt ? *find(o, argv[0].bstrVal) : NULL;
		int index = 1;
		if(held)
			g_SetOutVarByHandle(args, &index, 1, &held->value);
		int16_t found = held ? -1 : 0;
		return g_CreateValueResult(VT_BOOL, &found, 0, result);
	}
	if(!strcmp(member, "Fire"))
	{
		if(!argc)
			return DISP_E_BADPARAMCOUNT;
		VARIANT *event, *params;
		g_CreateValueResult(VT_ARRAY | VT_VARIANT, NULL, 3, &event);
		var_copy(event->array.data, &argv[0]);
		g_CreateValueResult(VT_ARRAY | VT_VARIANT, NULL, argc - 1, &params);
		for(uint32_t i = 1; i < argc; i++)
			var_copy((VARIANT *)params->array.data + i - 1, &argv[i]);
		int hr = fire(o, event, params);
		VARIANT *message = (VARIANT *)event->array.data + 2;
		if(0 > hr && VT_BSTR == message->vt)
			var_copy(*excep = malloc(sizeof(VARIANT)), message);
		for(int i = 1; i < (int)argc; i++)
			if(argv[i].vt & VT_BYREF)
				g_SetOutVarByHandle(args, &i, 1, (VARIANT *)params->array.data + i - 1);
		g_DeleteValueResult(event);
		g_DeleteValueResult(params);
		return hr;
	}
	if(!*p)
	{
		char text[256];
		snprintf(text, sizeof text, "No value was put under '%s'", member);
		g_CreateValueResult(VT_BSTR, text, 0, excep);
		return DISP_E_MEMBERNOTFOUND;
	}
	var_copy(*result = malloc(sizeof(VARIANT)), &(*p)->value);
	return S_OK;
}

/* #2: frees a string that the bridge handed out. */
int g_DeleteFailureResult(void *p)
{
	free(p);
	return S_OK;
}

/* #3: a new VARIANT of the type; val points to the value, or is the handle or VARIANT for
   VT_DISPATCH and VT_BYREF | VT_VARIANT; count is an array's length. */
int g_CreateValueResult(uint16_t vt, const void *val, uint32_t count, VARIANT **pvar)
{
	VARIANT *v = calloc(1, sizeof *v);
	v->vt = vt;
	if(vt & VT_ARRAY)
	{
		v->array.count = count;
		v->array.data = calloc(count + 1, value_size(vt));
		if(val)
			memcpy(v->array.data, val, count * value_size(vt));
	}
	else if(VT_BSTR == vt)
		v->bstrVal = bstr_from_utf8(val);
	else if(VT_DISPATCH == vt)
		WinAddRef(v->pdispVal = (Object *)val);
	else if((VT_BYREF | VT_VARIANT) == vt)
		var_copy(v->pvarVal = malloc(sizeof(VARIANT)), val);
	else if(val)
		memcpy(v->raw, val, value_size(vt));
	*pvar = v;
	return S_OK;
}

/* #4: the type; the value into val unless it is null (a pointer for strings, objects and
   [out] slots; up to *count elements for arrays); *count the string's or array's length. */
int g_GetValueResult(const VARIANT *v, uint16_t *vt, void *val, uint32_t *count)
{
	*vt = v->vt;
	if(v->vt & VT_ARRAY)
	{
		if(val)
			memcpy(val, v->array.data, (*count < v->array.count ? *count : v->array.count) * value_size(v->vt));
		*count = v->array.count;
	}
	else
	{
		if(val)
			memcpy(val, v->raw, value_size(v->vt));
		*count = VT_BSTR == v->vt ? bstr_len(v->bstrVal) : 1;
	}
	return S_OK;
}

/* #5 */
int g_DeleteValueResult(VARIANT *v)
{
	var_clear(v);
	free(v);
	return S_OK;
}

/* #6: sets an element of a VARIANT array; an [out] element gets the value written into it. */
int g_SetOutVarByHandle(VARIANT *vars, const int *index, int cindex, const VARIANT *v)
{
	VARIANT *dst = (VARIANT *)vars->array.data + index[0];
	if(dst->vt & VT_BYREF)
	{
		dst = dst->pvarVal;
		if(v->vt & VT_BYREF)
			v = v->pvarVal;
	}
	var_clear(dst);
	var_copy(dst, v);
	return S_OK;
}

/* #7: a copy of an element of a VARIANT array. */
int g_GetOutVarByHandle(VARIANT *vars, const int *index, int cindex, VARIANT **v)
{
	var_copy(*v = malloc(sizeof(VARIANT)), (VARIANT *)vars->array.data + index[0]);
	return S_OK;
}

/* #8 */
int WinCreateFromProgID(const char *progID, Object **handle)
{
	*handle = NULL;
	for(size_t i = 0; i < sizeof classes / sizeof *classes; i++)
	{
		if(!strcmp(classes[i].progID, progID))
		{
			*handle = calloc(1, sizeof(Object));
			(*handle)->cls = &classes[i];
			(*handle)->refs = 1;
			return S_OK;
		}
	}
	return CO_E_CLASSSTRING;
}

/* #9 */
int WinInvoke(Object *o, const char *member, uint16_t flags, VARIANT *args, VARIANT **result, VARIANT **excep)
{
	*result = *excep = NULL;
	uint16_t *name = bstr_from_utf8(member);
	int hr = invoke(o, member, name, flags, args, result, excep);
	free(name);
	return hr;
}

/* #13 */
int WinAddRef(Object *o)
{
	return o ? (int)__atomic_add_fetch(&o->refs, 1, __ATOMIC_SEQ_CST) : 0;
}

/* #14: frees the object when the last reference goes; any thread may call it. */
int WinRelease(Object *o)
{
	long refs = o ? __atomic_sub_fetch(&o->refs, 1, __ATOMIC_SEQ_CST) : 1;
	if(0 == refs)
	{
		while(o->props)
		{
			Property *p = o->props;
			o->props = p->next;
			free(p->name);
			var_clear(&p->value);
			free(p);
		}
		while(o->sinks)
		{
			Sink *s = o->sinks;
			o->sinks = s->next;
			free(s);
		}
		free(o);
	}
	return (int)refs;
}

/* #15: the text of an error code that the stand-in returns. */
int g_ErrorCodeToMessage(int code, uint16_t **message)
{
	*message = NULL;
	for(size_t i = 0; i < sizeof messages / sizeof *messages; i++)
	{
		if(messages[i].code == code)
		{
			*message = bstr_from_utf8(messages[i].text);
			return S_OK;
		}
	}
	return S_FALSE;
}

/* #16: connects a window to the object's events. */
int WinConnectToConnectionPoint(Object *o, void *hWnd, uint32_t *cookie)
{
	Sink *s = malloc(sizeof *s);
	pthread_mutex_lock(&sinksLock);
	*s = (Sink){ *cookie = ++lastCookie, hWnd, o->sinks };
	o->sinks = s;
	pthread_mutex_unlock(&sinksLock);
	return S_OK;
}

/* #17 */
int WinDisconnectFromConnectionPoint(Object *o, uint32_t cookie)
{
	pthread_mutex_lock(&sinksLock);
	for(Sink **s = &o->sinks; *s; s = &(*s)->next)
	{
		if(cookie == (*s)->cookie)
		{
			Sink *gone = *s;
			*s = gone->next;
			free(gone);
			break;
		}
	}
	pthread_mutex_unlock(&sinksLock);
	return S_OK;
}

/* #18: a new object of the ProgID's class, hosted in a new child window of hWndParent. */
int WinCreateCOMControl(void *hWndParent, const char *progID, void **hControl, Object **hObj)
{
	*hControl = NULL;
	int hr = WinCreateFromProgID(progID, hObj);
	if(S_OK == hr)
		*hControl = (*hObj)->hWnd = CreateWindow(hWndParent, NULL);
	return hr;
}

/* #19: the interface name and, into iid, the IID. */
int WinInterfaceName(Object *o, uint16_t **name, void *iid)
{
	if(name)
		*name = bstr_from_utf8(o->cls->interfaceName);
	if(iid)
		memcpy(iid, &o->cls->iid, 16);
	return S_OK;
}

/* #20: refuses every key. */
int WinAddLicense(const char *license)
{
	return CLASS_E_NOTLICENSED;
}
