-- Stand-in for the call manager's call log (KPD_API.dat): the one table that sqlProc reads.
-- Make it with: sqlite3 KPD_API.dat < stubs/call_list.sql
CREATE TABLE call_list (lo_seqno INTEGER PRIMARY KEY, cl_caller TEXT);
