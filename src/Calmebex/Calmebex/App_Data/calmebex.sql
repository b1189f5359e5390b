CREATE TABLE IF NOT EXISTS users (Id INT AUTO_INCREMENT PRIMARY KEY, firstname VARCHAR(50), lastname VARCHAR(50), email VARCHAR(100), password VARCHAR(50), address VARCHAR(200), mobile INT NOT NULL, cnic VARCHAR(50), sex VARCHAR(10), path VARCHAR(200));
CREATE TABLE IF NOT EXISTS Rooms (Id INT PRIMARY KEY, category VARCHAR(20), price VARCHAR(10));
CREATE TABLE IF NOT EXISTS reservations (Id INT AUTO_INCREMENT PRIMARY KEY, room_id INT NOT NULL, user_id INT NOT NULL, date_f DATETIME NOT NULL, date_t DATETIME NOT NULL);
INSERT IGNORE INTO Rooms VALUES (1, 'single_bed', '100'), (2, 'single_bed', '100'), (3, 'double_bed', '150'), (4, 'family_bed', '250'), (5, 'type_1', '300'), (6, 'type_2', '400');
