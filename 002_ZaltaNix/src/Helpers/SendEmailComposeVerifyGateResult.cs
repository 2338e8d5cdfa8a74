/*
 * Closed set of gate outcomes that Applying switches on. Accept and FailOpenAllow let sending
 * proceed with an optional kind, while the two hard-block cases record why sending is stopped.
 */
namespace ZaltaNix.Helpers;

/// <summary>
/// Outcome of mapping verify + bounce-check responses into compose recipient state.
/// </summary>
public abstract record SendEmailComposeVerifyGateResult
{
    public sealed record Accept(EmailDeliverabilityKind? Deliverability) : SendEmailComposeVerifyGateResult;

    public sealed record HardBlockWillBounce(EmailDeliverabilityKind Deliverability) : SendEmailComposeVerifyGateResult;

    public sealed record HardBlockPriorBounce : SendEmailComposeVerifyGateResult
    {
        /// <summary>
        /// It carries no data, so one shared instance serves every prior-bounce result.
        /// </summary>
        public static HardBlockPriorBounce Instance { get; } = new();
    }

    public sealed record FailOpenAllow(EmailDeliverabilityKind? Deliverability) : SendEmailComposeVerifyGateResult;
}
