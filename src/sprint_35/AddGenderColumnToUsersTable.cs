/*
 * Adds a nullable gender column to users, a string of at most genderStringLength (10) characters;
 * Down drops the column along with any values stored in it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_35
{
    [Migration(260114120000)]
    public class AddGenderColumnToUsersTable : Migration
    {
        public const int genderStringLength = 10;
        public override void Up()
        {
            Alter.Table("users")
                .AddColumn("gender")
                .AsString(genderStringLength)
                .Nullable();
        }

        public override void Down()
        {
            Delete.Column("gender").FromTable("users");
        }
    }
}
