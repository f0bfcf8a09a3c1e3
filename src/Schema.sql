-- Database schema of the service (PostgreSQL). Loaded by run.sh; every statement may run again.

CREATE TABLE IF NOT EXISTS company (
    company_id  integer PRIMARY KEY,
    description text    NOT NULL,
    active      boolean NOT NULL DEFAULT true
);

CREATE TABLE IF NOT EXISTS jobgroup (
    company_id  integer NOT NULL REFERENCES company,
    jobgroup_id integer NOT NULL,
    description text    NOT NULL,
    active      boolean NOT NULL DEFAULT true,
    PRIMARY KEY (company_id, jobgroup_id)
);

CREATE TABLE IF NOT EXISTS working_time_model (
    company_id            integer NOT NULL REFERENCES company,
    working_time_model_id integer NOT NULL,
    description           text,
    PRIMARY KEY (company_id, working_time_model_id)
);

-- week counts from 0; day_of_week as .NET's DayOfWeek (0 = Sunday); duration from time_from on.
CREATE TABLE IF NOT EXISTS working_time_model_time (
    company_id            integer  NOT NULL,
    working_time_model_id integer  NOT NULL,
    week                  integer  NOT NULL,
    day_of_week           integer  NOT NULL,
    time_from             time     NOT NULL,
    duration              interval NOT NULL,
    FOREIGN KEY (company_id, working_time_model_id) REFERENCES working_time_model
);

CREATE TABLE IF NOT EXISTS ressource (
    company_id            integer NOT NULL REFERENCES company,
    ressource_id          integer NOT NULL,
    working_time_model_id integer NOT NULL,
    available_since       date    NOT NULL,
    available_until       date,
    active                boolean NOT NULL DEFAULT true,
    PRIMARY KEY (company_id, ressource_id),
    FOREIGN KEY (company_id, working_time_model_id) REFERENCES working_time_model
);

CREATE TABLE IF NOT EXISTS jobgroup_ressource (
    company_id   integer NOT NULL,
    jobgroup_id  integer NOT NULL,
    ressource_id integer NOT NULL,
    PRIMARY KEY (company_id, jobgroup_id, ressource_id),
    FOREIGN KEY (company_id, jobgroup_id) REFERENCES jobgroup,
    FOREIGN KEY (company_id, ressource_id) REFERENCES ressource
);

-- missing_time_type as MissingTimeType: 0 = one resource (ressource_id), 1 = all resources of the company.
CREATE TABLE IF NOT EXISTS missing_time (
    missing_time_id   serial PRIMARY KEY,
    company_id        integer   NOT NULL REFERENCES company,
    ressource_id      integer,
    missing_time_type integer   NOT NULL DEFAULT 0,
    time_from         timestamp NOT NULL,
    duration          interval  NOT NULL DEFAULT '0',
    whole_day         boolean   NOT NULL DEFAULT false
);

-- A day's working times that replace the model's for that day.
CREATE TABLE IF NOT EXISTS differing_working_time (
    company_id   integer   NOT NULL,
    ressource_id integer   NOT NULL,
    time_from    timestamp NOT NULL,
    duration     interval  NOT NULL,
    FOREIGN KEY (company_id, ressource_id) REFERENCES ressource
);

CREATE TABLE IF NOT EXISTS planned_work_time (
    company_id   integer   NOT NULL,
    ressource_id integer   NOT NULL,
    time_from    timestamp NOT NULL,
    duration     interval  NOT NULL,
    FOREIGN KEY (company_id, ressource_id) REFERENCES ressource
);

-- link_type as WebAccessSyncLinkType (0 = job group).
CREATE TABLE IF NOT EXISTS web_access_sync (
    web_access_sync_id uuid    PRIMARY KEY,
    company_id         integer NOT NULL,
    link_type          integer NOT NULL,
    link_id            integer NOT NULL,
    work_date          date    NOT NULL,
    username           text    NOT NULL,
    compare_hash       text    NOT NULL,
    sync_date          date    NOT NULL,
    UNIQUE (company_id, link_type, link_id, work_date, username)
);
