-- The table PostgreSqlLogger writes to; its sink does not create it.
CREATE TABLE IF NOT EXISTS "Logs" (
    "MessageTemplate" text,
    "Level" varchar(50),
    "TimeStamp" timestamp,
    "Exception" text
);
