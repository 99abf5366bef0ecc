/*
 * Creates a per-organisation table that associates a status in a source module with a status in a
 * target module. It also stores the target's table and column names as text. Rows carry
 * database-filled timestamps, a status defaulting to 1, foreign keys to organisations and users,
 * and a composite index for lookups by organisation, source module and source status. Down drops
 * the three keys, then the index, then the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_30
{
    [Migration(251117142010, TransactionBehavior.Default)]
    public class AddModuleStatusAssociationTable : Migration
    {
        public override void Up()
        {
            // created_on takes the current time at insert, and modified_on is refreshed by the
            // database on every update through its ON UPDATE clause, so code writing rows need set
            // neither.
            Create.Table("module_status_association")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("source_module_id").AsInt32().NotNullable()
                .WithColumn("source_status_id").AsInt32().NotNullable()
                .WithColumn("target_status_id").AsInt32().NotNullable()
                .WithColumn("target_module_id").AsInt32().NotNullable()
                .WithColumn("target_module_table_name").AsString(100).NotNullable()
                .WithColumn("target_module_column_name").AsString(100).NotNullable()
                .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1);

            // These keys have no explicit name, so FluentMigrator generates one from the tables
            // and columns given. Down repeats the same description so that it arrives at the same
            // generated names.
            Create.ForeignKey()
                .FromTable("module_status_association").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            Create.ForeignKey()
                .FromTable("module_status_association").ForeignColumn("created_by")
                .ToTable("users").PrimaryColumn("id");

            Create.ForeignKey()
                .FromTable("module_status_association").ForeignColumn("modified_by")
                .ToTable("users").PrimaryColumn("id");

            // Column order matters here. A query filtering on organisation_id, or on it plus
            // source_module_id and further columns left to right, can use this index, while one
            // filtering only on source_status_id cannot.
            Create.Index("idx_module_status_association_org_srcmod_srcstatus_status")
                .OnTable("module_status_association")
                .OnColumn("organisation_id").Ascending()
                .OnColumn("source_module_id").Ascending()
                .OnColumn("source_status_id").Ascending()
                .OnColumn("status").Ascending();
        }

        public override void Down()
        {
            // Keys, then the index that backs the organisation key, are removed before the table.
            Delete.ForeignKey()
                .FromTable("module_status_association").ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");

            Delete.ForeignKey()
                .FromTable("module_status_association").ForeignColumn("created_by")
                .ToTable("users").PrimaryColumn("id");

            Delete.ForeignKey()
                .FromTable("module_status_association").ForeignColumn("modified_by")
                .ToTable("users").PrimaryColumn("id");

            Delete.Index("idx_module_status_association_org_srcmod_srcstatus_status").OnTable("module_status_association");

            Delete.Table("module_status_association");
        }
    }
}
