-- A small plant for the OPC export (README, OPC export): a tree with one machine, one channel and two
-- measurements, their setups, and one active alert on the overall value. Load it into a plant database
-- created from 011's schema.sql.
INSERT INTO node_key (id, node_id) VALUES (1, 1), (2, 2), (3, 3), (4, 4), (5, 5), (6, 6), (7, 7);
SELECT setval('node_key_id_seq', 7);
INSERT INTO tree_node (db_node_key, parent_key, node_type, name, machine_state_name) VALUES
    (1, NULL, 'Plant', 'Main', NULL),
    (2, 1, 'MachineGroup', 'Hall 1', NULL),
    (3, 2, 'Machine', 'Pump 1', NULL),
    (4, 3, 'Channel', 'Bearing DE', NULL),
    (5, 4, 'PrimaryMeasurement', 'Overall', NULL),
    (6, 5, 'ScalarMeasurement', 'RMS', NULL),
    (7, 3, 'MachineState', 'State', 'Pump state');
INSERT INTO channel_setup (db_node_key, unit, sensor_angle, offset_value) VALUES (4, 'mm/s', 45, 0);
INSERT INTO measurement_setup (db_node_key, channel_key, description, unit, measurement_type, detector, reference_value, alert_high, danger_high) VALUES
    (5, 4, 'Overall', 'mm/s', 'VibrationOverall', 'XAxis', 1.0, 4.5, 7.1),
    (6, 4, 'RMS', 'mm/s', 'VibrationVelocity', 'XAxis', NULL, 2.8, 4.5);
INSERT INTO generic_parameter (node_key_id, name, value) VALUES (5, 'LowerScale', '0'), (5, 'UpperScale', '20');
INSERT INTO alarm (node_key_id, alarm_code, alarm_kind, active, time_stamp) VALUES (5, 1, 1, true, now() AT TIME ZONE 'utc');
