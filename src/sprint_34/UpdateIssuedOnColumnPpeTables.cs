/*
 * Lets ppe_issued_items.ppe_item_issued_at hold NULL by redefining it as a nullable DateTime; Down
 * redefines it as NOT NULL.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_34
{
    [Migration(251224161740)]
    public sealed class UpdateIssuedOnColumnPpeTables : Migration
    {
        private const string ItemTableName = "ppe_issued_items";
        private const string IssuedAtColumn = "ppe_item_issued_at";

        /// <summary>
        /// AlterColumn restates the whole column definition, so the DateTime type must be given
        /// again alongside the nullability change, here and in Down.
        /// </summary>
        public override void Up()
        {
            // Make column nullable
            Alter.Table(ItemTableName)
                 .AlterColumn(IssuedAtColumn)
                 .AsDateTime()
                 .Nullable();
        }

        public override void Down()
        {
            // Revert to NOT NULL
            Alter.Table(ItemTableName)
                 .AlterColumn(IssuedAtColumn)
                 .AsDateTime()
                 .NotNullable();
        }
    }
}
