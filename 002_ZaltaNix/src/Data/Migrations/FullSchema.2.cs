/*
 * Builds the complete SQLite schema in one migration. Up creates every table with its columns,
 * primary keys and foreign keys, then inserts a few fixed starting rows, then adds the secondary
 * indexes. Down removes the tables again. EF Core runs Up when the migration is applied and Down
 * when it is reverted, turning each MigrationBuilder call into SQL in the order written. Tables
 * with a foreign key are created after the table they point at, and seed rows and indexes come
 * only once their tables exist. The directive turns off nullable-reference annotations for this
 * file, so the column lambdas raise no nullability warnings.
 */
#nullable disable

namespace ZaltaNix.Data.Migrations
{
    public partial class FullSchema : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Each column maps a CLR type to a SQLite storage class: bool and int become INTEGER,
            // double becomes REAL, and DateTime and string become TEXT. The Sqlite:Autoincrement
            // annotation makes Id an INTEGER PRIMARY KEY AUTOINCREMENT, so SQLite never reuses an
            // id. For example, if rows 1 to 3 exist and row 3 is deleted, the next insert still
            // gets 4. MonitorToolSettingsId is a plain required integer with no foreign key in
            // this migration, so the database does not check that the referenced settings row
            // exists.
            migrationBuilder.CreateTable(
                name: "Alert",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Day = table.Column<int>(type: "INTEGER", nullable: false),
                    Time = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    Unit = table.Column<string>(type: "TEXT", nullable: false),
                    Message = table.Column<string>(type: "TEXT", nullable: false),
                    Toolname = table.Column<string>(type: "TEXT", nullable: false),
                    Sent = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    SentWhen = table.Column<System.DateTime>(type: "TEXT", nullable: true),
                    SentToPlayer = table.Column<string>(type: "TEXT", nullable: true),
                    Tag = table.Column<string>(type: "TEXT", nullable: true),
                    MonitorToolSettingsId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Because Id is the primary key and carries the autoincrement annotation, an
                    // insert may leave Id out. SQLite then assigns the value, and EF Core reads it
                    // back into the entity after SaveChanges.
                    table.PrimaryKey("PK_Alert", x => x.Id);
                    // Since bool is stored as INTEGER, SQLite on its own would accept any integer
                    // in Sent. This check constraint rejects everything except 0 and 1, so even a
                    // raw SQL write cannot leave a third state. For example, UPDATE Alert SET Sent
                    // = 2 fails with a constraint error. It is the only check constraint in this
                    // migration, so every other bool column here accepts any integer written
                    // directly.
                    table.CheckConstraint("CK_Alert_Sent", "Sent IN (0,1)");
                });

            // Blackout rows are keyed by a generated Id, not by Mac, so several rows may share one
            // Mac. The non-unique IX_Blackout_Mac created further down makes lookups by Mac fast
            // without limiting rows to one per value. Enabled is typed DateTime rather than bool,
            // so it holds a timestamp and must be given on every insert.
            migrationBuilder.CreateTable(
                name: "Blackout",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Mac = table.Column<string>(type: "TEXT", nullable: false),
                    Updated = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    Enabled = table.Column<System.DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Blackout", x => x.Id);
                });

            // Book pairs an In and an Out column for each option. Most are required bools, the
            // Delay columns are required integers and the Angle columns are required REALs. The
            // four Side and SideLocation strings are the only nullable columns. Every other column
            // is NOT NULL with no default, so a raw SQL insert must supply all of them.
            // MonitorToolId has no foreign key in this migration; the indexes created below are
            // what make lookups by it fast.
            migrationBuilder.CreateTable(
                name: "Book",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    MonitorToolId = table.Column<int>(type: "INTEGER", nullable: false),
                    BookInDirect = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookOutDirect = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookOutDirectBypassIncoming = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookInDirectBypassOutgoing = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookInOffCalibration = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookOutOffCalibration = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookInTorque = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookOutTorque = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookInTorqueOpenLim = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookOutTorqueOpenLim = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookInTorqueOpenLimDelay = table.Column<int>(type: "INTEGER", nullable: false),
                    BookOutTorqueOpenLimDelay = table.Column<int>(type: "INTEGER", nullable: false),
                    BookInCompactOverride = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookOutCompactOverride = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookInPositionDetection = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookOutPositionDetection = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookInPositionDetectionDelay = table.Column<int>(type: "INTEGER", nullable: false),
                    BookOutPositionDetectionDelay = table.Column<int>(type: "INTEGER", nullable: false),
                    BookInRotation72 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookOutRotation72 = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookInRotationAlignMEKth = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookOutRotationAlignMEKth = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookInRotationPosition = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookOutRotationPosition = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookInRotationPositionSide = table.Column<string>(type: "TEXT", nullable: true),
                    BookOutRotationPositionSide = table.Column<string>(type: "TEXT", nullable: true),
                    BookInRotationPositionSideLocation = table.Column<string>(type: "TEXT", nullable: true),
                    BookOutRotationPositionSideLocation = table.Column<string>(type: "TEXT", nullable: true),
                    BookInRotationPositionSideAngle = table.Column<double>(type: "REAL", nullable: false),
                    BookOutRotationPositionSideAngle = table.Column<double>(type: "REAL", nullable: false),
                    BookInTorqueMinMax = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookInTorqueMinMaxDeratings = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookOutTorqueMinMax = table.Column<bool>(type: "INTEGER", nullable: false),
                    BookOutTorqueMinMaxDeratings = table.Column<bool>(type: "INTEGER", nullable: false),
                    Updated = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    Disabled = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Nothing makes MonitorToolId unique, so several Book rows may share one tool
                    // id. Ordering by Updated, which the composite index below supports, is how
                    // the newest of them is picked out.
                    table.PrimaryKey("PK_Book", x => x.Id);
                });

            // The maxLength values are recorded in the EF Core model, but SQLite does not enforce
            // declared text lengths, so a longer string is stored unchanged unless the application
            // checks it first. PollIntervalMilliseconds is a 32-bit integer, so its largest value
            // is 2,147,483,647 ms, about 24.8 days. The long TotalMilliseconds column has no such
            // limit. ErrorMessage, LastError and LockErrorMessage are required, so a row needs a
            // value for them even before any error is recorded. The OnStatus and Server columns
            // may stay null.
            migrationBuilder.CreateTable(
                name: "CompoundComparisons",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ServerComparisonId = table.Column<int>(type: "INTEGER", nullable: false),
                    ServerComparisonName = table.Column<string>(type: "TEXT", maxLength: 512, nullable: false),
                    Username = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    ApiToken = table.Column<string>(type: "TEXT", maxLength: 4096, nullable: false),
                    Url = table.Column<string>(type: "TEXT", maxLength: 2048, nullable: false),
                    ManagerUserName = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    PollIntervalMilliseconds = table.Column<int>(type: "INTEGER", nullable: false),
                    AutoCloseOnChange = table.Column<bool>(type: "INTEGER", nullable: false),
                    DirectSerialOnly = table.Column<bool>(type: "INTEGER", nullable: false),
                    Status = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    IsComplete = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsLocked = table.Column<bool>(type: "INTEGER", nullable: false),
                    BoundMethod = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    OnStatusRequestedDateTo = table.Column<System.DateTime>(type: "TEXT", nullable: true),
                    OnStatusMonitorKey = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    OnStatusFournisseur = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    OnStatusRunOnMac = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                    OnStatusToolName = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    OnStatusSerialNumber = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                    OnStatusRequestedToolId = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                    OnStatusRequestedToolName = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    OnStatusRequestedCheckStarted = table.Column<System.DateTime>(type: "TEXT", nullable: true),
                    OnStatusRequestedCheckStartTime = table.Column<System.DateTime>(type: "TEXT", nullable: true),
                    OnStatusRequestedLastCheckComplete = table.Column<System.DateTime>(type: "TEXT", nullable: true),
                    OnStatusRequestedWasCanceled = table.Column<bool>(type: "INTEGER", nullable: true),
                    OnStatusRequestedLastCheckFailure = table.Column<System.DateTime>(type: "TEXT", nullable: true),
                    OnStatusRequestedLastCheckFailureIsComplete = table.Column<bool>(type: "INTEGER", nullable: true),
                    OnStatusRequestedLastCheckFailureIsCompleteTotalMilliseconds = table.Column<long>(type: "INTEGER", nullable: true),
                    OnStatusRequestedLastCheckFailureIsCanceled = table.Column<bool>(type: "INTEGER", nullable: true),
                    OnStatusRequestedLastCheckFailureLogText = table.Column<string>(type: "TEXT", maxLength: 4096, nullable: true),
                    OnStatusRequestedLatestWhile = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    OnStatusRequestedWhile = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    OnStatusRequestedWhileState = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    OnStatusRequestedCustomer = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    OnStatusRequestedLastCheckFailureLogTextIsErrorMessage = table.Column<string>(type: "TEXT", maxLength: 32768, nullable: true),
                    OnStatusRequestedStatus = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                    OnStatusRequestedManagedBy = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    OnStatusRequestedPercentComplete = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    OnStatusRequestedMessage = table.Column<string>(type: "TEXT", maxLength: 2048, nullable: true),
                    ErrorMessage = table.Column<string>(type: "TEXT", maxLength: 2048, nullable: false),
                    LastError = table.Column<string>(type: "TEXT", maxLength: 2048, nullable: false),
                    OnStatusRequestedJobSettings = table.Column<string>(type: "TEXT", maxLength: 4096, nullable: true),
                    OnStatusUpdatedUtc = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    LockErrorMessage = table.Column<string>(type: "TEXT", maxLength: 2048, nullable: false),
                    NextCooldownUntil = table.Column<System.DateTime>(type: "TEXT", nullable: true),
                    ServerSerialNumber = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                    ServerSupplier = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    ServerCustomer = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    ServerBarcodePrefix = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    ServerJobTitle = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    ServerDateAdded = table.Column<System.DateTime>(type: "TEXT", nullable: true),
                    ServerDateModified = table.Column<System.DateTime>(type: "TEXT", nullable: true),
                    WorkingCompleteResultId = table.Column<int>(type: "INTEGER", nullable: true),
                    OnStatusRequestedRunLogId = table.Column<int>(type: "INTEGER", nullable: true),
                    OnStatusRequestedRunLogError = table.Column<string>(type: "TEXT", maxLength: 2048, nullable: true)
                },
                constraints: table =>
                {
                    // Only Id is a key. ServerComparisonId has no unique index in this migration,
                    // so two rows may carry the same server comparison id.
                    table.PrimaryKey("PK_CompoundComparisons", x => x.Id);
                });

            // Comparison keeps unprefixed columns and a matching set of B_-prefixed columns side
            // by side in one row. DeratePercent is INTEGER here, while the column of the same name
            // in ComparisonStorage is REAL. The required DateTime columns, such as SyncDateTime
            // and EnableUpdated, have no default. When the entity property was never set, EF Core
            // writes DateTime.MinValue into them rather than leaving them null.
            migrationBuilder.CreateTable(
                name: "Comparison",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ToolAMidSerialNumber = table.Column<string>(type: "TEXT", nullable: false),
                    B_RecordedWhere = table.Column<string>(type: "TEXT", nullable: false),
                    B_RecordedWhen = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    SourceRecordedWhere = table.Column<string>(type: "TEXT", nullable: false),
                    SourceRecordedWhen = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    ServerRecordedSourceName = table.Column<string>(type: "TEXT", nullable: true),
                    B_WhenDecodedTime = table.Column<System.DateTime>(type: "TEXT", nullable: true),
                    BarcodePrefix = table.Column<string>(type: "TEXT", nullable: false),
                    BarcodeSuffix = table.Column<string>(type: "TEXT", nullable: true),
                    B_Prefix = table.Column<string>(type: "TEXT", nullable: false),
                    B_Suffix = table.Column<string>(type: "TEXT", nullable: true),
                    EnableUpdated = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    B_SerialNumber = table.Column<string>(type: "TEXT", nullable: false),
                    B_Updated = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    DeratePercent = table.Column<int>(type: "INTEGER", nullable: false),
                    Comparable = table.Column<bool>(type: "INTEGER", nullable: false),
                    SyncDateTime = table.Column<System.DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Only the generated Id is unique. ToolAMidSerialNumber and B_SerialNumber may
                    // repeat across rows.
                    table.PrimaryKey("PK_Comparison", x => x.Id);
                });

            // ComparisonStorage is a wide, flat row: A_-prefixed measurement and job fields next
            // to barcode, serial and derate fields. ComparisonId links a row to a comparison by
            // value only. No foreign key is declared, so deleting a Comparison row leaves its
            // storage rows in place, and IX_ComparisonStorage_ComparisonId is what keeps lookups
            // by it fast. A_ToJSON1 to A_ToJSON3, A_AccountingOptions and A_DevicesOff are
            // nullable, while A_Pin5, A_MECD and A_Pins are required strings.
            migrationBuilder.CreateTable(
                name: "ComparisonStorage",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ComparisonId = table.Column<int>(type: "INTEGER", nullable: false),
                    B_BarcodePrefix = table.Column<string>(type: "TEXT", nullable: false),
                    B_BarcodeSuffix = table.Column<string>(type: "TEXT", nullable: true),
                    A_RecordedWhere = table.Column<string>(type: "TEXT", nullable: true),
                    A_RecordedWhen = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    A_RecordedWhenShortTime = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    A_RecordedWhenLongTime = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    A_JobTitle = table.Column<string>(type: "TEXT", nullable: true),
                    A_CustomerAsset = table.Column<string>(type: "TEXT", nullable: true),
                    A_EngineerCode = table.Column<string>(type: "TEXT", nullable: true),
                    A_ProductionPlanningCode = table.Column<string>(type: "TEXT", nullable: true),
                    A_SourceSystemCode = table.Column<string>(type: "TEXT", nullable: true),
                    A_CDCCode = table.Column<string>(type: "TEXT", nullable: true),
                    A_SummaryCode = table.Column<string>(type: "TEXT", nullable: true),
                    A_Color = table.Column<string>(type: "TEXT", nullable: true),
                    A_BookedIn = table.Column<bool>(type: "INTEGER", nullable: false),
                    A_BookInTime = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    A_StrainType = table.Column<int>(type: "INTEGER", nullable: false),
                    A_StrainTemperature = table.Column<double>(type: "REAL", nullable: false),
                    A_Fluid = table.Column<string>(type: "TEXT", nullable: true),
                    A_FluidDensityPrimary = table.Column<double>(type: "REAL", nullable: false),
                    A_FluidDensityBackup = table.Column<bool>(type: "INTEGER", nullable: false),
                    A_Pressure3 = table.Column<string>(type: "TEXT", nullable: true),
                    A_Pressure5 = table.Column<string>(type: "TEXT", nullable: true),
                    A_PositionMap = table.Column<string>(type: "TEXT", nullable: true),
                    A_PreviousLocations = table.Column<string>(type: "TEXT", nullable: true),
                    A_PinConditionRatingChecked = table.Column<bool>(type: "INTEGER", nullable: false),
                    A_PinVisuallyUnserviceable = table.Column<bool>(type: "INTEGER", nullable: false),
                    A_SteelType = table.Column<int>(type: "INTEGER", nullable: false),
                    A_Nominal409OD = table.Column<double>(type: "REAL", nullable: false),
                    A_CatchHook = table.Column<double>(type: "REAL", nullable: false),
                    A_PadOD = table.Column<double>(type: "REAL", nullable: false),
                    A_Roundness50 = table.Column<double>(type: "REAL", nullable: false),
                    A_Roundness72 = table.Column<double>(type: "REAL", nullable: false),
                    A_AllowedWear = table.Column<double>(type: "REAL", nullable: false),
                    A_Pin5 = table.Column<string>(type: "TEXT", nullable: false),
                    A_MECD = table.Column<string>(type: "TEXT", nullable: false),
                    A_Pins = table.Column<string>(type: "TEXT", nullable: false),
                    A_SharpnessFactor = table.Column<double>(type: "REAL", nullable: false),
                    A_SerialCommPort = table.Column<int>(type: "INTEGER", nullable: false),
                    A_HoistingLoad = table.Column<double>(type: "REAL", nullable: false),
                    A_PumpingLoad = table.Column<double>(type: "REAL", nullable: false),
                    A_RatedSpeed = table.Column<double>(type: "REAL", nullable: false),
                    A_H5CatchHook = table.Column<double>(type: "REAL", nullable: false),
                    A_ThreadLength = table.Column<double>(type: "REAL", nullable: false),
                    A_Min72Hours = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    A_MEC = table.Column<double>(type: "REAL", nullable: false),
                    A_TmServiceTorqueStatus = table.Column<double>(type: "REAL", nullable: false),
                    A_ServiceTorqueTemp100A = table.Column<double>(type: "REAL", nullable: false),
                    A_ServiceTorqueTemp90A = table.Column<double>(type: "REAL", nullable: false),
                    A_ServiceTorqueTempA = table.Column<double>(type: "REAL", nullable: false),
                    A_ServiceTorque100 = table.Column<double>(type: "REAL", nullable: false),
                    A_SensorRating = table.Column<double>(type: "REAL", nullable: false),
                    A_ThreadPresent = table.Column<bool>(type: "INTEGER", nullable: false),
                    A_ExpiryDays = table.Column<double>(type: "REAL", nullable: false),
                    A_SWL = table.Column<double>(type: "REAL", nullable: false),
                    A_NDT = table.Column<double>(type: "REAL", nullable: false),
                    A_TorqueTolerance = table.Column<double>(type: "REAL", nullable: false),
                    A_StretchTarget = table.Column<double>(type: "REAL", nullable: false),
                    A_SwivelLength = table.Column<double>(type: "REAL", nullable: false),
                    A_OptimalPM = table.Column<double>(type: "REAL", nullable: false),
                    A_OptimalM = table.Column<double>(type: "REAL", nullable: false),
                    A_OptimalUsages = table.Column<int>(type: "INTEGER", nullable: false),
                    A_DataUsed = table.Column<double>(type: "REAL", nullable: false),
                    A_DataStored = table.Column<double>(type: "REAL", nullable: false),
                    A_KnowsHeatSensitivity = table.Column<bool>(type: "INTEGER", nullable: false),
                    A_KelvinSensitivity = table.Column<double>(type: "REAL", nullable: false),
                    A_MaxRotation = table.Column<double>(type: "REAL", nullable: false),
                    A_MaxRotationOptimal = table.Column<double>(type: "REAL", nullable: false),
                    A_MinRotation = table.Column<double>(type: "REAL", nullable: false),
                    A_MinRotationOptimal = table.Column<double>(type: "REAL", nullable: false),
                    A_PolarityThreshold = table.Column<double>(type: "REAL", nullable: false),
                    A_IntegrationTime = table.Column<double>(type: "REAL", nullable: false),
                    A_AccountingOptions = table.Column<string>(type: "TEXT", nullable: true),
                    A_DoubleRigScreens = table.Column<int>(type: "INTEGER", nullable: false),
                    A_ToJSON1 = table.Column<string>(type: "TEXT", nullable: true),
                    A_ToJSON2 = table.Column<string>(type: "TEXT", nullable: true),
                    A_ToJSON3 = table.Column<string>(type: "TEXT", nullable: true),
                    A_ThreadPack = table.Column<double>(type: "REAL", nullable: false),
                    A_DevicesOff = table.Column<string>(type: "TEXT", nullable: true),
                    A_ServiceTorqueTemp90 = table.Column<double>(type: "REAL", nullable: false),
                    A_ServiceTorqueTemp100 = table.Column<double>(type: "REAL", nullable: false),
                    BarcodePrefix = table.Column<string>(type: "TEXT", nullable: false),
                    BarcodeSuffix = table.Column<string>(type: "TEXT", nullable: true),
                    ToolAMidSerialNumber = table.Column<string>(type: "TEXT", nullable: false),
                    B_Prefix = table.Column<string>(type: "TEXT", nullable: false),
                    B_Suffix = table.Column<string>(type: "TEXT", nullable: true),
                    B_SerialNumber = table.Column<string>(type: "TEXT", nullable: false),
                    DeratePercent = table.Column<double>(type: "REAL", nullable: false),
                    SyncDateTime = table.Column<System.DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Rows are told apart only by their generated Id. Several rows may hold the
                    // same ComparisonId and serial values.
                    table.PrimaryKey("PK_ComparisonStorage", x => x.Id);
                });

            // Jobs is the principal table for three foreign keys created later in Up, from
            // Monitors, UsiJobs and UsiMonitors. That is why it is created before them and dropped
            // last in Down. Its key column is JobId rather than Id, and all three foreign keys
            // name JobId as their principal column. JobNumber is a required integer but is not
            // unique here, so two jobs may share a number; IX_Jobs_JobNumber only speeds up
            // lookups.
            migrationBuilder.CreateTable(
                name: "Jobs",
                columns: table => new
                {
                    JobId = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    JobName = table.Column<string>(type: "TEXT", nullable: true),
                    Location = table.Column<string>(type: "TEXT", nullable: true),
                    Customer = table.Column<string>(type: "TEXT", nullable: false),
                    DateAdded = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    DateModified = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    SubmittedBy = table.Column<string>(type: "TEXT", nullable: true),
                    JobNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    JobFrom = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    JobTo = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    JobType = table.Column<string>(type: "TEXT", nullable: true),
                    ManagedByName = table.Column<string>(type: "TEXT", nullable: false),
                    ManagedByUsername = table.Column<string>(type: "TEXT", nullable: false),
                    IsRoi = table.Column<bool>(type: "INTEGER", nullable: false),
                    DisableBookIn = table.Column<bool>(type: "INTEGER", nullable: false),
                    NoToolAuth = table.Column<bool>(type: "INTEGER", nullable: false),
                    Fournisseur = table.Column<string>(type: "TEXT", nullable: false),
                    LocationSet = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    OfficeComments = table.Column<string>(type: "TEXT", nullable: true),
                    PublicComments = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The primary key is JobId, so the autoincrement annotation above applies to
                    // it and each new job gets the next generated JobId.
                    table.PrimaryKey("PK_Jobs", x => x.JobId);
                });

            // JobChecks records one check against a job. CheckStart, CheckComplete and CreatedAt
            // are all required timestamps, and CheckCompleted is a separate bool, so a row saved
            // before completion still has to hold some CheckComplete value. JobId refers to a job
            // by value only, with no foreign key, so deleting a job does not cascade here as it
            // does for Monitors. WhileSN is an INTEGER, while ToolSerialNumber is TEXT.
            migrationBuilder.CreateTable(
                name: "JobChecks",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CheckStart = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    CheckComplete = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    JobId = table.Column<int>(type: "INTEGER", nullable: false),
                    Username = table.Column<string>(type: "TEXT", nullable: false),
                    RemoteServer = table.Column<string>(type: "TEXT", nullable: false),
                    WhileMethod = table.Column<string>(type: "TEXT", nullable: false),
                    WhileSN = table.Column<int>(type: "INTEGER", nullable: false),
                    Found = table.Column<bool>(type: "INTEGER", nullable: false),
                    HasError = table.Column<bool>(type: "INTEGER", nullable: false),
                    CheckCompleted = table.Column<bool>(type: "INTEGER", nullable: false),
                    TotalMidsAdded = table.Column<int>(type: "INTEGER", nullable: false),
                    ToolSerialNumber = table.Column<string>(type: "TEXT", nullable: false),
                    ToolProblems = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // No index besides the primary key is created for JobChecks, so a lookup by
                    // JobId or ToolSerialNumber scans the table.
                    table.PrimaryKey("PK_JobChecks", x => x.Id);
                });

            // Leakage has no generated id. A row is identified by the pair of Mac and StorageKeys,
            // declared below as a composite primary key. FomsChecksum is the only nullable column,
            // and Updated is required on every insert.
            migrationBuilder.CreateTable(
                name: "Leakage",
                columns: table => new
                {
                    Mac = table.Column<string>(type: "TEXT", nullable: false),
                    StorageKeys = table.Column<string>(type: "TEXT", nullable: false),
                    FomsChecksum = table.Column<string>(type: "TEXT", nullable: true),
                    Updated = table.Column<System.DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The key is ordered Mac then StorageKeys. Its backing index can therefore
                    // also serve lookups by Mac alone, but not by StorageKeys alone. Inserting a
                    // second row with the same pair fails with a uniqueness error, which includes
                    // the pair used by the seed row inserted later in Up.
                    table.PrimaryKey("PK_Leakage", x => new { x.Mac, x.StorageKeys });
                });

            // Locations is keyed by the integer Number, not by the Location text, so two rows may
            // share a Location name but never a Number. BayLocations, DiskLocations and Notes are
            // required strings. Most contact and fuel-card text columns are nullable.
            // FuelCardStationId is a required integer, so a row without a station still needs some
            // number there.
            migrationBuilder.CreateTable(
                name: "Locations",
                columns: table => new
                {
                    Location = table.Column<string>(type: "TEXT", nullable: false),
                    Supervisor = table.Column<string>(type: "TEXT", nullable: true),
                    Url = table.Column<string>(type: "TEXT", nullable: true),
                    DownAtAberdeenDate = table.Column<string>(type: "TEXT", nullable: false),
                    Number = table.Column<int>(type: "INTEGER", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: false),
                    BayLocations = table.Column<string>(type: "TEXT", nullable: false),
                    DiskLocations = table.Column<string>(type: "TEXT", nullable: false),
                    MapLink = table.Column<string>(type: "TEXT", nullable: true),
                    VisitHomeLink = table.Column<string>(type: "TEXT", nullable: true),
                    Address = table.Column<string>(type: "TEXT", nullable: true),
                    Phone = table.Column<string>(type: "TEXT", nullable: true),
                    ClosestShipping = table.Column<string>(type: "TEXT", nullable: true),
                    ClosestShippingDirectionsToShops = table.Column<string>(type: "TEXT", nullable: true),
                    FuelCardStationName = table.Column<string>(type: "TEXT", nullable: true),
                    FuelCardStationId = table.Column<int>(type: "INTEGER", nullable: false),
                    FuelCardStationSudLink = table.Column<string>(type: "TEXT", nullable: true),
                    FuelCardDirectionsToGarage = table.Column<string>(type: "TEXT", nullable: true),
                    Qr = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Changing the key from Number to another column would change which rows count
                    // as duplicates. Under this key, two rows with the same Number collide
                    // whatever their Location text.
                    table.PrimaryKey("PK_Locations", x => x.Number);
                });

            // Monitors belongs to a job through JobId, which the cascading foreign key below
            // enforces. MaximumTorque is an INTEGER, while CurrentTorque and CurrentSpeed are
            // REAL, so comparisons between them mix integer and floating values. Serial, Mac, Ip,
            // SystemType, FriendlyName, SystemName, Version and StartChecksNG are required text,
            // so a monitor row cannot be saved until all of them have values. Running, UnitStage
            // and the gauge and sleeve names may be null.
            migrationBuilder.CreateTable(
                name: "Monitors",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    JobId = table.Column<int>(type: "INTEGER", nullable: false),
                    CurrentSpeed = table.Column<double>(type: "REAL", nullable: false),
                    CurrentTorque = table.Column<double>(type: "REAL", nullable: false),
                    Available = table.Column<bool>(type: "INTEGER", nullable: false),
                    Unavailable = table.Column<bool>(type: "INTEGER", nullable: false),
                    Comparing = table.Column<double>(type: "REAL", nullable: false),
                    ComparisonCustomer = table.Column<string>(type: "TEXT", nullable: true),
                    GaugeFacing = table.Column<string>(type: "TEXT", nullable: true),
                    GaugeType = table.Column<int>(type: "INTEGER", nullable: false),
                    SleeveP1 = table.Column<string>(type: "TEXT", nullable: true),
                    SleeveSlots = table.Column<int>(type: "INTEGER", nullable: false),
                    SwivelHubName = table.Column<string>(type: "TEXT", nullable: true),
                    Serial = table.Column<string>(type: "TEXT", nullable: false),
                    Mac = table.Column<string>(type: "TEXT", nullable: false),
                    Ip = table.Column<string>(type: "TEXT", nullable: false),
                    Wired = table.Column<bool>(type: "INTEGER", nullable: false),
                    SystemType = table.Column<string>(type: "TEXT", nullable: false),
                    FriendlyName = table.Column<string>(type: "TEXT", nullable: false),
                    SystemName = table.Column<string>(type: "TEXT", nullable: false),
                    MaximumTorque = table.Column<int>(type: "INTEGER", nullable: false),
                    Version = table.Column<string>(type: "TEXT", nullable: false),
                    StartChecks = table.Column<bool>(type: "INTEGER", nullable: false),
                    StartChecksNG = table.Column<string>(type: "TEXT", nullable: false),
                    StartChecksPlayError = table.Column<bool>(type: "INTEGER", nullable: false),
                    StartChecksPlayErrorMessage = table.Column<string>(type: "TEXT", nullable: true),
                    Problem = table.Column<bool>(type: "INTEGER", nullable: false),
                    MasterSlave = table.Column<int>(type: "INTEGER", nullable: false),
                    Solo = table.Column<bool>(type: "INTEGER", nullable: false),
                    Done = table.Column<bool>(type: "INTEGER", nullable: false),
                    Found = table.Column<bool>(type: "INTEGER", nullable: false),
                    Running = table.Column<string>(type: "TEXT", nullable: true),
                    Crashed = table.Column<bool>(type: "INTEGER", nullable: false),
                    UnitStage = table.Column<string>(type: "TEXT", nullable: true),
                    Torque = table.Column<bool>(type: "INTEGER", nullable: false),
                    Rotation = table.Column<bool>(type: "INTEGER", nullable: false),
                    SleeveChange = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Id is the only unique column. Neither Mac nor Serial is unique, here or in
                    // the indexes below.
                    table.PrimaryKey("PK_Monitors", x => x.Id);
                    // With ReferentialAction.Cascade, deleting a Jobs row also deletes every
                    // Monitors row with a matching JobId, provided SQLite foreign-key enforcement
                    // is on for the connection. Under the same condition, an insert whose JobId
                    // matches no job is rejected. For example, deleting job 7 removes all monitors
                    // whose JobId is 7 in the same statement.
                    table.ForeignKey(
                        name: "FK_Monitors_Jobs_JobId",
                        column: x => x.JobId,
                        principalTable: "Jobs",
                        principalColumn: "JobId",
                        onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
                });

            // MonitorToolSettings rows are keyed by a generated Id. The ToolType and SerialNumber
            // pair gets a composite index below, which speeds lookups but does not make the pair
            // unique. NextCheckDate and ExpiryDays are stored as TEXT, not as a date or a number,
            // so SQL comparisons on them compare strings; for example, '9' sorts after '10'. Tag
            // and SleeveSizes are the only nullable columns.
            migrationBuilder.CreateTable(
                name: "MonitorToolSettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    MacAddress = table.Column<string>(type: "TEXT", nullable: false),
                    ToolType = table.Column<string>(type: "TEXT", nullable: false),
                    SerialNumber = table.Column<string>(type: "TEXT", nullable: false),
                    CheckFrequency = table.Column<int>(type: "INTEGER", nullable: false),
                    MonitorRequired = table.Column<bool>(type: "INTEGER", nullable: false),
                    DateStarted = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    AlertDate = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    ResetDateUsed = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    NextCheckDate = table.Column<string>(type: "TEXT", nullable: false),
                    LastCheck = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    ResetUsed = table.Column<int>(type: "INTEGER", nullable: false),
                    UsesSetDate = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    ExpiryDays = table.Column<string>(type: "TEXT", nullable: false),
                    ResetUses = table.Column<int>(type: "INTEGER", nullable: false),
                    EmailUpdates = table.Column<bool>(type: "INTEGER", nullable: false),
                    Enabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    Comments = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    Summary = table.Column<string>(type: "TEXT", nullable: false),
                    Units = table.Column<string>(type: "TEXT", nullable: false),
                    OnAlert = table.Column<string>(type: "TEXT", nullable: false),
                    Updated = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    Tag = table.Column<string>(type: "TEXT", nullable: true),
                    Delayed = table.Column<bool>(type: "INTEGER", nullable: false),
                    DelayedDays = table.Column<int>(type: "INTEGER", nullable: false),
                    DelayedType = table.Column<int>(type: "INTEGER", nullable: false),
                    SleeveSizes = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Only Id is unique. Matching a settings row to a tool goes through ToolType
                    // and SerialNumber values, which nothing here keeps unique.
                    table.PrimaryKey("PK_MonitorToolSettings", x => x.Id);
                });

            // NexLog requires Severity, SourceContext, TimeStamp and Json as text. It also stores
            // the time split into nullable Year, Month, Day, Hour and Minute integers and a REAL
            // Second, which can keep fractional seconds. Holding the parts as columns lets date
            // filters seek on integer indexes instead of parsing TimeStamp. Rows that leave a part
            // null never match a filter on that part. Mac is nullable, so an entry need not name a
            // device.
            migrationBuilder.CreateTable(
                name: "NexLog",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Severity = table.Column<string>(type: "TEXT", nullable: false),
                    SourceContext = table.Column<string>(type: "TEXT", nullable: false),
                    TimeStamp = table.Column<string>(type: "TEXT", nullable: false),
                    Json = table.Column<string>(type: "TEXT", nullable: false),
                    Mac = table.Column<string>(type: "TEXT", nullable: true),
                    Year = table.Column<int>(type: "INTEGER", nullable: true),
                    Month = table.Column<int>(type: "INTEGER", nullable: true),
                    Day = table.Column<int>(type: "INTEGER", nullable: true),
                    Hour = table.Column<int>(type: "INTEGER", nullable: true),
                    Minute = table.Column<int>(type: "INTEGER", nullable: true),
                    Second = table.Column<double>(type: "REAL", nullable: true)
                },
                constraints: table =>
                {
                    // Id is the only key. Many rows per Day or per Mac are expected, which the
                    // non-unique indexes below allow.
                    table.PrimaryKey("PK_NexLog", x => x.Id);
                });

            // Every column here is NOT NULL, including the ResponseStatusCode and NcUserId
            // integers and the SuccessAt timestamp, so each log row must carry all of them. The
            // maxLength figures are not enforced by SQLite. LocationJobNumber is stored as text,
            // while Jobs.JobNumber is an integer, so the two are compared as different types.
            migrationBuilder.CreateTable(
                name: "OnlineConnectLogs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Username = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    MacAddress = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    ServerUrl = table.Column<string>(type: "TEXT", maxLength: 1024, nullable: false),
                    Platform = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    Version = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    Result = table.Column<string>(type: "TEXT", maxLength: 512, nullable: false),
                    ResponseStatusCode = table.Column<int>(type: "INTEGER", nullable: false),
                    Location = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    LocationJobName = table.Column<string>(type: "TEXT", maxLength: 512, nullable: false),
                    ManagerUserName = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    NcUserId = table.Column<int>(type: "INTEGER", nullable: false),
                    LocationJobNumber = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    SuccessfulFail = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    SuccessAt = table.Column<System.DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Only the generated Id is unique. Repeated connections by the same user
                    // produce separate rows.
                    table.PrimaryKey("PK_OnlineConnectLogs", x => x.Id);
                });

            // Every column is required here as well. ComparisonId holds a comparison id by value
            // only, with no foreign key, so deleting a comparison leaves these log rows in place.
            // The indexes below cover ComparisonId and DateAdded.
            migrationBuilder.CreateTable(
                name: "OnlineEndCompareLogs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Location = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    SerialNumberFrom = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    SerialNumber = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    DateAdded = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    Version = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    ComparisonId = table.Column<int>(type: "INTEGER", nullable: false),
                    SuccessfulFail = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    Result = table.Column<string>(type: "TEXT", maxLength: 512, nullable: false),
                    ErrorMessage = table.Column<string>(type: "TEXT", maxLength: 2048, nullable: false),
                    Username = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    DateModified = table.Column<System.DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Rows are told apart only by Id. Several log entries may name the same
                    // ComparisonId and SerialNumber.
                    table.PrimaryKey("PK_OnlineEndCompareLogs", x => x.Id);
                });

            // PingChecks has no separate id: each row is keyed by its own DateTime. Two results
            // stored with exactly the same timestamp cannot coexist, and the second insert fails.
            // Every other column is a required bool holding one pass or fail flag.
            migrationBuilder.CreateTable(
                name: "PingChecks",
                columns: table => new
                {
                    DateTime = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    Google8888 = table.Column<bool>(type: "INTEGER", nullable: false),
                    ServerConnect = table.Column<bool>(type: "INTEGER", nullable: false),
                    ServerConnect8080 = table.Column<bool>(type: "INTEGER", nullable: false),
                    Fournisseur = table.Column<bool>(type: "INTEGER", nullable: false),
                    ServerOnlineCheck = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // With DateTime as the key and TEXT storage, key order matches time order,
                    // because EF Core's SQLite provider writes DateTime values in one fixed,
                    // year-first format.
                    table.PrimaryKey("PK_PingChecks", x => x.DateTime);
                });

            // Pos is keyed by Address, so each address text must be present and unique. Postcode
            // and Company are required but may repeat. Imageb64 is a required TEXT column, like
            // most others here. Style is the only nullable column. Number is a required integer
            // but not a key, so two rows may share a Number.
            migrationBuilder.CreateTable(
                name: "Pos",
                columns: table => new
                {
                    Postcode = table.Column<string>(type: "TEXT", nullable: false),
                    Company = table.Column<string>(type: "TEXT", nullable: false),
                    Address = table.Column<string>(type: "TEXT", nullable: false),
                    Imageb64 = table.Column<string>(type: "TEXT", nullable: false),
                    OpeningHoursWeek = table.Column<string>(type: "TEXT", nullable: false),
                    OpeningHoursWeekend = table.Column<string>(type: "TEXT", nullable: false),
                    Style = table.Column<string>(type: "TEXT", nullable: true),
                    Phone = table.Column<string>(type: "TEXT", nullable: false),
                    Email = table.Column<string>(type: "TEXT", nullable: false),
                    Url = table.Column<string>(type: "TEXT", nullable: false),
                    BayLocations = table.Column<string>(type: "TEXT", nullable: false),
                    DiskLocations = table.Column<string>(type: "TEXT", nullable: false),
                    Weight = table.Column<string>(type: "TEXT", nullable: false),
                    Priority = table.Column<string>(type: "TEXT", nullable: false),
                    Shops = table.Column<string>(type: "TEXT", nullable: false),
                    Pos24hr = table.Column<string>(type: "TEXT", nullable: false),
                    Supervisor = table.Column<string>(type: "TEXT", nullable: false),
                    PreOrder = table.Column<bool>(type: "INTEGER", nullable: false),
                    PreApproved = table.Column<bool>(type: "INTEGER", nullable: false),
                    Recollect = table.Column<bool>(type: "INTEGER", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: false),
                    Number = table.Column<int>(type: "INTEGER", nullable: false),
                    Ts = table.Column<bool>(type: "INTEGER", nullable: false),
                    Surface = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Under this key, two Pos rows with the same Address but different Postcode or
                    // Company collide. Moving the key to another column would change which rows
                    // count as duplicates.
                    table.PrimaryKey("PK_Pos", x => x.Address);
                });

            // RunLogs holds both CompareId and ComparisonId as required integers with no foreign
            // keys. The indexes below cover CompareId and Mac but not ComparisonId. CurrentTorque
            // is an INTEGER here but a REAL in Monitors. StartedWhen is the only nullable column,
            // while ErrorMessage is required and needs a value even for a run with no error.
            migrationBuilder.CreateTable(
                name: "RunLogs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompareId = table.Column<int>(type: "INTEGER", nullable: false),
                    ComparisonId = table.Column<int>(type: "INTEGER", nullable: false),
                    Mac = table.Column<string>(type: "TEXT", nullable: false),
                    Username = table.Column<string>(type: "TEXT", nullable: false),
                    WhileMethod = table.Column<string>(type: "TEXT", nullable: false),
                    WhileSN = table.Column<int>(type: "INTEGER", nullable: false),
                    CurrentTorque = table.Column<int>(type: "INTEGER", nullable: false),
                    ErrorMessage = table.Column<string>(type: "TEXT", nullable: false),
                    Done = table.Column<bool>(type: "INTEGER", nullable: false),
                    StartedWhen = table.Column<System.DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Id alone is unique, so one CompareId can have many RunLogs rows.
                    table.PrimaryKey("PK_RunLogs", x => x.Id);
                });

            // Saved uses the same key shape as Leakage, Mac then StorageKeys. Every payload column
            // is nullable and only Updated is required. Inserting a row whose Mac and StorageKeys
            // match an existing row fails, so changing a saved entry means updating the row with
            // that pair rather than inserting a new one.
            migrationBuilder.CreateTable(
                name: "Saved",
                columns: table => new
                {
                    Mac = table.Column<string>(type: "TEXT", nullable: false),
                    StorageKeys = table.Column<string>(type: "TEXT", nullable: false),
                    PublicJob = table.Column<string>(type: "TEXT", nullable: true),
                    JobOffice = table.Column<string>(type: "TEXT", nullable: true),
                    LogFiles = table.Column<string>(type: "TEXT", nullable: true),
                    NexSettings = table.Column<string>(type: "TEXT", nullable: true),
                    JobSettings = table.Column<string>(type: "TEXT", nullable: true),
                    V1ConLogFile = table.Column<string>(type: "TEXT", nullable: true),
                    V2ConLogFile = table.Column<string>(type: "TEXT", nullable: true),
                    Updated = table.Column<System.DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // As with Leakage, the key's backing index also serves lookups by Mac alone,
                    // because Mac is its first column.
                    table.PrimaryKey("PK_Saved", x => new { x.Mac, x.StorageKeys });
                });

            // Settings uses lower-camel column names, unlike the other tables, so raw SQL and the
            // index below must spell them as written; SQLite compares identifiers
            // case-insensitively. Four NOT NULL columns carry a defaultValue:
            // closestRedDiskNumber, fileServerFolderPathNoNetwork, firstLaunchComplete and
            // hasFileServerNoNetwork. These defaults let the seed insert further down leave those
            // four columns out. Removing one of them without adding the column to the seed makes
            // that insert fail with a NOT NULL error.
            migrationBuilder.CreateTable(
                name: "Settings",
                columns: table => new
                {
                    id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    databasePath = table.Column<string>(type: "TEXT", nullable: false),
                    closestBayNumber = table.Column<string>(type: "TEXT", nullable: false),
                    closestRedDiskNumber = table.Column<int>(type: "INTEGER", nullable: false, defaultValue: 0),
                    databasePathNoNetwork = table.Column<string>(type: "TEXT", nullable: false),
                    fileServerFolderPath = table.Column<string>(type: "TEXT", nullable: false),
                    fileServerFolderPathNoNetwork = table.Column<string>(type: "TEXT", nullable: false, defaultValue: ""),
                    firstLaunchComplete = table.Column<bool>(type: "INTEGER", nullable: false, defaultValue: false),
                    fournisseur = table.Column<string>(type: "TEXT", nullable: false),
                    fournisseurLocation = table.Column<string>(type: "TEXT", nullable: false),
                    fournisseurNumber = table.Column<string>(type: "TEXT", nullable: false),
                    fournisseurNumberUSI = table.Column<int>(type: "INTEGER", nullable: false),
                    fournisseurPhone = table.Column<string>(type: "TEXT", nullable: false),
                    fournisseurScreen = table.Column<bool>(type: "INTEGER", nullable: false),
                    hasDB = table.Column<bool>(type: "INTEGER", nullable: false),
                    hasDBnoNetwork = table.Column<bool>(type: "INTEGER", nullable: false),
                    hasFileServer = table.Column<bool>(type: "INTEGER", nullable: false),
                    hasFileServerNoNetwork = table.Column<bool>(type: "INTEGER", nullable: false, defaultValue: false),
                    licenseKey = table.Column<string>(type: "TEXT", nullable: true),
                    locationDetails = table.Column<string>(type: "TEXT", nullable: false),
                    locationType = table.Column<int>(type: "INTEGER", nullable: false),
                    logoText = table.Column<string>(type: "TEXT", nullable: true),
                    noTrayYellow = table.Column<bool>(type: "INTEGER", nullable: false),
                    offlineScreen = table.Column<bool>(type: "INTEGER", nullable: false),
                    offlineStatus = table.Column<string>(type: "TEXT", nullable: false),
                    onlineScreen = table.Column<bool>(type: "INTEGER", nullable: false),
                    onlineStatus = table.Column<string>(type: "TEXT", nullable: false),
                    productCodes = table.Column<string>(type: "TEXT", nullable: false),
                    serverUrl = table.Column<string>(type: "TEXT", nullable: false),
                    showCheckDebugLogs = table.Column<bool>(type: "INTEGER", nullable: false),
                    skipMenuFromTray = table.Column<bool>(type: "INTEGER", nullable: false),
                    startCheckOnLoad = table.Column<bool>(type: "INTEGER", nullable: false),
                    startFromBootup = table.Column<bool>(type: "INTEGER", nullable: false),
                    usiNumbers = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The key is the lower-case id column. The seed row writes id 1 explicitly,
                    // and with AUTOINCREMENT SQLite then generates any later ids above it.
                    table.PrimaryKey("PK_Settings", x => x.id);
                });

            // Every column in Tool is NOT NULL and none has a default. For numeric and bool
            // columns, EF Core writes 0 or false when the property was never set. A required
            // string left null makes the insert fail, so all string columns (ToolFolder,
            // ArchiveReason, WhereWhy, LibraryLocation and so on) need a value, even an empty one,
            // before a Tool row can be saved.
            migrationBuilder.CreateTable(
                name: "Tool",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    DateModified = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    Cost = table.Column<double>(type: "REAL", nullable: false),
                    JobNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    JobName = table.Column<string>(type: "TEXT", nullable: false),
                    ManagedByName = table.Column<string>(type: "TEXT", nullable: false),
                    ManagedByUsername = table.Column<string>(type: "TEXT", nullable: false),
                    ManagedByCompany = table.Column<string>(type: "TEXT", nullable: false),
                    ToolFolder = table.Column<string>(type: "TEXT", nullable: false),
                    ToolSeen = table.Column<bool>(type: "INTEGER", nullable: false),
                    ToolType = table.Column<string>(type: "TEXT", nullable: false),
                    IsDownhole = table.Column<bool>(type: "INTEGER", nullable: false),
                    Serialised = table.Column<bool>(type: "INTEGER", nullable: false),
                    Excluded = table.Column<bool>(type: "INTEGER", nullable: false),
                    CataloguedMidLength = table.Column<double>(type: "REAL", nullable: false),
                    CataloguedWeight = table.Column<double>(type: "REAL", nullable: false),
                    Customer = table.Column<string>(type: "TEXT", nullable: false),
                    PinsAreConfigurable = table.Column<bool>(type: "INTEGER", nullable: false),
                    Pin3DepthFromFace = table.Column<double>(type: "REAL", nullable: false),
                    Pin5DepthFromFace = table.Column<double>(type: "REAL", nullable: false),
                    UltrasonicWallThickness180 = table.Column<double>(type: "REAL", nullable: false),
                    UltrasonicWallThickness304 = table.Column<double>(type: "REAL", nullable: false),
                    UltrasonicWallThickness = table.Column<double>(type: "REAL", nullable: false),
                    ArchiveWallThicknessAtArchiveTime = table.Column<double>(type: "REAL", nullable: false),
                    MinimumWallThickness = table.Column<double>(type: "REAL", nullable: false),
                    ArchiveReason = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    IsUhtApproved = table.Column<bool>(type: "INTEGER", nullable: false),
                    Archived = table.Column<bool>(type: "INTEGER", nullable: false),
                    PreviouslySeen = table.Column<bool>(type: "INTEGER", nullable: false),
                    WhereWhy = table.Column<string>(type: "TEXT", nullable: false),
                    ToolName = table.Column<string>(type: "TEXT", nullable: false),
                    ExpectedAssemblyNumber = table.Column<string>(type: "TEXT", nullable: false),
                    DateAdded = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    AssemblyCode = table.Column<string>(type: "TEXT", nullable: false),
                    EngineerId = table.Column<int>(type: "INTEGER", nullable: false),
                    OnHireNumber = table.Column<int>(type: "INTEGER", nullable: false),
                    HighStarLength = table.Column<double>(type: "REAL", nullable: false),
                    HighStarLengthAnomaly = table.Column<bool>(type: "INTEGER", nullable: false),
                    Height = table.Column<double>(type: "REAL", nullable: false),
                    IsDatumStar = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsBranching = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsHighStar = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsLowStar = table.Column<bool>(type: "INTEGER", nullable: false),
                    Length = table.Column<double>(type: "REAL", nullable: false),
                    LibraryLocation = table.Column<string>(type: "TEXT", nullable: false),
                    LocalBayLocation = table.Column<string>(type: "TEXT", nullable: false),
                    LocalDiskLocation = table.Column<string>(type: "TEXT", nullable: false),
                    LowStarLength = table.Column<double>(type: "REAL", nullable: false),
                    LowStarLengthAnomaly = table.Column<bool>(type: "INTEGER", nullable: false),
                    MonitorMacAddress = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: false),
                    Star1Number = table.Column<int>(type: "INTEGER", nullable: false),
                    Star1Type = table.Column<string>(type: "TEXT", nullable: false),
                    StarLength = table.Column<double>(type: "REAL", nullable: false),
                    StarSeparationDistance = table.Column<double>(type: "REAL", nullable: false),
                    PinsOuterDiameter = table.Column<double>(type: "REAL", nullable: false),
                    ProductionWeight = table.Column<double>(type: "REAL", nullable: false),
                    RevisionDueInDays = table.Column<int>(type: "INTEGER", nullable: false),
                    SerialNumber = table.Column<string>(type: "TEXT", nullable: false),
                    SwivelLength = table.Column<double>(type: "REAL", nullable: false),
                    SerialDependentOHA = table.Column<int>(type: "INTEGER", nullable: false),
                    IsLowStarLengthAnomaly = table.Column<bool>(type: "INTEGER", nullable: false),
                    UsesNosePiece = table.Column<bool>(type: "INTEGER", nullable: false),
                    MudMotorBendHousingToBitPresent = table.Column<bool>(type: "INTEGER", nullable: false),
                    MudMotorBendHousingToBitLength = table.Column<double>(type: "REAL", nullable: false),
                    LbpPresent = table.Column<bool>(type: "INTEGER", nullable: false),
                    LbpLength = table.Column<double>(type: "REAL", nullable: false),
                    Lbp20To39PresentAndMeasured = table.Column<bool>(type: "INTEGER", nullable: false),
                    Lbp20To39Length = table.Column<double>(type: "REAL", nullable: false),
                    NdtOutOfDate = table.Column<double>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    // Id is the only unique column. SerialNumber and ExpectedAssemblyNumber repeat
                    // freely; the indexes below only speed up lookups by them.
                    table.PrimaryKey("PK_Tool", x => x.Id);
                });

            // ToolStatus is keyed directly by the SerialNumber text, so there is at most one
            // status row per serial, and updates must find the row by that serial. InLocationMac,
            // AddedToTool and every timestamp column are required. A new row therefore needs all
            // the maintenance dates, even when no maintenance has happened yet.
            migrationBuilder.CreateTable(
                name: "ToolStatus",
                columns: table => new
                {
                    SerialNumber = table.Column<string>(type: "TEXT", nullable: false),
                    InLocationMac = table.Column<string>(type: "TEXT", nullable: false),
                    InLocationUpdatedDateTime = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    AddedToTool = table.Column<bool>(type: "INTEGER", nullable: false),
                    AddedToToolDateTime = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    MaintenanceRequiredDateTime = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    MaintenanceRequiredLastChecked = table.Column<System.DateTime>(type: "TEXT", nullable: false),
                    MaintenanceRequiredLastResetDateTime = table.Column<System.DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Because the key is text, serials differing only in letter case or in leading
                    // zeros count as separate keys: '0042' and '42' are two rows.
                    table.PrimaryKey("PK_ToolStatus", x => x.SerialNumber);
                });

            // Visual is keyed by the text Key. Macs and PinPadClip are required strings, and
            // Updated is the only nullable column.
            migrationBuilder.CreateTable(
                name: "Visual",
                columns: table => new
                {
                    Key = table.Column<string>(type: "TEXT", nullable: false),
                    Macs = table.Column<string>(type: "TEXT", nullable: false),
                    PinPadClip = table.Column<string>(type: "TEXT", nullable: false),
                    Updated = table.Column<System.DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Key is TEXT, so '1' and '01' are different keys. Code that builds the key
                    // from a number must format it the same way each time.
                    table.PrimaryKey("PK_Visual", x => x.Key);
                });

            // Entries belong to a compound comparison through CompoundComparisonId. The table is
            // created after CompoundComparisons, so the foreign key below names a table that
            // already exists. Source is capped at 32 characters in the model, and
            // SelectedMonitorKey and ComponentName are required. SerialNumber, ConnectionSource
            // and ErrorMessage may be null.
            migrationBuilder.CreateTable(
                name: "CompoundComparisonEntries",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompoundComparisonId = table.Column<int>(type: "INTEGER", nullable: false),
                    Source = table.Column<string>(type: "TEXT", maxLength: 32, nullable: false),
                    ComponentName = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    SerialNumber = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                    SelectedMonitorKey = table.Column<string>(type: "TEXT", maxLength: 512, nullable: false),
                    ConnectionSource = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    ErrorMessage = table.Column<string>(type: "TEXT", maxLength: 2048, nullable: true)
                },
                constraints: table =>
                {
                    // Id is the only unique column, so a comparison may list the same
                    // ComponentName more than once.
                    table.PrimaryKey("PK_CompoundComparisonEntries", x => x.Id);
                    // Deleting a CompoundComparisons row cascades to all its entries when
                    // foreign-key enforcement is on, so code removing a comparison need not delete
                    // its entries first. An entry whose CompoundComparisonId matches no comparison
                    // is rejected under the same condition.
                    table.ForeignKey(
                        name: "FK_CompoundComparisonEntries_CompoundComparisons_CompoundComparisonId",
                        column: x => x.CompoundComparisonId,
                        principalTable: "CompoundComparisons",
                        principalColumn: "Id",
                        onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
                });

            // Tracked monitor entries point at CompoundComparisons through a column named
            // CompoundComparisonRecordId, not CompoundComparisonId as in the entries table, so a
            // query touching both child tables must use each table's own column. SortOrder is a
            // required integer with no uniqueness rule, so two entries of one comparison may share
            // a position. Kind is capped at 16 characters in the model.
            migrationBuilder.CreateTable(
                name: "CompoundTrackedMonitorEntries",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompoundComparisonRecordId = table.Column<int>(type: "INTEGER", nullable: false),
                    ComponentName = table.Column<string>(type: "TEXT", maxLength: 256, nullable: false),
                    MonitorKey = table.Column<string>(type: "TEXT", maxLength: 512, nullable: false),
                    SerialNumber = table.Column<string>(type: "TEXT", maxLength: 128, nullable: true),
                    ConnectionSource = table.Column<string>(type: "TEXT", maxLength: 512, nullable: true),
                    Kind = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                    SortOrder = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Only Id is unique. MonitorKey may repeat within one comparison.
                    table.PrimaryKey("PK_CompoundTrackedMonitorEntries", x => x.Id);
                    // Like the entries table, these rows are deleted together with their parent
                    // comparison when enforcement is on. A CompoundComparisonRecordId with no
                    // matching comparison is rejected.
                    table.ForeignKey(
                        name: "FK_CompoundTrackedMonitorEntries_CompoundComparisons_CompoundComparisonRecordId",
                        column: x => x.CompoundComparisonRecordId,
                        principalTable: "CompoundComparisons",
                        principalColumn: "Id",
                        onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
                });

            // UsiComparisons keeps CachedServerJson per component, tied to a parent comparison by
            // ParentComparisonId. Unlike UsiJobs and UsiMonitors, it has no foreign key, so the
            // parent id is not checked and nothing cascades when a comparison is deleted. Every
            // column is required, including CachedServerJson and LastSyncedAt.
            migrationBuilder.CreateTable(
                name: "UsiComparisons",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ParentComparisonId = table.Column<int>(type: "INTEGER", nullable: false),
                    Location = table.Column<string>(type: "TEXT", nullable: false),
                    ComponentName = table.Column<string>(type: "TEXT", nullable: false),
                    ComponentSerial = table.Column<string>(type: "TEXT", nullable: false),
                    CachedServerJson = table.Column<string>(type: "TEXT", nullable: false),
                    LastSyncedAt = table.Column<System.DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Id is the only key. Several rows may share a ParentComparisonId and
                    // ComponentSerial.
                    table.PrimaryKey("PK_UsiComparisons", x => x.Id);
                });

            // UsiJobs rows hang off a Jobs row through ParentJobId. Every column is required,
            // including SupervisorMac, CachedServerJson and LastSyncedAt.
            migrationBuilder.CreateTable(
                name: "UsiJobs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ParentJobId = table.Column<int>(type: "INTEGER", nullable: false),
                    Location = table.Column<string>(type: "TEXT", nullable: false),
                    JobName = table.Column<string>(type: "TEXT", nullable: false),
                    Customer = table.Column<string>(type: "TEXT", nullable: false),
                    SupervisorMac = table.Column<string>(type: "TEXT", nullable: false),
                    CachedServerJson = table.Column<string>(type: "TEXT", nullable: false),
                    LastSyncedAt = table.Column<System.DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Id is unique, but ParentJobId is not, so one job may have several UsiJobs
                    // rows.
                    table.PrimaryKey("PK_UsiJobs", x => x.Id);
                    // The foreign key names Jobs.JobId as its principal column, matching the key
                    // name Jobs uses. Cascade means removing a job also removes its UsiJobs rows,
                    // and a ParentJobId with no matching job is rejected while enforcement is on.
                    table.ForeignKey(
                        name: "FK_UsiJobs_Jobs_ParentJobId",
                        column: x => x.ParentJobId,
                        principalTable: "Jobs",
                        principalColumn: "JobId",
                        onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
                });

            // UsiMonitors also points at Jobs, not at Monitors, through ParentJobId. Its rows are
            // grouped per job and tied to a monitor only by the MonitorMac text value, which no
            // constraint checks against Monitors.Mac.
            migrationBuilder.CreateTable(
                name: "UsiMonitors",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ParentJobId = table.Column<int>(type: "INTEGER", nullable: false),
                    Location = table.Column<string>(type: "TEXT", nullable: false),
                    MonitorMac = table.Column<string>(type: "TEXT", nullable: false),
                    ComponentName = table.Column<string>(type: "TEXT", nullable: false),
                    ComponentSerial = table.Column<string>(type: "TEXT", nullable: false),
                    CachedServerJson = table.Column<string>(type: "TEXT", nullable: false),
                    LastSyncedAt = table.Column<System.DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Only Id is unique. Several rows may share one MonitorMac under the same job.
                    table.PrimaryKey("PK_UsiMonitors", x => x.Id);
                    // Cascades from Jobs like UsiJobs, so deleting one job removes matching rows
                    // from Monitors, UsiJobs and UsiMonitors in a single delete when enforcement
                    // is on.
                    table.ForeignKey(
                        name: "FK_UsiMonitors_Jobs_ParentJobId",
                        column: x => x.ParentJobId,
                        principalTable: "Jobs",
                        principalColumn: "JobId",
                        onDelete: Microsoft.EntityFrameworkCore.Migrations.ReferentialAction.Cascade);
                });

            // The seed row is written once, when Up runs, after Leakage exists. Its key pair must
            // not already be present, or the insert fails on the composite key. Updated is a
            // DateTime with Kind Unspecified, so no time-zone conversion is applied. FomsChecksum
            // is given as null, which its nullable column allows.
            migrationBuilder.InsertData(
                table: "Leakage",
                columns: new[] { "Mac", "StorageKeys", "Updated", "FomsChecksum" },
                values: new object[] { "", ",,", new System.DateTime(2026, 7, 26, 0, 0, 0, 0, System.DateTimeKind.Unspecified), null });

            // The Saved seed supplies the two key columns and Updated, the only required columns,
            // and sets the seven nullable text columns to null. Because Mac plus StorageKeys is
            // the primary key, a later runtime insert with this same pair fails and has to be an
            // update instead.
            migrationBuilder.InsertData(
                table: "Saved",
                columns: new[] { "Mac", "StorageKeys", "Updated", "JobOffice", "JobSettings", "LogFiles", "NexSettings", "PublicJob", "V1ConLogFile", "V2ConLogFile" },
                values: new object[] { "", ",,,,,,,", new System.DateTime(2026, 7, 26, 0, 0, 0, 0, System.DateTimeKind.Unspecified), null, null, null, null, null, null, null });

            // The Settings seed creates the row with id 1. It lists every NOT NULL column that has
            // no default, along with the two nullable ones: 30 names matched to 30 values by
            // position. InsertData pairs values with columns by index, so the two arrays must stay
            // in the same order. The four defaulted columns are left out and take their defaults.
            // A new required Settings column without a default must be added to both arrays, or
            // this insert fails.
            migrationBuilder.InsertData(
                table: "Settings",
                columns: new[] { "id", "closestBayNumber", "databasePath", "databasePathNoNetwork", "fileServerFolderPath", "fournisseur", "fournisseurLocation", "fournisseurNumber", "fournisseurNumberUSI", "fournisseurPhone", "fournisseurScreen", "hasDB", "hasDBnoNetwork", "hasFileServer", "licenseKey", "locationDetails", "locationType", "logoText", "noTrayYellow", "offlineScreen", "offlineStatus", "onlineScreen", "onlineStatus", "productCodes", "serverUrl", "showCheckDebugLogs", "skipMenuFromTray", "startCheckOnLoad", "startFromBootup", "usiNumbers" },
                values: new object[] { 1, "#1", "DB", "DBNoNetwork", "FileServerFolder", "Sample Supplies Co", "United Kingdom", "#1", 101, "01632 960 000", false, true, false, false, "NOTVALID", "#1 Madras, India", 1, "Fournisseur", false, false, "", false, "", "zAdd,zAssemble,zBook,zCalibration,zCheck,zCheckDew,zClean,zCustomer,zGasket,zGateValve,zGateValveE,zGateValveS,zGateValveSE,zHandbrake,z45ShieldLock,z1LockType,zLubricant,zNote,zNumberAssembly,zPin,zRemove,zReturn,zSavetolib,zSleeveChange,zStart,zSwapGV,zSwivelConvert,zTailAdd,zTailAdd90,zTailRemove,zTailRemove90,zTailShieldRemove,zTailShieldRemove90,zTightenPin,zVisual,zZero,zZZAssembly,zZZCRegister,zZZCustomer,zZZDisassembly,zZZLibrary,zZZPad,zZZPatching,zZZReleasePin,zZZRemoveAccessory,zZZVimo,zZZWorkshop", "http://127.0.0.1:8080", false, false, false, true, "101,102" });

            // The Visual seed has text key '1', values for the required Macs and PinPadClip
            // columns, and a null Updated, which the nullable column allows.
            migrationBuilder.InsertData(
                table: "Visual",
                columns: new[] { "Key", "Macs", "PinPadClip", "Updated" },
                values: new object[] { "1", "", "", null });

            // Indexes are created after the seed inserts, so SQLite builds each one over the rows
            // already present. None of the Alert indexes is unique. They speed up filters such as
            // Sent = 0 and ranges over SentWhen or Time without limiting duplicates.
            migrationBuilder.CreateIndex(
                name: "IX_Alert_Sent",
                table: "Alert",
                column: "Sent");

            migrationBuilder.CreateIndex(
                name: "IX_Alert_SentWhen",
                table: "Alert",
                column: "SentWhen");

            // Time is stored as fixed-format TEXT, so a range such as Time between two instants is
            // a string range that this index can serve in order.
            migrationBuilder.CreateIndex(
                name: "IX_Alert_Time",
                table: "Alert",
                column: "Time");

            migrationBuilder.CreateIndex(
                name: "IX_Alert_Unit",
                table: "Alert",
                column: "Unit");

            // Non-unique, so any number of Blackout rows may share a Mac value.
            migrationBuilder.CreateIndex(
                name: "IX_Blackout_Mac",
                table: "Blackout",
                column: "Mac");

            migrationBuilder.CreateIndex(
                name: "IX_Book_MonitorToolId",
                table: "Book",
                column: "MonitorToolId");

            // This index orders rows by MonitorToolId, then Updated. A query for one tool's rows,
            // newest first, can read them straight from the index: for MonitorToolId = 5 ordered
            // by Updated descending, SQLite walks only the slice for tool 5.
            migrationBuilder.CreateIndex(
                name: "IX_Book_MonitorToolId_Updated",
                table: "Book",
                columns: new[] { "MonitorToolId", "Updated" });

            // A separate Updated index serves range filters on Updated across all tools, which the
            // two-column index cannot seek because Updated is not its first column.
            migrationBuilder.CreateIndex(
                name: "IX_Book_Updated",
                table: "Book",
                column: "Updated");

            // SQLite does not index foreign-key columns on its own. This index keeps both the
            // cascade from CompoundComparisons and lookups of a comparison's entries from scanning
            // the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_CompoundComparisonEntries_CompoundComparisonId",
                table: "CompoundComparisonEntries",
                column: "CompoundComparisonId");

            // Serves the same role for the tracked monitor entries' CompoundComparisonRecordId
            // column.
            migrationBuilder.CreateIndex(
                name: "IX_CompoundTrackedMonitorEntries_CompoundComparisonRecordId",
                table: "CompoundTrackedMonitorEntries",
                column: "CompoundComparisonRecordId");

            // With no foreign key on ComparisonId, this non-unique index is the only schema
            // support for finding a comparison's storage rows.
            migrationBuilder.CreateIndex(
                name: "IX_ComparisonStorage_ComparisonId",
                table: "ComparisonStorage",
                column: "ComparisonId");

            // The Jobs indexes are all non-unique. Job names, numbers, locations and manager
            // usernames may repeat; the indexes only speed up filtering by them.
            migrationBuilder.CreateIndex(
                name: "IX_Jobs_JobName",
                table: "Jobs",
                column: "JobName");

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_JobNumber",
                table: "Jobs",
                column: "JobNumber");

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_Location",
                table: "Jobs",
                column: "Location");

            migrationBuilder.CreateIndex(
                name: "IX_Jobs_ManagedByUsername",
                table: "Jobs",
                column: "ManagedByUsername");

            // Backs the cascading foreign key from Jobs, so deleting a job finds its monitors
            // without a full scan.
            migrationBuilder.CreateIndex(
                name: "IX_Monitors_JobId",
                table: "Monitors",
                column: "JobId");

            // The (JobId, Mac) index lets a lookup of one device within one job seek on both
            // values. It is not unique, so the same Mac may appear twice under one job.
            migrationBuilder.CreateIndex(
                name: "IX_Monitors_JobId_Mac",
                table: "Monitors",
                columns: new[] { "JobId", "Mac" });

            // Supports filtering a job's monitors by SystemType. For example, JobId = 7 with one
            // SystemType seeks straight to that group.
            migrationBuilder.CreateIndex(
                name: "IX_Monitors_JobId_SystemType",
                table: "Monitors",
                columns: new[] { "JobId", "SystemType" });

            migrationBuilder.CreateIndex(
                name: "IX_Monitors_Mac",
                table: "Monitors",
                column: "Mac");

            migrationBuilder.CreateIndex(
                name: "IX_Monitors_Serial",
                table: "Monitors",
                column: "Serial");

            // Non-unique, so two settings rows with the same ToolType and SerialNumber can
            // coexist. Code expecting a single match has to cope with several.
            migrationBuilder.CreateIndex(
                name: "IX_MonitorToolSettings_ToolType_SerialNumber",
                table: "MonitorToolSettings",
                columns: new[] { "ToolType", "SerialNumber" });

            // The NexLog indexes let date filters seek on the split integer parts. A row whose
            // parts are null is simply left out of such a filter.
            migrationBuilder.CreateIndex(
                name: "IX_NexLog_Day",
                table: "NexLog",
                column: "Day");

            // (Day, Mac) serves a filter on one day value for one device. Day here is the
            // day-of-month column, not a full date, so matching rows can come from different
            // months unless Year and Month are filtered too.
            migrationBuilder.CreateIndex(
                name: "IX_NexLog_Day_Mac",
                table: "NexLog",
                columns: new[] { "Day", "Mac" });

            migrationBuilder.CreateIndex(
                name: "IX_NexLog_Mac",
                table: "NexLog",
                column: "Mac");

            migrationBuilder.CreateIndex(
                name: "IX_NexLog_Month",
                table: "NexLog",
                column: "Month");

            migrationBuilder.CreateIndex(
                name: "IX_NexLog_SourceContext",
                table: "NexLog",
                column: "SourceContext");

            migrationBuilder.CreateIndex(
                name: "IX_NexLog_Year",
                table: "NexLog",
                column: "Year");

            // The leftmost-prefix rule decides which queries can use this index. A filter on Year,
            // or on Year and Month, or on all three can seek here. A filter on Month and Day
            // without Year cannot, and falls back to IX_NexLog_Month or IX_NexLog_Day.
            migrationBuilder.CreateIndex(
                name: "IX_NexLog_Year_Month_Day",
                table: "NexLog",
                columns: new[] { "Year", "Month", "Day" });

            // The connection log indexes serve time-range queries on SuccessAt and per-user
            // lookups on Username. Neither is unique.
            migrationBuilder.CreateIndex(
                name: "IX_OnlineConnectLogs_SuccessAt",
                table: "OnlineConnectLogs",
                column: "SuccessAt");

            migrationBuilder.CreateIndex(
                name: "IX_OnlineConnectLogs_Username",
                table: "OnlineConnectLogs",
                column: "Username");

            // Non-unique; ComparisonId may appear in many end-compare log rows.
            migrationBuilder.CreateIndex(
                name: "IX_OnlineEndCompareLogs_ComparisonId",
                table: "OnlineEndCompareLogs",
                column: "ComparisonId");

            migrationBuilder.CreateIndex(
                name: "IX_OnlineEndCompareLogs_DateAdded",
                table: "OnlineEndCompareLogs",
                column: "DateAdded");

            // Declared unique on the column that is already the key, so the rule is the same as
            // the key's: one PingChecks row per DateTime value.
            migrationBuilder.CreateIndex(
                name: "IX_PingChecks_DateTime",
                table: "PingChecks",
                column: "DateTime",
                unique: true);

            // RunLogs is indexed on CompareId and Mac. Neither index limits how many runs share a
            // value.
            migrationBuilder.CreateIndex(
                name: "IX_RunLogs_CompareId",
                table: "RunLogs",
                column: "CompareId");

            migrationBuilder.CreateIndex(
                name: "IX_RunLogs_Mac",
                table: "RunLogs",
                column: "Mac");

            // Uses the lower-camel Settings column names exactly as declared. Non-unique, so two
            // Settings rows may share the same pair.
            migrationBuilder.CreateIndex(
                name: "IX_Settings_Fournisseur_FournisseurNumber",
                table: "Settings",
                columns: new[] { "fournisseur", "fournisseurNumber" });

            // Tool receives many single-column indexes, all non-unique. Each one adds work to
            // every insert and update of a Tool row, since SQLite keeps all of them in step.
            migrationBuilder.CreateIndex(
                name: "IX_Tool_Cost",
                table: "Tool",
                column: "Cost");

            migrationBuilder.CreateIndex(
                name: "IX_Tool_Customer",
                table: "Tool",
                column: "Customer");

            migrationBuilder.CreateIndex(
                name: "IX_Tool_ExpectedAssemblyNumber",
                table: "Tool",
                column: "ExpectedAssemblyNumber");

            // (ExpectedAssemblyNumber, SerialNumber) serves lookups of a serial within one
            // assembly number, and lookups by ExpectedAssemblyNumber alone through its first
            // column.
            migrationBuilder.CreateIndex(
                name: "IX_Tool_ExpectedAssemblyNumber_SerialNumber",
                table: "Tool",
                columns: new[] { "ExpectedAssemblyNumber", "SerialNumber" });

            migrationBuilder.CreateIndex(
                name: "IX_Tool_JobNumber",
                table: "Tool",
                column: "JobNumber");

            // (JobNumber, JobName) serves a filter on both values, or on JobNumber alone through
            // the leading column.
            migrationBuilder.CreateIndex(
                name: "IX_Tool_JobNumber_JobName",
                table: "Tool",
                columns: new[] { "JobNumber", "JobName" });

            migrationBuilder.CreateIndex(
                name: "IX_Tool_ManagedByUsername",
                table: "Tool",
                column: "ManagedByUsername");

            migrationBuilder.CreateIndex(
                name: "IX_Tool_SerialNumber",
                table: "Tool",
                column: "SerialNumber");

            migrationBuilder.CreateIndex(
                name: "IX_Tool_Star1Type",
                table: "Tool",
                column: "Star1Type");

            migrationBuilder.CreateIndex(
                name: "IX_Tool_Status",
                table: "Tool",
                column: "Status");

            migrationBuilder.CreateIndex(
                name: "IX_Tool_ToolType",
                table: "Tool",
                column: "ToolType");

            // The index names column Toolname. SQLite matches column names without regard to case,
            // so this resolves to the ToolName column declared in Tool.
            migrationBuilder.CreateIndex(
                name: "IX_Tool_Toolname",
                table: "Tool",
                column: "Toolname");

            // Pairs the tool name with SerialNumber for lookups on both. It is non-unique like the
            // rest.
            migrationBuilder.CreateIndex(
                name: "IX_Tool_Toolname_SerialNumber",
                table: "Tool",
                columns: new[] { "Toolname", "SerialNumber" });

            // Lets status rows be found by the InLocationMac value. Many serials may share one
            // value.
            migrationBuilder.CreateIndex(
                name: "IX_ToolStatus_InLocationMac",
                table: "ToolStatus",
                column: "InLocationMac");

            migrationBuilder.CreateIndex(
                name: "IX_ToolStatus_SerialNumber",
                table: "ToolStatus",
                column: "SerialNumber");

            // With no foreign key on ParentComparisonId, this index only speeds up lookups by
            // parent; it does not check that the parent exists.
            migrationBuilder.CreateIndex(
                name: "IX_UsiComparisons_ParentComparisonId",
                table: "UsiComparisons",
                column: "ParentComparisonId");

            // Backs the cascading foreign key to Jobs, so deleting a job finds its UsiJobs rows
            // without scanning.
            migrationBuilder.CreateIndex(
                name: "IX_UsiJobs_ParentJobId",
                table: "UsiJobs",
                column: "ParentJobId");

            // Serves the same purpose for UsiMonitors' cascading key to Jobs.
            migrationBuilder.CreateIndex(
                name: "IX_UsiMonitors_ParentJobId",
                table: "UsiMonitors",
                column: "ParentJobId");
        }

        /// <inheritdoc />
        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Down reverses Up by dropping each table. In SQLite, DROP TABLE also removes the
            // table's indexes and rows, seed rows included, so no DropIndex or DeleteData calls
            // are needed.
            migrationBuilder.DropTable(name: "Alert");
            migrationBuilder.DropTable(name: "Blackout");
            migrationBuilder.DropTable(name: "Book");
            // CompoundComparisonEntries is dropped before CompoundComparisons, the table its
            // foreign key points at.
            migrationBuilder.DropTable(name: "CompoundComparisonEntries");
            migrationBuilder.DropTable(name: "CompoundComparisons");
            migrationBuilder.DropTable(name: "CompoundTrackedMonitorEntries");
            // Comparison and ComparisonStorage have no foreign key between them, so their relative
            // drop order has no constraint effect.
            migrationBuilder.DropTable(name: "Comparison");
            migrationBuilder.DropTable(name: "ComparisonStorage");
            migrationBuilder.DropTable(name: "JobChecks");
            migrationBuilder.DropTable(name: "Leakage");
            migrationBuilder.DropTable(name: "Locations");
            // Monitors is dropped before Jobs, whose JobId its foreign key references.
            migrationBuilder.DropTable(name: "Monitors");
            migrationBuilder.DropTable(name: "MonitorToolSettings");
            migrationBuilder.DropTable(name: "NexLog");
            migrationBuilder.DropTable(name: "OnlineConnectLogs");
            migrationBuilder.DropTable(name: "OnlineEndCompareLogs");
            migrationBuilder.DropTable(name: "PingChecks");
            migrationBuilder.DropTable(name: "Pos");
            migrationBuilder.DropTable(name: "RunLogs");
            migrationBuilder.DropTable(name: "Saved");
            // Dropping Settings also removes its seeded row. Running Up again re-creates the table
            // and inserts that row again with id 1.
            migrationBuilder.DropTable(name: "Settings");
            migrationBuilder.DropTable(name: "Tool");
            migrationBuilder.DropTable(name: "ToolStatus");
            migrationBuilder.DropTable(name: "UsiComparisons");
            migrationBuilder.DropTable(name: "UsiJobs");
            migrationBuilder.DropTable(name: "UsiMonitors");
            migrationBuilder.DropTable(name: "Visual");
            // Jobs is dropped last, after Monitors, UsiJobs and UsiMonitors, the three tables
            // whose foreign keys point at its JobId.
            migrationBuilder.DropTable(name: "Jobs");
        }
    }
}
