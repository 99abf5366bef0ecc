/*
 * Adds nullable created_by and modified_by integer columns to users and incident_locations, then
 * sets created_by to 1 on every existing row of each table; rolling back drops all four columns.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40
{
    [Migration(260408104001, TransactionBehavior.Default)]
    public class AddCreatedByUsersAndIncidentLocationTable : Migration
    {
        private const string UsersTable = "users";
        private const string IncidentLocationsTable = "incident_locations";
        private const string CreatedBy = "created_by";
        private const string ModifiedBy = "modified_by";

        public override void Up()
        {
            // Safe-update mode is off around both backfill updates, which filter on created_by
            // rather than a key.
            Execute.Sql("SET SQL_SAFE_UPDATES = 0;");

            // users
            Alter.Table(UsersTable)
                .AddColumn(CreatedBy).AsInt32().Nullable();

            Alter.Table(UsersTable)
                .AddColumn(ModifiedBy).AsInt32().Nullable();

            // Each column must exist before its backfill, so the update follows the AddColumn
            // calls; modified_by stays null.
            Execute.Sql("UPDATE users SET created_by = 1 WHERE created_by IS NULL;");

            // incident_locations
            Alter.Table(IncidentLocationsTable)
                .AddColumn(CreatedBy).AsInt32().Nullable();

            Alter.Table(IncidentLocationsTable)
                .AddColumn(ModifiedBy).AsInt32().Nullable();

            // Same backfill for incident_locations; rows inserted later keep created_by null
            // unless their writer sets it.
            Execute.Sql("UPDATE incident_locations SET created_by = 1 WHERE created_by IS NULL;");

            Execute.Sql("SET SQL_SAFE_UPDATES = 1;");
        }

        public override void Down()
        {
            // Down drops the columns without restoring data, so rolling back loses any created_by
            // or modified_by values.
            Delete.Column(ModifiedBy).FromTable(UsersTable);
            Delete.Column(CreatedBy).FromTable(UsersTable);

            Delete.Column(ModifiedBy).FromTable(IncidentLocationsTable);
            Delete.Column(CreatedBy).FromTable(IncidentLocationsTable);
        }
    }
}
