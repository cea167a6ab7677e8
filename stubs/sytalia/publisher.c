/* Stand-in for the native engine "sytalia": publishers, their streams and force mute. See engine.h. */
#include "engine.h"

void session_joined(otc_session *session) { (void)session; }
void session_leaving(otc_session *session) { (void)session; }
