/*
 * Moves PPE issue tracking from fixed issued/returned columns on ppe_issues to statuses that each
 * organisation defines, using FluentMigrator. Up creates ppe_org_statuses, an ordered status list
 * per organisation, then ppe_status_actions, whose rows link a ppe_issues row, a status and a
 * user. When the ppe_issues check passes, Up then strips the old columns and their user keys from
 * ppe_issues and gives it a nullable ppe_status_id key. It finishes by adding ppe_history for
 * per-issue comments. Down drops the new tables child-first, then re-adds the old columns as
 * nullable with their keys to users.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_33;

/// <summary>
/// FluentMigrator applies migrations in ascending order of this version and records it once
/// applied, so it must stay unique and later than the migrations this one depends on.
/// </summary>
[Migration(251212123445)]
public sealed class AddPpeIssuanceStatuses : Migration
{
    private const string TablePpeOrgStatuses = "ppe_org_statuses";
    private const string TablePpeStatusActions = "ppe_status_actions";
    private const string TablePpeHistory = "ppe_history";
    private const string TablePpeIssues = "ppe_issues";

    /// <summary>
    /// Old ppe_issues columns that Up removes and Down restores.
    /// </summary>
    private const string ReturnedByColumnName = "returned_by";
    private const string IssuedByColumnName = "issued_by";
    private const string IssuedOnColumnName = "issued_on";
    private const string IssuedStatusColumnName = "issue_status";

    /// <summary>
    /// Maximum length of ppe_history.comments.
    /// </summary>
    private const int CommentLength = 1000;

    /// <summary>
    /// Target table of the two foreign keys that Down re-creates.
    /// </summary>
    private const string Users = "users";

    /// <summary>
    /// Column names for ppe_org_statuses; the "id" constant also names the primary column of
    /// organisations in the key below.
    /// </summary>
    private const string POsColId = "id";
    private const string POsColStatusName = "status_name";
    private const string POsColStatusDisplayName = "status_display_name";
    private const string POsColOrganisationId = "organisation_id";
    private const string POsColPosition = "position";
    private const string POsColCreatedOn = "created_on";
    private const string POsColCreatedBy = "created_by";
    private const string POsColModifiedOn = "modified_on";
    private const string POsColModifiedBy = "modified_by";
    private const string POsColStatus = "status";

    /// <summary>
    /// Column names for ppe_status_actions; the ppe_status_id name is reused for the new key column
    /// on ppe_issues.
    /// </summary>
    private const string PAcColId = "id";
    private const string PAcColPpeId = "ppe_id";
    private const string PAcColPpeStatusId = "ppe_status_id";
    private const string PAcColUserId = "user_id";
    private const string PAcColCreatedOn = "created_on";
    private const string PAcColCreatedBy = "created_by";
    private const string PAcColModifiedOn = "modified_on";
    private const string PAcColModifiedBy = "modified_by";
    private const string PAcColStatus = "status";

    /// <summary>
    /// Column names for ppe_history; the audit names share their values with the audit columns of
    /// ppe_org_statuses, which Up builds from these constants.
    /// </summary>
    private const string PhColId = "id";
    private const string PhColPpeId = "ppe_id";
    private const string PhColComments = "comments";
    private const string PhColCreatedBy = "created_by";
    private const string PhColCreatedOn = "created_on";
    private const string PhColModifiedBy = "modified_by";
    private const string PhColModifiedOn = "modified_on";
    private const string PhColStatus = "status";

    /// <summary>
    /// Down drops indexes and keys by these exact names, so a rename here must be made in both
    /// directions.
    /// </summary>
    private const string IxPpeOrgStatusesOrgPos = "idx_ppe_org_statuses_org_pos";
    private const string IxPpeStatusActionsPpe = "idx_ppe_status_actions_ppe";
    private const string IxPpeStatusActionsStatus = "idx_ppe_status_actions_status";

    private const string FkPpeOrgStatusesOrg = "fk_ppe_org_statuses_organisation";
    private const string FkPpeStatusActionsPpe = "fk_ppe_status_actions_ppe";
    private const string FkPpeStatusActionsStatus = "fk_ppe_status_actions_status";
    private const string FkPpeIssuesStatusId = "fk_ppe_status_id_ppe_org_status";

    /// <summary>
    /// Passed through AsCustom, so this text goes into the DDL as written.
    /// </summary>
    private const string IntUnsigned = "INT UNSIGNED";
    private const int Varchar50 = 50;

    public override void Up()
    {
        // The *_on columns default to the current time only on insert. The *_by columns have no
        // default, so every insert must supply them. Unlike ppe_status_actions, status has no
        // default.
        Create.Table(TablePpeOrgStatuses)
            .WithColumn(POsColId).AsInt32().PrimaryKey().Identity()
            .WithColumn(POsColStatusName).AsString(Varchar50).NotNullable()
            .WithColumn(POsColStatusDisplayName).AsString(Varchar50).NotNullable()
            .WithColumn(POsColOrganisationId).AsCustom(IntUnsigned).NotNullable()
            .WithColumn(POsColPosition).AsInt32().NotNullable()
            .WithColumn(PhColCreatedOn).AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn(PhColCreatedBy).AsInt32().NotNullable()
            .WithColumn(PhColModifiedOn).AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn(PhColModifiedBy).AsInt32().NotNullable()
            .WithColumn(POsColStatus).AsByte().NotNullable()
        ;

        // Organisation first, then position, so one organisation's statuses can be read in display
        // order. The index is not unique, so two statuses may share a position.
        Create.Index(IxPpeOrgStatusesOrgPos)
            .OnTable(TablePpeOrgStatuses)
            .OnColumn(POsColOrganisationId).Ascending()
            .OnColumn(POsColPosition).Ascending();

        // Ties each status to organisations.id; the organisation must exist before any of its
        // statuses are inserted.
        Create.ForeignKey(FkPpeOrgStatusesOrg)
            .FromTable(TablePpeOrgStatuses).ForeignColumn(POsColOrganisationId)
            .ToTable("organisations").PrimaryColumn(POsColId);

        // Each row records a status step for one ppe_issues row. New rows get status 1 unless
        // another value is given.
        Create.Table(TablePpeStatusActions)
            .WithColumn(PAcColId).AsInt32().PrimaryKey().Identity()
            .WithColumn(PAcColPpeId).AsCustom(IntUnsigned).NotNullable()
            .WithColumn(PAcColPpeStatusId).AsInt32().NotNullable()
            .WithColumn(PAcColUserId).AsInt32().NotNullable()
            .WithColumn(PAcColCreatedOn).AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn(PAcColCreatedBy).AsInt32().NotNullable()
            .WithColumn(PAcColModifiedOn).AsDateTime().WithDefault(SystemMethods.CurrentDateTime)
            .WithColumn(PAcColModifiedBy).AsInt32().NotNullable()
            .WithColumn(PAcColStatus).AsByte().NotNullable().WithDefaultValue(1)
        ;

        Create.Index(IxPpeStatusActionsPpe).OnTable(TablePpeStatusActions).OnColumn(PAcColPpeId).Ascending();
        Create.Index(IxPpeStatusActionsStatus).OnTable(TablePpeStatusActions).OnColumn(PAcColPpeStatusId).Ascending();

        // This key is created without the ppe_issues check used below, so ppe_issues must already
        // exist for Up to succeed.
        Create.ForeignKey(FkPpeStatusActionsPpe)
            .FromTable(TablePpeStatusActions).ForeignColumn(PAcColPpeId)
            .ToTable(TablePpeIssues).PrimaryColumn("id");

        Create.ForeignKey(FkPpeStatusActionsStatus)
            .FromTable(TablePpeStatusActions).ForeignColumn(PAcColPpeStatusId)
            .ToTable(TablePpeOrgStatuses).PrimaryColumn(POsColId);

        // Everything in this block depends on this check. If it fails, ppe_issues keeps its old
        // columns and gets no ppe_status_id.
        if (Schema.Schema(TablePpeIssues).Exists())
        {
            // The key is dropped before its same-named index, because the index cannot be removed
            // while the key still relies on it. These drops are not guarded, so both must exist.
            Delete.ForeignKey("fk_ppe_issues_issued_by").OnTable(TablePpeIssues);
            Delete.Index("fk_ppe_issues_issued_by").OnTable(TablePpeIssues);

            // The column drops are guarded, so a column that is already missing is skipped rather
            // than failing the migration.
            if (Schema.Table(TablePpeIssues).Column(IssuedOnColumnName).Exists())
            {
                Delete.Column(IssuedOnColumnName).FromTable(TablePpeIssues);
            }

            if (Schema.Table(TablePpeIssues).Column(IssuedStatusColumnName).Exists())
            {
                Delete.Column(IssuedStatusColumnName).FromTable(TablePpeIssues);
            }

            if (Schema.Table(TablePpeIssues).Column(IssuedByColumnName).Exists())
            {
                Delete.Column(IssuedByColumnName).FromTable(TablePpeIssues);
            }

            Delete.ForeignKey("fk_ppe_issues_returned_by").OnTable(TablePpeIssues);
            Delete.Index("fk_ppe_issues_returned_by").OnTable(TablePpeIssues);

            if (Schema.Table(TablePpeIssues).Column(ReturnedByColumnName).Exists())
            {
                Delete.Column(ReturnedByColumnName).FromTable(TablePpeIssues);
            }

            // Nullable, so existing issue rows stay valid with no status until one is assigned.
            if (!Schema.Table(TablePpeIssues).Column(PAcColPpeStatusId).Exists())
            {
                Alter.Table(TablePpeIssues).AddColumn(PAcColPpeStatusId)
                    .AsInt32().Nullable();
            }

            // Points ppe_issues at ppe_org_statuses, which is why Down drops this key before
            // dropping that table.
            Create.ForeignKey(FkPpeIssuesStatusId).FromTable(TablePpeIssues).ForeignColumn(PAcColPpeStatusId).ToTable(TablePpeOrgStatuses)
                .PrimaryColumn(POsColId);
        }

        // Unlike the other two tables, created_on and modified_on have no default here, and every
        // column is non-null. Inserts must therefore supply all values, including a comment of up
        // to 1000 characters.
        Create.Table(TablePpeHistory)
            .WithColumn(PhColId).AsInt32().PrimaryKey().Identity()
            .WithColumn(PhColPpeId).AsCustom(IntUnsigned).NotNullable()
            .WithColumn(PhColComments).AsString(CommentLength).NotNullable()
            .WithColumn(PhColCreatedBy).AsInt32().NotNullable()
            .WithColumn(PhColCreatedOn).AsDateTime().NotNullable()
            .WithColumn(PhColModifiedBy).AsInt32().NotNullable()
            .WithColumn(PhColModifiedOn).AsDateTime().NotNullable()
            .WithColumn(PhColStatus).AsByte().NotNullable();

        Create.ForeignKey("fk_ppe_history_ppe")
            .FromTable(TablePpeHistory).ForeignColumn(PhColPpeId)
            .ToTable(TablePpeIssues).PrimaryColumn("id");
    }

    /// <summary>
    /// Undoes Up child-first: each key is dropped before the table it points to. ppe_org_statuses
    /// comes last because the keys from ppe_issues and ppe_status_actions reference it.
    /// </summary>
    public override void Down()
    {
        Delete.ForeignKey("fk_ppe_history_ppe").OnTable(TablePpeHistory);
        Delete.Table(TablePpeHistory);

        // Removes only the key; the ppe_status_id column stays on ppe_issues.
        Delete.ForeignKey(FkPpeIssuesStatusId).OnTable(TablePpeIssues);

        Delete.ForeignKey(FkPpeStatusActionsStatus).OnTable(TablePpeStatusActions);
        Delete.ForeignKey(FkPpeStatusActionsPpe).OnTable(TablePpeStatusActions);
        Delete.Index(IxPpeStatusActionsPpe).OnTable(TablePpeStatusActions);
        Delete.Index(IxPpeStatusActionsStatus).OnTable(TablePpeStatusActions);
        Delete.Table(TablePpeStatusActions);

        Delete.ForeignKey(FkPpeOrgStatusesOrg).OnTable(TablePpeOrgStatuses);
        Delete.Index(IxPpeOrgStatusesOrgPos).OnTable(TablePpeOrgStatuses);
        Delete.Table(TablePpeOrgStatuses);

        // The old columns come back as nullable with no data, since the values were discarded when
        // Up dropped them. The existence guards let Down run when some columns are still present.
        if (!Schema.Table(TablePpeIssues).Column(IssuedOnColumnName).Exists())
        {
            Alter.Table(TablePpeIssues).AddColumn(IssuedOnColumnName)
                .AsDateTime().Nullable();
        }

        if (!Schema.Table(TablePpeIssues).Column(IssuedStatusColumnName).Exists())
        {
            Alter.Table(TablePpeIssues).AddColumn(IssuedStatusColumnName)
                .AsInt32().Nullable();
        }

        if (!Schema.Table(TablePpeIssues).Column(IssuedByColumnName).Exists())
        {
            Alter.Table(TablePpeIssues).AddColumn(IssuedByColumnName)
                .AsInt32().Nullable();
        }

        if (!Schema.Table(TablePpeIssues).Column(ReturnedByColumnName).Exists())
        {
            Alter.Table(TablePpeIssues).AddColumn(ReturnedByColumnName)
                .AsInt32().Nullable();
        }

        // These keys need issued_by and returned_by from the steps above. Any non-null value in
        // those columns must match a users.id.
        Create.ForeignKey("fk_ppe_issues_issued_by")
            .FromTable(TablePpeIssues).ForeignColumn(IssuedByColumnName)
            .ToTable(Users).PrimaryColumn("id");

        Create.ForeignKey("fk_ppe_issues_returned_by")
            .FromTable(TablePpeIssues).ForeignColumn(ReturnedByColumnName)
            .ToTable(Users).PrimaryColumn("id");
    }
}
