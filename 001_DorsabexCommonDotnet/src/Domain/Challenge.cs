namespace Dorsabex.Domain
{
    /// <summary>
    /// The challenge text sent to the token, with the public value that goes with it and the
    /// private value that stays with the server.
    /// </summary>
    public sealed record Challenge(string ChallengeId, PublicB PublicB, PrivateB PrivateB);
}
