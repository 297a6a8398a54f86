-- A plant database of the CVM: one per plant, created by plantdb.sh (see README).
-- Times are UTC, without time zone. '0001-01-01' stands for "not set" (DateTime.MinValue).

-- Each node of the plant (tree node, monitoring unit, measurement point) has one node key.
CREATE TABLE node_key (
    id            serial PRIMARY KEY,
    node_id       integer NOT NULL,
    setup_no      integer NOT NULL DEFAULT 0,
    machine_state integer NOT NULL DEFAULT 0,
    UNIQUE (node_id, setup_no, machine_state)
);

-- The monitoring units (CMMs): setup version and last contact.
CREATE TABLE cmm (
    node_key_id  integer PRIMARY KEY REFERENCES node_key,
    version      integer NOT NULL DEFAULT 0,
    last_contact timestamp NOT NULL DEFAULT '0001-01-01'
);

-- Measurements, one table per kind.
CREATE TABLE scalar_measurement (
    id          bigserial PRIMARY KEY,
    node_key_id integer NOT NULL REFERENCES node_key,
    time_stamp  timestamp NOT NULL,
    value       double precision NOT NULL
);
CREATE TABLE machine_state_measurement (
    id          bigserial PRIMARY KEY,
    node_key_id integer NOT NULL REFERENCES node_key,
    time_stamp  timestamp NOT NULL
);
CREATE TABLE binary_measurement (
    id          bigserial PRIMARY KEY,
    node_key_id integer NOT NULL REFERENCES node_key,
    time_stamp  timestamp NOT NULL
);
CREATE TABLE dut_measurement (
    id          bigserial PRIMARY KEY,
    node_key_id integer NOT NULL REFERENCES node_key,
    time_stamp  timestamp NOT NULL
);
CREATE TABLE spectrum_measurement (
    id          bigserial PRIMARY KEY,
    node_key_id integer NOT NULL REFERENCES node_key,
    time_stamp  timestamp NOT NULL
);
CREATE TABLE seg_measurement (
    id          bigserial PRIMARY KEY,
    node_key_id integer NOT NULL REFERENCES node_key,
    time_stamp  timestamp NOT NULL
);

-- Alarms; alarm_code is an AlarmCodeType number, alarm_kind an AlarmKind number.
CREATE TABLE alarm (
    id           serial PRIMARY KEY,
    node_key_id  integer NOT NULL REFERENCES node_key,
    alarm_code   integer NOT NULL,
    alarm_kind   integer,
    active       boolean NOT NULL,
    acknowledged boolean NOT NULL DEFAULT false,
    time_stamp   timestamp NOT NULL,
    ok_time      timestamp NOT NULL DEFAULT '0001-01-01'
);

-- The plant tree; db_node_key is the id of the node's node key, node_type a SetupNodeType name.
CREATE TABLE tree_node (
    db_node_key        integer PRIMARY KEY,
    parent_key         integer REFERENCES tree_node,
    node_type          text NOT NULL,
    name               text NOT NULL,
    visible            boolean NOT NULL DEFAULT true,
    enabled            boolean NOT NULL DEFAULT true,
    machine_state_name text
);

-- Named setup values of nodes (e.g. LowerScale, UpperScale).
CREATE TABLE generic_parameter (
    node_key_id integer NOT NULL,
    name        text NOT NULL,
    value       text NOT NULL
);

-- Channel settings, and the setups of the channel's measurements: a PrimaryMeasurement node
-- under the channel or a ScalarMeasurement node under one of those (by the tree node's type).
-- measurement_type and detector are MeasurementType and DetectorType names; a NULL limit is not set.
CREATE TABLE channel_setup (
    db_node_key  integer PRIMARY KEY REFERENCES tree_node,
    unit         text,
    sensor_angle double precision NOT NULL DEFAULT 0,
    offset_value double precision NOT NULL DEFAULT 0
);
CREATE TABLE measurement_setup (
    db_node_key        integer PRIMARY KEY REFERENCES tree_node,
    channel_key        integer NOT NULL REFERENCES channel_setup,
    description        text,
    unit               text,
    measurement_type   text NOT NULL DEFAULT 'undef',
    detector           text NOT NULL DEFAULT 'undef',
    reference_value    double precision,
    alert_high         double precision,
    alert_high_enable  boolean NOT NULL DEFAULT true,
    alert_low          double precision,
    alert_low_enable   boolean NOT NULL DEFAULT true,
    danger_high        double precision,
    danger_high_enable boolean NOT NULL DEFAULT true,
    danger_low         double precision,
    danger_low_enable  boolean NOT NULL DEFAULT true
);
