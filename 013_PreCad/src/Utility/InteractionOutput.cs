namespace PreCad.Utility
{
    /// <summary>
    /// Result of a user interaction, passed to IInteractionHandler.ProcessInteractionEvent.
    /// </summary>
    class InteractionOutput
    {
    }
}
