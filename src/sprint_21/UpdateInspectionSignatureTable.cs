/*
 * Up adds a nullable INT UNSIGNED assigned_to_user_id column to inspection_signature_departments
 * and links it to users.id with a foreign key. Down removes the key before the column, because
 * MySQL will not drop a column that a foreign key still uses.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    [Migration(250820194500)]
    public class UpdateInspectionSignatureTable : Migration
    {
        public override void Up()
        {
            Alter.Table("inspection_signature_departments")           
                .AddColumn("assigned_to_user_id").AsCustom("INT UNSIGNED").Nullable();

            Create.ForeignKey("fk_signature_departments_assigned_user")
               .FromTable("inspection_signature_departments").ForeignColumn("assigned_to_user_id")
               .ToTable("users").PrimaryColumn("id");
        }

        public override void Down()
        {
            Delete.ForeignKey("fk_signature_departments_assigned_user")
                .OnTable("inspection_signature_departments");

            Delete.Column("assigned_to_user_id")
                .FromTable("inspection_signature_departments");
        }
    }
}
