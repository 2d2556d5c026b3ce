/*
 * Zentevik.EvvaVex.Private.Base.Native.TLS: the product's TLS sockets over OpenSSL.
 *
 * Handles are small positive numbers (slot + 1). A call that fails returns in their place a
 * library code (TLS_OK - 256 + n, TLS_SOCKET_ERROR -1, TLS_INVALID_SOCKET -16) or a
 * Winsock-style socket code (100xx), as NativeTLS.cs lists them.
 *
 * Certificate store: one directory (tls_native_init) holding
 *   <name>.pem        the certificate called <name>, optionally followed by its chain
 *   <name>.key        its private key (PEM)
 *   trusted/<any>.pem     trusted roots and trusted self-signed peers
 *   authorized/<any>.pem  the authorized nodes (useAuthorizedNodeList)
 *
 * Modes: 0 authentication + encryption, 1 authentication only (NULL suites),
 * 2 encryption only (anonymous key exchange), 3 plain TCP.
 */
#define _GNU_SOURCE    /* accept4 */
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <netdb.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <unistd.h>
#include <arpa/inet.h>

#include <openssl/err.h>
#include <openssl/pem.h>
#include <openssl/ssl.h>
#include <openssl/x509v3.h>

#define TLS_OK                          (-256)
#define TLS_ERR_NEGOTIATE               (TLS_OK + 1)
#define TLS_ERR_AUTHENTICATION          (TLS_OK + 2)
#define TLS_ERR_SEND                    (TLS_OK + 3)
#define TLS_ERR_RECV                    (TLS_OK + 4)
#define TLS_ERR_INIT                    (TLS_OK + 5)
#define TLS_ERR_BAD_CERTIFICATE         (TLS_OK + 48)
#define TLS_ERR_CERTIFICATE_NOT_FOUND   (TLS_OK + 49)
#define TLS_ERR_CERT_EXPIRED            (TLS_OK + 81)
#define TLS_ERR_CERT_UNTRUSTED_ROOT     (TLS_OK + 82)
#define TLS_ERR_CERT_CN_NO_MATCH        (TLS_OK + 83)
#define TLS_ERR_AUTH_USAGE_WRONG        (TLS_OK + 96)
#define TLS_ERR_AUTH_CERT_NOT_FOUND     (TLS_OK + 97)
#define TLS_ERR_AUTH_CERT_NOT_IN_CHAIN  (TLS_OK + 98)
#define TLS_ERR_AUTH_CERT_NOT_IN_TRUST  (TLS_OK + 99)
#define TLS_ERR_AUTH_SELFSIG_NOT_ALLOWED (TLS_OK + 100)
#define TLS_INVALID_SOCKET              (-16)
#define TLS_SOCKET_ERROR                (-1)
#define TLS_SOCKET_INVALID_ARGUMENT     10022
#define TLS_SOCKET_MANY_SOCKETS_OPEN    10024
#define TLS_SOCKET_HOST_UNREACHABLE     10065

enum { STORE_USER = 0, STORE_MACHINE = 1 };
enum { MODE_AUTH_ENCR = 0, MODE_AUTH_ONLY = 1, MODE_ENCR_ONLY = 2, MODE_NORMAL = 3 };
enum { CIPHER_RSA_NULL_SHA = 5 };

#define MAX_SLOTS 1024

typedef struct conn {
    int fd;
    int listening;
    int server_side;        /* accepted or listening: the peer is a client */
    int mode;
    int refs;
    int timeout_ms;         /* SoTimeout; 0 = none */
    int allow_self_signed, check_usage, use_authorized;
    SSL_CTX *ctx;           /* shared by a listening socket and its accepted sockets */
    SSL *ssl;               /* NULL when listening or in plain mode */
    char peer_name[256];    /* listening: of the last accepted peer */
    int cipher;             /* listening: of the last accepted peer */
} conn;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static conn *slots[MAX_SLOTS];
static char store_dir[PATH_MAX];

/* ---- handles ---- */

static uintptr_t as_handle(int code)
{
    return (uintptr_t)(intptr_t)code;
}

static conn *new_conn(int mode, int allow_self_signed, int check_usage, int use_authorized)
{
    conn *c = calloc(1, sizeof *c);
    if (c) {
        c->fd = -1;
        c->mode = mode;
        c->cipher = -1;
        c->allow_self_signed = allow_self_signed;
        c->check_usage = check_usage;
        c->use_authorized = use_authorized;
    }
    return c;
}

static void free_conn(conn *c)
{
    if (!c)
        return;
    SSL_free(c->ssl);
    SSL_CTX_free(c->ctx);
    if (c->fd >= 0)
        close(c->fd);
    free(c);
}

/* Stores c in a free slot; returns its handle, or 0 when all are taken. */
static uintptr_t put_slot(conn *c)
{
    uintptr_t h = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_SLOTS && !h; i++) {
        if (!slots[i]) {
            slots[i] = c;
            c->refs = 1;
            h = (uintptr_t)i + 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return h;
}

/* Takes a reference on the connection of handle h; NULL for an invalid handle. */
static conn *get(uintptr_t h)
{
    conn *c = NULL;
    pthread_mutex_lock(&lock);
    if (h >= 1 && h <= MAX_SLOTS && (c = slots[h - 1]))
        c->refs++;
    pthread_mutex_unlock(&lock);
    return c;
}

static void release(conn *c)
{
    pthread_mutex_lock(&lock);
    int left = --c->refs;
    pthread_mutex_unlock(&lock);
    if (left == 0)
        free_conn(c);
}

/* ---- errors ---- */

static int socket_code(int e)
{
    switch (e) {
    case EACCES:        return 10013;
    case EINVAL:        return 10022;
    case EMFILE:        return 10024;
    case EAGAIN:        return 10035;
    case ENOTSOCK:      return 10038;
    case EDESTADDRREQ:  return 10039;
    case EOPNOTSUPP:    return 10045;
    case EADDRINUSE:    return 10048;
    case EADDRNOTAVAIL: return 10049;
    case ENETDOWN:      return 10050;
    case ENETUNREACH:   return 10051;
    case ENETRESET:     return 10052;
    case ECONNABORTED:  return 10053;
    case ECONNRESET:    return 10054;
    case ETIMEDOUT:     return 10060;
    case ECONNREFUSED:  return 10061;
    case EHOSTDOWN:     return 10064;
    case EHOSTUNREACH:  return 10065;
    default:            return TLS_SOCKET_ERROR;
    }
}

static int verify_code(long err)
{
    switch (err) {
    case X509_V_OK:
        return TLS_OK;
    case X509_V_ERR_CERT_HAS_EXPIRED:
    case X509_V_ERR_CERT_NOT_YET_VALID:
        return TLS_ERR_CERT_EXPIRED;
    case X509_V_ERR_DEPTH_ZERO_SELF_SIGNED_CERT:
        return TLS_ERR_AUTH_CERT_NOT_IN_TRUST;
    case X509_V_ERR_SELF_SIGNED_CERT_IN_CHAIN:
    case X509_V_ERR_UNABLE_TO_GET_ISSUER_CERT_LOCALLY:
    case X509_V_ERR_UNABLE_TO_GET_ISSUER_CERT:
    case X509_V_ERR_CERT_UNTRUSTED:
    case X509_V_ERR_CERT_REJECTED:
        return TLS_ERR_CERT_UNTRUSTED_ROOT;
    case X509_V_ERR_CERT_SIGNATURE_FAILURE:
    case X509_V_ERR_UNABLE_TO_DECRYPT_CERT_SIGNATURE:
    case X509_V_ERR_UNABLE_TO_DECODE_ISSUER_PUBLIC_KEY:
    case X509_V_ERR_INVALID_CA:
    case X509_V_ERR_PATH_LENGTH_EXCEEDED:
    case X509_V_ERR_CERT_CHAIN_TOO_LONG:
        return TLS_ERR_AUTH_CERT_NOT_IN_CHAIN;
    default:
        return TLS_ERR_AUTHENTICATION;
    }
}

/* ---- certificate store ---- */

static void copy_text(char *out, int cap, const char *text)
{
    if (out && cap > 0)
        snprintf(out, (size_t)cap, "%s", text ? text : "");
}

static int store_path(char *out, size_t cap, const char *name, const char *suffix)
{
    pthread_mutex_lock(&lock);
    int n = store_dir[0] ? snprintf(out, cap, "%s/%s%s", store_dir, name, suffix) : -1;
    pthread_mutex_unlock(&lock);
    return n >= 0 && (size_t)n < cap;
}

/* A certificate name is a plain file name in the store. */
static int valid_name(const char *name)
{
    size_t n = strlen(name);
    return n > 0 && n < 128 && !strchr(name, '/') && !strchr(name, '\\') && name[0] != '.';
}

static int load_own_certificate(SSL_CTX *ctx, const char *name)
{
    char path[PATH_MAX];
    if (!valid_name(name))
        return TLS_ERR_BAD_CERTIFICATE;
    if (!store_path(path, sizeof path, name, ".pem") || access(path, R_OK) != 0)
        return TLS_ERR_CERTIFICATE_NOT_FOUND;
    if (SSL_CTX_use_certificate_chain_file(ctx, path) != 1)
        return TLS_ERR_BAD_CERTIFICATE;
    if (!store_path(path, sizeof path, name, ".key") || access(path, R_OK) != 0)
        return TLS_ERR_CERTIFICATE_NOT_FOUND;
    if (SSL_CTX_use_PrivateKey_file(ctx, path, SSL_FILETYPE_PEM) != 1 || SSL_CTX_check_private_key(ctx) != 1)
        return TLS_ERR_BAD_CERTIFICATE;
    return TLS_OK;
}

/* Every certificate in the PEM files of a store subdirectory. */
static STACK_OF(X509) *load_dir(const char *sub)
{
    char dir[PATH_MAX], path[PATH_MAX];
    STACK_OF(X509) *certs = sk_X509_new_null();
    DIR *d;
    struct dirent *e;
    if (!certs || !store_path(dir, sizeof dir, sub, "") || !(d = opendir(dir)))
        return certs;
    while ((e = readdir(d))) {
        size_t n = strlen(e->d_name);
        FILE *f;
        X509 *x;
        if (n < 5 || strcmp(e->d_name + n - 4, ".pem") != 0)
            continue;
        if (snprintf(path, sizeof path, "%s/%s", dir, e->d_name) >= (int)sizeof path || !(f = fopen(path, "r")))
            continue;
        while ((x = PEM_read_X509(f, NULL, NULL, NULL)))
            if (!sk_X509_push(certs, x))
                X509_free(x);
        fclose(f);
    }
    closedir(d);
    ERR_clear_error();
    return certs;
}

static void load_trusted(SSL_CTX *ctx)
{
    STACK_OF(X509) *certs = load_dir("trusted");
    X509_STORE *store = SSL_CTX_get_cert_store(ctx);
    for (int i = 0; i < sk_X509_num(certs); i++)
        X509_STORE_add_cert(store, sk_X509_value(certs, i));
    sk_X509_pop_free(certs, X509_free);
}

static int authorized(X509 *peer)
{
    STACK_OF(X509) *certs = load_dir("authorized");
    int found = 0;
    for (int i = 0; i < sk_X509_num(certs) && !found; i++)
        found = X509_cmp(peer, sk_X509_value(certs, i)) == 0;
    sk_X509_pop_free(certs, X509_free);
    return found;
}

/* ---- TLS ---- */

/* The peer is judged after the handshake (check_peer), to report the product's codes. */
static int accept_any(int ok, X509_STORE_CTX *x)
{
    (void)ok;
    (void)x;
    return 1;
}

static SSL_CTX *make_ctx(int server, const char *cert, int mode, int cipher, int *err)
{
    SSL_CTX *ctx = SSL_CTX_new(server ? TLS_server_method() : TLS_client_method());
    int ok;
    if (!ctx) {
        *err = TLS_ERR_INIT;
        return NULL;
    }
    SSL_CTX_set_options(ctx, SSL_OP_IGNORE_UNEXPECTED_EOF);
    SSL_CTX_set_min_proto_version(ctx, TLS1_2_VERSION);
    SSL_CTX_set_num_tickets(ctx, 0);
    if (mode == MODE_ENCR_ONLY) {
        /* Anonymous key exchange: encrypted, nobody authenticated. */
        SSL_CTX_set_max_proto_version(ctx, TLS1_2_VERSION);
        ok = SSL_CTX_set_cipher_list(ctx, "aNULL:!eNULL:@SECLEVEL=0");
        if (server)
            SSL_CTX_set_dh_auto(ctx, 1);
    } else {
        /* RSA_NULL_SHA and mode 1 authenticate without encrypting. The list's RC2, RC4 and
           DES suites are gone from OpenSSL; the other values get its strong suites. */
        ok = 1;
        if (mode == MODE_AUTH_ONLY || cipher == CIPHER_RSA_NULL_SHA) {
            SSL_CTX_set_max_proto_version(ctx, TLS1_2_VERSION);
            ok = SSL_CTX_set_cipher_list(ctx, "eNULL:!aNULL:@SECLEVEL=0");
        }
        if (ok && (server || cert[0])) {
            int rc = load_own_certificate(ctx, cert);
            if (rc != TLS_OK) {
                SSL_CTX_free(ctx);
                *err = rc;
                return NULL;
            }
        }
        load_trusted(ctx);
        SSL_CTX_set_verify(ctx, SSL_VERIFY_PEER, accept_any);
    }
    if (!ok) {
        SSL_CTX_free(ctx);
        *err = TLS_ERR_INIT;
        return NULL;
    }
    return ctx;
}

static int is_ip(const char *host)
{
    unsigned char buf[sizeof(struct in6_addr)];
    return inet_pton(AF_INET, host, buf) == 1 || inet_pton(AF_INET6, host, buf) == 1;
}

static int verify_chain(SSL *ssl, X509 *peer)
{
    X509_STORE_CTX *v = X509_STORE_CTX_new();
    long err = X509_V_ERR_UNSPECIFIED;
    if (v && X509_STORE_CTX_init(v, SSL_CTX_get_cert_store(SSL_get_SSL_CTX(ssl)), peer, SSL_get_peer_cert_chain(ssl)) == 1)
        err = X509_verify_cert(v) == 1 ? X509_V_OK : X509_STORE_CTX_get_error(v);
    X509_STORE_CTX_free(v);
    return verify_code(err);
}

/* The policies on the peer certificate; host is NULL on the server side or without a check. */
static int check_peer(conn *c, const char *host)
{
    X509 *peer = SSL_get0_peer_certificate(c->ssl);
    X509_NAME *subject;
    int rc;
    if (!peer)
        return TLS_ERR_AUTH_CERT_NOT_FOUND;
    subject = X509_get_subject_name(peer);
    if (X509_NAME_get_text_by_NID(subject, NID_commonName, c->peer_name, sizeof c->peer_name) < 0)
        X509_NAME_oneline(subject, c->peer_name, sizeof c->peer_name);
    if (X509_self_signed(peer, 0) == 1 && !c->allow_self_signed)
        return TLS_ERR_AUTH_SELFSIG_NOT_ALLOWED;
    if ((rc = verify_chain(c->ssl, peer)) != TLS_OK)
        return rc;
    if (host && (is_ip(host) ? X509_check_ip_asc(peer, host, 0) : X509_check_host(peer, host, 0, 0, NULL)) != 1)
        return TLS_ERR_CERT_CN_NO_MATCH;
    if (c->check_usage && X509_check_purpose(peer, c->server_side ? X509_PURPOSE_SSL_CLIENT : X509_PURPOSE_SSL_SERVER, 0) != 1)
        return TLS_ERR_AUTH_USAGE_WRONG;
    if (c->use_authorized && !authorized(peer))
        return TLS_ERR_AUTH_CERT_NOT_FOUND;
    return TLS_OK;
}

/* A NULL suite is reported as RSA_NULL_SHA, any other by its IANA number. */
static int cipher_code(const SSL_CIPHER *cipher)
{
    if (!cipher)
        return -1;
    if (SSL_CIPHER_get_cipher_nid(cipher) == NID_undef)
        return CIPHER_RSA_NULL_SHA;
    return SSL_CIPHER_get_protocol_id(cipher);
}

static int handshake(conn *c, const char *host, int check_host)
{
    int r;
    if (c->mode == MODE_NORMAL)
        return TLS_OK;
    if (!(c->ssl = SSL_new(c->ctx)) || SSL_set_fd(c->ssl, c->fd) != 1)
        return TLS_ERR_INIT;
    if (!c->server_side && !is_ip(host))
        SSL_set_tlsext_host_name(c->ssl, host);
    r = c->server_side ? SSL_accept(c->ssl) : SSL_connect(c->ssl);
    ERR_clear_error();
    if (r != 1)
        return TLS_ERR_NEGOTIATE;
    c->cipher = cipher_code(SSL_get_current_cipher(c->ssl));
    if (c->mode == MODE_ENCR_ONLY)
        return TLS_OK;
    return check_peer(c, check_host ? host : NULL);
}

/* ---- sockets ---- */

static void set_timeout(int fd, int ms)
{
    struct timeval tv = { ms / 1000, (ms % 1000) * 1000 };
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
    setsockopt(fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
}

static int connect_within(int fd, const struct addrinfo *ai, int ms)
{
    int flags, r, saved;
    struct pollfd p = { fd, POLLOUT, 0 };
    if (ms <= 0)
        return connect(fd, ai->ai_addr, ai->ai_addrlen);
    flags = fcntl(fd, F_GETFL);
    fcntl(fd, F_SETFL, flags | O_NONBLOCK);
    r = connect(fd, ai->ai_addr, ai->ai_addrlen);
    if (r < 0 && errno == EINPROGRESS) {
        r = poll(&p, 1, ms);
        if (r == 0) {
            errno = ETIMEDOUT;
            r = -1;
        } else if (r > 0) {
            int e = 0;
            socklen_t len = sizeof e;
            getsockopt(fd, SOL_SOCKET, SO_ERROR, &e, &len);
            errno = e;
            r = e ? -1 : 0;
        }
    }
    saved = errno;
    fcntl(fd, F_SETFL, flags);
    errno = saved;
    return r;
}

/* Connects to each address of host in turn; family AF_UNSPEC takes IPv6 and IPv4. */
static int connect_to(conn *c, int family, const char *host, int port, int ms)
{
    struct addrinfo hints, *res, *ai;
    char service[16];
    int rc = TLS_SOCKET_HOST_UNREACHABLE;
    memset(&hints, 0, sizeof hints);
    hints.ai_family = family;
    hints.ai_socktype = SOCK_STREAM;
    snprintf(service, sizeof service, "%d", port);
    if (getaddrinfo(host, service, &hints, &res) != 0)
        return rc;
    for (ai = res; ai; ai = ai->ai_next) {
        int fd = socket(ai->ai_family, SOCK_STREAM | SOCK_CLOEXEC, 0);
        if (fd < 0) {
            rc = socket_code(errno);
            continue;
        }
        if (connect_within(fd, ai, ms) == 0) {
            c->fd = fd;
            rc = TLS_OK;
            break;
        }
        rc = socket_code(errno);
        close(fd);
    }
    freeaddrinfo(res);
    return rc;
}

static uintptr_t create_client(int family, const char *cert, int mode, int cipher, const char *host, int port,
    int timeout, int check_host, int use_authorized, int allow_self_signed, int check_usage,
    char *peer_name, int peer_name_size)
{
    conn *c;
    uintptr_t h;
    int rc;
    copy_text(peer_name, peer_name_size, "");
    if (!host || mode < MODE_AUTH_ENCR || mode > MODE_NORMAL)
        return as_handle(TLS_SOCKET_INVALID_ARGUMENT);
    if (!(c = new_conn(mode, allow_self_signed, check_usage, use_authorized)))
        return as_handle(TLS_SOCKET_MANY_SOCKETS_OPEN);
    if (mode != MODE_NORMAL && !(c->ctx = make_ctx(0, cert ? cert : "", mode, cipher, &rc)))
        goto fail;
    if ((rc = connect_to(c, family, host, port, timeout)) != TLS_OK)
        goto fail;
    set_timeout(c->fd, timeout > 0 ? timeout : 0);
    rc = handshake(c, host, check_host);
    copy_text(peer_name, peer_name_size, c->peer_name);
    if (rc != TLS_OK)
        goto fail;
    set_timeout(c->fd, 0);
    if ((h = put_slot(c)))
        return h;
    rc = TLS_SOCKET_MANY_SOCKETS_OPEN;
fail:
    free_conn(c);
    return as_handle(rc);
}

static uintptr_t create_server(int family, const char *cert, int mode, int cipher, int port,
    int use_authorized, int allow_self_signed, int check_usage)
{
    struct sockaddr_storage addr;
    socklen_t len;
    conn *c;
    uintptr_t h;
    int rc, on = 1, off = 0;
    if (mode < MODE_AUTH_ENCR || mode > MODE_NORMAL || port < 0 || port > 65535)
        return as_handle(TLS_SOCKET_INVALID_ARGUMENT);
    if (!(c = new_conn(mode, allow_self_signed, check_usage, use_authorized)))
        return as_handle(TLS_SOCKET_MANY_SOCKETS_OPEN);
    c->listening = c->server_side = 1;
    if (mode != MODE_NORMAL && !(c->ctx = make_ctx(1, cert ? cert : "", mode, cipher, &rc)))
        goto fail;
    memset(&addr, 0, sizeof addr);
    if (family == AF_INET6) {
        struct sockaddr_in6 *a = (struct sockaddr_in6 *)&addr;
        a->sin6_family = AF_INET6;
        a->sin6_addr = in6addr_any;
        a->sin6_port = htons((uint16_t)port);
        len = sizeof *a;
    } else {
        struct sockaddr_in *a = (struct sockaddr_in *)&addr;
        a->sin_family = AF_INET;
        a->sin_addr.s_addr = htonl(INADDR_ANY);
        a->sin_port = htons((uint16_t)port);
        len = sizeof *a;
    }
    if ((c->fd = socket(family, SOCK_STREAM | SOCK_CLOEXEC, 0)) < 0
        || setsockopt(c->fd, SOL_SOCKET, SO_REUSEADDR, &on, sizeof on) != 0
        || (family == AF_INET6 && setsockopt(c->fd, IPPROTO_IPV6, IPV6_V6ONLY, &off, sizeof off) != 0)
        || bind(c->fd, (struct sockaddr *)&addr, len) != 0
        || listen(c->fd, SOMAXCONN) != 0) {
        rc = socket_code(errno);
        goto fail;
    }
    if ((h = put_slot(c)))
        return h;
    rc = TLS_SOCKET_MANY_SOCKETS_OPEN;
fail:
    free_conn(c);
    return as_handle(rc);
}

/* Numeric address and port of the socket (peer != 0: of its peer); -1 when unknown. */
static int address_of(int fd, int peer, char *host, size_t cap)
{
    struct sockaddr_storage addr;
    socklen_t len = sizeof addr;
    char port[16];
    int r = peer ? getpeername(fd, (struct sockaddr *)&addr, &len) : getsockname(fd, (struct sockaddr *)&addr, &len);
    host[0] = 0;
    if (r != 0 || getnameinfo((struct sockaddr *)&addr, len, host, (socklen_t)cap, port, sizeof port,
                              NI_NUMERICHOST | NI_NUMERICSERV) != 0)
        return -1;
    if (strncmp(host, "::ffff:", 7) == 0 && strchr(host + 7, '.'))
        memmove(host, host + 7, strlen(host + 7) + 1);
    return atoi(port);
}

static int set_int_option(uintptr_t s, int level, int name, int value)
{
    conn *c = get(s);
    int rc;
    if (!c)
        return TLS_INVALID_SOCKET;
    rc = setsockopt(c->fd, level, name, &value, sizeof value) == 0 ? 0 : TLS_SOCKET_ERROR;
    release(c);
    return rc;
}

static int get_int_option(uintptr_t s, int level, int name)
{
    conn *c = get(s);
    int value = 0;
    socklen_t len = sizeof value;
    if (!c)
        return TLS_INVALID_SOCKET;
    if (getsockopt(c->fd, level, name, &value, &len) != 0)
        value = TLS_SOCKET_ERROR;
    release(c);
    return value;
}

/* ---- exported ---- */

int tls_native_init(int certificate_store, const char *certificate_store_path)
{
    char dir[PATH_MAX];
    const char *home = getenv("HOME");
    struct stat st;
    if (OPENSSL_init_ssl(0, NULL) != 1)
        return TLS_ERR_INIT;
    if (certificate_store_path && certificate_store_path[0])
        snprintf(dir, sizeof dir, "%s", certificate_store_path);
    else if (certificate_store == STORE_USER)
        snprintf(dir, sizeof dir, "%s/.zentevik/certs", home ? home : "");
    else if (certificate_store == STORE_MACHINE)
        snprintf(dir, sizeof dir, "/etc/zentevik/certs");
    else
        return TLS_ERR_INIT;    /* LDAP stores are not supported */
    if (stat(dir, &st) != 0 || !S_ISDIR(st.st_mode))
        return TLS_ERR_INIT;
    pthread_mutex_lock(&lock);
    snprintf(store_dir, sizeof store_dir, "%s", dir);
    pthread_mutex_unlock(&lock);
    return TLS_OK;
}

int tls_native_closesocket(uintptr_t s);

void tls_native_free(void)
{
    for (uintptr_t h = 1; h <= MAX_SLOTS; h++)
        tls_native_closesocket(h);
    pthread_mutex_lock(&lock);
    store_dir[0] = 0;
    pthread_mutex_unlock(&lock);
}

uintptr_t tls_native_createserversocket(const char *cert, int mode, int cipher, int port,
    int use_authorized, int allow_self_signed, int check_usage)
{
    return create_server(AF_INET, cert, mode, cipher, port, use_authorized, allow_self_signed, check_usage);
}

uintptr_t tls_native_createIPv6serversocket(const char *cert, int mode, int cipher, int port,
    int use_authorized, int allow_self_signed, int check_usage)
{
    return create_server(AF_INET6, cert, mode, cipher, port, use_authorized, allow_self_signed, check_usage);
}

uintptr_t tls_native_createclientsocket(const char *cert, int mode, int cipher, const char *host, int port,
    int timeout, int check_host, int use_authorized, int allow_self_signed, int check_usage,
    char *peer_name, int peer_name_size)
{
    return create_client(AF_INET, cert, mode, cipher, host, port, timeout, check_host, use_authorized,
                         allow_self_signed, check_usage, peer_name, peer_name_size);
}

uintptr_t tls_native_createIPv6clientsocket(const char *cert, int mode, int cipher, const char *host, int port,
    int timeout, int check_host, int use_authorized, int allow_self_signed, int check_usage,
    char *peer_name, int peer_name_size)
{
    return create_client(AF_UNSPEC, cert, mode, cipher, host, port, timeout, check_host, use_authorized,
                         allow_self_signed, check_usage, peer_name, peer_name_size);
}

/* Waits for a client (at most SoTimeout) and negotiates; the listening handle keeps the
   peer name and cipher of this negotiation. */
uintptr_t tls_native_accept(uintptr_t s)
{
    conn *l = get(s), *c;
    uintptr_t h;
    int fd, rc;
    if (!l || !l->listening) {
        if (l)
            release(l);
        return as_handle(TLS_INVALID_SOCKET);
    }
    if (l->timeout_ms > 0) {
        struct pollfd p = { l->fd, POLLIN, 0 };
        if (poll(&p, 1, l->timeout_ms) <= 0) {
            release(l);
            return as_handle(TLS_SOCKET_ERROR);
        }
    }
    if ((fd = accept4(l->fd, NULL, NULL, SOCK_CLOEXEC)) < 0
        || !(c = new_conn(l->mode, l->allow_self_signed, l->check_usage, l->use_authorized))) {
        if (fd >= 0)
            close(fd);
        release(l);
        return as_handle(TLS_SOCKET_ERROR);
    }
    c->fd = fd;
    c->server_side = 1;
    if ((c->ctx = l->ctx))
        SSL_CTX_up_ref(c->ctx);
    set_timeout(fd, l->timeout_ms);
    rc = handshake(c, NULL, 0);
    pthread_mutex_lock(&lock);
    memcpy(l->peer_name, c->peer_name, sizeof l->peer_name);
    l->cipher = c->cipher;
    pthread_mutex_unlock(&lock);
    release(l);
    if (rc == TLS_OK) {
        set_timeout(fd, 0);
        if ((h = put_slot(c)))
            return h;
        rc = TLS_SOCKET_ERROR;
    }
    free_conn(c);
    return as_handle(rc);
}

/* Ends the connection (close_notify, then TCP) and frees the handle. */
int tls_native_closesocket(uintptr_t s)
{
    conn *c = NULL;
    pthread_mutex_lock(&lock);
    if (s >= 1 && s <= MAX_SLOTS) {
        c = slots[s - 1];
        slots[s - 1] = NULL;
    }
    pthread_mutex_unlock(&lock);
    if (!c)
        return TLS_INVALID_SOCKET;
    if (c->ssl)
        SSL_shutdown(c->ssl);
    shutdown(c->fd, SHUT_RDWR);    /* also wakes a blocked accept or read */
    release(c);
    return 0;
}

/* Sends all len bytes of b from off; returns len or an error code. */
int tls_native_send(uintptr_t s, const unsigned char *b, int off, int len)
{
    conn *c = get(s);
    int rc = 0;
    if (!c || c->listening) {
        if (c)
            release(c);
        return TLS_INVALID_SOCKET;
    }
    if (!b || off < 0 || len < 0) {
        rc = TLS_ERR_SEND;
    } else if (c->ssl) {
        size_t n;
        rc = len == 0 ? 0 : SSL_write_ex(c->ssl, b + off, (size_t)len, &n) == 1 ? (int)n : TLS_ERR_SEND;
    } else {
        while (rc < len) {
            ssize_t n = send(c->fd, b + off + rc, (size_t)(len - rc), MSG_NOSIGNAL);
            if (n < 0 && errno == EINTR)
                continue;
            if (n < 0) {
                rc = TLS_ERR_SEND;
                break;
            }
            rc += (int)n;
        }
    }
    ERR_clear_error();
    release(c);
    return rc;
}

/* Receives up to len bytes into b at off; returns the count, 0 at the end, or an error code. */
int tls_native_recv(uintptr_t s, unsigned char *b, int off, int len)
{
    conn *c = get(s);
    int rc;
    if (!c || c->listening) {
        if (c)
            release(c);
        return TLS_INVALID_SOCKET;
    }
    if (!b || off < 0 || len <= 0) {
        rc = len == 0 ? 0 : TLS_ERR_RECV;
    } else if (c->ssl) {
        size_t n;
        if (SSL_read_ex(c->ssl, b + off, (size_t)len, &n) == 1)
            rc = (int)n;
        else
            rc = SSL_get_error(c->ssl, 0) == SSL_ERROR_ZERO_RETURN ? 0 : TLS_ERR_RECV;
    } else {
        ssize_t n;
        do
            n = recv(c->fd, b + off, (size_t)len, 0);
        while (n < 0 && errno == EINTR);
        rc = n < 0 ? TLS_ERR_RECV : (int)n;
    }
    ERR_clear_error();
    release(c);
    return rc;
}

int tls_native_setSoTimeout(uintptr_t s, int timeout)
{
    conn *c = get(s);
    if (!c)
        return TLS_INVALID_SOCKET;
    if (timeout < 0) {
        release(c);
        return TLS_SOCKET_ERROR;
    }
    c->timeout_ms = timeout;
    if (!c->listening)
        set_timeout(c->fd, timeout);
    release(c);
    return 0;
}

int tls_native_getSoTimeout(uintptr_t s)
{
    conn *c = get(s);
    int timeout;
    if (!c)
        return TLS_INVALID_SOCKET;
    timeout = c->timeout_ms;
    release(c);
    return timeout;
}

int tls_native_setSendBufferSize(uintptr_t s, int size)
{
    return set_int_option(s, SOL_SOCKET, SO_SNDBUF, size);
}

int tls_native_getSendBufferSize(uintptr_t s)
{
    return get_int_option(s, SOL_SOCKET, SO_SNDBUF);
}

int tls_native_setReceiveBufferSize(uintptr_t s, int size)
{
    return set_int_option(s, SOL_SOCKET, SO_RCVBUF, size);
}

int tls_native_getReceiveBufferSize(uintptr_t s)
{
    return get_int_option(s, SOL_SOCKET, SO_RCVBUF);
}

int tls_native_setKeepAlive(uintptr_t s, int on)
{
    return set_int_option(s, SOL_SOCKET, SO_KEEPALIVE, on != 0);
}

int tls_native_getKeepAlive(uintptr_t s)
{
    return get_int_option(s, SOL_SOCKET, SO_KEEPALIVE);
}

int tls_native_setTcpNoDelay(uintptr_t s, int on)
{
    return set_int_option(s, IPPROTO_TCP, TCP_NODELAY, on != 0);
}

int tls_native_getTcpNoDelay(uintptr_t s)
{
    return get_int_option(s, IPPROTO_TCP, TCP_NODELAY);
}

void tls_native_toString(uintptr_t s, char *out, int capacity)
{
    conn *c = get(s);
    char local[NI_MAXHOST], peer[NI_MAXHOST];
    int local_port, peer_port;
    if (!c) {
        copy_text(out, capacity, "TLSSocket[closed]");
        return;
    }
    local_port = address_of(c->fd, 0, local, sizeof local);
    if (c->listening) {
        if (out && capacity > 0)
            snprintf(out, (size_t)capacity, "TLSServerSocket[addr=%s,localport=%d]", local, local_port);
    } else {
        peer_port = address_of(c->fd, 1, peer, sizeof peer);
        if (out && capacity > 0)
            snprintf(out, (size_t)capacity, "TLSSocket[addr=%s,port=%d,localport=%d,mode=%d,cipher=%d]",
                     peer, peer_port, local_port, c->mode, c->cipher);
    }
    release(c);
}

void tls_native_getpeercertname(uintptr_t s, char *out, int capacity)
{
    conn *c = get(s);
    copy_text(out, capacity, "");
    if (!c)
        return;
    pthread_mutex_lock(&lock);
    copy_text(out, capacity, c->peer_name);
    pthread_mutex_unlock(&lock);
    release(c);
}

int tls_native_getconnectioncipher(uintptr_t s)
{
    conn *c = get(s);
    int cipher;
    if (!c)
        return TLS_INVALID_SOCKET;
    pthread_mutex_lock(&lock);
    cipher = c->cipher;
    pthread_mutex_unlock(&lock);
    release(c);
    return cipher;
}

void tls_native_getpeeraddress(uintptr_t s, char *out, int capacity)
{
    conn *c = get(s);
    char peer[NI_MAXHOST];
    copy_text(out, capacity, "");
    if (!c)
        return;
    if (address_of(c->fd, 1, peer, sizeof peer) >= 0)
        copy_text(out, capacity, peer);
    release(c);
}

int tls_native_getpeerport(uintptr_t s)
{
    conn *c = get(s);
    char peer[NI_MAXHOST];
    int port;
    if (!c)
        return TLS_INVALID_SOCKET;
    port = address_of(c->fd, 1, peer, sizeof peer);
    release(c);
    return port;
}
