/*
 * Adds a non-null IsTemplateRequired flag to Presentations, reversed by raw SQL in Down.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZaltaNix.Data.Migrations
{
    [DbContext(typeof(ZaltaNixDbContext))]
    [Migration("20260817120000_PresentationIsTemplateRequired")]
    public class PresentationIsTemplateRequired : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing presentations receive 0 from the false default, the SQLite INTEGER form of
            // false.
            migrationBuilder.AddColumn<bool>(
                name: "IsTemplateRequired",
                table: "Presentations",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Values stored in the column are lost on rollback; re-applying Up resets every row to
            // 0.
            migrationBuilder.Sql("ALTER TABLE \"Presentations\" DROP COLUMN \"IsTemplateRequired\";");
        }
    }
}
