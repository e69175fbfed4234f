-- Data of the stand-in application server, loaded into an in-memory database at start.
CREATE TABLE users (user TEXT PRIMARY KEY, password TEXT NOT NULL);
INSERT INTO users VALUES ('ana', 'secreto'), ('luis', 'clave');

CREATE TABLE programs (program TEXT PRIMARY KEY, path TEXT NOT NULL);
INSERT INTO programs VALUES ('NOMINA', 'C:\Kactus\Nomina.exe'), ('PERSONAL', 'C:\Kactus\Personal.exe');

CREATE TABLE exits (program TEXT, user TEXT, company TEXT, time DATETIME);

CREATE TABLE items (id INTEGER PRIMARY KEY, name TEXT NOT NULL, price REAL CHECK (price >= 0));
INSERT INTO items VALUES (1, 'Lapiz', 1.5), (2, 'Cuaderno', 4.25), (3, 'Borrador', 0.75);
