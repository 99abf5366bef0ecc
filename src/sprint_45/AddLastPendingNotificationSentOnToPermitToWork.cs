/*
 * Adds a nullable last_pending_notification_sent_on DATETIME column to permit_to_work, so existing
 * permits start with NULL; Down drops the column and its values.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_45
{
    [Migration(260531013400, TransactionBehavior.Default)]
    public class AddLastPendingNotificationSentOnToPermitToWork : Migration
    {
        public override void Up()
        {
            Alter.Table("permit_to_work")
                 .AddColumn("last_pending_notification_sent_on")
                 .AsDateTime()
                 .Nullable();
        }

        public override void Down()
        {
            Delete.Column("last_pending_notification_sent_on")
                  .FromTable("permit_to_work");
        }
    }
}
