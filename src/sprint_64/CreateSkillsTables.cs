/*
 * Creates the skills, skill levels, user skills and user skill history tables in raw MySQL, then
 * seeds three default levels for each active organisation. skills and skill_levels are created
 * before user_skills, which holds foreign keys to both. The history table references only
 * organisations. CREATE TABLE IF NOT EXISTS and the NOT EXISTS seed guard let Up run again over
 * partly applied state without failing. Down drops the tables in reverse order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    [Migration(261112100000)]
    public class CreateSkillsTables : Migration
    {
        /// <summary>
        /// The order is required: the user_skills foreign keys fail if skills or skill_levels is
        /// missing, and seeding needs skill_levels to exist.
        /// </summary>
        public override void Up()
        {
            CreateSkillsTable();
            CreateSkillLevelsTable();
            CreateUserSkillsTable();
            CreateUserSkillsHistoryTable();
            SeedDefaultSkillLevels();
        }

        private void CreateSkillsTable()
        {
            // id is a signed INT, and user_skills.skill_id uses the same type so its foreign key
            // can reference it. The (organisation_id, name) index is not unique, so one
            // organisation may hold duplicate skill names. modified_on has no ON UPDATE clause, so
            // it keeps the creation time unless updates set it.
            Execute.Sql(@"
                CREATE TABLE IF NOT EXISTS skills (
                    id INT NOT NULL AUTO_INCREMENT,
                    organisation_id INT UNSIGNED NOT NULL,
                    name VARCHAR(200) NOT NULL,
                    short_code VARCHAR(50) NULL,
                    category VARCHAR(100) NULL,
                    description VARCHAR(1000) NULL,
                    created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    created_by INT NOT NULL,
                    modified_by INT NOT NULL,
                    status TINYINT NOT NULL DEFAULT '1',
                    PRIMARY KEY (id),
                    INDEX idx_skills_org_name (organisation_id, name),
                    INDEX idx_skills_org_category (organisation_id, category),
                    CONSTRAINT fk_skills_org_id
                        FOREIGN KEY (organisation_id)
                        REFERENCES organisations (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION
                ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
            ");
        }

        private void CreateSkillLevelsTable()
        {
            // rank is back-quoted because RANK is a reserved word in current MySQL. Name and rank
            // are each unique per organisation, and status is not part of either key, so inactive
            // rows still occupy their name and rank. For example, swapping ranks 2 and 3 means
            // first moving one of them to a free rank.
            Execute.Sql(@"
                CREATE TABLE IF NOT EXISTS skill_levels (
                    id INT NOT NULL AUTO_INCREMENT,
                    organisation_id INT UNSIGNED NOT NULL,
                    name VARCHAR(100) NOT NULL,
                    `rank` INT NOT NULL,
                    description VARCHAR(500) NULL,
                    created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    created_by INT NOT NULL,
                    modified_by INT NOT NULL,
                    status TINYINT NOT NULL DEFAULT '1',
                    PRIMARY KEY (id),
                    UNIQUE KEY uq_skill_levels_org_name (organisation_id, name),
                    UNIQUE KEY uq_skill_levels_org_rank (organisation_id, `rank`),
                    CONSTRAINT fk_skill_levels_org_id
                        FOREIGN KEY (organisation_id)
                        REFERENCES organisations (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION
                ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
            ");
        }

        private void CreateUserSkillsTable()
        {
            // Only one row may exist per user and skill, whatever its organisation or status; a
            // second row is rejected even if the first has status 0. The skill_level_id foreign
            // key checks only that the level exists, not that it belongs to the same organisation.
            Execute.Sql(@"
                CREATE TABLE IF NOT EXISTS user_skills (
                    id INT NOT NULL AUTO_INCREMENT,
                    organisation_id INT UNSIGNED NOT NULL,
                    user_id INT UNSIGNED NOT NULL,
                    skill_id INT NOT NULL,
                    skill_level_id INT NOT NULL,
                    notes VARCHAR(500) NULL,
                    created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    created_by INT NOT NULL,
                    modified_by INT NOT NULL,
                    status TINYINT NOT NULL DEFAULT '1',
                    PRIMARY KEY (id),
                    UNIQUE KEY uq_user_skills_user_skill (user_id, skill_id),
                    INDEX idx_user_skills_org_id (organisation_id),
                    INDEX idx_user_skills_skill_id (skill_id),
                    INDEX idx_user_skills_level_id (skill_level_id),
                    CONSTRAINT fk_user_skills_org_id
                        FOREIGN KEY (organisation_id)
                        REFERENCES organisations (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION,
                    CONSTRAINT fk_user_skills_user_id
                        FOREIGN KEY (user_id)
                        REFERENCES users (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION,
                    CONSTRAINT fk_user_skills_skill_id
                        FOREIGN KEY (skill_id)
                        REFERENCES skills (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION,
                    CONSTRAINT fk_user_skills_level_id
                        FOREIGN KEY (skill_level_id)
                        REFERENCES skill_levels (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION
                ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
            ");
        }

        private void CreateUserSkillsHistoryTable()
        {
            // Only organisation_id has a foreign key here. Level names are stored as text beside
            // their ids, so entries stay readable if level rows change later. Either the old or
            // the new level may be null. The composite index serves per-user lookups within an
            // organisation ordered by changed_on.
            Execute.Sql(@"
                CREATE TABLE IF NOT EXISTS user_skills_history (
                    id INT NOT NULL AUTO_INCREMENT,
                    organisation_id INT UNSIGNED NOT NULL,
                    user_id INT UNSIGNED NOT NULL,
                    skill_id INT NOT NULL,
                    old_skill_level_id INT NULL,
                    new_skill_level_id INT NULL,
                    old_level_name VARCHAR(100) NULL,
                    new_level_name VARCHAR(100) NULL,
                    notes VARCHAR(500) NULL,
                    changed_by INT NOT NULL,
                    changed_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    PRIMARY KEY (id),
                    INDEX idx_user_skills_history_user (organisation_id, user_id, changed_on),
                    INDEX idx_user_skills_history_skill (skill_id),
                    CONSTRAINT fk_user_skills_history_org_id
                        FOREIGN KEY (organisation_id)
                        REFERENCES organisations (id)
                        ON DELETE NO ACTION
                        ON UPDATE NO ACTION
                ) ENGINE=InnoDB DEFAULT CHARSET=utf8;
            ");
        }

        private void SeedDefaultSkillLevels()
        {
            // Cross-joins each active organisation with the three level rows. For example, two
            // active organisations with no levels yield six rows, ranked 1 to 3 in each. An
            // organisation that already has even one skill_levels row is skipped entirely.
            // Organisations added after this migration get no levels from it.
            Execute.Sql(@"
                INSERT INTO skill_levels
                    (organisation_id, name, `rank`, created_by, modified_by)
                SELECT o.id, l.name, l.level_rank, 1, 1
                FROM organisations o
                CROSS JOIN (
                    SELECT 'Beginner' AS name, 1 AS level_rank
                    UNION ALL SELECT 'Intermediate', 2
                    UNION ALL SELECT 'Advanced', 3
                ) l
                WHERE o.status = 1
                  AND NOT EXISTS (
                      SELECT 1
                      FROM skill_levels sl
                      WHERE sl.organisation_id = o.id
                  );
            ");
        }

        /// <summary>
        /// user_skills is dropped before skills and skill_levels because MySQL refuses to drop a
        /// table that another table's foreign key still references. The seeded levels go with their
        /// table.
        /// </summary>
        public override void Down()
        {
            Execute.Sql("DROP TABLE IF EXISTS user_skills_history;");
            Execute.Sql("DROP TABLE IF EXISTS user_skills;");
            Execute.Sql("DROP TABLE IF EXISTS skill_levels;");
            Execute.Sql("DROP TABLE IF EXISTS skills;");
        }
    }
}
