/*
 * Adds an optional ppe_variant text column to ppe_issued_items; AsString without a length leaves
 * the size to the database provider's default. Down drops the column and any values stored in it.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_34
{
    [Migration(260104144604)]
    public sealed class AppPpeItemVariantColumn : Migration
    {
        private const string ItemTableName = "ppe_issued_items";
        private const string PpeVariantColName = "ppe_variant";

        public override void Up()
        {
            Alter.Table(ItemTableName)
                 .AddColumn(PpeVariantColName).AsString().Nullable();
        }

        public override void Down()
        {
            Delete.Column(PpeVariantColName)
                .FromTable(ItemTableName);
        }
    }
}
