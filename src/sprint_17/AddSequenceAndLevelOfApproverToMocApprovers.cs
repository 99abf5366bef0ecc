/*
 * Adds sequence and level_of_approver columns to moc_approvers; Down drops them.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17
{
    /// <summary>
    /// This file is used to create new column (sequence,level_of_approver) to moc_approvers table
    /// </summary>
    [Migration(202507221800)]
    public class AddSequenceAndLevelOfApproverToMocApprovers : Migration
    {
        public override void Up()
        {
            // Both columns are NOT NULL, so the defaults fill in existing approvers: each one gets
            // sequence 0 and level LevelOne.
            Alter.Table("moc_approvers")
                .AddColumn("sequence")
                .AsInt32()
                .NotNullable()
                .WithDefaultValue(0)
                .AddColumn("level_of_approver")
                .AsCustom("ENUM('LevelOne', 'LevelTwo')")
                .NotNullable()
                .WithDefaultValue("LevelOne");
        }

        public override void Down()
        {
            // Each column is dropped in its own statement, which discards any sequence or level
            // data.
            Delete.Column("sequence").FromTable("moc_approvers");
            Delete.Column("level_of_approver").FromTable("moc_approvers");
        }
    }
}
