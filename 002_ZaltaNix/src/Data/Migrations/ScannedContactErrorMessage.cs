/*
 * Adds ErrorMessage to ScannedContacts and backfills it from each row's ResponseJson; Down drops
 * the column.
 */
using ZaltaNix.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace ZaltaNix.Data.Migrations;

[DbContext(typeof(ZaltaNixDbContext))]
[Migration("20260815120000_ScannedContactErrorMessage")]
public class ScannedContactErrorMessage : Migration
{
    /// <summary>
    /// Traced: an error_message of " timeout " gives 'timeout'; a blank string trims to '' and
    /// NULLIF stores NULL; a numeric or absent error_message fails the json_type check and that row
    /// is left untouched.
    /// </summary>
    public const string BackfillSql = "UPDATE \"ScannedContacts\"\r\n" +
        "SET \"ErrorMessage\" = NULLIF(TRIM(json_extract(\"ResponseJson\", '$.error_message')), '')\r\n" +
        "WHERE \"ErrorMessage\" IS NULL\r\n" +
        "  AND json_type(\"ResponseJson\", '$.error_message') = 'text'";

    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.AddColumn<string>(
            name: "ErrorMessage",
            table: "ScannedContacts",
            type: "TEXT",
            nullable: true);

        migrationBuilder.Sql(BackfillSql);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.Sql("ALTER TABLE \"ScannedContacts\" DROP COLUMN \"ErrorMessage\";");
    }
}
