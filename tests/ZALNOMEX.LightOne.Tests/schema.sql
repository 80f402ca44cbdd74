-- Tables of the test-only models (Models.cs), loaded by db/setup.sh into lightone_test and lightone_test2.
DROP TABLE IF EXISTS employee;
DROP TABLE IF EXISTS person;
DROP TABLE IF EXISTS note;
DROP TABLE IF EXISTS cached_item;
DROP TABLE IF EXISTS puppy;
DROP TABLE IF EXISTS dog;
DROP TABLE IF EXISTS mammal;
DROP TABLE IF EXISTS animal;

CREATE TABLE person (
    id CHAR(36) NOT NULL PRIMARY KEY,
    class_name VARCHAR(255) NOT NULL,
    last_persistence DATETIME(6) NOT NULL,
    name VARCHAR(20) NOT NULL,
    salary DECIMAL(10,2) NOT NULL,
    level INT NOT NULL,
    grade INT NULL,
    age INT NULL,
    mentor_id CHAR(36) NULL,
    buddy_id CHAR(36) NULL
);

CREATE TABLE employee (
    id CHAR(36) NOT NULL PRIMARY KEY,
    class_name VARCHAR(255) NOT NULL,
    company VARCHAR(80) NULL,
    supervisor_id CHAR(36) NULL,
    FOREIGN KEY (id) REFERENCES person (id) ON DELETE CASCADE
);

CREATE TABLE note (
    id CHAR(36) NOT NULL PRIMARY KEY,
    class_name VARCHAR(255) NOT NULL,
    last_persistence DATETIME(6) NOT NULL,
    text VARCHAR(200) NULL,
    author VARCHAR(50) NULL,
    revision VARCHAR(10) NOT NULL DEFAULT '1'
);

CREATE TABLE cached_item (
    id CHAR(36) NOT NULL PRIMARY KEY,
    class_name VARCHAR(255) NOT NULL,
    last_persistence DATETIME(6) NOT NULL,
    name VARCHAR(50) NULL
);

-- Keyed by code; the id column, never written, serves the untyped finds, which read id of every table.
CREATE TABLE animal (code CHAR(36) NOT NULL PRIMARY KEY, id CHAR(36) NULL, class_name VARCHAR(255) NOT NULL,
    last_persistence DATETIME(6) NOT NULL, name VARCHAR(50) NULL);
CREATE TABLE mammal (code CHAR(36) NOT NULL PRIMARY KEY, id CHAR(36) NULL, class_name VARCHAR(255) NOT NULL);
CREATE TABLE dog (code CHAR(36) NOT NULL PRIMARY KEY, id CHAR(36) NULL, class_name VARCHAR(255) NOT NULL);
CREATE TABLE puppy (code CHAR(36) NOT NULL PRIMARY KEY, id CHAR(36) NULL, class_name VARCHAR(255) NOT NULL);
