/*
 * Creates the bulk_export_requests table with an organisation foreign key and four single-column
 * indexes, and does nothing if the table already exists. Down drops the table if it is present.
 * Because of the guard, running Up again against a database that already has the table leaves that
 * table's columns and rows as they are.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_41
{
    [Migration(260420260003)]
    public class AddBulkExportRequestsTable : Migration
    {
        private const string TableName = "bulk_export_requests";
        /// <summary>
        /// The org_id column uses this type because MySQL requires a foreign key column's type to
        /// match the referenced organisations.id column.
        /// </summary>
        private const string IntUnsignedType = "INT UNSIGNED";

        public override void Up()
        {
            // An existing table is kept with its rows, so Up only creates the schema below
            // where the table does not exist yet.
            if (Schema.Table(TableName).Exists())
            {
                return;
            }

            // status defaults to 1 and created_on defaults to the database's current time, so
            // inserts may leave both out. MySQL refreshes modified_on through its ON UPDATE clause
            // every time the row is updated.
            Create.Table(TableName)
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("org_id").AsCustom(IntUnsignedType).NotNullable()
                    .ForeignKey("fk_ber_org_id", "organisations", "id")
                .WithColumn("module_id").AsInt32().NotNullable()
                .WithColumn("filters_json").AsCustom("TEXT").Nullable()
                .WithColumn("requested_by").AsInt32().NotNullable()
                .WithColumn("status").AsByte().NotNullable().WithDefaultValue(1)
                .WithColumn("task_engine_batch_id").AsString(255).Nullable()
                .WithColumn("file_path").AsCustom("TEXT").Nullable()
                .WithColumn("created_on").AsDateTime().NotNullable()
                    .WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
                .WithColumn("modified_by").AsInt32().NotNullable();

            Create.Index("idx_ber_org_id").OnTable(TableName).OnColumn("org_id");
            Create.Index("idx_ber_status").OnTable(TableName).OnColumn("status");
            Create.Index("idx_ber_requested_by").OnTable(TableName).OnColumn("requested_by");
            Create.Index("idx_ber_batch_id").OnTable(TableName).OnColumn("task_engine_batch_id");
        }

        public override void Down()
        {
            if (Schema.Table(TableName).Exists())
            {
                Delete.Table(TableName);
            }
        }
    }
}
