/*
 * Adds nullable pre_marks and post_marks integer columns, placed after marks, to both
 * batch_participants and batch_contractor_participants. Down drops them from both tables.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_50
{
    [Migration(260714140000)]
    public class AlterBatchParticipantsAddPreMarksPostMarksColumns : Migration
    {
        public override void Up()
        {
            // Both tables get the same pair, and existing rows get NULL in each. post_marks is
            // positioned after pre_marks, which the same statement adds just before it.
            Execute.Sql(@"
            ALTER TABLE batch_participants
            ADD COLUMN pre_marks INT(11) NULL DEFAULT NULL AFTER marks,
            ADD COLUMN post_marks INT(11) NULL DEFAULT NULL AFTER pre_marks;

            ALTER TABLE batch_contractor_participants
            ADD COLUMN pre_marks INT(11) NULL DEFAULT NULL AFTER marks,
            ADD COLUMN post_marks INT(11) NULL DEFAULT NULL AFTER pre_marks;
        ");
        }

        public override void Down()
        {
            Execute.Sql(@"
            ALTER TABLE batch_participants 
            DROP COLUMN pre_marks,
            DROP COLUMN post_marks;

            ALTER TABLE batch_contractor_participants
            DROP COLUMN pre_marks,
            DROP COLUMN post_marks;
        ");
        }
    }
}
