-- Tables and stored procedures behind DBComm, in MariaDB's dialect (run through the SQL Server
-- stand-in, stubs/SqlServer, which calls each RPC as the procedure of the same name).
-- Load it into an existing database:  mariadb DATABASE < 002_DBComm/sql/schema.sql
-- Conventions shared with the stand-in:
--  * parameter names are DBComm's SqlParameter names without '@'; OUTPUT parameters are OUT;
--  * the procedure's return status (DBComm's RETURN_VALUE) is the OUT parameter return_value:
--    add procedures give 1, modify procedures give 1 when the row exists and 0 otherwise;
--  * INT columns reach GetInt32, DOUBLE GetDouble, DATETIME GetDateTime, strings GetString, so
--    counts are kept in INT variables or columns, never left as BIGINT.
-- Columns are always named through a table alias inside procedures, since a parameter of the same
-- name takes precedence over an unqualified column.

CREATE TABLE IF NOT EXISTS test (
	id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	name VARCHAR(50) NOT NULL,
	date DATETIME(3) NOT NULL,
	version INT NOT NULL,
	language VARCHAR(10) NOT NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS file (
	id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	test_id INT NOT NULL,
	name VARCHAR(50) NOT NULL,
	version INT NOT NULL,
	script LONGTEXT NOT NULL,
	type INT NOT NULL,
	KEY (test_id)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS run (
	id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	test_id INT NOT NULL,
	date DATETIME(3) NOT NULL,
	controller_url VARCHAR(255) NOT NULL,
	controller_port INT NOT NULL,
	collector_url VARCHAR(255) NOT NULL,
	collector_port INT NOT NULL,
	KEY (test_id)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS injector (
	id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	run_id INT NOT NULL,
	url VARCHAR(255) NOT NULL,
	port INT NOT NULL,
	script LONGTEXT NOT NULL,
	varfilename VARCHAR(255) NOT NULL,
	delay INT NOT NULL,
	KEY (run_id)
) DEFAULT CHARSET=utf8mb4;

-- Simulated users of an injector.
CREATE TABLE IF NOT EXISTS user (
	id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	vuid INT NOT NULL,
	injector_id INT NOT NULL,
	KEY (injector_id)
) DEFAULT CHARSET=utf8mb4;

-- Performance counters watched on an injector's machine.
CREATE TABLE IF NOT EXISTS performance (
	id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	name VARCHAR(50) NOT NULL,
	category VARCHAR(50) NOT NULL,
	countername VARCHAR(50) NOT NULL,
	instance VARCHAR(50) NOT NULL,
	injector_id INT NOT NULL,
	KEY (injector_id)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS perfalarm (
	id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	name VARCHAR(50) NOT NULL,
	valtype TINYINT UNSIGNED NOT NULL,
	optype TINYINT UNSIGNED NOT NULL,
	threshold DOUBLE NOT NULL,
	performance_id INT NOT NULL,
	KEY (performance_id)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS scheduler (
	id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	day INT NOT NULL,
	hour INT NOT NULL,
	min INT NOT NULL,
	sec INT NOT NULL,
	ms INT NOT NULL,
	performance_id INT NOT NULL,
	KEY (performance_id)
) DEFAULT CHARSET=utf8mb4;

-- One row per result an injector reports (DBResultOutput). type is one of DBResultOutput's
-- TYPE_* codes: 1 new user, 2 deleted user, 3 error, 4 timer, 5 performance, 6 alarm; the
-- columns a type does not use stay 0. user_id is -1 for performance and alarm rows.
CREATE TABLE IF NOT EXISTS result (
	id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
	injector_id INT NOT NULL,
	user_id INT NOT NULL,
	type TINYINT UNSIGNED NOT NULL,
	name VARCHAR(50) NOT NULL,
	time DATETIME(3) NOT NULL,
	number INT NOT NULL DEFAULT 0,
	delay DOUBLE NOT NULL DEFAULT 0,
	minRef DOUBLE NOT NULL DEFAULT 0,
	moyRef DOUBLE NOT NULL DEFAULT 0,
	maxRef DOUBLE NOT NULL DEFAULT 0,
	minRoll DOUBLE NOT NULL DEFAULT 0,
	moyRoll DOUBLE NOT NULL DEFAULT 0,
	maxRoll DOUBLE NOT NULL DEFAULT 0,
	curr DOUBLE NOT NULL DEFAULT 0,
	valType TINYINT UNSIGNED NOT NULL DEFAULT 0,
	opType TINYINT UNSIGNED NOT NULL DEFAULT 0,
	threshold DOUBLE NOT NULL DEFAULT 0,
	value DOUBLE NOT NULL DEFAULT 0,
	counter INT NOT NULL DEFAULT 0,
	KEY (injector_id, time)
) DEFAULT CHARSET=utf8mb4;

DELIMITER //

-- Test (DBTest)

CREATE OR REPLACE PROCEDURE up_addTest(IN name VARCHAR(50), IN date DATETIME(3), IN version INT,
	IN language VARCHAR(10), OUT test_id INT, OUT return_value INT)
BEGIN
	INSERT INTO test (name, date, version, language) VALUES (name, date, version, language);
	SET test_id = LAST_INSERT_ID();
	SET return_value = 1;
END//

CREATE OR REPLACE PROCEDURE up_getTest(IN test_id INT)
BEGIN
	SELECT t.name, t.date, t.version, t.language FROM test t WHERE t.id = test_id;
END//

CREATE OR REPLACE PROCEDURE up_modifyTest(IN id INT, IN name VARCHAR(50), IN date DATETIME(3),
	IN version INT, IN language VARCHAR(10), OUT return_value INT)
BEGIN
	SET return_value = 0;
	IF EXISTS (SELECT 1 FROM test t WHERE t.id = id) THEN
		UPDATE test t SET t.name = name, t.date = date, t.version = version, t.language = language
			WHERE t.id = id;
		SET return_value = 1;
	END IF;
END//

CREATE OR REPLACE PROCEDURE up_listTest()
BEGIN
	SELECT t.id, t.name, t.date, t.version, t.language FROM test t ORDER BY t.id;
END//

-- File (DBFile)

CREATE OR REPLACE PROCEDURE up_addFile(IN test_id INT, IN name VARCHAR(50), IN version INT,
	IN script LONGTEXT, IN type INT, OUT file_id INT, OUT return_value INT)
BEGIN
	INSERT INTO file (test_id, name, version, script, type) VALUES (test_id, name, version, script, type);
	SET file_id = LAST_INSERT_ID();
	SET return_value = 1;
END//

CREATE OR REPLACE PROCEDURE up_getFile(IN file_id INT)
BEGIN
	SELECT f.test_id, f.name, f.version, f.script, f.type FROM file f WHERE f.id = file_id;
END//

CREATE OR REPLACE PROCEDURE up_modifyFile(IN file_id INT, IN test_id INT, IN name VARCHAR(50),
	IN version INT, IN script LONGTEXT, IN type INT, OUT return_value INT)
BEGIN
	SET return_value = 0;
	IF EXISTS (SELECT 1 FROM file f WHERE f.id = file_id) THEN
		UPDATE file f SET f.test_id = test_id, f.name = name, f.version = version, f.script = script,
			f.type = type WHERE f.id = file_id;
		SET return_value = 1;
	END IF;
END//

CREATE OR REPLACE PROCEDURE up_listFile()
BEGIN
	SELECT f.id, f.test_id, f.name, f.version, f.script, f.type FROM file f ORDER BY f.id;
END//

CREATE OR REPLACE PROCEDURE up_listFileWithTestId(IN test_id INT)
BEGIN
	SELECT f.id, f.test_id, f.name, f.version, f.script, f.type FROM file f
		WHERE f.test_id = test_id ORDER BY f.id;
END//

-- Run (DBRun)

CREATE OR REPLACE PROCEDURE up_addRun(IN test_id INT, IN date DATETIME(3), IN controller_url VARCHAR(255),
	IN controller_port INT, IN collector_url VARCHAR(255), IN collector_port INT, OUT run_id INT,
	OUT return_value INT)
BEGIN
	INSERT INTO run (test_id, date, controller_url, controller_port, collector_url, collector_port)
		VALUES (test_id, date, controller_url, controller_port, collector_url, collector_port);
	SET run_id = LAST_INSERT_ID();
	SET return_value = 1;
END//

-- DBRun.Get reads the test id and both ports as text.
CREATE OR REPLACE PROCEDURE up_getRun(IN run_id INT)
BEGIN
	SELECT CAST(r.test_id AS CHAR), r.date, r.controller_url, CAST(r.controller_port AS CHAR),
		r.collector_url, CAST(r.collector_port AS CHAR) FROM run r WHERE r.id = run_id;
END//

CREATE OR REPLACE PROCEDURE up_modifyRun(IN id INT, IN test_id INT, IN date DATETIME(3),
	IN controller_url VARCHAR(255), IN controller_port INT, IN collector_url VARCHAR(255),
	IN collector_port INT, OUT return_value INT)
BEGIN
	SET return_value = 0;
	IF EXISTS (SELECT 1 FROM run r WHERE r.id = id) THEN
		UPDATE run r SET r.test_id = test_id, r.date = date, r.controller_url = controller_url,
			r.controller_port = controller_port, r.collector_url = collector_url,
			r.collector_port = collector_port WHERE r.id = id;
		SET return_value = 1;
	END IF;
END//

CREATE OR REPLACE PROCEDURE up_listRun()
BEGIN
	SELECT r.id, r.test_id, r.date, r.controller_url, r.controller_port, r.collector_url, r.collector_port
		FROM run r ORDER BY r.id;
END//

CREATE OR REPLACE PROCEDURE up_listRunWithTestId(IN test_id INT)
BEGIN
	SELECT r.id, r.test_id, r.date, r.controller_url, r.controller_port, r.collector_url, r.collector_port
		FROM run r WHERE r.test_id = test_id ORDER BY r.id;
END//

CREATE OR REPLACE PROCEDURE up_deleteRun(IN id INT)
BEGIN
	DELETE r FROM run r WHERE r.id = id;
END//

-- Injector (DBInjector)

CREATE OR REPLACE PROCEDURE up_addInjector(IN run_id INT, IN url VARCHAR(255), IN port INT,
	IN script LONGTEXT, IN varfilename VARCHAR(255), IN delay INT, OUT injector_id INT,
	OUT return_value INT)
BEGIN
	INSERT INTO injector (run_id, url, port, script, varfilename, delay)
		VALUES (run_id, url, port, script, varfilename, delay);
	SET injector_id = LAST_INSERT_ID();
	SET return_value = 1;
END//

CREATE OR REPLACE PROCEDURE up_getInjector(IN injector_id INT)
BEGIN
	SELECT i.run_id, i.url, i.port, i.script, i.varfilename, i.delay FROM injector i WHERE i.id = injector_id;
END//

CREATE OR REPLACE PROCEDURE up_modifyInjector(IN injector_id INT, IN run_id INT, IN url VARCHAR(255),
	IN port INT, IN script LONGTEXT, IN varfilename VARCHAR(255), IN delay INT, OUT return_value INT)
BEGIN
	SET return_value = 0;
	IF EXISTS (SELECT 1 FROM injector i WHERE i.id = injector_id) THEN
		UPDATE injector i SET i.run_id = run_id, i.url = url, i.port = port, i.script = script,
			i.varfilename = varfilename, i.delay = delay WHERE i.id = injector_id;
		SET return_value = 1;
	END IF;
END//

CREATE OR REPLACE PROCEDURE up_listInjector()
BEGIN
	SELECT i.id, i.run_id, i.url, i.port, i.script, i.varfilename, i.delay FROM injector i ORDER BY i.id;
END//

CREATE OR REPLACE PROCEDURE up_listInjectorWithRunId(IN run_id INT)
BEGIN
	SELECT i.id, i.run_id, i.url, i.port, i.script, i.varfilename, i.delay FROM injector i
		WHERE i.run_id = run_id ORDER BY i.id;
END//

CREATE OR REPLACE PROCEDURE up_deleteInjector(IN id INT)
BEGIN
	DELETE i FROM injector i WHERE i.id = id;
END//

-- User (DBUser)

CREATE OR REPLACE PROCEDURE up_addUser(IN vuid INT, IN injector_id INT, OUT id INT, OUT return_value INT)
BEGIN
	INSERT INTO user (vuid, injector_id) VALUES (vuid, injector_id);
	SET id = LAST_INSERT_ID();
	SET return_value = 1;
END//

CREATE OR REPLACE PROCEDURE up_getUser(IN id INT)
BEGIN
	SELECT u.vuid, u.injector_id FROM user u WHERE u.id = id;
END//

CREATE OR REPLACE PROCEDURE up_modifyUser(IN id INT, IN vuid INT, IN injector_id INT, OUT return_value INT)
BEGIN
	SET return_value = 0;
	IF EXISTS (SELECT 1 FROM user u WHERE u.id = id) THEN
		UPDATE user u SET u.vuid = vuid, u.injector_id = injector_id WHERE u.id = id;
		SET return_value = 1;
	END IF;
END//

CREATE OR REPLACE PROCEDURE up_listUser()
BEGIN
	SELECT u.id, u.vuid, u.injector_id FROM user u ORDER BY u.id;
END//

CREATE OR REPLACE PROCEDURE up_listUserWithInjectorId(IN injector_id INT)
BEGIN
	SELECT u.id, u.vuid, u.injector_id FROM user u WHERE u.injector_id = injector_id ORDER BY u.id;
END//

CREATE OR REPLACE PROCEDURE up_deleteUser(IN id INT)
BEGIN
	DELETE u FROM user u WHERE u.id = id;
END//

-- Performance (DBPerformance)

CREATE OR REPLACE PROCEDURE up_addPerformance(IN name VARCHAR(50), IN category VARCHAR(50),
	IN countername VARCHAR(50), IN instance VARCHAR(50), IN injector_id INT, OUT performance_id INT,
	OUT return_value INT)
BEGIN
	INSERT INTO performance (name, category, countername, instance, injector_id)
		VALUES (name, category, countername, instance, injector_id);
	SET performance_id = LAST_INSERT_ID();
	SET return_value = 1;
END//

CREATE OR REPLACE PROCEDURE up_getPerformance(IN performance_id INT)
BEGIN
	SELECT p.name, p.category, p.countername, p.instance, p.injector_id FROM performance p
		WHERE p.id = performance_id;
END//

CREATE OR REPLACE PROCEDURE up_modifyPerformance(IN performance_id INT, IN name VARCHAR(50),
	IN category VARCHAR(50), IN countername VARCHAR(50), IN instance VARCHAR(50), IN injector_id INT,
	OUT return_value INT)
BEGIN
	SET return_value = 0;
	IF EXISTS (SELECT 1 FROM performance p WHERE p.id = performance_id) THEN
		UPDATE performance p SET p.name = name, p.category = category, p.countername = countername,
			p.instance = instance, p.injector_id = injector_id WHERE p.id = performance_id;
		SET return_value = 1;
	END IF;
END//

CREATE OR REPLACE PROCEDURE up_listPerformance()
BEGIN
	SELECT p.id, p.name, p.category, p.countername, p.instance, p.injector_id FROM performance p ORDER BY p.id;
END//

CREATE OR REPLACE PROCEDURE up_listPerformanceWithInjectorId(IN injector_id INT)
BEGIN
	SELECT p.id, p.name, p.category, p.countername, p.instance, p.injector_id FROM performance p
		WHERE p.injector_id = injector_id ORDER BY p.id;
END//

CREATE OR REPLACE PROCEDURE up_deletePerformance(IN id INT)
BEGIN
	DELETE p FROM performance p WHERE p.id = id;
END//

-- PerfAlarm (DBPerfAlarm)

CREATE OR REPLACE PROCEDURE up_addPerfAlarm(IN name VARCHAR(50), IN valtype TINYINT UNSIGNED,
	IN optype TINYINT UNSIGNED, IN threshold DOUBLE, IN performance_id INT, OUT perfalarm_id INT,
	OUT return_value INT)
BEGIN
	INSERT INTO perfalarm (name, valtype, optype, threshold, performance_id)
		VALUES (name, valtype, optype, threshold, performance_id);
	SET perfalarm_id = LAST_INSERT_ID();
	SET return_value = 1;
END//

CREATE OR REPLACE PROCEDURE up_getPerfAlarm(IN perfalarm_id INT)
BEGIN
	SELECT a.name, a.valtype, a.optype, a.threshold, a.performance_id FROM perfalarm a WHERE a.id = perfalarm_id;
END//

CREATE OR REPLACE PROCEDURE up_modifyPerfAlarm(IN perfalarm_id INT, IN name VARCHAR(50),
	IN valtype TINYINT UNSIGNED, IN optype TINYINT UNSIGNED, IN threshold DOUBLE, IN performance_id INT,
	OUT return_value INT)
BEGIN
	SET return_value = 0;
	IF EXISTS (SELECT 1 FROM perfalarm a WHERE a.id = perfalarm_id) THEN
		UPDATE perfalarm a SET a.name = name, a.valtype = valtype, a.optype = optype,
			a.threshold = threshold, a.performance_id = performance_id WHERE a.id = perfalarm_id;
		SET return_value = 1;
	END IF;
END//

CREATE OR REPLACE PROCEDURE up_listPerfAlarm()
BEGIN
	SELECT a.id, a.name, a.valtype, a.optype, a.threshold, a.performance_id FROM perfalarm a ORDER BY a.id;
END//

CREATE OR REPLACE PROCEDURE up_listPerfAlarmWithPerformanceId(IN performance_id INT)
BEGIN
	SELECT a.id, a.name, a.valtype, a.optype, a.threshold, a.performance_id FROM perfalarm a
		WHERE a.performance_id = performance_id ORDER BY a.id;
END//

CREATE OR REPLACE PROCEDURE up_deletePerfAlarm(IN id INT)
BEGIN
	DELETE a FROM perfalarm a WHERE a.id = id;
END//

-- Scheduler (DBScheduler)

CREATE OR REPLACE PROCEDURE up_addScheduler(IN day INT, IN hour INT, IN min INT, IN sec INT, IN ms INT,
	IN performance_id INT, OUT scheduler_id INT, OUT return_value INT)
BEGIN
	INSERT INTO scheduler (day, hour, min, sec, ms, performance_id) VALUES (day, hour, min, sec, ms, performance_id);
	SET scheduler_id = LAST_INSERT_ID();
	SET return_value = 1;
END//

CREATE OR REPLACE PROCEDURE up_getScheduler(IN scheduler_id INT)
BEGIN
	SELECT s.day, s.hour, s.min, s.sec, s.ms, s.performance_id FROM scheduler s WHERE s.id = scheduler_id;
END//

CREATE OR REPLACE PROCEDURE up_modifyScheduler(IN scheduler_id INT, IN day INT, IN hour INT, IN min INT,
	IN sec INT, IN ms INT, IN performance_id INT, OUT return_value INT)
BEGIN
	SET return_value = 0;
	IF EXISTS (SELECT 1 FROM scheduler s WHERE s.id = scheduler_id) THEN
		UPDATE scheduler s SET s.day = day, s.hour = hour, s.min = min, s.sec = sec, s.ms = ms,
			s.performance_id = performance_id WHERE s.id = scheduler_id;
		SET return_value = 1;
	END IF;
END//

CREATE OR REPLACE PROCEDURE up_listScheduler()
BEGIN
	SELECT s.id, s.day, s.hour, s.min, s.sec, s.ms, s.performance_id FROM scheduler s ORDER BY s.id;
END//

CREATE OR REPLACE PROCEDURE up_listSchedulerWithPerformanceId(IN performance_id INT)
BEGIN
	SELECT s.id, s.day, s.hour, s.min, s.sec, s.ms, s.performance_id FROM scheduler s
		WHERE s.performance_id = performance_id ORDER BY s.id;
END//

CREATE OR REPLACE PROCEDURE up_deleteScheduler(IN id INT)
BEGIN
	DELETE s FROM scheduler s WHERE s.id = id;
END//

-- Results written by DBResultOutput

CREATE OR REPLACE PROCEDURE up_addResult(IN user_id INT, IN injector_id INT, IN type TINYINT UNSIGNED,
	IN name VARCHAR(50), IN time DATETIME(3), OUT result_id INT, OUT return_value INT)
BEGIN
	INSERT INTO result (user_id, injector_id, type, name, time) VALUES (user_id, injector_id, type, name, time);
	SET result_id = LAST_INSERT_ID();
	SET return_value = 1;
END//

CREATE OR REPLACE PROCEDURE up_addError(IN user_id INT, IN injector_id INT, IN type TINYINT UNSIGNED,
	IN name VARCHAR(50), IN time DATETIME(3), IN number INT, OUT result_id INT, OUT return_value INT)
BEGIN
	INSERT INTO result (user_id, injector_id, type, name, time, number)
		VALUES (user_id, injector_id, type, name, time, number);
	SET result_id = LAST_INSERT_ID();
	SET return_value = 1;
END//

CREATE OR REPLACE PROCEDURE up_addTimer(IN user_id INT, IN injector_id INT, IN type TINYINT UNSIGNED,
	IN name VARCHAR(50), IN time DATETIME(3), IN delay DOUBLE, OUT result_id INT, OUT return_value INT)
BEGIN
	INSERT INTO result (user_id, injector_id, type, name, time, delay)
		VALUES (user_id, injector_id, type, name, time, delay);
	SET result_id = LAST_INSERT_ID();
	SET return_value = 1;
END//

CREATE OR REPLACE PROCEDURE up_addPerf(IN user_id INT, IN injector_id INT, IN type TINYINT UNSIGNED,
	IN name VARCHAR(50), IN time DATETIME(3), IN minRef DOUBLE, IN moyRef DOUBLE, IN maxRef DOUBLE,
	IN minRoll DOUBLE, IN moyRoll DOUBLE, IN maxRoll DOUBLE, IN curr DOUBLE, OUT result_id INT,
	OUT return_value INT)
BEGIN
	INSERT INTO result (user_id, injector_id, type, name, time, minRef, moyRef, maxRef, minRoll, moyRoll, maxRoll, curr)
		VALUES (user_id, injector_id, type, name, time, minRef, moyRef, maxRef, minRoll, moyRoll, maxRoll, curr);
	SET result_id = LAST_INSERT_ID();
	SET return_value = 1;
END//

CREATE OR REPLACE PROCEDURE up_addAlarm(IN user_id INT, IN injector_id INT, IN type TINYINT UNSIGNED,
	IN name VARCHAR(50), IN time DATETIME(3), IN valType TINYINT UNSIGNED, IN opType TINYINT UNSIGNED,
	IN threshold DOUBLE, IN value DOUBLE, IN counter INT, OUT result_id INT, OUT return_value INT)
BEGIN
	INSERT INTO result (user_id, injector_id, type, name, time, valType, opType, threshold, value, counter)
		VALUES (user_id, injector_id, type, name, time, valType, opType, threshold, value, counter);
	SET result_id = LAST_INSERT_ID();
	SET return_value = 1;
END//

-- Results read by DBResult: two result sets per result, in time order: (id, name, time, type),
-- then (number, delay, minRoll, moyRoll, maxRoll, minRef, moyRef, maxRef, curr, value, counter),
-- the latter with the injector id as a twelfth column when listed by run.

CREATE OR REPLACE PROCEDURE up_listResultWithInjectorId(IN injector_id INT)
BEGIN
	DECLARE done INT DEFAULT 0;
	DECLARE rid INT;
	DECLARE cur CURSOR FOR SELECT re.id FROM result re WHERE re.injector_id = injector_id ORDER BY re.time, re.id;
	DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;
	OPEN cur;
	next_result: LOOP
		FETCH cur INTO rid;
		IF done THEN LEAVE next_result; END IF;
		SELECT re.id, re.name, re.time, re.type FROM result re WHERE re.id = rid;
		SELECT re.number, re.delay, re.minRoll, re.moyRoll, re.maxRoll, re.minRef, re.moyRef, re.maxRef,
			re.curr, re.value, re.counter FROM result re WHERE re.id = rid;
	END LOOP;
	CLOSE cur;
END//

CREATE OR REPLACE PROCEDURE up_listResultWithRunId(IN run_id INT)
BEGIN
	DECLARE done INT DEFAULT 0;
	DECLARE rid INT;
	DECLARE cur CURSOR FOR SELECT re.id FROM result re JOIN injector i ON i.id = re.injector_id
		WHERE i.run_id = run_id ORDER BY re.time, re.id;
	DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;
	OPEN cur;
	next_result: LOOP
		FETCH cur INTO rid;
		IF done THEN LEAVE next_result; END IF;
		SELECT re.id, re.name, re.time, re.type FROM result re WHERE re.id = rid;
		SELECT re.number, re.delay, re.minRoll, re.moyRoll, re.maxRoll, re.minRef, re.moyRef, re.maxRef,
			re.curr, re.value, re.counter, re.injector_id FROM result re WHERE re.id = rid;
	END LOOP;
	CLOSE cur;
END//

-- Readers of DBData

-- Every run with the name of its test: test name, run date, run id, test id.
CREATE OR REPLACE PROCEDURE up_getRunTestList()
BEGIN
	SELECT t.name, r.date, r.id, r.test_id FROM run r JOIN test t ON t.id = r.test_id ORDER BY r.date, r.id;
END//

-- Users created (type 1) and deleted (type 2) during a run: time and type.
CREATE OR REPLACE PROCEDURE up_getUsersTime(IN run_id INT)
BEGIN
	SELECT re.time, re.type FROM result re JOIN injector i ON i.id = re.injector_id
		WHERE i.run_id = run_id AND re.type IN (1, 2) ORDER BY re.time, re.id;
END//

-- Errors (type 3) of a run: time and the error's number.
CREATE OR REPLACE PROCEDURE up_getErrorTime(IN run_id INT)
BEGIN
	SELECT re.time, re.number FROM result re JOIN injector i ON i.id = re.injector_id
		WHERE i.run_id = run_id AND re.type = 3 ORDER BY re.time, re.id;
END//

-- Performance results (type 5) of a run: first the counter names, then the rows; nb is the
-- number of counters.
CREATE OR REPLACE PROCEDURE up_getPerfTime(IN run_id INT, OUT nb INT)
BEGIN
	SELECT DISTINCT re.name FROM result re JOIN injector i ON i.id = re.injector_id
		WHERE i.run_id = run_id AND re.type = 5 ORDER BY re.name;
	SELECT COUNT(DISTINCT re.name) INTO nb FROM result re JOIN injector i ON i.id = re.injector_id
		WHERE i.run_id = run_id AND re.type = 5;
	SELECT re.name, re.time, re.minRef, re.moyRef, re.maxRef, re.minRoll, re.moyRoll, re.maxRoll, re.curr
		FROM result re JOIN injector i ON i.id = re.injector_id
		WHERE i.run_id = run_id AND re.type = 5 ORDER BY re.name, re.time, re.id;
END//

-- Timer results (type 4) of a run: first the timer (transaction) names, then the rows; nb is the
-- number of timers.
CREATE OR REPLACE PROCEDURE up_getTimerTime(IN run_id INT, OUT nb INT)
BEGIN
	SELECT DISTINCT re.name FROM result re JOIN injector i ON i.id = re.injector_id
		WHERE i.run_id = run_id AND re.type = 4 ORDER BY re.name;
	SELECT COUNT(DISTINCT re.name) INTO nb FROM result re JOIN injector i ON i.id = re.injector_id
		WHERE i.run_id = run_id AND re.type = 4;
	SELECT re.name, re.time, re.delay FROM result re JOIN injector i ON i.id = re.injector_id
		WHERE i.run_id = run_id AND re.type = 4 ORDER BY re.name, re.time, re.id;
END//

-- Data for a principal component analysis of a run. A class is one simulated user (an injector's
-- user_id): its first and last result times and its number of timer results; nb, the points per
-- class, is the least such number. Result sets: the run's timer count; nb; the classes; the class
-- count; then per class its user id, begin, end, point count, and nb single-row sets of
-- (result id, time, delay) for its first nb timers.
CREATE OR REPLACE PROCEDURE up_getACPData(IN run_id INT)
BEGIN
	DECLARE done INT DEFAULT 0;
	DECLARE nbTimers INT DEFAULT 0;
	DECLARE nb INT DEFAULT 0;
	DECLARE nbClasses INT DEFAULT 0;
	DECLARE j INT;
	DECLARE c_injector, c_user, c_points INT;
	DECLARE c_begin, c_end DATETIME(3);
	DECLARE cur CURSOR FOR SELECT c.injector_id, c.user_id, c.tbegin, c.tend, c.points FROM acp_class c
		ORDER BY c.injector_id, c.user_id;
	DECLARE CONTINUE HANDLER FOR NOT FOUND SET done = 1;

	CREATE OR REPLACE TEMPORARY TABLE acp_class (injector_id INT, user_id INT, tbegin DATETIME(3),
		tend DATETIME(3), points INT);
	INSERT INTO acp_class SELECT re.injector_id, re.user_id, MIN(re.time), MAX(re.time), SUM(re.type = 4)
		FROM result re JOIN injector i ON i.id = re.injector_id
		WHERE i.run_id = run_id AND re.type IN (1, 2, 3, 4) GROUP BY re.injector_id, re.user_id
		HAVING SUM(re.type = 4) > 0;
	SELECT COALESCE(SUM(c.points), 0), COALESCE(MIN(c.points), 0), COUNT(*) INTO nbTimers, nb, nbClasses FROM acp_class c;

	SELECT nbTimers;
	SELECT nb;
	SELECT c.user_id, c.tbegin, c.tend, c.points FROM acp_class c ORDER BY c.injector_id, c.user_id;
	SELECT nbClasses;
	OPEN cur;
	next_class: LOOP
		FETCH cur INTO c_injector, c_user, c_begin, c_end, c_points;
		IF done THEN LEAVE next_class; END IF;
		SELECT c_user;
		SELECT c_begin;
		SELECT c_end;
		SELECT c_points;
		SET j = 0;
		WHILE j < nb DO
			SELECT re.id, re.time, re.delay FROM result re
				WHERE re.injector_id = c_injector AND re.user_id = c_user AND re.type = 4
				ORDER BY re.time, re.id LIMIT j, 1;
			SET j = j + 1;
		END WHILE;
	END LOOP;
	CLOSE cur;
	DROP TEMPORARY TABLE acp_class;
END//

DELIMITER ;
