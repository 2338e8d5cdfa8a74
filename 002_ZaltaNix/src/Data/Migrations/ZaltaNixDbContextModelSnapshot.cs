using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using ZaltaNix.Data;

#nullable disable

namespace ZaltaNix.Data.Migrations
{
    partial class ZaltaNixDbContextModelSnapshot : ModelSnapshot
    {
    }
}
