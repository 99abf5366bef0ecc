-- Schema that the migrations start from: the tables (and the columns, keys and rows of them)
-- that migrations alter, fill or reference but never create, and those that the stored procedures
-- they install read. Loaded by db/start.sh into a new telmevo_staging; it carries no migration number.

-- Tables are in name order; a foreign key may name a table that comes later.
SET FOREIGN_KEY_CHECKS = 0;

CREATE TABLE acm_module_privileges (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  acm_module_id INT
);

CREATE TABLE acm_modules (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(255) NOT NULL,
  description VARCHAR(255),
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE acm_roles (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(100) NOT NULL,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE active_ptw_stats (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE api_routes (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  api VARCHAR(255) NOT NULL,
  module_id INT
);

CREATE TABLE asset_maintenance (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE asset_maintenance_acm_modules (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED,
  CONSTRAINT organisation_id FOREIGN KEY (organisation_id) REFERENCES organisations (id)
);

CREATE TABLE asset_types (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE assets (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE attachments (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  entity_type VARCHAR(64) NOT NULL,
  file_name VARCHAR(255)
);

CREATE TABLE attendance (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE audit_history (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  audit_id INT UNSIGNED NOT NULL,
  comments TEXT,
  created_on DATETIME,
  modified_on DATETIME,
  created_by INT UNSIGNED,
  modified_by INT UNSIGNED,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE audit_statuses (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED NOT NULL,
  name VARCHAR(100) NOT NULL,
  past_tense_name VARCHAR(100),
  position INT,
  created_by INT UNSIGNED,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE audit_type_sites (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  site_id INT UNSIGNED NOT NULL,
  CONSTRAINT audit_type_sites_ibfk_2 FOREIGN KEY (site_id) REFERENCES incident_locations (id),
  audit_type_id INT UNSIGNED
);

CREATE TABLE audit_types (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED
);

CREATE TABLE audits (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE batch_participants (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  marks INT,
  batch_id INT,
  user_id INT UNSIGNED,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE checklist_reponses (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  incident_id INT UNSIGNED,
  checklist_id INT UNSIGNED,
  answer TEXT
);

CREATE TABLE checklists (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE checks_types_supported (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(100) NOT NULL,
  config_schema TEXT,
  status TINYINT NOT NULL DEFAULT 1,
  created_on DATETIME,
  modified_on DATETIME,
  created_by INT UNSIGNED,
  modified_by INT UNSIGNED
);

CREATE TABLE course_batches (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  batch_status ENUM('DRAFT', 'COMPLETED', 'PLANNED', 'STOPPED') NOT NULL,
  course_id INT,
  start_date DATETIME,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE courses (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  description VARCHAR(1000) NOT NULL,
  status TINYINT NOT NULL DEFAULT 1,
  organisation_id INT UNSIGNED,
  course_weeks INT,
  course_days INT,
  course_hrs INT
);

CREATE TABLE dashboard_users (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  user_id INT NOT NULL,
  KEY user_id (user_id),
  name VARCHAR(255)
);

CREATE TABLE departments (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED NOT NULL,
  name VARCHAR(255),
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE incident_assignees (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  incident_id INT UNSIGNED,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE incident_history (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  incident_status ENUM('Open', 'Resolved', 'Closed'),
  incident_id INT UNSIGNED,
  created DATETIME
);

CREATE TABLE incident_locations (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(255),
  organisation_id INT UNSIGNED,
  status TINYINT NOT NULL DEFAULT 1,
  is_active TINYINT NOT NULL DEFAULT 1,
  short_code VARCHAR(20)
);

CREATE TABLE incident_sites (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  user_id INT UNSIGNED NOT NULL,
  incident_location_id INT UNSIGNED NOT NULL
);

CREATE TABLE incidents (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  incident_status ENUM('Open', 'Resolved', 'Closed'),
  organisation_id INT UNSIGNED,
  location_id INT UNSIGNED,
  division_id INT UNSIGNED,
  user_id INT UNSIGNED,
  incident_created_on DATETIME,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE inspection_history (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  entity_id INT UNSIGNED,
  comments TEXT,
  created_on DATETIME,
  commented_by INT UNSIGNED,
  entity_type TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE inspection_signature_departments (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE inspection_statuses (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED NOT NULL,
  name VARCHAR(100) NOT NULL,
  past_tense_name VARCHAR(100),
  status_description VARCHAR(255),
  position INT,
  created_on DATETIME,
  modified_on DATETIME,
  created_by INT UNSIGNED,
  modified_by INT UNSIGNED,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE inspection_tasks (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  inspection_id INT
);

CREATE TABLE inspection_type_sites (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  site_id INT UNSIGNED NOT NULL,
  CONSTRAINT fk_inspection_type_sites_site FOREIGN KEY (site_id) REFERENCES incident_locations (id),
  inspection_type_id INT UNSIGNED
);

CREATE TABLE inspection_types (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED
);

CREATE TABLE inspections (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED,
  site_id INT UNSIGNED,
  asset_id INT UNSIGNED,
  inspection_type_id INT UNSIGNED,
  created_on DATETIME,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE jwt_token_blacklist (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  jti VARCHAR(255) NOT NULL
);

CREATE TABLE library_categories (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED
);

CREATE TABLE library_documents (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE moc_approvers (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE moc_categories (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED
);

CREATE TABLE moc_history (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  moc_id INT NOT NULL,
  CONSTRAINT moc_history_ibfk_1 FOREIGN KEY (moc_id) REFERENCES moc_requests (id),
  comments TEXT,
  created_on DATETIME,
  modified_on DATETIME,
  created_by INT UNSIGNED,
  modified_by INT UNSIGNED,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE moc_organisation_statuses (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED NOT NULL,
  name VARCHAR(100) NOT NULL,
  past_tense_name VARCHAR(100),
  modified_on DATETIME,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE moc_requests (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE moc_site_categories (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  site_id INT UNSIGNED NOT NULL,
  CONSTRAINT moc_site_categories_ibfk_2 FOREIGN KEY (site_id) REFERENCES incident_locations (id),
  category_id INT UNSIGNED
);

CREATE TABLE module_versions (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE notification_templates (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  entity_type VARCHAR(100),
  event_type VARCHAR(100),
  description VARCHAR(500),
  channel VARCHAR(20),
  provider VARCHAR(50),
  provider_namespace VARCHAR(255),
  local_file_path VARCHAR(500),
  provider_template_sid VARCHAR(255),
  subject VARCHAR(500),
  body TEXT,
  variables TEXT,
  html_preview TEXT,
  jsreport_template_id VARCHAR(255),
  jsreport_template_version VARCHAR(50),
  version INT,
  created_on DATETIME,
  modified_on DATETIME,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE organisation_acm_role (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE organisation_divisions (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED
);

CREATE TABLE organisation_modules (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  modules VARCHAR(255) NOT NULL,
  is_mandatory TINYINT NOT NULL DEFAULT 0,
  is_visible TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE organisation_ppe_items (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED
);

CREATE TABLE organisation_preferences (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  org_id INT UNSIGNED NOT NULL,
  preferences TEXT,
  page_flags TEXT
);

CREATE TABLE organisation_settings (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  additional_settings TEXT
);

CREATE TABLE organisations (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_name VARCHAR(255),
  email VARCHAR(255),
  user_id INT UNSIGNED,
  status TINYINT NOT NULL DEFAULT 1,
  short_code VARCHAR(20),
  timezone_id INT UNSIGNED
);

CREATE TABLE permit_to_work (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED,
  site_id INT UNSIGNED,
  created_on DATETIME,
  status TINYINT NOT NULL DEFAULT 1,
  ptw_start_date DATETIME
);

CREATE TABLE permit_to_work_activity (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ptw_id INT UNSIGNED,
  ptw_activity_status TINYINT,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE permit_to_work_job_types (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  permit_to_work_id INT UNSIGNED,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE ppe_issue_attachments (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  entity_type ENUM('PPEIssue', 'PPEItem')
);

CREATE TABLE ppe_issued_items (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ppe_item_issued_at DATETIME NOT NULL
);

CREATE TABLE ppe_issues (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  issued_to INT UNSIGNED NOT NULL,
  issued_by INT UNSIGNED,
  issued_on DATETIME,
  issue_status INT,
  returned_by INT UNSIGNED,
  created_on DATETIME,
  CONSTRAINT fk_ppe_issues_issued_to FOREIGN KEY (issued_to) REFERENCES users (id),
  CONSTRAINT fk_ppe_issues_issued_by FOREIGN KEY (issued_by) REFERENCES users (id),
  CONSTRAINT fk_ppe_issues_returned_by FOREIGN KEY (returned_by) REFERENCES users (id)
);

CREATE TABLE ppe_item_sites (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  site_id INT UNSIGNED NOT NULL,
  CONSTRAINT fk_ppe_item_sites_site FOREIGN KEY (site_id) REFERENCES incident_locations (id)
);

CREATE TABLE pssr_approvers (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  pssr_status_id INT UNSIGNED,
  user_id INT UNSIGNED NOT NULL
);

CREATE TABLE pssr_history (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  pssr_id INT NOT NULL,
  status_id INT UNSIGNED,
  pssr_update_comment VARCHAR(255)
);

CREATE TABLE pssr_organisation_statuses (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED NOT NULL,
  name VARCHAR(100) NOT NULL,
  past_tense_name VARCHAR(100),
  position INT,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE pssr_requests (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  location TEXT NOT NULL
);

CREATE TABLE ptw_comment_attachments (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ptw_history_id INT UNSIGNED NOT NULL
);

CREATE TABLE ptw_companies (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  status TINYINT NOT NULL DEFAULT 1,
  is_active TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE ptw_configurations (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED
);

CREATE TABLE ptw_history (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  permit_to_work_id INT UNSIGNED NOT NULL,
  comments TEXT,
  created_on DATETIME,
  modified_on DATETIME,
  commented_by INT UNSIGNED,
  created_by INT UNSIGNED,
  modified_by INT UNSIGNED,
  KEY permit_to_work_id (permit_to_work_id),
  CONSTRAINT fk_ptw_history_permit_to_work_id FOREIGN KEY (permit_to_work_id) REFERENCES permit_to_work (id)
);

CREATE TABLE ptw_organisation_preference (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE ptw_statuses (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED,
  name VARCHAR(100) NOT NULL
);

CREATE TABLE ptw_validations (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ptw_id INT UNSIGNED,
  created_on DATETIME
);

CREATE TABLE risk_assessment_activities (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE risk_assessment_activity_subactivity (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE risk_assessment_checks (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE risk_assessment_history (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  risk_assessment_id INT NOT NULL,
  CONSTRAINT fk_risk_assessment FOREIGN KEY (risk_assessment_id) REFERENCES risk_assessments (id),
  comments TEXT,
  created_on DATETIME,
  modified_on DATETIME,
  commented_by INT UNSIGNED,
  created_by INT UNSIGNED,
  modified_by INT UNSIGNED,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE risk_assessment_statuses (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED,
  name VARCHAR(100) NOT NULL
);

CREATE TABLE risk_assessment_type_sites (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  site_id INT UNSIGNED NOT NULL,
  CONSTRAINT risk_assessment_type_sites_ibfk_2 FOREIGN KEY (site_id) REFERENCES incident_locations (id),
  risk_assessment_type_id INT
);

CREATE TABLE risk_assessment_types (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED,
  name VARCHAR(255)
);

CREATE TABLE risk_assessments (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED,
  title VARCHAR(255) NOT NULL,
  site_id INT UNSIGNED NOT NULL,
  CONSTRAINT fk_risk_assessments_site_id FOREIGN KEY (site_id) REFERENCES incident_locations (id),
  revision_number INT,
  risk_assessment_type_id INT,
  modified_on DATETIME
);

CREATE TABLE task_assignees (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  task_id INT NOT NULL,
  user_id INT UNSIGNED NOT NULL,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE task_categories (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(255),
  organisation_id INT UNSIGNED,
  status TINYINT NOT NULL DEFAULT 1,
  category_description VARCHAR(255),
  created_by INT UNSIGNED
);

CREATE TABLE task_category_locations (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  location_id INT UNSIGNED NOT NULL,
  CONSTRAINT task_category_locations_ibfk_1 FOREIGN KEY (location_id) REFERENCES incident_locations (id),
  task_category_id INT UNSIGNED,
  created_on DATETIME
);

CREATE TABLE task_history (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  entity_id INT UNSIGNED NOT NULL,
  entity_type TINYINT NOT NULL DEFAULT 1,
  comments TEXT,
  created_on DATETIME,
  modified_on DATETIME,
  commented_by INT UNSIGNED,
  created_by INT UNSIGNED,
  modified_by INT UNSIGNED,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE task_statuses (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED,
  name VARCHAR(100) NOT NULL,
  status TINYINT NOT NULL DEFAULT 1,
  status_description VARCHAR(255),
  created_by INT UNSIGNED
);

CREATE TABLE tasks (
  id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  organisation_id INT UNSIGNED,
  site_id INT UNSIGNED,
  category_id INT UNSIGNED,
  task_title VARCHAR(255) NOT NULL,
  due_date DATETIME NOT NULL,
  status TINYINT NOT NULL DEFAULT 1,
  priority TINYINT NOT NULL,
  task_status INT,
  created_on DATETIME,
  created_by INT UNSIGNED
);

CREATE TABLE timezones (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  timezone_code VARCHAR(100) NOT NULL
);

CREATE TABLE ticket_tasks (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  task_id INT,
  ticket_id INT UNSIGNED
);

CREATE TABLE usage_maintenance (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  asset_id INT UNSIGNED,
  organisation_id INT UNSIGNED,
  division_id INT UNSIGNED NOT NULL
);

CREATE TABLE user_acm_role (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  user_id INT UNSIGNED NOT NULL,
  org_id INT UNSIGNED NOT NULL,
  acm_role_id INT NOT NULL
);

CREATE TABLE user_departments (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  user_id INT UNSIGNED NOT NULL,
  department_id INT UNSIGNED NOT NULL,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE user_devices (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  user_id INT UNSIGNED,
  device_id VARCHAR(255),
  status TINYINT
);

CREATE TABLE user_history (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY
);

CREATE TABLE user_kpis (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  user_id INT UNSIGNED,
  acm_module_id INT NOT NULL,
  module_category_id INT NOT NULL,
  start_date DATE NOT NULL,
  end_date DATE NOT NULL,
  organisation_id INT UNSIGNED,
  expected_numbers INT,
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE user_logins (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  user_id INT UNSIGNED NOT NULL
);

CREATE TABLE user_organisation (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  user_id INT UNSIGNED NOT NULL,
  organisation_id INT UNSIGNED NOT NULL,
  user_type ENUM('Employee', 'Contractor'),
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE users (
  id INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  first_name VARCHAR(100),
  last_name VARCHAR(100),
  email VARCHAR(255),
  status TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE __notification_dispatcher_efmigrationshistory (
  MigrationId VARCHAR(150) NOT NULL PRIMARY KEY,
  ProductVersion VARCHAR(32) NOT NULL
);

-- Rows that migration 251104184500 (UpdateUserKpiMasterLookups) points at by id.
INSERT INTO organisations (id, organisation_name, status) VALUES (387, 'Organisation 387', 1);
INSERT INTO acm_modules (id, name, description, status) VALUES
  (27, 'Tasks', 'Tasks Module', 1),
  (50, 'Incidents', 'Incidents Module', 1);
