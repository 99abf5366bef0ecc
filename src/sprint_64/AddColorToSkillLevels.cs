/*
 * Adds a nullable color string column of up to 20 characters to skill_levels and drops it on Down.
 * Both steps check for the column first, so either one can run again without error.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    [Migration(261125100000)]
    public class AddColorToSkillLevels : Migration
    {
        private const string Table = "skill_levels";
        private const string ColumnName = "color";
        private const int ColorLength = 20;

        public override void Up()
        {
            if (!Schema.Table(Table).Column(ColumnName).Exists())
            {
                Alter.Table(Table)
                    .AddColumn(ColumnName)
                    .AsString(ColorLength)
                    .Nullable();
            }
        }

        public override void Down()
        {
            if (Schema.Table(Table).Column(ColumnName).Exists())
            {
                Delete.Column(ColumnName).FromTable(Table);
            }
        }
    }
}
