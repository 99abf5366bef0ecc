/*
 * Creates ptw_company_users, which ties a permit_to_work row and an organisation to a company name
 * and a user email, with audit columns. Indexes are created on both key columns before the foreign
 * keys. Both foreign keys cascade deletes and updates from the parent rows, so removing a permit
 * or an organisation also removes its rows here. Down reverses Up: it drops the constraints first,
 * then the indexes, then the table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_17;

[Migration(250708162900)]
public class AddPtwCompanyUsersTable : Migration
{
    public override void Up()
    {
        // The database fills modified_on on insert and refreshes it on every row update, so
        // application code never has to write it.
        Create.Table("ptw_company_users")
            .WithColumn("id").AsCustom("INT UNSIGNED").PrimaryKey().Identity()
            .WithColumn("ptw_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn("company_name").AsString(255).NotNullable()
            .WithColumn("user_email").AsString(255).NotNullable()
            .WithColumn("status").AsByte().WithDefaultValue(1).Nullable()
            .WithColumn("created_on").AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
            .WithColumn("modified_on").AsCustom("DATETIME DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP")
            .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable();

        Create.Index("fk_ptw_company_users_ptw_id").OnTable("ptw_company_users").OnColumn("ptw_id");
        Create.Index("fk_ptw_company_users_org_id").OnTable("ptw_company_users").OnColumn("organisation_id");
        
        // Foreign key to permit_to_work
        Create.ForeignKey("fk_ptw_company_users_ptw_id")
            .FromTable("ptw_company_users").ForeignColumn("ptw_id")
            .ToTable("permit_to_work").PrimaryColumn("id")
            .OnDeleteOrUpdate(System.Data.Rule.Cascade);
            
        // Foreign key to organisations
        Create.ForeignKey("fk_ptw_company_users_org_id")
            .FromTable("ptw_company_users").ForeignColumn("organisation_id")
            .ToTable("organisations").PrimaryColumn("id")
            .OnDeleteOrUpdate(System.Data.Rule.Cascade);
    }

    public override void Down()
    {
        // Foreign keys are dropped before the indexes because MySQL will not drop an index that a
        // foreign key constraint still needs.
        Delete.ForeignKey("fk_ptw_company_users_ptw_id").OnTable("ptw_company_users");
        Delete.ForeignKey("fk_ptw_company_users_org_id").OnTable("ptw_company_users");
        Delete.Index("fk_ptw_company_users_ptw_id").OnTable("ptw_company_users");
        Delete.Index("fk_ptw_company_users_org_id").OnTable("ptw_company_users");
        Delete.Table("ptw_company_users");
    }
}
