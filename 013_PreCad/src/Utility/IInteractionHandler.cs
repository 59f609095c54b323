/*
 * Receives InteractionOutput values through a single processing method.
 */
namespace PreCad.Utility {
    interface IInteractionHandler {
        void ProcessInteractionEvent(InteractionOutput output);
    }
}
