using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_42;

[Migration(260505043433, TransactionBehavior.Default)]
public class AddSafetyKaizenV2Module : Migration
{
    public override void Up()
    {
        // The NOT EXISTS guard matches only active rows (status = 1). An inactive row with the
        // same name does not stop a second row from being inserted.
        Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'Safety Kaizen V2',
                   'Safety Kaizen V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Safety Kaizen V2'
                  AND status = 1
            );
        ");

        // This insert depends on the previous statement, since it copies the id and name from the
        // active acm_modules row. It is skipped if any organisation_modules row with this name already
        // exists, whatever its flags. The module starts hidden and optional at position 0.
        Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name = 'Safety Kaizen V2'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Safety Kaizen V2'
              );
        ");
        // Registers the app variant as a separate acm_modules row, using the same active-only
        // duplicate guard.
        Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-Safety Kaizen V2',
                   'App Safety Kaizen V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Safety Kaizen V2'
                  AND status = 1
            );
        ");
    }

    public override void Down()
    {
        // Deletes the organisation_modules row before the acm_modules rows. Down removes every row
        // with these names, including rows that this migration did not insert.
        Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Safety Kaizen V2'
            );
        ");

        Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Safety Kaizen V2',
                'app-Safety Kaizen V2'
            );
        ");
    }
}
