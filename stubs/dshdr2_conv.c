/*
 * dshdr2_conv.c : stand-in for the communication driver dshdr2_conv.dll.
 * It is not the driver and talks to no other machine. It holds only the entry points that
 * the two programs call, each program's .exe.config maps each decorated name _D_Name@N to
 * the plain C name here for Mono (os="!windows"), and every link is a loopback: a request
 * sent from a device comes back to the same device as an incoming request.
 *
 *   comm.def  : its own plain settings file, one line a port or a device; '#' starts a remark.
 *               PORT   <number> <HSMS|SECS>
 *               DEVICE <number> <port> <T3 seconds>
 *   messages  : the buffer holds SECS-II text (format byte, 1 to 3 length bytes, data in
 *               big-endian order); the ICODE_ values of HSMS.cs are the SECS-II format codes.
 *   reports   : lines go to the windows registered with DSH_set_form_log_handle (driver,
 *               port and device start and stop, errors) and DSH_set_form_handle (the trace of
 *               each message), through user32's SendMessage (the stand-in of winapi.c).
 */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>
#include <stdarg.h>
#include <string.h>
#include <time.h>

/* ---- result codes, as HSMS.cs names them ---- */
#define EI_NORMAL                 0
#define EI_POLL_TRUE              1
#define EI_SEND_OK                2
#define EI_NOT_READY              1
#define EI_ERROR                (-1)
#define EI_DVR_NOT_OPENED       (-2)
#define EI_DVR_ALREADY_OPENED   (-3)
#define EI_DEVICE_NOT_OPENED    (-4)
#define EI_DEVICE_ALREADY_OPENED (-5)
#define EI_DEVICE_UNDEFINED     (-6)
#define EI_PORT_NOT_OPENED      (-7)
#define EI_PORT_ALREADY_OPENED  (-8)
#define EI_PORT_UNDEFINED       (-9)
#define EI_POLL_FALSE          (-10)
#define EI_TRID_BUSY           (-12)
#define EI_TRID_NOT_FOUND      (-13)
#define EI_TR_TIMEOUT          (-14)
#define EI_DATA_ITEM_ERR       (-16)
#define EI_TYPE_ERR            (-17)
#define EI_MSG_FORMAT_ERR      (-20)
#define EI_MSG_SIZE_ERR        (-21)

#define ICODE_L     0
#define ICODE_A     16
#define ICODE_J     17
#define ICODE_END   61

#define MAX_PORT    16
#define MAX_DEVICE  128
#define MAX_TRID    256

extern intptr_t SendMessage(intptr_t hwnd, int msg, intptr_t wparam, intptr_t lparam);

/* DSHMSG of stdstruct.cs, field for field */
typedef struct {
    unsigned int   stream;
    unsigned int   function;
    unsigned int   wbit;
    int            length;      /* size of buffer */
    unsigned char *buffer;
    int            error;
    int            next;        /* format code of the current item, ICODE_END after the last */
    int            txtp;        /* read position in the text */
    int            txtc;        /* length of the text */
    int            work1;
    int            work2;
    unsigned int   sybt;
    int            device;
    int            trid;
} DSHMSG;

typedef struct { int defined; int hsms; int started; } PORT;
typedef struct { int defined; int port; int t3; int started; } DEVICE;

enum { TR_FREE, TR_OUT, TR_IN };

/* One transaction id. TR_OUT: a request this side sent, which holds the reply once it
 * arrives. TR_IN: a request that came in, which holds its text. */
typedef struct {
    int            kind;
    int            device;
    int            peer;        /* the id on the other side, 0 when none waits */
    unsigned int   stream, function, wbit;
    unsigned char *text;
    int            len;
    long           seq;         /* arrival order of what the next poll reports */
    int            reported;    /* the poll has told of it */
    int            answered;    /* TR_OUT: the reply has arrived */
    long long      sent_ms;
} TRID;

static int      driver_opened = 0;
static PORT     ports[MAX_PORT];
static DEVICE   devices[MAX_DEVICE];
static TRID     trids[MAX_TRID + 1];    /* ids 1 .. MAX_TRID */
static long     seq_counter = 0;
static int      disp_control_code = 0;
static int      language = 0;
static int      mem_leak_check = 0;
static intptr_t log_hwnd = 0, form_hwnd = 0;
static int      log_msg_id = 0, form_msg_id = 0;

/* ---- item codes ---- */
static const struct { int code; const char *name; int size; char kind; } item_tab[] = {
    { 0, "L", 0, 'L' },  { 16, "A", 1, 'A' },  { 17, "J", 1, 'A' },  { 8, "B", 1, 'u' },
    { 9, "BOOL", 1, 'u' }, { 25, "I1", 1, 'i' }, { 26, "I2", 2, 'i' }, { 28, "I4", 4, 'i' },
    { 24, "I8", 8, 'i' }, { 41, "U1", 1, 'u' }, { 42, "U2", 2, 'u' }, { 44, "U4", 4, 'u' },
    { 40, "U8", 8, 'u' }, { 36, "F4", 4, 'f' }, { 32, "F8", 8, 'f' },
};

static int item_index(int code)
{
    int i;
    for (i = 0; i < (int)(sizeof(item_tab) / sizeof(item_tab[0])); i++) {
        if (item_tab[i].code == code) return i;
    }
    return -1;
}

/* ---- reports ---- */
static void report(intptr_t hwnd, int msg_id, const char *fmt, ...)
{
    char line[512];
    va_list ap;

    if (hwnd == 0) return;
    va_start(ap, fmt);
    vsnprintf(line, sizeof(line), fmt, ap);
    va_end(ap);
    SendMessage(hwnd, msg_id, (intptr_t)line, 0);
}
#define LOG(...)   report(log_hwnd, log_msg_id, __VA_ARGS__)
#define TRACE(...) report(form_hwnd, form_msg_id, __VA_ARGS__)

static int result(const char *call, int n, int ret)
{
    if (ret < 0) LOG("dshdr2 stand-in: %s(%d) error %d", call, n, ret);
    return ret;
}

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

/* ---- SECS-II text ---- */

/* Reads the item header at pos: its code, its element count, where its data starts and how
 * many data bytes follow. Returns 0, or EI_MSG_FORMAT_ERR when the text ends too early. */
static int item_header(const unsigned char *text, int len, int pos, int *code, int *count,
                       int *data, int *bytes)
{
    int nlb, i, value = 0, x;

    if (pos >= len) return EI_MSG_FORMAT_ERR;
    *code = text[pos] >> 2;
    nlb = text[pos] & 3;
    if (nlb == 0 || pos + 1 + nlb > len || (x = item_index(*code)) < 0) return EI_MSG_FORMAT_ERR;
    for (i = 0; i < nlb; i++) value = (value << 8) | text[pos + 1 + i];
    *data = pos + 1 + nlb;
    *bytes = (*code == ICODE_L) ? 0 : value;
    *count = (*code == ICODE_L) ? value : value / item_tab[x].size;
    return (*data + *bytes > len) ? EI_MSG_FORMAT_ERR : 0;
}

static int next_code(const unsigned char *text, int len, int pos)
{
    return (pos < len) ? (text[pos] >> 2) : ICODE_END;
}

/* big-endian text <-> little-endian host, one element of size bytes */
static void swap_copy(unsigned char *dst, const unsigned char *src, int size)
{
    int i;
    for (i = 0; i < size; i++) dst[i] = src[size - 1 - i];
}

/* One trace line a message: "PT-0<port> ..." then one line an item, indented by its list. */
static void trace_message(const char *what, int device, int trid, unsigned int s,
                          unsigned int f, unsigned int w, const unsigned char *text, int len)
{
    int left[64], level = 0, pos = 0, code, count, data, bytes, x, i;
    char line[400];

    if (form_hwnd == 0) return;
    TRACE("PT-0%d S%uF%u%s %s device=%d trid=%d length=%d", devices[device].port, s, f,
          w ? " W" : "", what, device, trid, len);
    while (pos < len && item_header(text, len, pos, &code, &count, &data, &bytes) == 0) {
        x = item_index(code);
        int n = snprintf(line, sizeof(line), "%*s<%s[%d]", level * 2 + 2, "", item_tab[x].name, count);
        if (item_tab[x].kind == 'A') {
            n += snprintf(line + n, sizeof(line) - n, " \"%.*s\"", bytes < 64 ? bytes : 64, text + data);
        }
        for (i = 0; i < count && i < 8 && item_tab[x].kind != 'A' && code != ICODE_L; i++) {
            unsigned char v[8] = { 0 };
            int size = item_tab[x].size;
            swap_copy(v, text + data + i * size, size);
            if (item_tab[x].kind == 'f') {
                n += snprintf(line + n, sizeof(line) - n, " %g", size == 4 ? *(float *)v : *(double *)v);
            } else if (item_tab[x].kind == 'i') {
                long long sv = (size == 1) ? *(int8_t *)v : (size == 2) ? *(int16_t *)v
                             : (size == 4) ? *(int32_t *)v : *(int64_t *)v;
                n += snprintf(line + n, sizeof(line) - n, " %lld", sv);
            } else {
                n += snprintf(line + n, sizeof(line) - n, " %llu", *(unsigned long long *)v);
            }
        }
        TRACE("%s>", line);
        pos = data + bytes;
        if (code == ICODE_L && count > 0 && level < 63) {
            left[++level] = count;
        } else {
            while (level > 0 && --left[level] == 0) level--;
        }
    }
}

/* ---- driver, ports, devices ---- */
int D_StartDriver(const char *config_file)
{
    char path[1024], line[256], kind[16];
    FILE *fp;
    int i, n, p, t3;

    if (driver_opened) return result("D_StartDriver", 0, EI_DVR_ALREADY_OPENED);
    snprintf(path, sizeof(path), "%s", config_file);
    for (i = 0; path[i] != '\0'; i++) {
        if (path[i] == '\\') path[i] = '/';
    }
    memset(ports, 0, sizeof(ports));
    memset(devices, 0, sizeof(devices));
    fp = fopen(path, "r");
    if (fp == NULL) {
        LOG("dshdr2 stand-in: %s can't be read", path);
        return EI_ERROR;
    }
    while (fgets(line, sizeof(line), fp) != NULL) {
        char *s = line + strspn(line, " \t\r\n");
        if (*s == '\0' || *s == '#') continue;
        if (sscanf(s, "PORT %d %15s", &n, kind) == 2 && n >= 0 && n < MAX_PORT
            && (strcmp(kind, "HSMS") == 0 || strcmp(kind, "SECS") == 0)) {
            ports[n].defined = 1;
            ports[n].hsms = (strcmp(kind, "HSMS") == 0);
        } else if (sscanf(s, "DEVICE %d %d %d", &n, &p, &t3) == 3 && n >= 0 && n < MAX_DEVICE
                   && p >= 0 && p < MAX_PORT && ports[p].defined && t3 > 0) {
            devices[n].defined = 1;
            devices[n].port = p;
            devices[n].t3 = t3;
        } else {
            fclose(fp);
            LOG("dshdr2 stand-in: %s: bad line: %s", path, s);
            return EI_ERROR;
        }
    }
    fclose(fp);
    driver_opened = 1;
    LOG("dshdr2 stand-in: driver started (%s)", path);
    return EI_NORMAL;
}

static void free_trid(int id)
{
    TRID *t = &trids[id];
    if (t->peer > 0 && trids[t->peer].peer == id) trids[t->peer].peer = 0;
    free(t->text);
    memset(t, 0, sizeof(*t));
}

static void stop_device(int d)
{
    int id;
    for (id = 1; id <= MAX_TRID; id++) {
        if (trids[id].kind != TR_FREE && trids[id].device == d) free_trid(id);
    }
    devices[d].started = 0;
    LOG("dshdr2 stand-in: device %d stopped", d);
}

static void stop_port(int p)
{
    int d;
    for (d = 0; d < MAX_DEVICE; d++) {
        if (devices[d].started && devices[d].port == p) stop_device(d);
    }
    ports[p].started = 0;
    LOG("dshdr2 stand-in: port %d stopped", p);
}

int D_StopDriver(void)
{
    int p;
    if (!driver_opened) return result("D_StopDriver", 0, EI_DVR_NOT_OPENED);
    for (p = 0; p < MAX_PORT; p++) {
        if (ports[p].started) stop_port(p);
    }
    driver_opened = 0;
    LOG("dshdr2 stand-in: driver stopped");
    return EI_NORMAL;
}

static int check_port(int p)
{
    if (!driver_opened) return EI_DVR_NOT_OPENED;
    if (p < 0 || p >= MAX_PORT || !ports[p].defined) return EI_PORT_UNDEFINED;
    return EI_NORMAL;
}

static int check_device(int d)
{
    if (!driver_opened) return EI_DVR_NOT_OPENED;
    if (d < 0 || d >= MAX_DEVICE || !devices[d].defined) return EI_DEVICE_UNDEFINED;
    return EI_NORMAL;
}

int D_StartPort(int p)
{
    int ret = check_port(p);
    if (ret == 0 && ports[p].started) ret = EI_PORT_ALREADY_OPENED;
    if (ret < 0) return result("D_StartPort", p, ret);
    ports[p].started = 1;
    LOG("dshdr2 stand-in: port %d (%s) started", p, ports[p].hsms ? "HSMS" : "SECS");
    return EI_NORMAL;
}

int D_StopPort(int p)
{
    int ret = check_port(p);
    if (ret == 0 && !ports[p].started) ret = EI_PORT_NOT_OPENED;
    if (ret < 0) return result("D_StopPort", p, ret);
    stop_port(p);
    return EI_NORMAL;
}

int D_StartDevice(int d)
{
    int ret = check_device(d);
    if (ret == 0 && !ports[devices[d].port].started) ret = EI_PORT_NOT_OPENED;
    if (ret == 0 && devices[d].started) ret = EI_DEVICE_ALREADY_OPENED;
    if (ret < 0) return result("D_StartDevice", d, ret);
    devices[d].started = 1;
    LOG("dshdr2 stand-in: device %d started on port %d", d, devices[d].port);
    return EI_NORMAL;
}

int D_StopDevice(int d)
{
    int ret = check_device(d);
    if (ret == 0 && !devices[d].started) ret = EI_DEVICE_NOT_OPENED;
    if (ret < 0) return result("D_StopDevice", d, ret);
    stop_device(d);
    return EI_NORMAL;
}

/* The link of a loopback is always connected: ready while the device's port is started. */
int D_CheckReady(int d)
{
    if (check_device(d) < 0 || !ports[devices[d].port].started) return EI_NOT_READY;
    return EI_NORMAL;
}

/* ---- building and reading messages ---- */
int D_InitItemPut(DSHMSG *msg)
{
    msg->txtp = 0;
    msg->txtc = 0;
    msg->next = ICODE_END;
    return EI_NORMAL;
}

int D_PutItem(DSHMSG *msg, int icode, const unsigned char *data, int count)
{
    int x = item_index(icode), size, bytes, value, nlb, i;
    unsigned char *p;

    if (x < 0 || count < 0) return EI_DATA_ITEM_ERR;
    size = item_tab[x].size;
    bytes = (icode == ICODE_L) ? 0 : count * size;
    value = (icode == ICODE_L) ? count : bytes;
    nlb = (value < 0x100) ? 1 : (value < 0x10000) ? 2 : 3;
    if (value >= 0x1000000 || msg->txtc + 1 + nlb + bytes > msg->length) return EI_MSG_SIZE_ERR;
    p = msg->buffer + msg->txtc;
    *p++ = (unsigned char)((icode << 2) | nlb);
    for (i = nlb - 1; i >= 0; i--) *p++ = (unsigned char)(value >> (i * 8));
    for (i = 0; i < count && bytes > 0; i++) swap_copy(p + i * size, data + i * size, size);
    msg->txtc += 1 + nlb + bytes;
    return EI_NORMAL;
}

int D_InitItemGet(DSHMSG *msg)
{
    msg->txtp = 0;
    msg->next = next_code(msg->buffer, msg->txtc, 0);
    return EI_NORMAL;
}

int D_GetItemSize(DSHMSG *msg, int icode, int maxcount)
{
    int code, count, data, bytes;
    int ret = item_header(msg->buffer, msg->txtc, msg->txtp, &code, &count, &data, &bytes);
    if (ret < 0) return ret;
    return (code == icode) ? count : EI_TYPE_ERR;
}

int D_GetItem(DSHMSG *msg, int icode, unsigned char *out, int size)
{
    int code, count, data, bytes, i, esize;
    int ret = item_header(msg->buffer, msg->txtc, msg->txtp, &code, &count, &data, &bytes);

    if (ret < 0) return ret;
    if (code != icode) return EI_TYPE_ERR;
    esize = item_tab[item_index(code)].size;
    for (i = 0; out != NULL && esize > 0 && i < count && i < size; i++) {
        swap_copy(out + i * esize, msg->buffer + data + i * esize, esize);
    }
    msg->txtp = data + bytes;
    msg->next = next_code(msg->buffer, msg->txtc, msg->txtp);
    return count;
}

/* ---- transactions ---- */
static int free_count(void)
{
    int id, n = 0;
    for (id = 1; id <= MAX_TRID; id++) {
        if (trids[id].kind == TR_FREE) n++;
    }
    return n;
}

static int take_trid(int kind, int device)
{
    int id;
    for (id = 1; id <= MAX_TRID; id++) {
        if (trids[id].kind == TR_FREE) {
            trids[id].kind = kind;
            trids[id].device = device;
            return id;
        }
    }
    return 0;
}

static void keep_text(TRID *t, const DSHMSG *msg)
{
    t->stream = msg->stream;
    t->function = msg->function;
    t->wbit = msg->wbit;
    t->len = msg->txtc;
    t->text = malloc(msg->txtc > 0 ? msg->txtc : 1);
    if (msg->txtc > 0) memcpy(t->text, msg->buffer, msg->txtc);
    t->seq = ++seq_counter;
}

int D_SendRequest(int d, DSHMSG *msg, int *trid)
{
    int ret = check_device(d), out, in;

    if (ret == 0 && !devices[d].started) ret = EI_DEVICE_NOT_OPENED;
    if (ret == 0 && free_count() < 2) ret = EI_TRID_BUSY;
    if (ret < 0) return result("D_SendRequest", d, ret);
    out = take_trid(TR_OUT, d);
    in = take_trid(TR_IN, d);
    trids[out].wbit = msg->wbit;
    trids[out].sent_ms = now_ms();
    keep_text(&trids[in], msg);
    trace_message("send", d, out, msg->stream, msg->function, msg->wbit, msg->buffer, msg->txtc);
    *trid = out;
    if (msg->wbit) {
        trids[out].peer = in;
        trids[in].peer = out;
    } else {
        free_trid(out);         /* a request without the W-bit waits for no reply */
    }
    return EI_NORMAL;
}

int D_SendResponse(DSHMSG *msg, int trid)
{
    TRID *in;

    if (trid < 1 || trid > MAX_TRID || trids[trid].kind != TR_IN) {
        return result("D_SendResponse", trid, EI_TRID_NOT_FOUND);
    }
    in = &trids[trid];
    trace_message("reply", in->device, trid, msg->stream, msg->function, msg->wbit, msg->buffer, msg->txtc);
    if (in->peer > 0 && !trids[in->peer].answered && !trids[in->peer].reported) {
        keep_text(&trids[in->peer], msg);
        trids[in->peer].answered = 1;
    }
    free_trid(trid);
    return EI_NORMAL;
}

/* What the next poll of device d tells, in this order: a reply has arrived, a request
 * passed its T3 with no reply, a request came in. The oldest of each kind goes first. */
int D_PollDevice(int d, DSHMSG *msg, int *trid)
{
    int id, pass, found = 0, ret = check_device(d);
    long long now = now_ms();
    static const int codes[3] = { EI_SEND_OK, EI_TR_TIMEOUT, EI_POLL_TRUE };

    if (ret < 0) return ret;
    if (!devices[d].started) return EI_DEVICE_NOT_OPENED;
    for (pass = 0; pass < 3 && found == 0; pass++) {
        for (id = 1; id <= MAX_TRID; id++) {
            TRID *t = &trids[id];
            if (t->device != d || t->reported) continue;
            if ((pass == 0 && t->kind == TR_OUT && t->answered)
                || (pass == 1 && t->kind == TR_OUT && !t->answered
                    && now - t->sent_ms > devices[d].t3 * 1000LL)
                || (pass == 2 && t->kind == TR_IN)) {
                if (found == 0 || t->seq < trids[found].seq) found = id;
            }
        }
    }
    if (found == 0) return EI_POLL_FALSE;
    trids[found].reported = 1;
    *trid = found;
    if (msg != NULL) {
        msg->stream = trids[found].stream;
        msg->function = trids[found].function;
        msg->wbit = trids[found].wbit;
        msg->length = trids[found].len;
    }
    return codes[pass - 1];
}

int D_Receive(int trid, DSHMSG *msg)
{
    TRID *t;

    if (trid < 1 || trid > MAX_TRID || trids[trid].text == NULL) {
        return result("D_Receive", trid, EI_TRID_NOT_FOUND);
    }
    t = &trids[trid];
    if (msg->length < t->len) return result("D_Receive", trid, EI_MSG_SIZE_ERR);
    if (t->len > 0) memcpy(msg->buffer, t->text, t->len);
    msg->stream = t->stream;
    msg->function = t->function;
    msg->wbit = t->wbit;
    msg->length = t->len;
    msg->txtc = t->len;
    msg->txtp = 0;
    return t->len;
}

int D_FreeTrid(int trid)
{
    if (trid < 1 || trid > MAX_TRID || trids[trid].kind == TR_FREE) {
        return result("D_FreeTrid", trid, EI_TRID_NOT_FOUND);
    }
    free_trid(trid);
    return EI_NORMAL;
}

int D_GetDebugInfo(int item_info, int *value)
{
    if (item_info != 1) return EI_ERROR;
    *value = free_count();
    return EI_NORMAL;
}

/* received and not yet taken; sent and not yet answered: on HSMS ports and on SECS ports */
void DSH_GetListCount(int *hr, int *hs, int *sr, int *ss)
{
    int id;
    *hr = *hs = *sr = *ss = 0;
    for (id = 1; id <= MAX_TRID; id++) {
        TRID *t = &trids[id];
        int hsms = ports[devices[t->device].port].hsms;
        if (t->kind == TR_IN && !t->reported) {
            (*(hsms ? hr : sr))++;
        } else if (t->kind == TR_OUT && t->wbit && !t->answered && !t->reported) {
            (*(hsms ? hs : ss))++;
        }
    }
}

/* ---- misc ---- */
void D_GetSerialNo(char *buff)
{
    strcpy(buff, "STAND-IN dshdr2_conv (stubs/dshdr2_conv.c), no serial number");
}

void D_SetDispControlCode(void)   { disp_control_code = 1; }
void D_ResetDispControlCode(void) { disp_control_code = 0; }
int  D_GetDispControlCode(void)   { return disp_control_code; }
void DSH_set_language(int lang)   { language = lang; }
void DSH_SetMemLeakCkFlag(int flag) { mem_leak_check = flag; }

void DSH_PrintMalloc(void)
{
    int id, n = 0;
    if (!mem_leak_check) return;
    for (id = 1; id <= MAX_TRID; id++) {
        if (trids[id].text != NULL) n++;
    }
    LOG("dshdr2 stand-in: message blocks held = %d", n);
}

int DSH_set_form_log_handle(intptr_t h, int wm_msg_id)
{
    log_hwnd = h;
    log_msg_id = wm_msg_id;
    return EI_NORMAL;
}

int DSH_set_form_handle(intptr_t h, int wm_msg_id)
{
    form_hwnd = h;
    form_msg_id = wm_msg_id;
    return EI_NORMAL;
}
