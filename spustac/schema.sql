-- Tables of the TaldeRa_UserActivity database that the service and the camera client use.
-- Create the stand-in database with: sqlite3 TaldeRa_UserActivity.db < schema.sql
CREATE TABLE Users (
    Id INTEGER PRIMARY KEY
);

CREATE TABLE CameraStates (
    Id INTEGER PRIMARY KEY,
    User_Id INTEGER,
    stateTimestamp DATETIME
);

-- 66 rows a camera state, inserted in point order.
CREATE TABLE FacePoints (
    Id INTEGER PRIMARY KEY,
    CameraState_Id INTEGER,
    x INTEGER,
    y INTEGER,
    rx REAL,
    ry REAL
);
CREATE INDEX FacePoints_CameraState ON FacePoints (CameraState_Id);

CREATE TABLE NeutralEmotionalStates (
    Id INTEGER PRIMARY KEY,
    x_eyes REAL,
    x_eyebrows REAL,
    x_lips_corners REAL,
    y_lips_bottom_top REAL,
    y_lips_corner_top REAL,
    y_lips_corner_bottom REAL,
    y_eye_eyebrow REAL,
    logTime DATETIME,
    user_id_Id INTEGER
);

-- method_id_Id: 1 neutral state, 2 SVM, 3 neural network.
CREATE TABLE Emotions (
    Id INTEGER PRIMARY KEY,
    anger REAL,
    disgust REAL,
    fear REAL,
    happiness REAL,
    sadness REAL,
    surprise REAL,
    exhaustion REAL,
    cam_state_id_Id INTEGER,
    method_id_Id INTEGER
);

CREATE TABLE CombinedEmotions (
    Id INTEGER PRIMARY KEY,
    first_emotion TEXT,
    first_probability REAL,
    second_emotion TEXT,
    second_probability REAL,
    third_emotion TEXT,
    third_probability REAL,
    CameraState_Id INTEGER
);

CREATE TABLE EmotionSequence (
    Id INTEGER PRIMARY KEY,
    emotion TEXT,
    start DATETIME,
    "end" DATETIME,
    finished INTEGER,
    User_Id INTEGER
);

CREATE TABLE StarterAppStatus (
    property TEXT,
    property_value INTEGER,
    timestamp DATETIME
);
