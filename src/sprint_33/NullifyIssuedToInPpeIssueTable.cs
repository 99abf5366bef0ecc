/*
 * Makes ppe_issues.issued_to a nullable INT UNSIGNED so that an issue can exist without a user.
 * The foreign key to users.id is dropped before the column is altered and then recreated under the
 * same name.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_33
{
    [Migration(251214237874)]
    public class NullifyIssuedToInPpeIssueTable : Migration
    {
        private const string FkPpeIssuesIssuedTo = "fk_ppe_issues_issued_to";
        private const string IssuedToColumnName = "issued_to";
        private const string TablePpeIssues = "ppe_issues";
        private const string Users = "users";

        public override void Up()
        {
            Delete.ForeignKey(FkPpeIssuesIssuedTo).OnTable(TablePpeIssues);

            Alter.Table(TablePpeIssues).AlterColumn(IssuedToColumnName).AsCustom("INT UNSIGNED").Nullable();

            Create.ForeignKey(FkPpeIssuesIssuedTo)
                .FromTable(TablePpeIssues).ForeignColumn(IssuedToColumnName)
                .ToTable(Users).PrimaryColumn("id");
        }

        /// <summary>
        /// Down only drops and recreates the constraint. The column keeps the nullable definition
        /// that Up gave it.
        /// </summary>
        public override void Down()
        {
            Delete.ForeignKey(FkPpeIssuesIssuedTo).OnTable(TablePpeIssues);

            Create.ForeignKey(FkPpeIssuesIssuedTo)
                .FromTable(TablePpeIssues).ForeignColumn(IssuedToColumnName)
                .ToTable(Users).PrimaryColumn("id");
        }
    }
}
