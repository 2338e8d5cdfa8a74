/*
 * Value-type pair of flags saying whether a connection is expensive or constrained.
 */
namespace ZaltaNix.Contracts;

public readonly record struct ConnectionCostSnapshot(bool IsExpensive, bool IsConstrained);
