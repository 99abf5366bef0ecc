/*
 * Adds a nullable TINYINT column, inspection_based_on, to inspection_types. It also creates
 * inspection_type_processes, which links an inspection type, an organisation and a process list
 * through three foreign keys. Down undoes Up in reverse order: it drops the foreign keys, then the
 * table, then the column.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_38
{
    // Title: Add inspection type process mapping and inspection_based_on on inspection types
    // Description: Adds inspection_based_on on inspection_types and inspection type to process mapping table.
    // Created By: AI
    // DbChange/Non-DbChange: DbChange
    [Migration(260325120000)]
    public class AddInspectionTypeProcessMappingAndBasedOn: Migration
    {
        private const string TableName = "inspection_type_processes";

        public override void Up()
        {
            Alter.Table("inspection_types")
                .AddColumn("inspection_based_on").AsCustom("TINYINT").Nullable();

            // created_by is NOT NULL with no default, so every insert must supply it, while status
            // falls back to 1. inspection_type_id and organisation_id are INT UNSIGNED but
            // process_list_id is signed, and MySQL only accepts a foreign key whose column matches
            // the size and signedness of the id column it references.
            Create.Table(TableName)
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("inspection_type_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("process_list_id").AsInt32().NotNullable()
                .WithColumn("created_on").AsDateTime().Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable()
                .WithColumn("created_by").AsInt32().NotNullable()
                .WithColumn("modified_by").AsInt32().Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            Create.ForeignKey("fk_itp_inspection_type")
                .FromTable(TableName).ForeignColumn("inspection_type_id")
                .ToTable("inspection_types").PrimaryColumn("id");

            Create.ForeignKey("fk_itp_process_list")
                .FromTable(TableName).ForeignColumn("process_list_id")
                .ToTable("process_lists").PrimaryColumn("id");

            Create.ForeignKey("fk_itp_organisation")
                .FromTable(TableName).ForeignColumn("organisation_id")
                .ToTable("organisations").PrimaryColumn("id");
        }

        public override void Down()
        {
            // The foreign keys are dropped before the table they sit on. The column removal that
            // follows touches only inspection_types.
            Delete.ForeignKey("fk_itp_inspection_type").OnTable(TableName);
            Delete.ForeignKey("fk_itp_process_list").OnTable(TableName);
            Delete.ForeignKey("fk_itp_organisation").OnTable(TableName);
            Delete.Table(TableName);

            Delete.Column("inspection_based_on").FromTable("inspection_types");
        }
    }
}
