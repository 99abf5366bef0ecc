/*
 * Adds two nullable columns to batch_participants in one ALTER TABLE: an unsigned integer
 * incharge_id and a DATETIME incharge_signed_date. Existing rows get NULL in both. Down drops both
 * columns and discards any values stored in them.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_54
{
    [Migration(260810190000)]
    public class AddInchargeIdColumnToBatchParticipantsTable : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE batch_participants
            ADD COLUMN incharge_id INT(10) UNSIGNED NULL DEFAULT NULL,
            ADD COLUMN incharge_signed_date DATETIME NULL DEFAULT NULL;

        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE batch_participants
            DROP COLUMN incharge_id,
            DROP COLUMN incharge_signed_date;
        ");
        }
    }
}
