/*
 * Adds a nullable TINYINT(1) inside_geofence column to attendance, defaulting to NULL so existing
 * rows hold no value. Up and Down each check the column first, so running either one twice does
 * nothing the second time.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_61
{
    [Migration(261013220000)]
    public class AddInsideGeofenceToAttendance : Migration
    {
        private const string TableName = "attendance";
        private const string ColumnName = "inside_geofence";

        public override void Up()
        {
            if (!Schema.Table(TableName).Column(ColumnName).Exists())
            {
                Alter.Table(TableName)
                    .AddColumn(ColumnName)
                        .AsCustom("TINYINT(1)")
                        .Nullable()
                        .WithDefaultValue(null);
            }
        }

        public override void Down()
        {
            if (Schema.Table(TableName).Column(ColumnName).Exists())
            {
                Delete.Column(ColumnName).FromTable(TableName);
            }
        }
    }
}
