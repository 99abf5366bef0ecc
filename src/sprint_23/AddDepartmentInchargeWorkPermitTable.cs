/*
 * Adds a nullable department_incharge_user_id column to work_permits that references users.id, and
 * removes both on rollback.
 */
using System;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_23
{
    [Migration(250925202105)]
    public class AddDepartmentInchargeWorkPermitTable : Migration
    {
        public override void Up()
        {
            // Being nullable, existing permits get NULL, which satisfies the foreign key created
            // next. The column must exist before that key.
            Alter.Table("work_permits").AddColumn("department_incharge_user_id").AsCustom("INT UNSIGNED").Nullable();

            Create.ForeignKey()
                .FromTable("work_permits").ForeignColumn("department_incharge_user_id")
                .ToTable("users").PrimaryColumn("id");
        }

        public override void Down()
        {
            // The key is dropped before the column, since MySQL will not drop a column a foreign
            // key still uses.
            Delete.ForeignKey()
                .FromTable("work_permits").ForeignColumn("department_incharge_user_id")
                .ToTable("users").PrimaryColumn("id");

            Delete.Column("department_incharge_user_id").FromTable("work_permits");
        }
    }
}
