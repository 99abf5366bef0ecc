/*
 * Renames the r3 tables, their columns and their module entries to consequence_management names,
 * and Down renames everything back. The schema changes come first. Then acm_modules,
 * organisation_modules and organisation_preferences are rewritten so that stored module names
 * match.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_47;

[Migration(2606261300_00)]
public class RenameR3ToConsequenceManagement : Migration
{
    public override void Up()
    {
        // The foreign key is dropped before the column and tables it uses are renamed. It is then
        // recreated under a new name on the renamed tables. Down drops fk_cm_checks_cm_id and
        // restores fk_r3_checks_r3_id the same way.
        Execute.Sql(@"
            ALTER TABLE r3_checks
                DROP FOREIGN KEY fk_r3_checks_r3_id;

            ALTER TABLE r3
                CHANGE COLUMN r3_state          consequence_management_state          VARCHAR(500)     NOT NULL,
                CHANGE COLUMN r3_state_type_id  consequence_management_state_type_id  INT UNSIGNED     NOT NULL;

            ALTER TABLE r3_checks
                CHANGE COLUMN r3_id consequence_management_id INT NOT NULL;

            RENAME TABLE r3        TO consequence_management;
            RENAME TABLE r3_checks TO consequence_management_checks;

            ALTER TABLE consequence_management_checks
                ADD CONSTRAINT fk_cm_checks_cm_id
                FOREIGN KEY (consequence_management_id)
                REFERENCES consequence_management (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");

        // Renames both the module and its app- entry, keeping the app- prefix on the second.
        Execute.Sql(@"
            UPDATE acm_modules
            SET name = 'Consequence Management', description = 'Consequence Management Module'
            WHERE name = 'r3';

            UPDATE acm_modules
            SET name = 'app-Consequence Management', description = 'App Consequence Management Module'
            WHERE name = 'app-r3';
        ");

        // Only the plain name is updated here, so an 'app-r3' entry in organisation_modules would
        // stay as it is.
        Execute.Sql(@"
            UPDATE organisation_modules
            SET modules = 'Consequence Management'
            WHERE modules = 'r3';
        ");

        // The doubled quotes are C# escapes for a single double quote, so the match includes the
        // quotes. For example, ["r1","r3"] becomes ["r1","Consequence Management"], while "r30" is
        // left alone. The LIKE filter limits the update to rows that contain the quoted token.
        Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(preferences, '""r3""', '""Consequence Management""')
            WHERE preferences LIKE '%""r3""%';
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE consequence_management_checks
                DROP FOREIGN KEY fk_cm_checks_cm_id;

            ALTER TABLE consequence_management
                CHANGE COLUMN consequence_management_state         r3_state          VARCHAR(500)  NOT NULL,
                CHANGE COLUMN consequence_management_state_type_id r3_state_type_id  INT UNSIGNED  NOT NULL;

            ALTER TABLE consequence_management_checks
                CHANGE COLUMN consequence_management_id r3_id INT NOT NULL;

            RENAME TABLE consequence_management        TO r3;
            RENAME TABLE consequence_management_checks TO r3_checks;

            ALTER TABLE r3_checks
                ADD CONSTRAINT fk_r3_checks_r3_id
                FOREIGN KEY (r3_id)
                REFERENCES r3 (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");

        Execute.Sql(@"
            UPDATE acm_modules SET name = 'r3',     description = 'r3 Module'     WHERE name = 'Consequence Management';
            UPDATE acm_modules SET name = 'app-r3', description = 'App r3 Module' WHERE name = 'app-Consequence Management';
        ");

        Execute.Sql(@"
            UPDATE organisation_modules SET modules = 'r3' WHERE modules = 'Consequence Management';
        ");

        // Mirrors the Up replacement, swapping the quoted full name back to "r3".
        Execute.Sql(@"
            UPDATE organisation_preferences
            SET preferences = REPLACE(preferences, '""Consequence Management""', '""r3""')
            WHERE preferences LIKE '%""Consequence Management""%';
        ");
    }
}
