/*
 * Creates department_history for comments on department records, with audit columns, and ties
 * commented_by, created_by and modified_by to users.id through indexed foreign keys. Up builds the
 * table, then the indexes, then the keys, and Down undoes them in reverse order.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_19
{
    /// <summary>
    /// FluentMigrator runs migrations in ascending order of this version number, so the number must
    /// be unique across all migrations.
    /// </summary>
    [Migration(250709161801, TransactionBehavior.Default)]
    public class CreateDepartmentHistoryTable : Migration
    {
        public override void Up()
        {
            // entity_type accepts only 'Department', and entity_id is nullable with no foreign
            // key. MySQL requires a foreign key column to match the type of the column it
            // references, so the three user columns must match users.id.
            Create.Table("department_history")
                .WithColumn("id").AsInt32().PrimaryKey().Identity()
                .WithColumn("entity_id").AsInt32().Nullable()
                .WithColumn("entity_type").AsCustom("ENUM('Department')").NotNullable()
                .WithColumn("comments").AsCustom("TEXT").NotNullable()
                .WithColumn("commented_by").AsCustom("INT(10) UNSIGNED").NotNullable()
                .WithColumn("created_by").AsCustom("INT(10) UNSIGNED").NotNullable()
                .WithColumn("modified_by").AsCustom("INT(10) UNSIGNED").Nullable()
                .WithColumn("created_on").AsCustom("DATETIME").WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_on").AsCustom("DATETIME").WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsCustom("TINYINT(1)").WithDefaultValue(1);

            // These named indexes exist before the foreign keys are added, so MySQL uses them for
            // the keys and does not create its own.
            Create.Index("fk_commented_by_user").OnTable("department_history").OnColumn("commented_by");
            Create.Index("fk_created_by_user").OnTable("department_history").OnColumn("created_by");
            Create.Index("fk_modified_by_user").OnTable("department_history").OnColumn("modified_by");

            Create.ForeignKey("fk_commented_by_user_dept").FromTable("department_history")
                .ForeignColumn("commented_by").ToTable("users").PrimaryColumn("id");

            Create.ForeignKey("fk_created_by_user_dept").FromTable("department_history")
                .ForeignColumn("created_by").ToTable("users").PrimaryColumn("id");

            Create.ForeignKey("fk_modified_by_user_dept").FromTable("department_history")
                .ForeignColumn("modified_by").ToTable("users").PrimaryColumn("id");
        }

        public override void Down()
        {
            // Foreign keys are dropped before the indexes because MySQL refuses to drop an index
            // that a foreign key still relies on.
            Delete.ForeignKey("fk_commented_by_user_dept").OnTable("department_history");
            Delete.ForeignKey("fk_created_by_user_dept").OnTable("department_history");
            Delete.ForeignKey("fk_modified_by_user_dept").OnTable("department_history");

            Delete.Index("fk_commented_by_user").OnTable("department_history");
            Delete.Index("fk_created_by_user").OnTable("department_history");
            Delete.Index("fk_modified_by_user").OnTable("department_history");

            Delete.Table("department_history");
        }
    }
}
