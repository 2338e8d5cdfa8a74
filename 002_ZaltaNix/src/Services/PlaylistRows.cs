/*
 * Declares two immutable, value-compared playlist row records and an exception that just passes
 * its message to Exception.
 */
using System;

namespace ZaltaNix.Services;

public sealed record PlaylistMembershipRow(int LocalId, string Name, bool ContainsPresentation);
public sealed record PlaylistAddRow(int Id, string Name, bool IsOnDevice);

public sealed class PlaylistNameRejectedException(string message) : Exception(message);
