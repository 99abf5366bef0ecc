/*
 * Adds two optional text columns, each capped at 50 characters, to course_batches for an external
 * trainer's name and company. Down drops them in the reverse order of Up.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_20
{
    [Migration(250809153010, TransactionBehavior.Default)]
    public class AddExternalTrainerColumnsToCourseBatches : Migration
    {
        public override void Up()
        {
            Alter.Table("course_batches")
             .AddColumn("external_trainer_name").AsString(50).Nullable();

            // Nullable, so existing batches need no value for either column.
            Alter.Table("course_batches")
             .AddColumn("external_trainer_company").AsString(50).Nullable();
        }

        public override void Down()
        {
            Delete.Column("external_trainer_company")
                .FromTable("course_batches");

            Delete.Column("external_trainer_name")
                .FromTable("course_batches");
        }
    }
}
