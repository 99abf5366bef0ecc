/*
 * Adds a nullable role column of up to 100 characters after worker_name in
 * batch_contractor_participants. Down drops it together with its values.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_48;

[Migration(2607011030_00)]
public class AddRoleColumnInBatchContractorParticipants : Migration
{
    public override void Up()
    {
        Execute.Sql(@"
            ALTER TABLE batch_contractor_participants
                ADD COLUMN `role` varchar(100) DEFAULT NULL
                AFTER worker_name;
        ");
    }

    public override void Down()
    {
        Execute.Sql(@"
            ALTER TABLE batch_contractor_participants
                DROP COLUMN `role`;
        ");
    }
}
