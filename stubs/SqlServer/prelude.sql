-- A stand-in for SQL Server: what PostgreSQL needs once per database to take T-SQL forms
-- (functions, operators, casts, settings). Run by the stand-in at every start: each statement can run again.

CREATE EXTENSION IF NOT EXISTS citext;
CREATE EXTENSION IF NOT EXISTS unaccent;

-- Dates typed as text come as yyyy-MM-dd or dd/MM/yyyy, as under a Portuguese SQL Server login.
DO $$ BEGIN EXECUTE format('ALTER DATABASE %I SET datestyle = ''ISO, DMY''', current_database()); END $$;
SET datestyle = 'ISO, DMY';

-- bit columns are boolean; 1/0 are assigned to them as in SQL Server.
UPDATE pg_cast SET castcontext = 'a' WHERE castsource = 'integer'::regtype AND casttarget = 'boolean'::regtype;

-- What the stand-in keeps: procedure texts, declared column spellings and kinds.
-- Runs a CREATE OPERATOR unless it exists.
CREATE OR REPLACE FUNCTION tsql_try(sql text) RETURNS void LANGUAGE plpgsql AS $$
  BEGIN EXECUTE sql; EXCEPTION WHEN duplicate_function OR duplicate_object THEN NULL; END $$;

CREATE TABLE IF NOT EXISTS _tsql_procs (name text PRIMARY KEY, src text NOT NULL);
CREATE TABLE IF NOT EXISTS _tsql_meta (what text, lname text, value text, PRIMARY KEY (what, lname));

-- Date functions
CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT statement_timestamp()::timestamp(3) $$;
CREATE OR REPLACE FUNCTION sysdatetime() RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT statement_timestamp()::timestamp $$;
CREATE OR REPLACE FUNCTION getutcdate() RETURNS timestamp LANGUAGE sql STABLE AS $$ SELECT (statement_timestamp() AT TIME ZONE 'UTC')::timestamp(3) $$;
CREATE OR REPLACE FUNCTION year(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT extract(year FROM $1)::integer $$;
CREATE OR REPLACE FUNCTION month(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT extract(month FROM $1)::integer $$;
CREATE OR REPLACE FUNCTION day(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT extract(day FROM $1)::integer $$;
CREATE OR REPLACE FUNCTION year(text) RETURNS integer LANGUAGE sql STABLE AS $$ SELECT year($1::timestamp) $$;
CREATE OR REPLACE FUNCTION month(text) RETURNS integer LANGUAGE sql STABLE AS $$ SELECT month($1::timestamp) $$;
CREATE OR REPLACE FUNCTION day(text) RETURNS integer LANGUAGE sql STABLE AS $$ SELECT day($1::timestamp) $$;
CREATE OR REPLACE FUNCTION eomonth(timestamp) RETURNS date LANGUAGE sql IMMUTABLE AS $$ SELECT (date_trunc('month', $1) + interval '1 month - 1 day')::date $$;

CREATE OR REPLACE FUNCTION dateadd(part text, n numeric, d timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE part
    WHEN 'year' THEN d + make_interval(years => trunc(n)::int)
    WHEN 'quarter' THEN d + make_interval(months => 3 * trunc(n)::int)
    WHEN 'month' THEN d + make_interval(months => trunc(n)::int)
    WHEN 'week' THEN d + make_interval(days => 7 * trunc(n)::int)
    WHEN 'hour' THEN d + trunc(n) * interval '1 hour'
    WHEN 'minute' THEN d + trunc(n) * interval '1 minute'
    WHEN 'second' THEN d + trunc(n) * interval '1 second'
    WHEN 'millisecond' THEN d + trunc(n) * interval '1 millisecond'
    ELSE d + make_interval(days => trunc(n)::int) END $$;

CREATE OR REPLACE FUNCTION datediff(part text, a timestamp, b timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE part
    WHEN 'year' THEN extract(year FROM b)::int - extract(year FROM a)::int
    WHEN 'quarter' THEN ((extract(year FROM b) - extract(year FROM a)) * 4 + extract(quarter FROM b) - extract(quarter FROM a))::int
    WHEN 'month' THEN ((extract(year FROM b) - extract(year FROM a)) * 12 + extract(month FROM b) - extract(month FROM a))::int
    WHEN 'week' THEN ((b::date - extract(dow FROM b)::int) - (a::date - extract(dow FROM a)::int)) / 7
    WHEN 'hour' THEN (extract(epoch FROM date_trunc('hour', b) - date_trunc('hour', a)) / 3600)::int
    WHEN 'minute' THEN (extract(epoch FROM date_trunc('minute', b) - date_trunc('minute', a)) / 60)::int
    WHEN 'second' THEN extract(epoch FROM date_trunc('second', b) - date_trunc('second', a))::int
    WHEN 'millisecond' THEN round(extract(epoch FROM b - a) * 1000)::int
    ELSE b::date - a::date END $$;

CREATE OR REPLACE FUNCTION datepart(part text, d timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE part
    WHEN 'weekday' THEN extract(dow FROM d)::int + 1
    WHEN 'dayofyear' THEN extract(doy FROM d)::int
    WHEN 'millisecond' THEN (extract(milliseconds FROM d)::int % 1000)
    ELSE floor(date_part(part, d))::int END $$;

CREATE OR REPLACE FUNCTION datename(part text, d timestamp) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE part WHEN 'month' THEN trim(to_char(d, 'Month')) WHEN 'weekday' THEN trim(to_char(d, 'Day'))
    ELSE datepart(part, d)::text END $$;

-- Text functions
CREATE OR REPLACE FUNCTION len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT length(rtrim($1, ' ')) $$;
CREATE OR REPLACE FUNCTION len(integer) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT length($1::text) $$;
CREATE OR REPLACE FUNCTION len(bigint) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT length($1::text) $$;
CREATE OR REPLACE FUNCTION len(numeric) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT length($1::text) $$;
CREATE OR REPLACE FUNCTION datalength(text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT octet_length($1) $$;
CREATE OR REPLACE FUNCTION replicate(text, integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN $2 < 0 THEN NULL ELSE repeat($1, $2) END $$;
CREATE OR REPLACE FUNCTION space(integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT repeat(' ', $1) $$;
CREATE OR REPLACE FUNCTION charindex(text, text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT strpos(lower($2), lower($1)) $$;
CREATE OR REPLACE FUNCTION charindex(text, text, integer) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN strpos(lower(substr($2, greatest($3, 1))), lower($1)) = 0 THEN 0
    ELSE strpos(lower(substr($2, greatest($3, 1))), lower($1)) + greatest($3, 1) - 1 END $$;
CREATE OR REPLACE FUNCTION stuff(text, integer, integer, text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN $2 < 1 OR $2 > length($1) + 1 THEN NULL ELSE overlay($1 PLACING coalesce($4, '') FROM $2 FOR $3) END $$;
CREATE OR REPLACE FUNCTION isnumeric(text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN $1 ~ '^\s*[-+]?([0-9]+\.?[0-9]*|\.[0-9]+)([eE][-+]?[0-9]+)?\s*$' THEN 1 ELSE 0 END $$;
CREATE OR REPLACE FUNCTION isnumeric(numeric) RETURNS integer LANGUAGE sql IMMUTABLE AS $$ SELECT 1 $$;
CREATE OR REPLACE FUNCTION replace(numeric, text, text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT replace($1::text, $2, $3) $$;
CREATE OR REPLACE FUNCTION replace(integer, text, text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT replace($1::text, $2, $3) $$;
CREATE OR REPLACE FUNCTION replace(bigint, text, text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT replace($1::text, $2, $3) $$;
CREATE OR REPLACE FUNCTION replace(double precision, text, text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT replace($1::text, $2, $3) $$;
CREATE OR REPLACE FUNCTION string_split(text, text) RETURNS TABLE(value text) LANGUAGE sql IMMUTABLE AS $$ SELECT unnest(string_to_array($1, $2)) $$;
CREATE OR REPLACE FUNCTION round(double precision, integer) RETURNS double precision LANGUAGE sql IMMUTABLE AS $$ SELECT round($1::numeric, $2)::double precision $$;
CREATE OR REPLACE FUNCTION round(numeric, integer, integer) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN $3 = 0 THEN round($1, $2) ELSE trunc($1, $2) END $$;
CREATE OR REPLACE FUNCTION newid() RETURNS uuid LANGUAGE sql VOLATILE AS $$ SELECT gen_random_uuid() $$;
CREATE OR REPLACE FUNCTION scope_identity() RETURNS numeric LANGUAGE plpgsql VOLATILE AS $$
  BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END $$;

-- Conversions as SQL Server makes them: CAST(x AS varchar), CONVERT(varchar, x, style), CAST(x AS int)
CREATE OR REPLACE FUNCTION tsql_str(text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1 $$;
CREATE OR REPLACE FUNCTION tsql_str(integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1::text $$;
CREATE OR REPLACE FUNCTION tsql_str(bigint) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1::text $$;
CREATE OR REPLACE FUNCTION tsql_str(numeric) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1::text $$;
CREATE OR REPLACE FUNCTION tsql_str(double precision) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1::text $$;
CREATE OR REPLACE FUNCTION tsql_str(boolean) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN $1 THEN '1' ELSE '0' END $$;
CREATE OR REPLACE FUNCTION tsql_str(uuid) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT upper($1::text) $$;
CREATE OR REPLACE FUNCTION tsql_str(date) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT to_char($1, 'YYYY-MM-DD') $$;
CREATE OR REPLACE FUNCTION tsql_str(timestamp) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT to_char($1, 'Mon ') || lpad(extract(day FROM $1)::text, 2) || to_char($1, ' YYYY ') || lpad(to_char($1, 'FMHH12'), 2) || to_char($1, ':MIAM') $$;

CREATE OR REPLACE FUNCTION tsql_convert_str(timestamp, integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE $2
    WHEN 1 THEN to_char($1, 'MM/DD/YY') WHEN 101 THEN to_char($1, 'MM/DD/YYYY')
    WHEN 2 THEN to_char($1, 'YY.MM.DD') WHEN 102 THEN to_char($1, 'YYYY.MM.DD')
    WHEN 3 THEN to_char($1, 'DD/MM/YY') WHEN 103 THEN to_char($1, 'DD/MM/YYYY')
    WHEN 4 THEN to_char($1, 'DD.MM.YY') WHEN 104 THEN to_char($1, 'DD.MM.YYYY')
    WHEN 5 THEN to_char($1, 'DD-MM-YY') WHEN 105 THEN to_char($1, 'DD-MM-YYYY')
    WHEN 106 THEN to_char($1, 'DD Mon YYYY') WHEN 107 THEN to_char($1, 'Mon DD, YYYY')
    WHEN 8 THEN to_char($1, 'HH24:MI:SS') WHEN 108 THEN to_char($1, 'HH24:MI:SS')
    WHEN 10 THEN to_char($1, 'MM-DD-YY') WHEN 110 THEN to_char($1, 'MM-DD-YYYY')
    WHEN 11 THEN to_char($1, 'YY/MM/DD') WHEN 111 THEN to_char($1, 'YYYY/MM/DD')
    WHEN 12 THEN to_char($1, 'YYMMDD') WHEN 112 THEN to_char($1, 'YYYYMMDD')
    WHEN 114 THEN to_char($1, 'HH24:MI:SS:MS')
    WHEN 20 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS') WHEN 120 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS')
    WHEN 21 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS.MS') WHEN 121 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS.MS')
    WHEN 23 THEN to_char($1, 'YYYY-MM-DD') WHEN 126 THEN to_char($1, 'YYYY-MM-DD"T"HH24:MI:SS.MS')
    ELSE tsql_str($1) END $$;
CREATE OR REPLACE FUNCTION tsql_convert_str(text, integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1 $$;
CREATE OR REPLACE FUNCTION tsql_convert_str(numeric, integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1::text $$;
CREATE OR REPLACE FUNCTION tsql_convert_str(integer, integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1::text $$;
CREATE OR REPLACE FUNCTION tsql_convert_str(bigint, integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1::text $$;
CREATE OR REPLACE FUNCTION tsql_convert_date(timestamp, integer) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT $1 $$;
CREATE OR REPLACE FUNCTION tsql_convert_date(text, integer) RETURNS timestamp LANGUAGE sql STABLE AS $$
  SELECT CASE WHEN $2 IN (1, 101, 10, 110) THEN to_timestamp($1, 'MM/DD/YYYY')::timestamp ELSE $1::timestamp END $$;

DO $$
DECLARE t text; r text;
BEGIN
  FOREACH r IN ARRAY ARRAY['integer:tsql_int', 'bigint:tsql_bigint', 'smallint:tsql_smallint'] LOOP
    t := split_part(r, ':', 1);
    r := split_part(r, ':', 2);
    EXECUTE format('CREATE OR REPLACE FUNCTION %s(integer) RETURNS %s LANGUAGE sql IMMUTABLE AS ''SELECT $1::%s''', r, t, t);
    EXECUTE format('CREATE OR REPLACE FUNCTION %s(bigint) RETURNS %s LANGUAGE sql IMMUTABLE AS ''SELECT $1::%s''', r, t, t);
    EXECUTE format('CREATE OR REPLACE FUNCTION %s(numeric) RETURNS %s LANGUAGE sql IMMUTABLE AS ''SELECT trunc($1)::%s''', r, t, t);
    EXECUTE format('CREATE OR REPLACE FUNCTION %s(double precision) RETURNS %s LANGUAGE sql IMMUTABLE AS ''SELECT trunc($1)::%s''', r, t, t);
    EXECUTE format('CREATE OR REPLACE FUNCTION %s(boolean) RETURNS %s LANGUAGE sql IMMUTABLE AS ''SELECT CASE WHEN $1 THEN 1 ELSE 0 END::%s''', r, t, t);
    EXECUTE format('CREATE OR REPLACE FUNCTION %s(text) RETURNS %s LANGUAGE sql IMMUTABLE AS ''SELECT CASE WHEN btrim($1) = '''''''' THEN 0 ELSE btrim($1)::%s END''', r, t, t);
  END LOOP;
END $$;

-- ISNULL(a, b): the type of a, with '' read as 0 / 1900-01-01 / false for non-text a.
DO $$
DECLARE t text; z text;
BEGIN
  FOREACH t IN ARRAY ARRAY['integer', 'bigint', 'smallint', 'numeric', 'double precision', 'boolean', 'timestamp', 'date', 'uuid', 'bytea', 'text', 'citext'] LOOP
    EXECUTE format('CREATE OR REPLACE FUNCTION isnull(%s, %s) RETURNS %s LANGUAGE sql STABLE AS ''SELECT coalesce($1, $2)''', t, t, t);
  END LOOP;
  FOR t, z IN SELECT * FROM (VALUES ('integer', '0'), ('bigint', '0'), ('smallint', '0'), ('numeric', '0'), ('double precision', '0'),
      ('boolean', 'false'), ('timestamp', '''1900-01-01''::timestamp'), ('date', '''1900-01-01''::date'), ('uuid', 'NULL'), ('bytea', 'NULL')) v LOOP
    EXECUTE format('CREATE OR REPLACE FUNCTION isnull(%1$s, text) RETURNS %1$s LANGUAGE sql STABLE AS $f$ SELECT coalesce($1, CASE WHEN btrim($2) = %3$L THEN %2$s ELSE $2::%1$s END) $f$', t, z, '');
  END LOOP;
END $$;
CREATE OR REPLACE FUNCTION isnull(text, numeric) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce($1, $2::text) $$;
CREATE OR REPLACE FUNCTION isnull(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce($1, $2 <> 0) $$;

-- 'a' + 'b' joins text; datetime + n adds days.
SELECT tsql_try('CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat)');
CREATE OR REPLACE FUNCTION tsql_ts_plus(timestamp, numeric) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT $1 + $2 * interval '1 day' $$;
CREATE OR REPLACE FUNCTION tsql_ts_minus(timestamp, numeric) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$ SELECT $1 - $2 * interval '1 day' $$;
SELECT tsql_try('CREATE OPERATOR + (LEFTARG = timestamp, RIGHTARG = numeric, FUNCTION = tsql_ts_plus)');
SELECT tsql_try('CREATE OPERATOR - (LEFTARG = timestamp, RIGHTARG = numeric, FUNCTION = tsql_ts_minus)');

-- bit compared with 1/0; numbers compared with text; LIKE on numbers and dates.
CREATE OR REPLACE FUNCTION tsql_eq(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT $1 = ($2 <> 0) $$;
CREATE OR REPLACE FUNCTION tsql_ne(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT $1 <> ($2 <> 0) $$;
CREATE OR REPLACE FUNCTION tsql_eq(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT ($1 <> 0) = $2 $$;
CREATE OR REPLACE FUNCTION tsql_ne(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$ SELECT ($1 <> 0) <> $2 $$;
SELECT tsql_try('CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql_eq)');
SELECT tsql_try('CREATE OPERATOR <> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = tsql_ne)');
SELECT tsql_try('CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tsql_eq)');
SELECT tsql_try('CREATE OPERATOR <> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = tsql_ne)');

-- Text turned into int or bigint reads '' as 0, as in SQL Server (into decimal it stays an error).
CREATE OR REPLACE FUNCTION tsql_text_int(text) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN btrim($1) = '' THEN 0 ELSE $1::numeric END $$;
DO $$
DECLARE t text; n text;
BEGIN
  FOREACH t IN ARRAY ARRAY['integer', 'bigint', 'numeric'] LOOP
    n := CASE t WHEN 'numeric' THEN '' ELSE 'tsql_text_int' END;
    EXECUTE format('CREATE OR REPLACE FUNCTION tsql_eq(%s, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS ''SELECT $1 = %s($2)::numeric''', t, n);
    EXECUTE format('CREATE OR REPLACE FUNCTION tsql_ne(%s, text) RETURNS boolean LANGUAGE sql IMMUTABLE AS ''SELECT $1 <> %s($2)::numeric''', t, n);
    EXECUTE format('CREATE OR REPLACE FUNCTION tsql_eq(text, %s) RETURNS boolean LANGUAGE sql IMMUTABLE AS ''SELECT %s($1)::numeric = $2''', t, n);
    EXECUTE format('CREATE OR REPLACE FUNCTION tsql_ne(text, %s) RETURNS boolean LANGUAGE sql IMMUTABLE AS ''SELECT %s($1)::numeric <> $2''', t, n);
    PERFORM tsql_try(format('CREATE OPERATOR = (LEFTARG = %s, RIGHTARG = text, FUNCTION = tsql_eq)', t));
    PERFORM tsql_try(format('CREATE OPERATOR <> (LEFTARG = %s, RIGHTARG = text, FUNCTION = tsql_ne)', t));
    PERFORM tsql_try(format('CREATE OPERATOR = (LEFTARG = text, RIGHTARG = %s, FUNCTION = tsql_eq)', t));
    PERFORM tsql_try(format('CREATE OPERATOR <> (LEFTARG = text, RIGHTARG = %s, FUNCTION = tsql_ne)', t));
  END LOOP;
  FOREACH t IN ARRAY ARRAY['integer', 'bigint', 'numeric', 'double precision', 'timestamp', 'date'] LOOP
    EXECUTE format('CREATE OR REPLACE FUNCTION tsql_like(%s, text) RETURNS boolean LANGUAGE sql STABLE AS ''SELECT tsql_str($1) ILIKE $2''', t);
    EXECUTE format('CREATE OR REPLACE FUNCTION tsql_notlike(%s, text) RETURNS boolean LANGUAGE sql STABLE AS ''SELECT tsql_str($1) NOT ILIKE $2''', t);
    PERFORM tsql_try(format('CREATE OPERATOR ~~* (LEFTARG = %s, RIGHTARG = text, FUNCTION = tsql_like)', t));
    PERFORM tsql_try(format('CREATE OPERATOR !~~* (LEFTARG = %s, RIGHTARG = text, FUNCTION = tsql_notlike)', t));
  END LOOP;
END $$;

-- x LIKE y COLLATE …_CI_AI compares accent-folded text.
CREATE OR REPLACE FUNCTION tsql_ai(text) RETURNS text LANGUAGE sql STABLE AS $$ SELECT unaccent($1) $$;
DO $$
DECLARE t text;
BEGIN
  FOREACH t IN ARRAY ARRAY['integer', 'bigint', 'numeric', 'double precision', 'timestamp', 'date'] LOOP
    EXECUTE format('CREATE OR REPLACE FUNCTION tsql_ai(%s) RETURNS text LANGUAGE sql STABLE AS ''SELECT unaccent(tsql_str($1))''', t);
  END LOOP;
END $$;

