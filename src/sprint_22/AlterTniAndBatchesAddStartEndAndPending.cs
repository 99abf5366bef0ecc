/*
 * Adds optional start and end dates to training_need_identification and a required created_source
 * to course_batches, and widens batch_status to accept 'PENDING'. Down removes the columns and
 * restores the four-value enum.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_22
{
    [Migration(250901153000)]
    public class AlterTniAndBatchesAddStartEndAndPending : Migration
    {
        public override void Up()
        {
            Alter.Table("training_need_identification")
                .AddColumn("start_date").AsDateTime().Nullable()
                .AddColumn("end_date").AsDateTime().Nullable();

            // Existing batches take the default 'User' because the new column is NOT NULL.
            Alter.Table("course_batches")
                .AddColumn("created_source").AsCustom("ENUM('User','System')").NotNullable().WithDefaultValue("User");

            // Recreate enum to include 'PENDING'
            Execute.Sql(@"
                ALTER TABLE course_batches
                MODIFY COLUMN batch_status ENUM('DRAFT','COMPLETED','PLANNED','STOPPED','PENDING') NOT NULL;
            ");
        }

        /// <summary>
        /// Before Down runs, any batch whose batch_status is 'PENDING' must be changed, since the
        /// narrower four-value enum cannot hold that value.
        /// </summary>
        public override void Down()
        {
            Delete.Column("start_date").FromTable("training_need_identification");
            Delete.Column("end_date").FromTable("training_need_identification");
            Delete.Column("created_source").FromTable("course_batches");

            // Revert enum to original set
            Execute.Sql(@"
                ALTER TABLE course_batches
                MODIFY COLUMN batch_status ENUM('DRAFT','COMPLETED','PLANNED','STOPPED') NOT NULL;
            ");
        }
    }
}
