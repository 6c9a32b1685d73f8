! The editor example's model text: identifiers of the host's tables, unknown ones,
! keywords of the system table and a link: https://example.org/transport
/* Recompute the transport plan
   for every city. */
for (c) do
	Transport(c) := Demand(c) * 1.5 #t;
	if Demand(c) > Capacity(c) then
		display Demand, Unknown;
	endif;
endfor;
Recompute[Scale: 2, Mode: 'fast'];
Total := sum(c, Transport(c));
option solver_time_limit = 60;
{ ! block of checks
	display "done";
}
