/* Stand-in for the native engine "sytalia": its life (otc_init/otc_destroy), its revision, its log,
 * and the worker thread on which callbacks are fired. See engine.h. */
#define _GNU_SOURCE
#include "engine.h"
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef struct task {
    void (*fn)(void *);
    void *arg;
    struct task *next;
} task;

static pthread_mutex_t state_lock;
static pthread_once_t lock_once = PTHREAD_ONCE_INIT;
static pthread_mutex_t queue_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t queue_cond = PTHREAD_COND_INITIALIZER;
static task *queue_head, *queue_tail;
static pthread_t worker;
static int running, worker_alive, worker_joinable;
static int log_level;
static void (*log_callback)(const char *message);
static unsigned long next_id;

static void make_lock(void)
{
    pthread_mutexattr_t attr;
    pthread_mutexattr_init(&attr);
    pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&state_lock, &attr);
}

void engine_lock(void)
{
    pthread_once(&lock_once, make_lock);
    pthread_mutex_lock(&state_lock);
}

void engine_unlock(void)
{
    pthread_mutex_unlock(&state_lock);
}

char *engine_strdup(const char *s)
{
    return strdup(s ? s : "");
}

char *engine_new_id(const char *prefix)
{
    char *id;
    engine_lock();
    unsigned long n = ++next_id;
    engine_unlock();
    if (asprintf(&id, "%s-%08lx-%04x", prefix, n, (unsigned)rand() & 0xffff) < 0)
        return NULL;
    return id;
}

int64_t engine_now(void)
{
    return (int64_t)time(NULL);
}

double engine_now_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    return t.tv_sec * 1000.0 + t.tv_nsec / 1e6;
}

void engine_log(int level, const char *fmt, ...)
{
    static const char *names[] = { "", "ERROR", "WARN", "INFO", "DEBUG" };
    char body[1024], line[1100];
    va_list args;
    engine_lock();
    if (log_callback && level <= log_level) {
        va_start(args, fmt);
        vsnprintf(body, sizeof body, fmt, args);
        va_end(args);
        snprintf(line, sizeof line, "[%s] sytalia - %s", names[level], body);
        log_callback(line);
    }
    engine_unlock();
}

/* Runs the queued tasks; a worker idle for a while ends, and the next post starts another, so an
 * idle engine holds no thread that its host waits for at exit. */
static void *work(void *unused)
{
    (void)unused;
    for (;;) {
        pthread_mutex_lock(&queue_lock);
        struct timespec until;
        clock_gettime(CLOCK_REALTIME, &until);
        until.tv_sec += 1;
        while (!queue_head && running)
            if (pthread_cond_timedwait(&queue_cond, &queue_lock, &until) != 0)
                break;
        task *t = queue_head;
        if (!t) {
            worker_alive = 0;
            pthread_mutex_unlock(&queue_lock);
            return NULL;
        }
        queue_head = t->next;
        if (!queue_head)
            queue_tail = NULL;
        pthread_mutex_unlock(&queue_lock);
        engine_lock();
        t->fn(t->arg);
        engine_unlock();
        free(t);
    }
}

/* Called with queue_lock held. */
static void start_worker(void)
{
    if (worker_joinable)
        pthread_join(worker, NULL);
    worker_alive = worker_joinable = 1;
    pthread_create(&worker, NULL, work, NULL);
}

/* Queues work for the worker thread; tasks run one at a time, in the order they were posted. */
void engine_post(void (*fn)(void *), void *arg)
{
    task *t = calloc(1, sizeof *t);
    t->fn = fn;
    t->arg = arg;
    pthread_mutex_lock(&queue_lock);
    if (queue_tail)
        queue_tail->next = t;
    else
        queue_head = t;
    queue_tail = t;
    if (running && !worker_alive)
        start_worker();
    pthread_cond_signal(&queue_cond);
    pthread_mutex_unlock(&queue_lock);
}

int otc_init(void *ctx)
{
    (void)ctx;
    pthread_mutex_lock(&queue_lock);
    if (running) {
        pthread_mutex_unlock(&queue_lock);
        return OTC_ERROR;
    }
    running = 1;
    start_worker();
    pthread_mutex_unlock(&queue_lock);
    engine_log(LOG_INFO, "engine started");
    return OTC_SUCCESS;
}

/* Ends the worker once the tasks already posted have run. */
int otc_destroy(void)
{
    pthread_mutex_lock(&queue_lock);
    if (!running) {
        pthread_mutex_unlock(&queue_lock);
        return OTC_ERROR;
    }
    running = 0;
    pthread_cond_signal(&queue_cond);
    int join = worker_joinable && !pthread_equal(worker, pthread_self());
    worker_joinable = 0;
    pthread_mutex_unlock(&queue_lock);
    if (join)
        pthread_join(worker, NULL);
    engine_log(LOG_INFO, "engine stopped");
    return OTC_SUCCESS;
}

const char *otc_get_revision(void)
{
    return "sytalia-standin-1.0";
}

void otc_log_enable(int level)
{
    engine_lock();
    log_level = level;
    engine_unlock();
}

void otc_log_set_logger_callback(void (*callback)(const char *message))
{
    engine_lock();
    log_callback = callback;
    engine_unlock();
}
