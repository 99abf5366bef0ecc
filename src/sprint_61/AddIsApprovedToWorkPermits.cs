using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_61
{
    /// <summary>
    /// Adds an is-approved flag on work permits so a permit can sit in a pending state
    /// until it is approved. Nullable on purpose: existing permits keep NULL and are
    /// left untouched.
    /// </summary>
    [Migration(261023120000)]
    public class AddIsApprovedToWorkPermits : Migration
    {
        /// <summary>
        /// NULL is kept apart from false: it means the row existed before approvals were tracked,
        /// while false means pending.
        /// </summary>
        public override void Up()
        {
            Alter.Table("work_permits")
                .AddColumn("is_approved").AsBoolean().Nullable().WithDefaultValue(null);
        }

        public override void Down()
        {
            Delete.Column("is_approved").FromTable("work_permits");
        }
    }
}
