/*
 * Adds a nullable LastReadAt timestamp to SinchConversations; Down is empty, so rollback keeps the
 * column.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ZaltaNix.Data.Migrations
{
    [DbContext(typeof(ZaltaNixDbContext))]
    [Migration("20260902120000_SinchConversationLastReadAt")]
    public class SinchConversationLastReadAt : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // EF Core's SQLite provider stores DateTime as TEXT; existing conversations get NULL,
            // so readers must expect no value.
            migrationBuilder.AddColumn<DateTime>(
                name: "LastReadAt",
                table: "SinchConversations",
                type: "TEXT",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder) { }
    }
}
