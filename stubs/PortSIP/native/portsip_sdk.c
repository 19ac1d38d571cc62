/*
 * Stand-in for the PortSIP native VoIP engine (portsip_sdk.dll), which cannot be had here.
 *
 * A plain SIP user agent over UDP with no media, enough for the plug-in's jobs: it binds the given
 * address and port, registers with the configured server, places, answers, holds, transfers and
 * ends calls, sends DTMF as INFO, subscribes to dialog events and answers what the server sends.
 * Every request goes to the configured server; responses go back where the request came from.
 * Answers carry the request's Record-Route, a 3xx to a call is followed, and a 401/407 is answered
 * once with an MD5 digest (MD5 from OpenSSL's libcrypto).
 * Handlers are called with the real message text and never while the engine's lock is held.
 * The error codes are those of PortSIP_Errors.cs. No licence key is ever accepted.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <errno.h>
#include <netdb.h>
#include <netinet/in.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdbool.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>
#include <openssl/evp.h>

#define EXPORT __attribute__((visibility("default")))

enum
{
    ERR_OBJECT_NULL = -70001,
    ERR_EVALUATION = -70002,
    ERR_ARGUMENT = -70003,
    ERR_TRANSPORT = -70004,
    ERR_SOCKET = -70005,
    ERR_SESSION = -70006,
    ERR_WRONG_STATE = -70007,
    ERR_NOT_REGISTERED = -70008
};

#define MAX_SESSIONS 32
#define MAX_SUBS 32
#define MAX_TX 64
#define MAX_CODECS 16
#define MAX_REDIRECTS 4
#define TIMEOUT_MS 4000
#define FIRST_RETRANSMIT_MS 500
#define MSG_SIZE 16384

static const char *const PLAYOUT_DEVICE = "Stand-in Speaker";
static const char *const RECORDING_DEVICE = "Stand-in Microphone";

/* ---- dispatcher ------------------------------------------------------------------------------ */

#define HANDLERS(X) \
    X(RegisterSuccess) X(RegisterFailure) X(InviteIncoming) X(InviteTrying) \
    X(InviteSessionProgress) X(InviteRinging) X(InviteAnswered) X(InviteFailure) \
    X(InviteUpdated) X(InviteConnected) X(InviteBeginingForward) X(InviteClosed) \
    X(DialogStateUpdated) X(RemoteHold) X(RemoteUnHold) X(ReceivedRefer) X(ReferAccepted) \
    X(ReferRejected) X(TransferTrying) X(TransferRinging) X(ACTVTransferSuccess) \
    X(ACTVTransferFailure) X(ReceivedSignaling) X(SendingSignaling) X(WaitingVoiceMessage) \
    X(WaitingFaxMessage) X(RecvDtmfTone) X(PresenceRecvSubscribe) X(PresenceOnline) \
    X(PresenceOffline) X(RecvOptions) X(RecvInfo) X(RecvNotifyOfSubscription) \
    X(SubscriptionFailure) X(SubscriptionTerminated) X(PlayFileFinished) X(RecvMessage) \
    X(RecvOutOfDialogMessage) X(SendMessageSuccess) X(SendMessageFailure) \
    X(SendOutOfDialogMessageSuccess) X(SendOutOfDialogMessageFailure) X(Statistics)

#define HANDLER_ID(name) H_##name,
enum { HANDLERS(HANDLER_ID) H_COUNT };

typedef struct
{
    void *handler[H_COUNT];
} Dispatcher;

typedef int (*RegisterCb)(const char *, int, char *);
typedef int (*InviteCb)(int, const char *, const char *, const char *, const char *, const char *, const char *, bool, bool, char *);
typedef int (*SessionCb)(int);
typedef int (*ProgressCb)(int, const char *, const char *, bool, bool, bool, char *);
typedef int (*RingingCb)(int, const char *, int, char *);
typedef int (*FailureCb)(int, const char *, const char *, const char *, const char *, const char *, int, char *);
typedef int (*UpdatedCb)(int, const char *, const char *, bool, bool, bool, char *);
typedef int (*UnHoldCb)(int, const char *, const char *, bool, bool);
typedef int (*ReasonCb)(int, const char *, int);
typedef int (*SignalingCb)(int, char *);
typedef int (*MessageCb)(char *);
typedef int (*NotifyCb)(int, char *, const unsigned char *, int);
typedef int (*CodeCb)(int, int);
typedef int (*ForwardCb)(const char *);

EXPORT void *PSCallback_createCallbackDispatcher(void)
{
    return calloc(1, sizeof(Dispatcher));
}

EXPORT void PSCallback_releaseCallbackDispatcher(void *dispatcher)
{
    free(dispatcher);
}

#define HANDLER_SETTER(name) \
    EXPORT void PSCallback_set##name##Handler(Dispatcher *d, void *f) \
    { \
        if (d) \
            d->handler[H_##name] = f; \
    }
HANDLERS(HANDLER_SETTER)

/* The engine's export keeps this spelling. */
EXPORT void PSCallback_sefStatisticsHandler(Dispatcher *d, void *f)
{
    PSCallback_setStatisticsHandler(d, f);
}

/* ---- engine state ---------------------------------------------------------------------------- */

typedef struct Event
{
    int kind, id, code;
    bool b1, b2, b3;
    char *text[6];
    char *msg;
    char *body;
    int body_len;
    struct Event *next;
} Event;

enum
{
    ST_FREE,
    ST_CALLING,  /* our INVITE has no final answer yet */
    ST_CLOSING,  /* our INVITE was cancelled; its final answer ends the session quietly */
    ST_RINGING,  /* an INVITE we have not answered */
    ST_ANSWERED, /* we answered; the ACK has not come */
    ST_CONFIRMED,
    ST_ENDING    /* we answered and hung up; the BYE waits for the ACK */
};

typedef struct
{
    int id, state, redirects;
    bool incoming, remote_hold, offer;
    char call_id[128], local_tag[40], remote_tag[128];
    char local_uri[256], remote_uri[256]; /* name-addr without tag */
    char target[256];                     /* request-URI of our next request in the dialog */
    char route[512];
    unsigned cseq, invite_cseq;
    char invite_branch[40];
    char *invite; /* the INVITE we answer */
    struct sockaddr_in invite_from;
    char dtmf[64]; /* tones waiting for the INFO before them to be answered */
    int dtmf_duration;
    long long bye_ms; /* when an ending session sends its BYE without the ACK */
} Session;

typedef struct
{
    int id;
    char call_id[128], local_tag[40], uri[256];
} Subscription;

enum { TX_FREE, TX_REGISTER, TX_UNREGISTER, TX_INVITE, TX_REINVITE, TX_BYE, TX_CANCEL, TX_REFER, TX_INFO, TX_SUBSCRIBE, TX_OPTIONS };

typedef struct
{
    int kind, owner, interval;
    bool provisional, authorized;
    char branch[40], method[16];
    char *msg;
    long long next_ms, deadline_ms;
} Tx;

typedef struct
{
    Dispatcher *d;
    int sock, port;
    char bind_ip[64], local_ip[64], agent[128];
    pthread_t thread;
    volatile bool running;
    pthread_mutex_t lock, deliver;
    pthread_cond_t unregistered;
    Event *head, *tail;

    bool has_server;
    struct sockaddr_in server;
    char user[128], display[128], auth[128], password[128], domain[128];

    bool rport, early_media, tags3gpp, sig_send, sig_recv, mic_muted, aec, agc, ans;
    int prack, srtp, rec_dev, play_dev;
    int codecs[MAX_CODECS], ncodecs, rtp_min, rtp_max;

    int expires;
    bool registered, unregistering;
    char reg_call_id[128], reg_tag[40];
    unsigned reg_cseq;
    long long refresh_ms;

    Session sessions[MAX_SESSIONS];
    int next_session;
    Subscription subs[MAX_SUBS];
    int next_sub;
    Tx txs[MAX_TX];
} Engine;

/* ---- small helpers --------------------------------------------------------------------------- */

static long long now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (long long)t.tv_sec * 1000 + t.tv_nsec / 1000000;
}

static void token(char *out, size_t n)
{
    static const char hex[] = "0123456789abcdef";
    size_t i;
    for (i = 0; i + 1 < n && i < 16; i++)
        out[i] = hex[random() & 15];
    out[i] = 0;
}

static void copy(char *out, size_t n, const char *in)
{
    snprintf(out, n, "%s", in ? in : "");
}

static void trim_copy(char *out, size_t n, const char *start, const char *end)
{
    while (start < end && (*start == ' ' || *start == '\t'))
        start++;
    while (end > start && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r'))
        end--;
    size_t len = (size_t)(end - start) < n - 1 ? (size_t)(end - start) : n - 1;
    memcpy(out, start, len);
    out[len] = 0;
}

static const char *body_of(const char *msg)
{
    const char *b = strstr(msg, "\r\n\r\n");
    if (b)
        return b + 4;
    b = strstr(msg, "\n\n");
    return b ? b + 2 : msg + strlen(msg);
}

/* Finds the index-th header called name (or its compact form); false when there is none. */
static bool header_n(const char *msg, const char *name, const char *compact, int index, char *out, size_t n)
{
    const char *end = body_of(msg);
    const char *line = strchr(msg, '\n');
    while (line && line + 1 < end)
    {
        line++;
        const char *eol = strchr(line, '\n');
        if (!eol)
            eol = line + strlen(line);
        const char *colon = memchr(line, ':', eol - line);
        if (colon)
        {
            const char *key_end = colon;
            while (key_end > line && (key_end[-1] == ' ' || key_end[-1] == '\t'))
                key_end--;
            size_t len = key_end - line;
            bool match = (len == strlen(name) && strncasecmp(line, name, len) == 0) ||
                         (compact && len == strlen(compact) && strncasecmp(line, compact, len) == 0);
            if (match && index-- == 0)
            {
                trim_copy(out, n, colon + 1, eol);
                return true;
            }
        }
        line = *eol ? eol : NULL;
    }
    out[0] = 0;
    return false;
}

static bool header(const char *msg, const char *name, const char *compact, char *out, size_t n)
{
    return header_n(msg, name, compact, 0, out, n);
}

/* The URI of a name-addr or addr-spec header value. */
static void uri_of(const char *value, char *out, size_t n)
{
    const char *lt = strchr(value, '<');
    if (lt)
    {
        const char *gt = strchr(lt, '>');
        trim_copy(out, n, lt + 1, gt ? gt : lt + strlen(lt));
        return;
    }
    const char *semi = strchr(value, ';');
    trim_copy(out, n, value, semi ? semi : value + strlen(value));
}

/* The display name of a name-addr, without quotes; empty when there is none. */
static void display_of(const char *value, char *out, size_t n)
{
    const char *lt = strchr(value, '<');
    if (!lt)
    {
        out[0] = 0;
        return;
    }
    trim_copy(out, n, value, lt);
    size_t len = strlen(out);
    if (len >= 2 && out[0] == '"' && out[len - 1] == '"')
    {
        memmove(out, out + 1, len - 2);
        out[len - 2] = 0;
    }
}

static void param_of(const char *value, const char *name, char *out, size_t n)
{
    const char *gt = strchr(value, '>');
    const char *p = gt ? gt : value;
    char key[32];
    snprintf(key, sizeof key, ";%s=", name);
    const char *at = strcasestr(p, key);
    if (!at)
    {
        out[0] = 0;
        return;
    }
    at += strlen(key);
    size_t len = strcspn(at, ";, \r\n>");
    trim_copy(out, n, at, at + len);
}

/* The header value up to its parameters, so a tag can be added again. */
static void name_addr_of(const char *value, char *out, size_t n)
{
    const char *gt = strchr(value, '>');
    const char *end = gt ? gt + 1 : value + strcspn(value, ";");
    trim_copy(out, n, value, end);
}

static void branch_of(const char *msg, char *out, size_t n)
{
    char via[512];
    header(msg, "Via", "v", via, sizeof via);
    param_of(via, "branch", out, n);
}

static unsigned cseq_of(const char *msg, char *method, size_t n)
{
    char value[64];
    header(msg, "CSeq", NULL, value, sizeof value);
    unsigned number = (unsigned)strtoul(value, NULL, 10);
    const char *space = strchr(value, ' ');
    copy(method, n, space ? space + 1 : "");
    return number;
}

/* Record-Route entries, in order or reversed, as one Route value. */
static void route_set(const char *msg, bool reverse, char *out, size_t n)
{
    char entries[8][256];
    int count = 0;
    char value[1024];
    for (int i = 0; count < 8 && header_n(msg, "Record-Route", NULL, i, value, sizeof value); i++)
    {
        const char *p = value;
        while (*p && count < 8)
        {
            const char *gt = strchr(p, '>');
            const char *end = gt ? gt + 1 : p + strlen(p);
            trim_copy(entries[count++], 256, p, end);
            p = end;
            while (*p == ',' || *p == ' ')
                p++;
        }
    }
    out[0] = 0;
    for (int i = 0; i < count; i++)
    {
        const char *entry = entries[reverse ? count - 1 - i : i];
        size_t len = strlen(out);
        snprintf(out + len, n - len, "%s%s", i ? ", " : "", entry);
    }
}

/* ---- SDP --------------------------------------------------------------------------------------- */

static const struct
{
    int payload;
    const char *name;
} CODEC_NAMES[] = {
    {0, "PCMU/8000"}, {3, "GSM/8000"}, {8, "PCMA/8000"}, {9, "G722/8000"},
    {18, "G729/8000"}, {105, "opus/48000/2"}, {101, "telephone-event/8000"},
};

static const char *codec_name(int payload)
{
    for (size_t i = 0; i < sizeof CODEC_NAMES / sizeof CODEC_NAMES[0]; i++)
        if (CODEC_NAMES[i].payload == payload)
            return CODEC_NAMES[i].name;
    return NULL;
}

/* The payload numbers of the offer's audio line. */
static int sdp_payloads(const char *sdp, int *out, int max)
{
    const char *m = strstr(sdp, "m=audio ");
    if (!m)
        return 0;
    const char *eol = m + strcspn(m, "\r\n");
    const char *p = m + 8;
    for (int skip = 0; skip < 2 && p < eol; skip++)
    {
        p = strchr(p, ' ');
        if (!p || p > eol)
            return 0;
        p++;
    }
    int count = 0;
    while (p < eol && count < max)
    {
        out[count++] = atoi(p);
        p += strcspn(p, " \r\n");
        while (*p == ' ')
            p++;
    }
    return count;
}

static const char *sdp_direction(const char *sdp)
{
    if (strstr(sdp, "a=sendonly"))
        return "sendonly";
    if (strstr(sdp, "a=recvonly"))
        return "recvonly";
    if (strstr(sdp, "a=inactive"))
        return "inactive";
    return "sendrecv";
}

/* Codec names of the offer, "#" between them, as the callbacks report them. */
static void sdp_codec_names(const char *sdp, char *out, size_t n)
{
    int payloads[MAX_CODECS];
    int count = sdp_payloads(sdp, payloads, MAX_CODECS);
    out[0] = 0;
    for (int i = 0; i < count; i++)
    {
        const char *name = codec_name(payloads[i]);
        if (!name)
            continue;
        size_t len = strlen(out);
        snprintf(out + len, n - len, "%s%.*s", len ? "#" : "", (int)strcspn(name, "/"), name);
    }
}

static void build_sdp(Engine *e, int session_id, const char *direction, const int *codecs, int ncodecs, char *out, size_t n)
{
    int span = (e->rtp_max - e->rtp_min) / 2;
    int port = e->rtp_min + 2 * ((session_id - 1) % (span > 0 ? span : 1));
    int len = snprintf(out, n,
                       "v=0\r\no=- %d 1 IN IP4 %s\r\ns=-\r\nc=IN IP4 %s\r\nt=0 0\r\nm=audio %d RTP/AVP",
                       session_id, e->local_ip, e->local_ip, port);
    for (int i = 0; i < ncodecs; i++)
        len += snprintf(out + len, n - len, " %d", codecs[i]);
    len += snprintf(out + len, n - len, "\r\n");
    for (int i = 0; i < ncodecs; i++)
        if (codec_name(codecs[i]))
            len += snprintf(out + len, n - len, "a=rtpmap:%d %s\r\n", codecs[i], codec_name(codecs[i]));
    snprintf(out + len, n - len, "a=%s\r\n", direction);
}

/* Our codecs that the offer lists too, or all of ours when it lists none of them. */
static void build_answer_sdp(Engine *e, int session_id, const char *offer, char *out, size_t n)
{
    int offered[MAX_CODECS], chosen[MAX_CODECS], nchosen = 0;
    int noffered = sdp_payloads(offer, offered, MAX_CODECS);
    for (int i = 0; i < e->ncodecs; i++)
        for (int j = 0; j < noffered; j++)
            if (e->codecs[i] == offered[j])
                chosen[nchosen++] = e->codecs[i];
    if (nchosen == 0)
    {
        memcpy(chosen, e->codecs, sizeof(int) * e->ncodecs);
        nchosen = e->ncodecs;
    }
    const char *dir = sdp_direction(offer);
    const char *answer = strcmp(dir, "sendonly") == 0 ? "recvonly" : strcmp(dir, "recvonly") == 0 ? "sendonly" : dir;
    build_sdp(e, session_id, answer, chosen, nchosen, out, n);
}

/* ---- events ---------------------------------------------------------------------------------- */

static char *dup_or_null(const char *s)
{
    return s ? strdup(s) : NULL;
}

static Event *event(Engine *e, int kind, int id)
{
    Event *ev = calloc(1, sizeof(Event));
    ev->kind = kind;
    ev->id = id;
    if (e->tail)
        e->tail->next = ev;
    else
        e->head = ev;
    e->tail = ev;
    return ev;
}

static void free_event(Event *ev)
{
    for (int i = 0; i < 6; i++)
        free(ev->text[i]);
    free(ev->msg);
    free(ev->body);
    free(ev);
}

static void deliver(Engine *e, Event *ev)
{
    void *f = e->d->handler[ev->kind];
    if (!f)
        return;
    const char *t[6];
    for (int i = 0; i < 6; i++)
        t[i] = ev->text[i] ? ev->text[i] : "";
    char empty[1] = "";
    char *m = ev->msg ? ev->msg : empty;
    switch (ev->kind)
    {
    case H_RegisterSuccess:
    case H_RegisterFailure:
        ((RegisterCb)f)(t[0], ev->code, m);
        break;
    case H_InviteIncoming:
    case H_InviteAnswered:
        ((InviteCb)f)(ev->id, t[0], t[1], t[2], t[3], t[4], t[5], ev->b1, ev->b2, m);
        break;
    case H_InviteTrying:
    case H_InviteConnected:
    case H_InviteClosed:
    case H_RemoteHold:
    case H_ReferAccepted:
        ((SessionCb)f)(ev->id);
        break;
    case H_InviteSessionProgress:
        ((ProgressCb)f)(ev->id, t[0], t[1], ev->b1, ev->b2, ev->b3, m);
        break;
    case H_InviteRinging:
        ((RingingCb)f)(ev->id, t[0], ev->code, m);
        break;
    case H_InviteFailure:
        ((FailureCb)f)(ev->id, t[0], t[1], t[2], t[3], t[4], ev->code, m);
        break;
    case H_InviteUpdated:
        ((UpdatedCb)f)(ev->id, t[0], t[1], ev->b1, ev->b2, ev->b3, m);
        break;
    case H_RemoteUnHold:
        ((UnHoldCb)f)(ev->id, t[0], t[1], ev->b1, ev->b2);
        break;
    case H_ReferRejected:
        ((ReasonCb)f)(ev->id, t[0], ev->code);
        break;
    case H_ReceivedSignaling:
    case H_SendingSignaling:
        ((SignalingCb)f)(ev->id, m);
        break;
    case H_RecvOptions:
    case H_RecvInfo:
        ((MessageCb)f)(m);
        break;
    case H_RecvNotifyOfSubscription:
        ((NotifyCb)f)(ev->id, m, (const unsigned char *)(ev->body ? ev->body : empty), ev->body_len);
        break;
    case H_SubscriptionFailure:
        ((CodeCb)f)(ev->id, ev->code);
        break;
    case H_InviteBeginingForward:
        ((ForwardCb)f)(t[0]);
        break;
    }
}

/* Delivers the queued events in order; the engine's lock is free while a handler runs. */
static void flush(Engine *e)
{
    pthread_mutex_lock(&e->deliver);
    for (;;)
    {
        pthread_mutex_lock(&e->lock);
        Event *ev = e->head;
        if (ev)
        {
            e->head = ev->next;
            if (!e->head)
                e->tail = NULL;
        }
        pthread_mutex_unlock(&e->lock);
        if (!ev)
            break;
        deliver(e, ev);
        free_event(ev);
    }
    pthread_mutex_unlock(&e->deliver);
}

/* ---- sessions, subscriptions, transactions --------------------------------------------------- */

static Session *session(Engine *e, int id)
{
    for (int i = 0; i < MAX_SESSIONS; i++)
        if (e->sessions[i].state != ST_FREE && e->sessions[i].id == id)
            return &e->sessions[i];
    return NULL;
}

static Session *session_by_call_id(Engine *e, const char *call_id)
{
    for (int i = 0; i < MAX_SESSIONS; i++)
        if (e->sessions[i].state != ST_FREE && strcmp(e->sessions[i].call_id, call_id) == 0)
            return &e->sessions[i];
    return NULL;
}

static Session *new_session(Engine *e, bool incoming)
{
    for (int i = 0; i < MAX_SESSIONS; i++)
        if (e->sessions[i].state == ST_FREE)
        {
            Session *s = &e->sessions[i];
            memset(s, 0, sizeof *s);
            s->id = ++e->next_session;
            s->incoming = incoming;
            s->cseq = 1;
            token(s->local_tag, sizeof s->local_tag);
            return s;
        }
    return NULL;
}

static void free_session(Session *s)
{
    free(s->invite);
    s->invite = NULL;
    s->state = ST_FREE;
}

static Subscription *subscription_by_call_id(Engine *e, const char *call_id)
{
    for (int i = 0; i < MAX_SUBS; i++)
        if (e->subs[i].id && strcmp(e->subs[i].call_id, call_id) == 0)
            return &e->subs[i];
    return NULL;
}

static void new_call_id(Engine *e, char *out, size_t n)
{
    char t[20];
    token(t, sizeof t);
    snprintf(out, n, "%s@%s", t, e->local_ip);
}

/* A number, user@host or SIP URI as a SIP URI in the account's domain. */
static void make_uri(Engine *e, const char *target, char *out, size_t n)
{
    if (strncasecmp(target, "sip:", 4) == 0 || strncasecmp(target, "sips:", 5) == 0)
        copy(out, n, target);
    else if (strchr(target, '@'))
        snprintf(out, n, "sip:%s", target);
    else
        snprintf(out, n, "sip:%s@%s", target, e->domain);
}

static void own_name_addr(Engine *e, char *out, size_t n)
{
    if (e->display[0])
        snprintf(out, n, "\"%s\" <sip:%s@%s>", e->display, e->user, e->domain);
    else
        snprintf(out, n, "<sip:%s@%s>", e->user, e->domain);
}

static void send_raw(Engine *e, const struct sockaddr_in *to, const char *msg, int session_id)
{
    sendto(e->sock, msg, strlen(msg), 0, (const struct sockaddr *)to, sizeof *to);
    if (e->sig_send)
        event(e, H_SendingSignaling, session_id)->msg = strdup(msg);
}

/* Sends a request to the server; with a kind it is kept for retransmission and its answer. */
static void send_request(Engine *e, int kind, int owner, int session_id, const char *method, const char *ruri,
                         const char *branch, const char *from, const char *to, const char *call_id, unsigned cseq,
                         const char *route, const char *extra, const char *content_type, const char *body)
{
    char msg[MSG_SIZE], own_branch[40];
    if (!branch)
    {
        token(own_branch, sizeof own_branch);
        branch = own_branch;
    }
    int len = snprintf(msg, sizeof msg,
                       "%s %s SIP/2.0\r\nVia: SIP/2.0/UDP %s:%d;branch=z9hG4bK%s%s\r\nMax-Forwards: 70\r\n",
                       method, ruri, e->local_ip, e->port, branch, e->rport ? ";rport" : "");
    if (route && route[0])
        len += snprintf(msg + len, sizeof msg - len, "Route: %s\r\n", route);
    len += snprintf(msg + len, sizeof msg - len,
                    "From: %s\r\nTo: %s\r\nCall-ID: %s\r\nCSeq: %u %s\r\nContact: <sip:%s@%s:%d>\r\nUser-Agent: %s\r\n%s",
                    from, to, call_id, cseq, method, e->user, e->local_ip, e->port, e->agent, extra ? extra : "");
    if (body && body[0])
        len += snprintf(msg + len, sizeof msg - len, "Content-Type: %s\r\n", content_type);
    snprintf(msg + len, sizeof msg - len, "Content-Length: %zu\r\n\r\n%s", body ? strlen(body) : 0, body ? body : "");
    send_raw(e, &e->server, msg, session_id);
    if (kind == TX_FREE)
        return;
    for (int i = 0; i < MAX_TX; i++)
        if (e->txs[i].kind == TX_FREE)
        {
            Tx *tx = &e->txs[i];
            tx->kind = kind;
            tx->owner = owner;
            tx->provisional = false;
            tx->authorized = false;
            snprintf(tx->branch, sizeof tx->branch, "z9hG4bK%s", branch);
            copy(tx->method, sizeof tx->method, method);
            tx->msg = strdup(msg);
            tx->interval = FIRST_RETRANSMIT_MS;
            tx->next_ms = now_ms() + FIRST_RETRANSMIT_MS;
            tx->deadline_ms = now_ms() + TIMEOUT_MS;
            return;
        }
}

/* A request inside a session's dialog. */
static void send_in_dialog(Engine *e, Session *s, int kind, const char *method, unsigned cseq, const char *branch,
                           const char *to_value, const char *extra, const char *content_type, const char *body)
{
    char from[320], to[400];
    snprintf(from, sizeof from, "%s;tag=%s", s->local_uri, s->local_tag);
    if (to_value)
        copy(to, sizeof to, to_value);
    else if (s->remote_tag[0])
        snprintf(to, sizeof to, "%s;tag=%s", s->remote_uri, s->remote_tag);
    else
        copy(to, sizeof to, s->remote_uri);
    send_request(e, kind, s->id, s->id, method, s->target, branch, from, to, s->call_id, cseq, s->route, extra,
                 content_type, body);
}

static void send_register(Engine *e, int kind, int expires)
{
    char ruri[160], from[320], to[300], extra[64];
    snprintf(ruri, sizeof ruri, "sip:%s", e->domain);
    own_name_addr(e, to, sizeof to);
    snprintf(from, sizeof from, "%s;tag=%s", to, e->reg_tag);
    snprintf(extra, sizeof extra, "Expires: %d\r\n", expires);
    send_request(e, kind, 0, -1, "REGISTER", ruri, NULL, from, to, e->reg_call_id, ++e->reg_cseq, NULL, extra, NULL, NULL);
}

static const char *reason_of(int code)
{
    switch (code)
    {
    case 100: return "Trying";
    case 180: return "Ringing";
    case 200: return "OK";
    case 302: return "Moved Temporarily";
    case 480: return "Temporarily Unavailable";
    case 481: return "Call/Transaction Does Not Exist";
    case 486: return "Busy Here";
    case 487: return "Request Terminated";
    case 501: return "Not Implemented";
    case 603: return "Decline";
    default: return code < 300 ? "OK" : code < 400 ? "Redirect" : code < 500 ? "Client Error" : code < 600 ? "Server Error" : "Global Failure";
    }
}

/* Answers a request: its Via, Record-Route, From, Call-ID and CSeq copied, our tag added to To when
   it has none. The Record-Route lets the caller route the dialog through the same proxies. */
static void respond(Engine *e, const char *request, const struct sockaddr_in *to_addr, int code, const char *tag,
                    const char *extra, const char *body, int session_id)
{
    char msg[MSG_SIZE], value[1024];
    int len = snprintf(msg, sizeof msg, "SIP/2.0 %d %s\r\n", code, reason_of(code));
    for (int i = 0; header_n(request, "Via", "v", i, value, sizeof value); i++)
        len += snprintf(msg + len, sizeof msg - len, "Via: %s\r\n", value);
    for (int i = 0; header_n(request, "Record-Route", NULL, i, value, sizeof value); i++)
        len += snprintf(msg + len, sizeof msg - len, "Record-Route: %s\r\n", value);
    header(request, "From", "f", value, sizeof value);
    len += snprintf(msg + len, sizeof msg - len, "From: %s\r\n", value);
    header(request, "To", "t", value, sizeof value);
    char to_tag[128];
    param_of(value, "tag", to_tag, sizeof to_tag);
    len += snprintf(msg + len, sizeof msg - len, "To: %s%s%s\r\n", value, !to_tag[0] && tag ? ";tag=" : "",
                    !to_tag[0] && tag ? tag : "");
    header(request, "Call-ID", "i", value, sizeof value);
    len += snprintf(msg + len, sizeof msg - len, "Call-ID: %s\r\n", value);
    header(request, "CSeq", NULL, value, sizeof value);
    len += snprintf(msg + len, sizeof msg - len, "CSeq: %s\r\nServer: %s\r\n%s", value, e->agent, extra ? extra : "");
    if (body && body[0])
        len += snprintf(msg + len, sizeof msg - len, "Content-Type: application/sdp\r\n");
    snprintf(msg + len, sizeof msg - len, "Content-Length: %zu\r\n\r\n%s", body ? strlen(body) : 0, body ? body : "");
    send_raw(e, to_addr, msg, session_id);
}

static void respond_invite(Engine *e, Session *s, int code, const char *extra, const char *body)
{
    respond(e, s->invite, &s->invite_from, code, code == 100 ? NULL : s->local_tag, extra, body, s->id);
}

static void contact_header(Engine *e, char *out, size_t n)
{
    snprintf(out, n, "Contact: <sip:%s@%s:%d>\r\n", e->user, e->local_ip, e->port);
}

/* ---- handling what arrives ------------------------------------------------------------------- */

static void set_texts(Event *ev, const char *a, const char *b, const char *c, const char *d, const char *x, const char *y)
{
    const char *texts[6] = {a, b, c, d, x, y};
    for (int i = 0; i < 6; i++)
        ev->text[i] = dup_or_null(texts[i]);
}

/* Display name and URI of both parties: ours first for calls we place, theirs first otherwise. */
static void party_texts(Session *s, Event *ev, const char *reason)
{
    char local_dn[128], local[256], remote_dn[128], remote[256];
    display_of(s->local_uri, local_dn, sizeof local_dn);
    uri_of(s->local_uri, local, sizeof local);
    display_of(s->remote_uri, remote_dn, sizeof remote_dn);
    uri_of(s->remote_uri, remote, sizeof remote);
    if (s->incoming)
        set_texts(ev, remote_dn, remote, local_dn, local, reason, NULL);
    else
        set_texts(ev, local_dn, local, remote_dn, remote, reason, NULL);
}

/* The offer's audio and video codec names, and whether it has audio and video. */
static void media_texts(Event *ev, const char *msg, int first)
{
    const char *sdp = body_of(msg);
    char names[256];
    sdp_codec_names(sdp, names, sizeof names);
    ev->text[first] = strdup(names);
    ev->text[first + 1] = strdup("");
    ev->b1 = strstr(sdp, "m=audio") != NULL;
    ev->b2 = strstr(sdp, "m=video") != NULL;
}

/* An incoming or answered call: both parties, the media and the message. */
static void call_event(Engine *e, int kind, Session *s, const char *msg)
{
    Event *ev = event(e, kind, s->id);
    party_texts(s, ev, NULL);
    media_texts(ev, msg, 4);
    ev->msg = strdup(msg);
}

static void send_ack(Engine *e, Session *s, const char *branch, const char *to_value, unsigned cseq)
{
    send_in_dialog(e, s, TX_FREE, "ACK", cseq, branch, to_value, NULL, NULL, NULL);
}

/* Sends the session's INVITE to its target with a new branch at the session's CSeq. */
static void send_invite(Engine *e, Session *s)
{
    char sdp[2048];
    s->invite_cseq = s->cseq;
    token(s->invite_branch, sizeof s->invite_branch);
    build_sdp(e, s->id, "sendrecv", e->codecs, e->ncodecs, sdp, sizeof sdp);
    send_in_dialog(e, s, TX_INVITE, "INVITE", s->cseq, s->invite_branch, NULL, NULL, "application/sdp",
                   s->offer ? sdp : NULL);
}

static void send_bye(Engine *e, Session *s)
{
    send_in_dialog(e, s, TX_BYE, "BYE", ++s->cseq, NULL, NULL, NULL, NULL, NULL);
    free_session(s);
}

/* Follows a 3xx's first Contact with a new INVITE on the same session; false when there is none,
   it names the target just tried, or the call was redirected too often. */
static bool redirect(Engine *e, Session *s, const char *msg)
{
    char value[512], uri[256];
    if (s->state != ST_CALLING || s->redirects == MAX_REDIRECTS || !header(msg, "Contact", "m", value, sizeof value))
        return false;
    uri_of(value, uri, sizeof uri);
    if (!uri[0] || strcmp(uri, s->target) == 0)
        return false;
    s->redirects++;
    copy(s->target, sizeof s->target, uri);
    s->remote_tag[0] = 0;
    s->cseq++;
    send_invite(e, s);
    event(e, H_InviteBeginingForward, s->id)->text[0] = strdup(uri);
    return true;
}

static bool pending(Engine *e, int kind, int owner)
{
    for (int i = 0; i < MAX_TX; i++)
        if (e->txs[i].kind == kind && e->txs[i].owner == owner)
            return true;
    return false;
}

/* Sends the first queued tone of a live session; the next one waits for this INFO's final answer, so
   a proxy cannot reorder them. */
static void next_info(Engine *e, Session *s)
{
    if (!s || s->state != ST_CONFIRMED || !s->dtmf[0])
        return;
    char body[64];
    snprintf(body, sizeof body, "Signal=%c\r\nDuration=%d\r\n", s->dtmf[0], s->dtmf_duration);
    memmove(s->dtmf, s->dtmf + 1, strlen(s->dtmf));
    send_in_dialog(e, s, TX_INFO, "INFO", ++s->cseq, NULL, NULL, NULL, "application/dtmf-relay", body);
}

static void invite_answered(Engine *e, Tx *tx, int code, const char *reason, const char *msg)
{
    Session *s = session(e, tx->owner);
    if (!s)
        return;
    char to[512], value[512];
    header(msg, "To", "t", to, sizeof to);
    if (code >= 300)
    {
        send_ack(e, s, tx->branch + 7, to, s->invite_cseq);
        if (tx->kind == TX_INVITE && code < 400 && redirect(e, s, msg))
            return;
        if (tx->kind == TX_INVITE)
        {
            if (s->state != ST_CLOSING)
            {
                Event *ev = event(e, H_InviteFailure, s->id);
                party_texts(s, ev, reason);
                ev->code = code;
                ev->msg = strdup(msg);
            }
            free_session(s);
        }
        return;
    }
    param_of(to, "tag", s->remote_tag, sizeof s->remote_tag);
    if (header(msg, "Contact", "m", value, sizeof value))
        uri_of(value, s->target, sizeof s->target);
    if (tx->kind == TX_REINVITE)
    {
        send_ack(e, s, NULL, NULL, s->invite_cseq);
        return;
    }
    route_set(msg, true, s->route, sizeof s->route);
    send_ack(e, s, NULL, NULL, s->invite_cseq);
    if (s->state == ST_CLOSING)
    {
        send_bye(e, s);
        return;
    }
    s->state = ST_CONFIRMED;
    call_event(e, H_InviteAnswered, s, msg);
    event(e, H_InviteConnected, s->id);
}

static void invite_provisional(Engine *e, Tx *tx, int code, const char *reason, const char *msg)
{
    Session *s = session(e, tx->owner);
    if (!s || s->state == ST_CLOSING || tx->kind != TX_INVITE)
        return;
    char to[512];
    header(msg, "To", "t", to, sizeof to);
    param_of(to, "tag", s->remote_tag, sizeof s->remote_tag);
    if (code == 100)
        event(e, H_InviteTrying, s->id);
    else if (code == 183)
    {
        /* Progress reports early media first, then audio and video. */
        Event *ev = event(e, H_InviteSessionProgress, s->id);
        media_texts(ev, msg, 0);
        ev->b3 = ev->b2;
        ev->b2 = ev->b1;
        ev->b1 = body_of(msg)[0] != 0;
        ev->msg = strdup(msg);
    }
    else if (code >= 180)
    {
        Event *ev = event(e, H_InviteRinging, s->id);
        ev->text[0] = strdup(reason);
        ev->code = code;
        ev->msg = strdup(msg);
    }
}

/* Reports a final answer, or the 408 of a request the server never answered (msg is then ""). */
static void finish(Engine *e, Tx *tx, int code, const char *reason, const char *msg)
{
    switch (tx->kind)
    {
    case TX_REGISTER:
    {
        e->registered = code < 300;
        e->refresh_ms = now_ms() + (long long)e->expires * 500;
        Event *ev = event(e, code < 300 ? H_RegisterSuccess : H_RegisterFailure, -1);
        ev->text[0] = strdup(reason);
        ev->code = code;
        ev->msg = strdup(msg);
        break;
    }
    case TX_UNREGISTER:
        e->unregistering = false;
        pthread_cond_broadcast(&e->unregistered);
        break;
    case TX_INVITE:
    case TX_REINVITE:
        if (msg[0])
            invite_answered(e, tx, code, reason, msg);
        else if (tx->kind == TX_INVITE && session(e, tx->owner))
        {
            Session *s = session(e, tx->owner);
            if (s->state != ST_CLOSING)
            {
                Event *ev = event(e, H_InviteFailure, s->id);
                party_texts(s, ev, reason);
                ev->code = code;
            }
            free_session(s);
        }
        break;
    case TX_REFER:
    {
        Event *ev = event(e, code < 300 ? H_ReferAccepted : H_ReferRejected, tx->owner);
        ev->text[0] = strdup(reason);
        ev->code = code;
        break;
    }
    case TX_SUBSCRIBE:
        if (code >= 300)
            event(e, H_SubscriptionFailure, tx->owner)->code = code;
        break;
    case TX_INFO:
        next_info(e, session(e, tx->owner));
        break;
    }
}

/* ---- digest authentication ------------------------------------------------------------------ */

static void md5_hex(char out[33], const char *format, ...)
{
    char text[1024];
    unsigned char digest[EVP_MAX_MD_SIZE];
    unsigned int len = 0;
    va_list args;
    va_start(args, format);
    vsnprintf(text, sizeof text, format, args);
    va_end(args);
    EVP_Digest(text, strlen(text), digest, &len, EVP_md5(), NULL);
    for (unsigned int i = 0; i < len && i < 16; i++)
        sprintf(out + 2 * i, "%02x", digest[i]);
}

/* A parameter of a challenge, without its quotes; empty when it has none. */
static void auth_param(const char *challenge, const char *name, char *out, size_t n)
{
    size_t len = strlen(name);
    out[0] = 0;
    for (const char *p = strcasestr(challenge, name); p; p = strcasestr(p + 1, name))
    {
        const char *v = p + len + strspn(p + len, " ");
        if (*v != '=' || (p > challenge && !strchr(" ,\t", p[-1])))
            continue;
        v += 1 + strspn(v + 1, " ");
        if (*v == '"')
            trim_copy(out, n, v + 1, v + 1 + strcspn(v + 1, "\""));
        else
            trim_copy(out, n, v, v + strcspn(v, ", "));
        return;
    }
}

static bool offers_auth(const char *qop)
{
    char list[128], *save = NULL;
    copy(list, sizeof list, qop);
    for (char *t = strtok_r(list, ", ", &save); t; t = strtok_r(NULL, ", ", &save))
        if (strcasecmp(t, "auth") == 0)
            return true;
    return false;
}

/* Sends a challenged request once more, with a new branch and CSeq and the credentials for the
   challenge; false when the response challenges nothing. A challenged INVITE is acknowledged first. */
static bool authorize(Engine *e, Tx *tx, int code, const char *msg)
{
    char challenge[1024], realm[128], nonce[256], opaque[256], qop[128], method[16], uri[256];
    if (tx->kind == TX_CANCEL ||
        !header(msg, code == 401 ? "WWW-Authenticate" : "Proxy-Authenticate", NULL, challenge, sizeof challenge))
        return false;
    auth_param(challenge, "realm", realm, sizeof realm);
    auth_param(challenge, "nonce", nonce, sizeof nonce);
    auth_param(challenge, "opaque", opaque, sizeof opaque);
    auth_param(challenge, "qop", qop, sizeof qop);
    trim_copy(method, sizeof method, tx->msg, tx->msg + strcspn(tx->msg, " "));
    const char *uri_start = tx->msg + strlen(method) + 1;
    trim_copy(uri, sizeof uri, uri_start, uri_start + strcspn(uri_start, " "));

    bool invite = tx->kind == TX_INVITE || tx->kind == TX_REINVITE;
    Session *s = invite || tx->kind == TX_REFER || tx->kind == TX_INFO ? session(e, tx->owner) : NULL;
    char fresh[40], unused[16];
    unsigned cseq = cseq_of(tx->msg, unused, sizeof unused) + 1;
    if (tx->kind == TX_REGISTER || tx->kind == TX_UNREGISTER)
        cseq = ++e->reg_cseq;
    else if (s)
        cseq = ++s->cseq;
    token(fresh, sizeof fresh);
    if (s && invite)
    {
        char to[512];
        header(msg, "To", "t", to, sizeof to);
        send_ack(e, s, tx->branch + 7, to, s->invite_cseq);
        s->invite_cseq = cseq;
        copy(s->invite_branch, sizeof s->invite_branch, fresh);
    }

    char ha1[33], ha2[33], response[33], cnonce[20], credentials[1200];
    bool use_qop = offers_auth(qop);
    token(cnonce, sizeof cnonce);
    md5_hex(ha1, "%s:%s:%s", e->auth, realm, e->password);
    md5_hex(ha2, "%s:%s", method, uri);
    if (use_qop)
        md5_hex(response, "%s:%s:00000001:%s:auth:%s", ha1, nonce, cnonce, ha2);
    else
        md5_hex(response, "%s:%s:%s", ha1, nonce, ha2);
    int len = snprintf(credentials, sizeof credentials,
                       "Digest username=\"%s\", realm=\"%s\", nonce=\"%s\", uri=\"%s\", response=\"%s\", algorithm=MD5",
                       e->auth, realm, nonce, uri, response);
    if (use_qop)
        len += snprintf(credentials + len, sizeof credentials - len, ", qop=auth, nc=00000001, cnonce=\"%s\"", cnonce);
    if (opaque[0])
        snprintf(credentials + len, sizeof credentials - len, ", opaque=\"%s\"", opaque);

    /* The request is the one send_request wrote: Via first, then CSeq, Content-Length last. */
    const char *old = tx->msg;
    const char *branch = strstr(old, tx->branch);
    const char *cseq_line = strstr(old, "\r\nCSeq: ");
    const char *cseq_end = strstr(cseq_line + 2, "\r\n");
    const char *length = strstr(old, "\r\nContent-Length: ");
    size_t branch_len = strlen(tx->branch);
    char *again = malloc(MSG_SIZE);
    snprintf(again, MSG_SIZE, "%.*sz9hG4bK%s%.*s\r\nCSeq: %u %s%.*s\r\n%s: %s%s", (int)(branch - old), old, fresh,
             (int)(cseq_line - branch - branch_len), branch + branch_len, cseq, method, (int)(length - cseq_end), cseq_end,
             code == 401 ? "Authorization" : "Proxy-Authorization", credentials, length);
    send_raw(e, &e->server, again, s ? s->id : -1);
    free(tx->msg);
    tx->msg = again;
    snprintf(tx->branch, sizeof tx->branch, "z9hG4bK%s", fresh);
    tx->authorized = true;
    tx->provisional = false;
    tx->interval = FIRST_RETRANSMIT_MS;
    tx->next_ms = now_ms() + FIRST_RETRANSMIT_MS;
    tx->deadline_ms = now_ms() + TIMEOUT_MS;
    return true;
}

/* A response belongs to the request with its branch and CSeq method, as a CANCEL shares its
   INVITE's branch. */
static void handle_response(Engine *e, const char *msg)
{
    char branch[64], reason[128], method[32];
    branch_of(msg, branch, sizeof branch);
    cseq_of(msg, method, sizeof method);
    int code = atoi(msg + 8);
    const char *text = msg + 8 + strspn(msg + 8, "0123456789 ");
    trim_copy(reason, sizeof reason, text, text + strcspn(text, "\r\n"));
    for (int i = 0; i < MAX_TX; i++)
    {
        Tx *tx = &e->txs[i];
        if (tx->kind == TX_FREE || strcmp(tx->branch, branch) != 0 || strcmp(tx->method, method) != 0)
            continue;
        if (code < 200)
        {
            /* An INVITE waits as long as the callee rings; other requests still time out. */
            tx->provisional = tx->kind == TX_INVITE || tx->kind == TX_REINVITE;
            invite_provisional(e, tx, code, reason, msg);
            return;
        }
        if ((code == 401 || code == 407) && !tx->authorized && authorize(e, tx, code, msg))
            return;
        Tx done = *tx;
        tx->kind = TX_FREE;
        tx->msg = NULL;
        finish(e, &done, code, reason, msg);
        free(done.msg);
        return;
    }
}

static void incoming_invite(Engine *e, const char *msg, const struct sockaddr_in *src, const char *call_id)
{
    if (session_by_call_id(e, call_id))
        return; /* a retransmission */
    Session *s = new_session(e, true);
    if (!s)
    {
        respond(e, msg, src, 486, "busy", NULL, NULL, -1);
        return;
    }
    char from[512], to[512], value[512];
    header(msg, "From", "f", from, sizeof from);
    header(msg, "To", "t", to, sizeof to);
    s->state = ST_RINGING;
    copy(s->call_id, sizeof s->call_id, call_id);
    param_of(from, "tag", s->remote_tag, sizeof s->remote_tag);
    name_addr_of(from, s->remote_uri, sizeof s->remote_uri);
    name_addr_of(to, s->local_uri, sizeof s->local_uri);
    uri_of(header(msg, "Contact", "m", value, sizeof value) ? value : from, s->target, sizeof s->target);
    route_set(msg, false, s->route, sizeof s->route);
    s->invite = strdup(msg);
    s->invite_from = *src;

    char contact[300];
    contact_header(e, contact, sizeof contact);
    respond_invite(e, s, 100, NULL, NULL);
    respond_invite(e, s, 180, contact, NULL);
    call_event(e, H_InviteIncoming, s, msg);
}

static void reinvite(Engine *e, Session *s, const char *msg, const struct sockaddr_in *src)
{
    char contact[300], sdp[2048], value[512];
    const char *offer = body_of(msg);
    if (header(msg, "Contact", "m", value, sizeof value))
        uri_of(value, s->target, sizeof s->target);
    contact_header(e, contact, sizeof contact);
    build_answer_sdp(e, s->id, offer, sdp, sizeof sdp);
    respond(e, msg, src, 200, s->local_tag, contact, sdp, s->id);

    bool hold = strcmp(sdp_direction(offer), "sendrecv") != 0;
    if (hold && !s->remote_hold)
        event(e, H_RemoteHold, s->id);
    else if (!hold && s->remote_hold)
        media_texts(event(e, H_RemoteUnHold, s->id), msg, 0);
    s->remote_hold = hold;
    Event *ev = event(e, H_InviteUpdated, s->id);
    media_texts(ev, msg, 0);
    ev->msg = strdup(msg);
}

static void handle_request(Engine *e, const char *msg, const struct sockaddr_in *src)
{
    char method[32], call_id[128], to[512], to_tag[128];
    trim_copy(method, sizeof method, msg, msg + strcspn(msg, " "));
    header(msg, "Call-ID", "i", call_id, sizeof call_id);
    header(msg, "To", "t", to, sizeof to);
    param_of(to, "tag", to_tag, sizeof to_tag);
    Session *s = session_by_call_id(e, call_id);

    if (strcmp(method, "INVITE") == 0)
    {
        if (!to_tag[0])
            incoming_invite(e, msg, src, call_id);
        else if (s)
            reinvite(e, s, msg, src);
        else
            respond(e, msg, src, 481, NULL, NULL, NULL, -1);
    }
    else if (strcmp(method, "ACK") == 0)
    {
        if (s && s->state == ST_ENDING)
            send_bye(e, s);
        else if (s && s->state == ST_ANSWERED)
        {
            s->state = ST_CONFIRMED;
            event(e, H_InviteConnected, s->id);
        }
    }
    else if (strcmp(method, "BYE") == 0)
    {
        respond(e, msg, src, s ? 200 : 481, NULL, NULL, NULL, s ? s->id : -1);
        if (s)
        {
            event(e, H_InviteClosed, s->id);
            free_session(s);
        }
    }
    else if (strcmp(method, "CANCEL") == 0)
    {
        bool ringing = s && s->state == ST_RINGING;
        respond(e, msg, src, ringing ? 200 : 481, NULL, NULL, NULL, ringing ? s->id : -1);
        if (ringing)
        {
            respond_invite(e, s, 487, NULL, NULL);
            event(e, H_InviteClosed, s->id);
            free_session(s);
        }
    }
    else if (strcmp(method, "NOTIFY") == 0)
    {
        respond(e, msg, src, 200, NULL, NULL, NULL, -1);
        Subscription *sub = subscription_by_call_id(e, call_id);
        const char *body = body_of(msg);
        Event *ev = event(e, H_RecvNotifyOfSubscription, sub ? sub->id : -1);
        ev->msg = strdup(msg);
        ev->body = strdup(body);
        ev->body_len = (int)strlen(body);
    }
    else if (strcmp(method, "OPTIONS") == 0)
    {
        respond(e, msg, src, 200, NULL, "Allow: INVITE, ACK, BYE, CANCEL, OPTIONS, INFO, REFER, NOTIFY\r\n", NULL, -1);
        event(e, H_RecvOptions, -1)->msg = strdup(msg);
    }
    else if (strcmp(method, "INFO") == 0)
    {
        respond(e, msg, src, 200, NULL, NULL, NULL, s ? s->id : -1);
        event(e, H_RecvInfo, -1)->msg = strdup(msg);
    }
    else
        respond(e, msg, src, 501, NULL, NULL, NULL, -1);
}

static void handle_message(Engine *e, const char *msg, const struct sockaddr_in *src)
{
    if (e->sig_recv)
    {
        char call_id[128];
        header(msg, "Call-ID", "i", call_id, sizeof call_id);
        Session *s = session_by_call_id(e, call_id);
        event(e, H_ReceivedSignaling, s ? s->id : -1)->msg = strdup(msg);
    }
    if (strncmp(msg, "SIP/2.0 ", 8) == 0)
        handle_response(e, msg);
    else
        handle_request(e, msg, src);
}

/* Retransmits unanswered requests, gives up on them with a 408, sends the BYE of an ending session
   whose ACK never came, and refreshes the registration. */
static void timers(Engine *e)
{
    long long now = now_ms();
    for (int i = 0; i < MAX_SESSIONS; i++)
        if (e->sessions[i].state == ST_ENDING && now >= e->sessions[i].bye_ms)
            send_bye(e, &e->sessions[i]);
    for (int i = 0; i < MAX_TX; i++)
    {
        Tx *tx = &e->txs[i];
        if (tx->kind == TX_FREE || tx->provisional)
            continue;
        if (now >= tx->deadline_ms)
        {
            Tx done = *tx;
            tx->kind = TX_FREE;
            tx->msg = NULL;
            finish(e, &done, 408, "Request Timeout", "");
            free(done.msg);
        }
        else if (now >= tx->next_ms)
        {
            sendto(e->sock, tx->msg, strlen(tx->msg), 0, (struct sockaddr *)&e->server, sizeof e->server);
            tx->interval *= 2;
            tx->next_ms = now + tx->interval;
        }
    }
    if (e->registered && now >= e->refresh_ms)
    {
        e->refresh_ms = now + (long long)e->expires * 500;
        send_register(e, TX_REGISTER, e->expires);
    }
}

static void *run(void *arg)
{
    Engine *e = arg;
    static __thread char buf[65536];
    while (e->running)
    {
        struct pollfd p = {e->sock, POLLIN, 0};
        if (poll(&p, 1, 50) > 0 && (p.revents & POLLIN))
        {
            struct sockaddr_in src;
            socklen_t len = sizeof src;
            ssize_t n = recvfrom(e->sock, buf, sizeof buf - 1, 0, (struct sockaddr *)&src, &len);
            if (n > 0)
            {
                buf[n] = 0;
                pthread_mutex_lock(&e->lock);
                handle_message(e, buf, &src);
                pthread_mutex_unlock(&e->lock);
            }
        }
        pthread_mutex_lock(&e->lock);
        timers(e);
        pthread_mutex_unlock(&e->lock);
        flush(e);
    }
    return NULL;
}

/* ---- the engine's API ------------------------------------------------------------------------ */

EXPORT void *PortSIP_initialize(Dispatcher *d, int transport, const char *local_ip, int local_port, int log_level,
                                const char *log_path, int max_lines, const char *agent, int audio_layer,
                                int video_layer, const char *certificates, const char *cipher_list, int verify,
                                int *error)
{
    if (!d)
    {
        *error = ERR_OBJECT_NULL;
        return NULL;
    }
    if (transport != 0)
    {
        *error = ERR_TRANSPORT;
        return NULL;
    }
    struct sockaddr_in addr = {0};
    addr.sin_family = AF_INET;
    addr.sin_port = htons((unsigned short)local_port);
    if (inet_pton(AF_INET, local_ip && local_ip[0] ? local_ip : "0.0.0.0", &addr.sin_addr) != 1)
    {
        *error = ERR_ARGUMENT;
        return NULL;
    }
    int sock = socket(AF_INET, SOCK_DGRAM, 0);
    socklen_t len = sizeof addr;
    if (sock < 0 || bind(sock, (struct sockaddr *)&addr, sizeof addr) != 0 ||
        getsockname(sock, (struct sockaddr *)&addr, &len) != 0)
    {
        if (sock >= 0)
            close(sock);
        *error = ERR_SOCKET;
        return NULL;
    }
    Engine *e = calloc(1, sizeof(Engine));
    e->d = d;
    e->sock = sock;
    e->port = ntohs(addr.sin_port);
    inet_ntop(AF_INET, &addr.sin_addr, e->bind_ip, sizeof e->bind_ip);
    copy(e->local_ip, sizeof e->local_ip, e->bind_ip);
    copy(e->agent, sizeof e->agent, agent);
    e->rtp_min = 10000;
    e->rtp_max = 20000;
    srandom((unsigned)(time(NULL) ^ getpid() ^ e->port));
    pthread_mutexattr_t recursive;
    pthread_mutexattr_init(&recursive);
    pthread_mutexattr_settype(&recursive, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&e->deliver, &recursive);
    pthread_mutex_init(&e->lock, NULL);
    pthread_cond_init(&e->unregistered, NULL);
    e->running = true;
    pthread_create(&e->thread, NULL, run, e);
    *error = 0;
    return e;
}

EXPORT void PortSIP_unInitialize(Engine *e)
{
    if (!e)
        return;
    e->running = false;
    if (pthread_equal(pthread_self(), e->thread))
        pthread_detach(e->thread);
    else
        pthread_join(e->thread, NULL);
    close(e->sock);
    for (int i = 0; i < MAX_SESSIONS; i++)
        free(e->sessions[i].invite);
    for (int i = 0; i < MAX_TX; i++)
        free(e->txs[i].msg);
    while (e->head)
    {
        Event *next = e->head->next;
        free_event(e->head);
        e->head = next;
    }
    free(e);
}

/* No key is accepted: the engine always runs as an evaluation copy. */
EXPORT int PortSIP_setLicenseKey(Engine *e, const char *key)
{
    return e ? ERR_EVALUATION : ERR_OBJECT_NULL;
}

/* Everything below takes the lock, works, drops it and then delivers what it queued. */
#define LOCKED(e, body) \
    do \
    { \
        if (!(e)) \
            return ERR_OBJECT_NULL; \
        int result_; \
        pthread_mutex_lock(&(e)->lock); \
        result_ = (body); \
        pthread_mutex_unlock(&(e)->lock); \
        flush(e); \
        return result_; \
    } while (0)

static int set_user(Engine *e, const char *user, const char *display, const char *auth, const char *password,
                    const char *domain, const char *server, int port)
{
    struct addrinfo hints = {0}, *found = NULL;
    hints.ai_family = AF_INET;
    hints.ai_socktype = SOCK_DGRAM;
    char service[16];
    snprintf(service, sizeof service, "%d", port > 0 ? port : 5060);
    if (!user || !user[0] || !server || !server[0] || getaddrinfo(server, service, &hints, &found) != 0)
        return ERR_ARGUMENT;
    memcpy(&e->server, found->ai_addr, sizeof e->server);
    freeaddrinfo(found);
    copy(e->user, sizeof e->user, user);
    copy(e->display, sizeof e->display, display);
    copy(e->auth, sizeof e->auth, auth);
    copy(e->password, sizeof e->password, password);
    copy(e->domain, sizeof e->domain, domain && domain[0] ? domain : server);
    if (strcmp(e->bind_ip, "0.0.0.0") == 0)
    {
        /* The address this host reaches the server from is the one to advertise. */
        struct sockaddr_in local;
        socklen_t len = sizeof local;
        int probe = socket(AF_INET, SOCK_DGRAM, 0);
        if (probe >= 0 && connect(probe, (struct sockaddr *)&e->server, sizeof e->server) == 0 &&
            getsockname(probe, (struct sockaddr *)&local, &len) == 0)
            inet_ntop(AF_INET, &local.sin_addr, e->local_ip, sizeof e->local_ip);
        if (probe >= 0)
            close(probe);
    }
    e->has_server = true;
    return 0;
}

EXPORT int PortSIP_setUser(Engine *e, const char *user, const char *display, const char *auth, const char *password,
                           const char *domain, const char *server, int port, const char *stun, int stun_port,
                           const char *outbound, int outbound_port)
{
    LOCKED(e, set_user(e, user, display, auth, password, domain, server, port));
}

EXPORT void PortSIP_removeUser(Engine *e)
{
    if (!e)
        return;
    pthread_mutex_lock(&e->lock);
    e->has_server = false;
    e->registered = false;
    pthread_mutex_unlock(&e->lock);
}

static int register_server(Engine *e, int expires)
{
    if (!e->has_server)
        return ERR_NOT_REGISTERED;
    if (!e->reg_call_id[0])
    {
        new_call_id(e, e->reg_call_id, sizeof e->reg_call_id);
        token(e->reg_tag, sizeof e->reg_tag);
    }
    e->expires = expires > 0 ? expires : 3600;
    send_register(e, TX_REGISTER, e->expires);
    return 0;
}

EXPORT int PortSIP_registerServer(Engine *e, int expires, int retries)
{
    LOCKED(e, register_server(e, expires));
}

/* Sends REGISTER with Expires 0 and waits up to wait_ms for the server's answer. */
EXPORT int PortSIP_unRegisterServer(Engine *e, int wait_ms)
{
    if (!e)
        return ERR_OBJECT_NULL;
    pthread_mutex_lock(&e->lock);
    if (!e->registered)
    {
        pthread_mutex_unlock(&e->lock);
        return ERR_NOT_REGISTERED;
    }
    e->registered = false;
    e->unregistering = true;
    send_register(e, TX_UNREGISTER, 0);
    pthread_mutex_unlock(&e->lock);
    flush(e);
    if (pthread_equal(pthread_self(), e->thread))
        return 0;
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += wait_ms / 1000;
    until.tv_nsec += (long)(wait_ms % 1000) * 1000000;
    if (until.tv_nsec >= 1000000000)
    {
        until.tv_sec++;
        until.tv_nsec -= 1000000000;
    }
    pthread_mutex_lock(&e->lock);
    while (e->unregistering && pthread_cond_timedwait(&e->unregistered, &e->lock, &until) != ETIMEDOUT)
        ;
    pthread_mutex_unlock(&e->lock);
    return 0;
}

#define SETTER(name, type, field) \
    EXPORT int PortSIP_##name(Engine *e, type value) \
    { \
        LOCKED(e, (e->field = value, 0)); \
    }
SETTER(enableRport, bool, rport)
SETTER(enableEarlyMedia, bool, early_media)
SETTER(setReliableProvisional, int, prack)
SETTER(enable3GppTags, bool, tags3gpp)

#define VOID_SETTER(name, field) \
    EXPORT void PortSIP_##name(Engine *e, bool value) \
    { \
        if (!e) \
            return; \
        pthread_mutex_lock(&e->lock); \
        e->field = value; \
        pthread_mutex_unlock(&e->lock); \
    }
VOID_SETTER(muteMicrophone, mic_muted)
VOID_SETTER(enableAEC, aec)
VOID_SETTER(enableAGC, agc)
VOID_SETTER(enableANS, ans)

EXPORT void PortSIP_enableCallbackSignaling(Engine *e, bool sending, bool received)
{
    if (!e)
        return;
    pthread_mutex_lock(&e->lock);
    e->sig_send = sending;
    e->sig_recv = received;
    pthread_mutex_unlock(&e->lock);
}

EXPORT int PortSIP_setSrtpPolicy(Engine *e, int policy, bool unsecure_transport)
{
    LOCKED(e, (e->srtp = policy, 0));
}

static int add_codec(Engine *e, int codec)
{
    if (codec < 0 || codec > 127 || e->ncodecs == MAX_CODECS)
        return ERR_ARGUMENT;
    for (int i = 0; i < e->ncodecs; i++)
        if (e->codecs[i] == codec)
            return 0;
    e->codecs[e->ncodecs++] = codec;
    return 0;
}

EXPORT int PortSIP_addAudioCodec(Engine *e, int codec)
{
    LOCKED(e, add_codec(e, codec));
}

EXPORT void PortSIP_clearAudioCodec(Engine *e)
{
    if (!e)
        return;
    pthread_mutex_lock(&e->lock);
    e->ncodecs = 0;
    pthread_mutex_unlock(&e->lock);
}

static int rtp_range(Engine *e, int min, int max)
{
    if (min <= 0 || max <= min || max > 65535)
        return ERR_ARGUMENT;
    e->rtp_min = min;
    e->rtp_max = max;
    return 0;
}

EXPORT int PortSIP_setRtpPortRange(Engine *e, int min, int max)
{
    LOCKED(e, rtp_range(e, min, max));
}

static int call(Engine *e, const char *callee, bool send_sdp)
{
    if (!e->has_server)
        return ERR_NOT_REGISTERED;
    if (!callee || !callee[0])
        return ERR_ARGUMENT;
    Session *s = new_session(e, false);
    if (!s)
        return ERR_WRONG_STATE;
    char uri[256];
    make_uri(e, callee, uri, sizeof uri);
    s->state = ST_CALLING;
    s->offer = send_sdp;
    copy(s->target, sizeof s->target, uri);
    snprintf(s->remote_uri, sizeof s->remote_uri, "<%s>", uri);
    own_name_addr(e, s->local_uri, sizeof s->local_uri);
    new_call_id(e, s->call_id, sizeof s->call_id);
    send_invite(e, s);
    return s->id;
}

EXPORT int PortSIP_call(Engine *e, const char *callee, bool send_sdp, bool video)
{
    LOCKED(e, call(e, callee, send_sdp));
}

/* Ends an unanswered incoming call with the given final answer. */
static int end_ringing(Engine *e, int id, int code, const char *extra)
{
    Session *s = session(e, id);
    if (!s)
        return ERR_SESSION;
    if (s->state != ST_RINGING)
        return ERR_WRONG_STATE;
    respond_invite(e, s, code, extra, NULL);
    free_session(s);
    return 0;
}

EXPORT int PortSIP_rejectCall(Engine *e, int id, int code)
{
    LOCKED(e, code >= 300 && code < 700 ? end_ringing(e, id, code, NULL) : ERR_ARGUMENT);
}

static int forward(Engine *e, int id, const char *to)
{
    char uri[256], contact[300];
    if (!to || !to[0])
        return ERR_ARGUMENT;
    make_uri(e, to, uri, sizeof uri);
    snprintf(contact, sizeof contact, "Contact: <%s>\r\n", uri);
    return end_ringing(e, id, 302, contact);
}

EXPORT int PortSIP_forwardCall(Engine *e, int id, const char *to)
{
    LOCKED(e, forward(e, id, to));
}

/* Cancels a call still ringing out, turns down one ringing in, and ends a live one with BYE; an
   answer not yet acknowledged gets its BYE once the ACK comes, so the BYE cannot overtake it. */
static int hang_up(Engine *e, int id)
{
    Session *s = session(e, id);
    if (!s)
        return ERR_SESSION;
    switch (s->state)
    {
    case ST_RINGING:
        return end_ringing(e, id, 480, NULL);
    case ST_CALLING:
    {
        char from[320];
        snprintf(from, sizeof from, "%s;tag=%s", s->local_uri, s->local_tag);
        send_request(e, TX_CANCEL, s->id, s->id, "CANCEL", s->target, s->invite_branch, from, s->remote_uri,
                     s->call_id, s->invite_cseq, NULL, NULL, NULL, NULL);
        s->state = ST_CLOSING;
        return 0;
    }
    case ST_ANSWERED:
        s->state = ST_ENDING;
        s->bye_ms = now_ms() + TIMEOUT_MS;
        return 0;
    case ST_CLOSING:
    case ST_ENDING:
        return 0;
    default:
        send_bye(e, s);
        return 0;
    }
}

EXPORT int PortSIP_hangUp(Engine *e, int id)
{
    LOCKED(e, hang_up(e, id));
}

static int answer(Engine *e, int id)
{
    Session *s = session(e, id);
    if (!s)
        return ERR_SESSION;
    if (s->state != ST_RINGING)
        return ERR_WRONG_STATE;
    char contact[300], sdp[2048];
    contact_header(e, contact, sizeof contact);
    build_answer_sdp(e, s->id, body_of(s->invite), sdp, sizeof sdp);
    respond_invite(e, s, 200, contact, sdp);
    s->state = ST_ANSWERED;
    return 0;
}

EXPORT int PortSIP_answerCall(Engine *e, int id, bool video)
{
    LOCKED(e, answer(e, id));
}

static Session *confirmed(Engine *e, int id, int *error)
{
    Session *s = session(e, id);
    *error = !s ? ERR_SESSION : s->state != ST_CONFIRMED ? ERR_WRONG_STATE : 0;
    return *error ? NULL : s;
}

static int reinvite_direction(Engine *e, int id, const char *direction)
{
    int error;
    Session *s = confirmed(e, id, &error);
    if (!s)
        return error;
    char sdp[2048];
    build_sdp(e, s->id, direction, e->codecs, e->ncodecs, sdp, sizeof sdp);
    s->invite_cseq = ++s->cseq;
    send_in_dialog(e, s, TX_REINVITE, "INVITE", s->cseq, NULL, NULL, NULL, "application/sdp", sdp);
    return 0;
}

EXPORT int PortSIP_hold(Engine *e, int id)
{
    LOCKED(e, reinvite_direction(e, id, "sendonly"));
}

EXPORT int PortSIP_unHold(Engine *e, int id)
{
    LOCKED(e, reinvite_direction(e, id, "sendrecv"));
}

/* Escapes what a Replaces value may not carry inside a URI header. */
static void escape(const char *in, char *out, size_t n)
{
    size_t len = 0;
    for (; *in && len + 4 < n; in++)
        len += (*in == '@' || *in == ';' || *in == '=') ? (size_t)snprintf(out + len, n - len, "%%%02X", *in)
                                                         : (size_t)snprintf(out + len, n - len, "%c", *in);
    out[len] = 0;
}

static int refer(Engine *e, int id, int replace_id, const char *refer_to)
{
    int error;
    Session *s = confirmed(e, id, &error);
    if (!s)
        return error;
    if (!refer_to || !refer_to[0])
        return ERR_ARGUMENT;
    char uri[256], replaces[512], extra[1024];
    make_uri(e, refer_to, uri, sizeof uri);
    replaces[0] = 0;
    if (replace_id)
    {
        Session *r = session(e, replace_id);
        if (!r)
            return ERR_SESSION;
        char call_id[256], to_tag[160], from_tag[64];
        escape(r->call_id, call_id, sizeof call_id);
        escape(r->remote_tag, to_tag, sizeof to_tag);
        escape(r->local_tag, from_tag, sizeof from_tag);
        snprintf(replaces, sizeof replaces, "?Replaces=%s%%3Bto-tag%%3D%s%%3Bfrom-tag%%3D%s", call_id, to_tag, from_tag);
    }
    snprintf(extra, sizeof extra, "Refer-To: <%s%s>\r\nReferred-By: <sip:%s@%s>\r\n", uri, replaces, e->user, e->domain);
    send_in_dialog(e, s, TX_REFER, "REFER", ++s->cseq, NULL, NULL, extra, NULL, NULL);
    return 0;
}

EXPORT int PortSIP_refer(Engine *e, int id, const char *refer_to)
{
    LOCKED(e, refer(e, id, 0, refer_to));
}

EXPORT int PortSIP_attendedRefer(Engine *e, int id, int replace_id, const char *refer_to)
{
    LOCKED(e, refer(e, id, replace_id, refer_to));
}

static int dtmf(Engine *e, int id, int code, int duration)
{
    static const char tones[] = "0123456789*#ABCD";
    int error;
    Session *s = confirmed(e, id, &error);
    if (!s)
        return error;
    size_t queued = strlen(s->dtmf);
    if (code < 0 || code > 15)
        return ERR_ARGUMENT;
    if (queued + 1 == sizeof s->dtmf)
        return ERR_WRONG_STATE;
    s->dtmf[queued] = tones[code];
    s->dtmf[queued + 1] = 0;
    s->dtmf_duration = duration;
    if (!pending(e, TX_INFO, s->id))
        next_info(e, s);
    return 0;
}

EXPORT int PortSIP_sendDtmf(Engine *e, int id, int method, int code, int duration, bool play)
{
    LOCKED(e, dtmf(e, id, code, duration));
}

static int subscribe(Engine *e, const char *to, const char *event_name)
{
    if (!e->has_server)
        return ERR_NOT_REGISTERED;
    if (!to || !to[0] || !event_name || !event_name[0])
        return ERR_ARGUMENT;
    for (int i = 0; i < MAX_SUBS; i++)
        if (!e->subs[i].id)
        {
            Subscription *sub = &e->subs[i];
            char from[320], to_value[300], extra[256];
            sub->id = ++e->next_sub;
            make_uri(e, to, sub->uri, sizeof sub->uri);
            new_call_id(e, sub->call_id, sizeof sub->call_id);
            token(sub->local_tag, sizeof sub->local_tag);
            own_name_addr(e, from, sizeof from);
            snprintf(from + strlen(from), sizeof from - strlen(from), ";tag=%s", sub->local_tag);
            snprintf(to_value, sizeof to_value, "<%s>", sub->uri);
            snprintf(extra, sizeof extra, "Event: %s\r\nAccept: application/%s-info+xml\r\nExpires: 3600\r\n",
                     event_name, event_name);
            send_request(e, TX_SUBSCRIBE, sub->id, -1, "SUBSCRIBE", sub->uri, NULL, from, to_value, sub->call_id, 1,
                         NULL, extra, NULL, NULL);
            return sub->id;
        }
    return ERR_WRONG_STATE;
}

EXPORT int PortSIP_sendSubscription(Engine *e, const char *to, const char *event_name)
{
    LOCKED(e, subscribe(e, to, event_name));
}

static int options(Engine *e, const char *to, const char *sdp)
{
    if (!e->has_server)
        return ERR_NOT_REGISTERED;
    if (!to || !to[0])
        return ERR_ARGUMENT;
    char uri[256], from[320], to_value[300], call_id[128], tag[20];
    make_uri(e, to, uri, sizeof uri);
    new_call_id(e, call_id, sizeof call_id);
    token(tag, sizeof tag);
    own_name_addr(e, from, sizeof from);
    snprintf(from + strlen(from), sizeof from - strlen(from), ";tag=%s", tag);
    snprintf(to_value, sizeof to_value, "<%s>", uri);
    send_request(e, TX_OPTIONS, 0, -1, "OPTIONS", uri, NULL, from, to_value, call_id, 1, NULL, NULL,
                 "application/sdp", sdp);
    return 0;
}

EXPORT int PortSIP_sendOptions(Engine *e, const char *to, const char *sdp)
{
    LOCKED(e, options(e, to, sdp));
}

/* The stand-in sound card: one playout and one recording device. */
EXPORT int PortSIP_getNumOfPlayoutDevices(Engine *e)
{
    return e ? 1 : ERR_OBJECT_NULL;
}

EXPORT int PortSIP_getNumOfRecordingDevices(Engine *e)
{
    return e ? 1 : ERR_OBJECT_NULL;
}

static int device_name(Engine *e, int index, const char *name, char *out, int len)
{
    if (!e)
        return ERR_OBJECT_NULL;
    if (index != 0 || len <= 0)
        return ERR_ARGUMENT;
    snprintf(out, (size_t)len, "%s", name);
    return 0;
}

EXPORT int PortSIP_getPlayoutDeviceName(Engine *e, int index, char *out, int len)
{
    return device_name(e, index, PLAYOUT_DEVICE, out, len);
}

EXPORT int PortSIP_getRecordingDeviceName(Engine *e, int index, char *out, int len)
{
    return device_name(e, index, RECORDING_DEVICE, out, len);
}

EXPORT int PortSIP_setAudioDeviceId(Engine *e, int recording, int playout)
{
    LOCKED(e, recording == 0 && playout == 0 ? (e->rec_dev = recording, e->play_dev = playout, 0) : ERR_ARGUMENT);
}
