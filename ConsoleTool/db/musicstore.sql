-- Schema and seed of the music store database used by ConsoleTool.
-- Every table holds LightOne's key columns: id, class_name and last_persistence
-- (DATETIME(6): the update guard matches last_persistence to the microsecond).
DROP TABLE IF EXISTS album;
DROP TABLE IF EXISTS artist;
DROP TABLE IF EXISTS genre;

CREATE TABLE artist (
    id CHAR(36) NOT NULL PRIMARY KEY,
    class_name VARCHAR(255) NOT NULL,
    last_persistence DATETIME(6) NOT NULL,
    name VARCHAR(120) NOT NULL
);

CREATE TABLE genre (
    id CHAR(36) NOT NULL PRIMARY KEY,
    class_name VARCHAR(255) NOT NULL,
    last_persistence DATETIME(6) NOT NULL,
    name VARCHAR(120) NOT NULL
);

CREATE TABLE album (
    id CHAR(36) NOT NULL PRIMARY KEY,
    class_name VARCHAR(255) NOT NULL,
    last_persistence DATETIME(6) NOT NULL,
    artist_id CHAR(36) NOT NULL,
    genre_id CHAR(36) NOT NULL,
    title VARCHAR(160) NOT NULL,
    price DECIMAL(10,2) NOT NULL,
    album_art_url VARCHAR(1024)
);

INSERT INTO artist (id, class_name, last_persistence, name) VALUES
    (UUID(), 'MvcMusicStore.Models.Artist', NOW(6), 'Ira!'),
    (UUID(), 'MvcMusicStore.Models.Artist', NOW(6), 'Legião Urbana');

INSERT INTO genre (id, class_name, last_persistence, name) VALUES
    (UUID(), 'MvcMusicStore.Models.Genre', NOW(6), 'Pop'),
    (UUID(), 'MvcMusicStore.Models.Genre', NOW(6), 'Rock');
