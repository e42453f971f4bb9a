-- Stand-in for MySQL's ANY_VALUE, which MariaDB lacks: it gives back the value it is handed, so a
-- column of a grouped query that is not in its GROUP BY yields one of the group's values, as in
-- MySQL. Its result is text, so an ORDER BY on it compares text.
CREATE FUNCTION any_value(x VARCHAR(255)) RETURNS VARCHAR(255) DETERMINISTIC RETURN x;
