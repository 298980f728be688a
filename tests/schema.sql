-- The tables the programs read, as Timing's schema lays them, with one event to load:
-- course "Course A" with run group "Heat 1", class STR, driver 42 and one run of 45.123 s.
create table season (id int primary key, name text not null, useindex bool not null, count int not null, events int, multiple bool);
create table seasonpoints (season int not null references season, pos int not null, points int not null);
create table event (id int primary key, name text not null, active bool not null default true,
  created timestamptz not null default now(), currentrungroup int, currentcourse int, lasttime numeric(10,4),
  season int references season, seasonorder int);
create table rungroups (id int primary key, event int not null references event, name text not null, "index" int not null);
create table carclass (id int primary key, event int not null references event, name text not null, "index" numeric(10,4) not null,
  description text, category text, rungroup int references rungroups, novice bool);
create table driver (id int primary key, carclass int not null references carclass, indexclass int, rungroup int references rungroups,
  eventstate int not null default 0, command int default 0, commandindex int not null default 0, number text, member text, novice bool,
  firstname text, lastname text, street text, street2 text, city text, state text, zip text, phone text, email text, car text,
  codriver int references driver);
create table course (id int primary key, name text not null, event int not null references event, runs int not null, practice bool);
create table run (id int primary key, driver int not null references driver, course int not null references course, rawtime numeric(10,4),
  cones int, gates int, dnf bool, created timestamptz not null default now(), rungroup int not null references rungroups,
  split1 numeric(10,4), split2 numeric(10,4));
create table settings (id int primary key, event int not null references event, cone int not null, gate int, options int not null default 0,
  split1 bool, split2 bool, split1name text, split2name text);
create function notify_event() returns trigger as $$
begin
  perform pg_notify('events', json_build_object('table', TG_TABLE_NAME, 'action', TG_OP,
    'data', row_to_json(case when TG_OP = 'DELETE' then OLD else NEW end))::text);
  return null;
end; $$ language plpgsql;
create trigger event_notify_event after insert or update or delete on event for each row execute procedure notify_event();
create trigger run_notify_event after insert or update or delete on run for each row execute procedure notify_event();
create trigger carclass_notify_event after insert or update or delete on carclass for each row execute procedure notify_event();
create trigger driver_notify_event after insert or update or delete on driver for each row execute procedure notify_event();

insert into event (id, name) values (1, 'Test Event');
insert into settings (id, event, cone, gate, options) values (1, 1, 2, 10, 1);
insert into course (id, name, event, runs, practice) values (1, 'Course A', 1, 4, false);
insert into rungroups (id, event, name, "index") values (1, 1, 'Heat 1', 0);
update event set currentrungroup = 1, currentcourse = 1 where id = 1;
insert into carclass (id, event, name, "index", description, rungroup, novice) values (1, 1, 'STR', 1.0, 'Street', 1, false);
insert into driver (id, carclass, rungroup, number, firstname, lastname) values (1, 1, 1, '42', 'Ann', 'Driver');
insert into run (id, driver, course, rawtime, cones, gates, dnf, rungroup) values (1, 1, 1, 45.123, 1, 0, false, 1);
