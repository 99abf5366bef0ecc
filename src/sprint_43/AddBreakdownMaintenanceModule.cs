/*
 * Registers a module with three guarded inserts: an active acm_modules catalogue row, an
 * organisation_modules row that copies that catalogue row's id and name, and a separate active
 * 'app-' catalogue row. Each insert has a NOT EXISTS guard, so running Up again leaves existing
 * rows alone. TransactionBehavior.None makes FluentMigrator run the statements without a wrapping
 * transaction, so if one fails partway, the rows already inserted stay. Down removes the
 * organisation_modules row before the catalogue rows.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_43
{
	/// <summary>
	/// Adds an acm_modules row named 'Breakdown Maintenance', its organisation_modules
	/// entry and the matching 'app-Breakdown Maintenance' module.
	/// </summary>
	[Migration(260513100000, TransactionBehavior.None)]
	public class AddBreakdownMaintenanceModule : Migration
	{
		/// <summary>
		/// Step 2 must follow step 1 because it reads id and name from the active catalogue row; if
		/// no active 'Breakdown Maintenance' row exists, it inserts nothing. The acm_modules guards
		/// only count rows with status = 1, so a row of the same name with another status does not
		/// stop a new active row being added. The organisation_modules guard matches on the modules
		/// name alone.
		/// </summary>
		public override void Up()
		{
			// ---------------------------------------------------------------
			// 1. Add catalogue entry (skipped if it already exists)
			// ---------------------------------------------------------------
			Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'Breakdown Maintenance',
                   'Breakdown Maintenance Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'Breakdown Maintenance'
                  AND status = 1
            );
        ");

			// ---------------------------------------------------------------
			// 2. Add organisation_modules entry (skipped if it already exists)
			// ---------------------------------------------------------------
			Execute.Sql(@"
            INSERT INTO organisation_modules
                (id, modules, is_mandatory, is_visible, position)
            SELECT am.id,
                   am.name,
                   0,
                   0,
                   0
            FROM acm_modules am
            WHERE am.name = 'Breakdown Maintenance'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'Breakdown Maintenance'
              );
        ");
			// ---------------------------------------------------------------
			// 3. Add app module
			// ---------------------------------------------------------------
			Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-Breakdown Maintenance',
                   'App Breakdown Maintenance Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-Breakdown Maintenance'
                  AND status = 1
            );
        ");
		}

		public override void Down()
		{
			// Reverse in the opposite order; organisation_modules rows first.
			Execute.Sql(@"
            DELETE FROM organisation_modules
            WHERE modules IN (
                'Breakdown Maintenance'
            );
        ");

			// Matches both names at any status, so inactive catalogue rows with these names are
			// deleted as well.
			Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'Breakdown Maintenance',
                'app-Breakdown Maintenance'
            );
        ");
		}
	}
}
