/*
 * Adds the 'PMC V2' module the same way as the other module migrations: an active acm_modules row,
 * an organisation_modules row taking its id and name with is_mandatory, is_visible and position
 * all 0, and an active 'app-PMC V2' catalogue row. NOT EXISTS guards turn each insert into a no-op
 * when a matching row is already there.
 */
using FluentMigrator;


namespace IncidentReporter.Migrations.Migrations.sprint_43
{
	/// <summary>
	/// Adds an acm_modules row named 'PMC V2', its organisation_modules entry
	/// and the matching 'app-PMC V2' module.
	/// </summary>
	[Migration(260512090000, TransactionBehavior.None)]
	public class AddPmcV2Module : Migration
    {
		/// <summary>
		/// Order matters: the organisation_modules insert selects from acm_modules, so it finds
		/// nothing unless an active 'PMC V2' row exists by then. Both acm_modules guards ignore a
		/// 'PMC V2' or 'app-PMC V2' row whose status is not 1.
		/// </summary>
		public override void Up()
		{
			// ---------------------------------------------------------------
			// 1. Add catalogue entry (skipped if it already exists)
			// ---------------------------------------------------------------
			Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'PMC V2',
                   'PMC V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'PMC V2'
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
            WHERE am.name = 'PMC V2'
              AND am.status = 1
              AND NOT EXISTS (
                  SELECT 1
                  FROM organisation_modules om
                  WHERE om.modules = 'PMC V2'
              );
        ");

			// ---------------------------------------------------------------
			// 3. Add app module
			// ---------------------------------------------------------------
			Execute.Sql(@"
            INSERT INTO acm_modules
                (name, description, status)
            SELECT 'app-PMC V2',
                   'App PMC V2 Module',
                   1
            WHERE NOT EXISTS (
                SELECT 1
                FROM acm_modules
                WHERE name = 'app-PMC V2'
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
                'PMC V2'
            );
        ");

			// Matches names at any status, so inactive catalogue rows with these names are deleted
			// too.
			Execute.Sql(@"
            DELETE FROM acm_modules
            WHERE name IN (
                'PMC V2',
                'app-PMC V2'
            );
        ");
		}
	}
}
