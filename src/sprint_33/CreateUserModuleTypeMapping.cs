/*
 * Builds a table mapping a user and an organisation role to a module and module type, using
 * FluentMigrator builders rather than raw SQL. Up adds the table first, then the unique
 * constraint, the index and the foreign keys to users and organisation_acm_role, since each needs
 * the columns to exist. Down drops the whole table.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_33;

[Migration(251211081716, TransactionBehavior.Default)]
public class CreateUserModuleTypeMapping : Migration
{
    private const string TABLE_NAME = "user_module_type_mapping";

    private const string COL_ID = "id";
    private const string COL_ORG_ID = "organisation_id";
    private const string COL_USER_ID = "user_id";
    /// <summary>
    /// MySQL requires a foreign key column to match the type of the column it references, so the
    /// INT UNSIGNED user_id and acm_role_id must stay in step with users.id and
    /// organisation_acm_role.id.
    /// </summary>
    private const string COL_ACM_ROLE_ID = "acm_role_id";
    private const string COL_MODULE_ID = "module_id";
    private const string COL_MODULE_TYPE_ID = "module_type_id";
    /// <summary>
    /// Both flags default to true, so an insert that omits them yields an active row.
    /// </summary>
    private const string COL_IS_ACTIVE = "is_active";
    private const string COL_STATUS = "status";
    private const string COL_CREATED_BY = "created_by";
    /// <summary>
    /// created_on is filled with the database's current time on insert, while modified_on stays
    /// null until written.
    /// </summary>
    private const string COL_CREATED_ON = "created_on";
    private const string COL_MODIFIED_BY = "modified_by";
    private const string COL_MODIFIED_ON = "modified_on";

    /// <summary>
    /// The unique constraint allows one row per combination of all five ids, so a repeated insert
    /// fails rather than duplicating.
    /// </summary>
    public override void Up()
    {
        // 1) Base Table
        Create.Table(TABLE_NAME)
            .WithColumn(COL_ID).AsInt32().NotNullable().PrimaryKey().Identity()
            .WithColumn(COL_ORG_ID).AsInt32().NotNullable()
            .WithColumn(COL_USER_ID).AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn(COL_ACM_ROLE_ID).AsCustom("INT UNSIGNED").NotNullable()
            .WithColumn(COL_MODULE_ID).AsInt32().NotNullable()
            .WithColumn(COL_MODULE_TYPE_ID).AsInt32().NotNullable()
            .WithColumn(COL_IS_ACTIVE).AsBoolean().NotNullable().WithDefaultValue(true)
            .WithColumn(COL_STATUS).AsBoolean().NotNullable().WithDefaultValue(true)
            .WithColumn(COL_CREATED_BY).AsInt32().Nullable()
            .WithColumn(COL_CREATED_ON).AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn(COL_MODIFIED_BY).AsInt32().Nullable()
            .WithColumn(COL_MODIFIED_ON).AsDateTime().Nullable();

        // 2) Constraints
        Create.UniqueConstraint("UX_umtm_org_user_role_module_type")
              .OnTable(TABLE_NAME)
              .Columns(COL_ORG_ID, COL_USER_ID, COL_ACM_ROLE_ID, COL_MODULE_ID, COL_MODULE_TYPE_ID);

        // 3) Indexes
        Create.Index("IX_umtm_org_user")
              .OnTable(TABLE_NAME)
              .OnColumn(COL_ORG_ID).Ascending()
              .OnColumn(COL_USER_ID).Ascending();

        // 4) Foreign Keys
        Create.ForeignKey("FK_umtm_users")
              .FromTable(TABLE_NAME).ForeignColumn(COL_USER_ID)
              .ToTable("users").PrimaryColumn("id");

        // Neither key sets an OnDelete or OnUpdate rule.
        Create.ForeignKey("FK_umtm_roles")
              .FromTable(TABLE_NAME).ForeignColumn(COL_ACM_ROLE_ID)
              .ToTable("organisation_acm_role").PrimaryColumn("id");
    }

    public override void Down()
    {
        // In MySQL, dropping the table automatically drops the FK/Index.
        Delete.Table(TABLE_NAME);
    }
}
