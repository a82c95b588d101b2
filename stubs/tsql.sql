-- Part of the SQL Server stand-in: the T-SQL functions that the program's SQL calls and
-- PostgreSQL lacks, so that it runs unchanged.

-- isnull(a, b): b where a is null, in the type both have in common.
create or replace function isnull(anycompatible, anycompatible) returns anycompatible
    language sql immutable as 'select coalesce($1, $2)';

-- GETDATE(): the server's local date and time.
create or replace function getdate() returns timestamp
    language sql stable as 'select localtimestamp';

-- LEN(x): length of x as text, trailing blanks left out.
create or replace function len(anyelement) returns int
    language sql immutable as 'select length(rtrim($1::text))';
