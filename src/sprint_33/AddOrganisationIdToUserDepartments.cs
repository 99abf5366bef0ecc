/*
 * Gives each user_departments row the organisation of its department: organisation_id is added as
 * nullable, filled from departments through department_id, then made NOT NULL and tied to
 * organisations by a foreign key. Down removes the key before the column it depends on.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_33;

[Migration(251210160902)]
public class AddOrganisationIdToUserDepartments : Migration
{
    private const string TableName = "user_departments";
    private const string OrganisationIdColumn = "organisation_id";

    public override void Up()
    {
        Alter.Table(TableName)
                .AddColumn(OrganisationIdColumn).AsCustom("INT UNSIGNED").Nullable();

        // Runs between the two column changes so that existing rows already hold a value when NOT
        // NULL is applied.
        Execute.Sql(@"
            UPDATE user_departments ud
            JOIN departments d ON d.id = ud.department_id
            SET ud.organisation_id = d.organisation_id
        ");

        Alter.Table(TableName)
                .AlterColumn(OrganisationIdColumn).AsCustom("INT UNSIGNED").NotNullable();

        Create.ForeignKey("fk_user_department_org")
                .FromTable(TableName).ForeignColumn(OrganisationIdColumn)
                .ToTable("organisations").PrimaryColumn("id");
    }

    public override void Down()
    {
        // The foreign key is dropped first because it still references the column removed next.
        Delete.ForeignKey("fk_user_department_org").OnTable(TableName);

        Delete.Column(OrganisationIdColumn).FromTable(TableName);
    }
}
