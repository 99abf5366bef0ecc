/*
 * Creates the customer_complaint_history table, with a composite index on organisation and
 * complaint, an index on created_on, and foreign keys to customer_complaints and organisations.
 * Down drops the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_37
{
    /// <summary>
    /// Version 260318144236 makes this the earliest migration in this folder.
    /// </summary>
    [Migration(260318144236)]
    public class CustomerComplaintHistoryCreate : Migration
    {
        /// <summary>
        /// Up, Down and every index and foreign key call share this one name, so renaming the table
        /// needs only this constant.
        /// </summary>
        private const string TableName = "customer_complaint_history";
        public override void Up()
        {
            // If the table already exists, it is dropped with all its rows before being rebuilt,
            // so running Up discards any stored history.
            if (Schema.Table(TableName).Exists())
            {
                Delete.Table(TableName);
            }

            // Create the customer_complaint_history table
            Create.Table(TableName)
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("customer_complaint_id").AsInt32().NotNullable()
                .WithColumn("comments").AsCustom("TEXT").Nullable()
                // General columns
                .WithColumn("created_on").AsDateTime().NotNullable()
                .WithColumn("modified_on").AsDateTime().NotNullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().NotNullable()
                .WithColumn("status").AsInt32().NotNullable();

            // Indexes for common query paths
            Create.Index("idx_cch_org_complaint")
                .OnTable(TableName)
                .OnColumn("organisation_id").Ascending()
                .OnColumn("customer_complaint_id").Ascending();

            Create.Index("idx_cch_created_on")
                .OnTable(TableName)
                .OnColumn("created_on").Ascending();

            // Foreign keys
            Create.ForeignKey("fk_cch_customer_complaint")
                .FromTable(TableName).ForeignColumn("customer_complaint_id")
                .ToTable("customer_complaints").PrimaryColumn("id");

            Create.ForeignKey("fk_cch_organisation")
                .FromTable(TableName).ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");
        }

        public override void Down()
        {
            // Dropping the table also removes its indexes and foreign keys, so they need no
            // separate Delete calls.
            Delete.Table(TableName);
        }
    }
}
