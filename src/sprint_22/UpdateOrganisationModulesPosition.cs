/*
 * Sets a fixed display order for organisation modules by giving positions 1 to 32 to module rows
 * matched by name. Each UPDATE applies to every organisation's row with that name. Rows whose name
 * is not in the list keep their current position. Down does not restore earlier values; it resets
 * every row to position 0.
 */
using FluentMigrator;
using IncidentReporter.Migrations.Migrations.sprint_21;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250901184500)]
    public class UpdateOrganisationModulesPosition : Migration
    {
        public override void Up()
        {
            // MySQL safe-update mode rejects UPDATE statements whose WHERE clause does not use a
            // key column, so it is turned off for the session before the batch below.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");
            // Each name must match the stored modules text exactly, including spacing and, under a
            // case-sensitive collation, case; a row that does not match is left unchanged without
            // error. Running the batch twice gives the same result.
            Execute.Sql(@"
                UPDATE organisation_modules SET position = 1  WHERE modules = 'Dashboard';
                UPDATE organisation_modules SET position = 2  WHERE modules = 'Tickets';
                UPDATE organisation_modules SET position = 3  WHERE modules = 'Permit to work';
                UPDATE organisation_modules SET position = 4  WHERE modules = 'Tasks';
                UPDATE organisation_modules SET position = 5  WHERE modules = 'Incident Management';
                UPDATE organisation_modules SET position = 6  WHERE modules = 'Inspections';
                UPDATE organisation_modules SET position = 7  WHERE modules = 'HIRA';
                UPDATE organisation_modules SET position = 8  WHERE modules = 'MOC';
                UPDATE organisation_modules SET position = 9  WHERE modules = 'PSSR';
                UPDATE organisation_modules SET position = 10  WHERE modules = 'Audit Management';
                UPDATE organisation_modules SET position = 11 WHERE modules = 'Assets';
                UPDATE organisation_modules SET position = 12 WHERE modules = 'Library';
                UPDATE organisation_modules SET position = 13 WHERE modules = 'PPE Issuance';
                UPDATE organisation_modules SET position = 14 WHERE modules = 'Training';
                UPDATE organisation_modules SET position = 15 WHERE modules = 'Attendance';
                UPDATE organisation_modules SET position = 16 WHERE modules = 'Notifications';
                UPDATE organisation_modules SET position = 17 WHERE modules = 'Heatmap';
                UPDATE organisation_modules SET position = 18 WHERE modules = 'Reports';
                UPDATE organisation_modules SET position = 19 WHERE modules = 'Companies';
                UPDATE organisation_modules SET position = 20 WHERE modules = 'Organisations';
                UPDATE organisation_modules SET position = 21 WHERE modules = 'Sites';
                UPDATE organisation_modules SET position = 22 WHERE modules = 'Departments';
                UPDATE organisation_modules SET position = 23 WHERE modules = 'Users';
                UPDATE organisation_modules SET position = 24 WHERE modules = 'Roles';
                UPDATE organisation_modules SET position = 25 WHERE modules = 'Brirovel Chatbot';
                UPDATE organisation_modules SET position = 26 WHERE modules = 'KPI';
                UPDATE organisation_modules SET position = 27 WHERE modules = 'Setup';
                UPDATE organisation_modules SET position = 28 WHERE modules = 'Health';
                UPDATE organisation_modules SET position = 29 WHERE modules = 'IoT Device Types';
                UPDATE organisation_modules SET position = 30 WHERE modules = 'IoT Devices';
                UPDATE organisation_modules SET position = 31 WHERE modules = 'Appointments';
                UPDATE organisation_modules SET position = 32 WHERE modules = 'Support';
            ");
        }

        public override void Down()
        {
            // Has no WHERE clause, so every row, whether listed in Up or not, ends at position 0
            // and any earlier ordering is lost.
            Execute.Sql("UPDATE organisation_modules SET position = 0;");
        }
    }
}
